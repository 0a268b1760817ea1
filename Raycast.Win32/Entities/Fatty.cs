/*
 * A heavier enemy type that sets its sprite, size, collision radius, speed, animation ranges per
 * state and 40 health, and plays a separate sound for hurt, attack and death. Decide picks the
 * next state in a fixed priority order. Death comes first, when health is gone or the enemy has no
 * scene. Idle follows once the player is dead. Shoot is chosen when the enemy is already chasing
 * within 10 units and no other Fatty is shooting. Otherwise it chases, toward the next pathfinding
 * step or toward a random diagonal neighbour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.FourEngine;
using MonoGame.FourEngine.Components;
using MonoGame.FourEngine.Extensions;
using MonoGame.FourEngine.Framework;
using MonoGame.FourEngine.Raycast;
using Raycast.Win32.Services;

namespace Raycast.Win32.Entities
{
    public class Fatty : Enemy
    {
        private SfxComponent _sfxHurt;
        private SfxComponent _sfxAttack;
        private SfxComponent _sfxDie;

        public override string FileName => Resources.Sprites.Fatty;
        public override Point Size => new Point(135);
        public override float Radius => 0.4f;
        public override float Speed => 0.08f;

        public override IDictionary<EnemyState, Range> AnimationMap => new Dictionary<EnemyState, Range>
        {
            {EnemyState.Idle, new Range(0, 1)},
            {EnemyState.Hurt, new Range(1, 1)},
            {EnemyState.Chase, new Range(3, 6)},
            {EnemyState.Shoot, new Range(8, 1)},
            {EnemyState.Death, new Range(9, 1)}
        };

        public Fatty()
        {
            this.Components.Add(this._sfxHurt = new SfxComponent(Resources.Sfx.Fatty1));
            this.Components.Add(this._sfxAttack = new SfxComponent(Resources.Sfx.Fatty2));
            this.Components.Add(this._sfxDie = new SfxComponent(Resources.Sfx.Fatty3));
            this.Health = 40;
        }

        protected override EnemyState Decide()
        {
            // A null Scene counts as death, so nothing below this line dereferences it.
            if (this.Health <= 0 || this.Scene == null)
            {
                return EnemyState.Death;
            }

            if (this.Scene.Player.Health <= 0)
            {
                return EnemyState.Idle;
            }

            // Shoot can only follow Chase.
            if (this.State == EnemyState.Chase && Math.Abs((this.Position - this.Player.Position).Length()) <= 10)
            {
                // This allows at most one Fatty to shoot at a time; while another is shooting,
                // this one falls through to chasing.
                if (!this.Scene.Entities.Filter<Fatty>().Any(x => x.State == EnemyState.Shoot))
                {
                    return EnemyState.Shoot;
                }
            }

            // Both positions are truncated to tile coordinates for pathfinding.
            var position = this.Position.ToPoint();
            var target = this.Player.Position.ToPoint();

            var next = Pathfinding.NextStep(position, target);

            // The Chase handler's target is set here, before Chase is returned.
            var handler = (ChaseState) this.StateHandlers[EnemyState.Chase];

            // When NextStep returns the current cell, the target becomes a random diagonal
            // neighbour; for example, (5,7) can become (6,6) or (4,8).
            if (position != next)
            {
                handler.Target = next;
                return EnemyState.Chase;
            }
            else
            {
                handler.Target = position + new Point(Random.NextDouble() > 0.5 ? 1 : -1, Random.NextDouble() > 0.5 ? 1 : -1);
                return EnemyState.Chase;
            }
        }

        public override void OnAttack()
        {
            this._sfxAttack.Play();
        }

        public override void OnHurt()
        {
            this._sfxHurt.Play();
        }

        public override void OnDie()
        {
            this._sfxDie.Play();
        }
    }
}
