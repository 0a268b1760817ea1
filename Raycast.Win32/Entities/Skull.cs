/*
 * A floating enemy whose minimum height oscillates between 0.3 and 0.5. Its Decide follows the
 * same order as Fatty's, except that within 4 units it rushes, and only when no other Skull is
 * rushing. The rush target is fixed at the player's tile at that moment. All three sounds use one
 * clip at different pitches. OnUpdate removes the dead skull once it shows frame column 3, places
 * its hurt sound relative to the player, and advances the float phase.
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
    public class Skull : Enemy
    {
        private float _floating;
        private SfxComponent _sfxHurt;
        private SfxComponent _sfxAttack;
        private SfxComponent _sfxDie;

        public override string FileName => Resources.Sprites.Skull;
        public override Point Size => new Point(75);
        public override float Radius => 0.3f;
        public override float Speed => 0.08f;

        public override IDictionary<EnemyState, Range> AnimationMap => new Dictionary<EnemyState, Range>
        {
            {EnemyState.Idle, new Range(0, 1)},
            {EnemyState.Hurt, new Range(1, 1)},
            {EnemyState.Rush, new Range(2, 1)},
            {EnemyState.Chase, new Range(3, 1)},
            {EnemyState.Death, new Range(4, 1)}
        };

        /// <summary>
        /// Math.Sin lies between -1 and 1, so the value ranges from 0.3 to 0.5.
        /// </summary>
        public override float MinVerticalPosition => 0.4f + (float)Math.Sin(this._floating) / 10;

        public Skull()
        {
            this.Components.Add(new ActionComponent(this.OnUpdate));
            this.Components.Add(this._sfxHurt = new SfxComponent(Resources.Sfx.Skull1));
            this.Components.Add(this._sfxAttack = new SfxComponent(Resources.Sfx.Skull1));
            this.Components.Add(this._sfxDie = new SfxComponent(Resources.Sfx.Skull1));
            // Because one clip serves three events, raising the attack pitch and lowering the
            // death pitch tells the events apart.
            this._sfxAttack.Pitch = 0.5f;
            this._sfxDie.Pitch = -0.5f;

            this.Health = 20;
        }

        protected override EnemyState Decide()
        {
            if (this.Health <= 0)
            {
                return EnemyState.Death;
            }

            if (this.Scene.Player.Health <= 0)
            {
                return EnemyState.Idle;
            }

            // Rush can only follow Chase.
            if (this.State == EnemyState.Chase && Math.Abs((this.Position - this.Player.Position).Length()) <= 4)
            {
                // This allows only one Skull to rush at a time. The rush target is the player's
                // tile at the moment of this decision and does not track later movement.
                if (!this.Scene.Entities.Filter<Skull>().Any(x => x.State == EnemyState.Rush))
                {
                    ((RushState) this.StateHandlers[EnemyState.Rush]).Target = this.Player.Position.ToPoint();
                    return EnemyState.Rush;
                }
            }

            var position = this.Position.ToPoint();
            var target = this.Player.Position.ToPoint();

            var next = Pathfinding.NextStep(position, target);

            // The Chase handler's target is set here, before Chase is returned.
            var handler = (ChaseState) this.StateHandlers[EnemyState.Chase];

            // When NextStep returns the current cell, the target becomes a random diagonal
            // neighbour; for example, (5,7) can become (4,6).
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

        private void OnUpdate(UpdateEventArgs args)
        {
            // The return skips the sound and float updates for a skull being removed.
            if (this.State == EnemyState.Death && this.Frame.X == 3)
            {
                this.Scene?.RemoveEntity(this);
                return;
            }

            // Only the hurt sound is placed in 3D here.
            this.Scene?.Player?.Update3dSoundEffect(this._sfxHurt, this.Position);

            // At 0.07 per update, the phase passes 2π after about 90 updates and is reset to 0.
            this._floating += 0.07f;

            if (this._floating >= MathHelper.TwoPi)
            {
                this._floating = 0;
            }
        }
    }
}
