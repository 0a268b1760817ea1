/*
 * A teleport pad that spawns enemies at its position. While it is attached to a RenderedScene and
 * resting on frame 5, each update rolls against Configuration.SpawnChance. If the roll succeeds
 * and the player is alive, it adds a Fatty (about 25% of spawns) or a Skull and replays its
 * animation from frame 0. The running animation blocks the next spawn. The pad never removes
 * itself.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.FourEngine;
using MonoGame.FourEngine.Components;
using MonoGame.FourEngine.Interfaces;
using MonoGame.FourEngine.Raycast;
using MonoGame.FourEngine.Resources;
using Raycast.Win32.Scenes;

namespace Raycast.Win32.Entities
{
    public class Spawner : RaycastObject, IHaveSizeAndPosition, IHaveReadOnlySizeAndPosition
    {
        private static readonly Random Random = new Random(DateTime.UtcNow.Millisecond);
        public static readonly Point Size = new Point(75, 90);

        private RenderedScene _scene;
        private double _msPassed;

        protected override SpriteDefinition SpriteDefinition => new SpriteDefinition {FileName = Resources.Sprites.Teleport, Size = Size};

        public Spawner()
        {
            // Starting on the resting frame lets the pad try to spawn from its first update.
            this.Frame = new Point(5, 0);
            this.VerticalPosition = 0.14f;
            this.Components.Add(new ActionComponent(this.OnUpdate));
        }

        private void OnUpdate(UpdateEventArgs args)
        {
            if (this._scene == null)
            {
                return;
            }

            // Any frame other than 5 means a spawn animation is running; it advances one frame per
            // 128 ms, stopping at 5, and spawning is blocked until it reaches frame 5 again, e.g.
            // 640 ms after a spawn.
            if (this.Frame.X != 5)
            {
                this._msPassed += args.DeltaTime.TotalMilliseconds;
                this.Frame = new Point(Math.Min((int)(this._msPassed / 128), 5), 0);
                return;
            }

            // The roll happens on every idle update; for example, a SpawnChance of 0.01 succeeds
            // about once in 100 idle updates. If Player is null, the lifted comparison is false
            // and nothing spawns.
            if (Random.NextDouble() < Configuration.SpawnChance && this._scene?.Player?.Health > 0)
            {
                // Resetting the timer and the frame restarts the animation, which holds off the
                // next spawn until it returns to frame 5.
                this._msPassed = 0;
                this.Frame = new Point(0, 0);
                this.Spawn();
            }
        }

        private void Spawn()
        {
            // NextDouble() is above 0.75 about a quarter of the time, which gives a Fatty;
            // otherwise a Skull is spawned.
            var enemy = Random.NextDouble() > 0.75
                ? (Enemy) new Fatty()
                : new Skull();

            enemy.Position = this.Position;
            // A new enemy instance is created and added on each spawn.
            this._scene.AddEntity(enemy);
        }
        public override void OnAttach(Scene scene)
        {
            this._scene = scene as RenderedScene;
        }

        public override void OnDetach(Scene scene)
        {
            this._scene = null;
        }

        Point IHaveSizeAndPosition.Position
        {
            get => this.Position.ToPoint();
            set => this.Position = value.ToVector2();
        }

        int IHaveSizeAndPosition.Width { get; set; }
        int IHaveSizeAndPosition.Height { get; set; }

        Point IHaveReadOnlySizeAndPosition.Position => ((IHaveSizeAndPosition) this).Position;
        int IHaveReadOnlySizeAndPosition.Width => ((IHaveSizeAndPosition) this).Width;
        int IHaveReadOnlySizeAndPosition.Height => ((IHaveSizeAndPosition) this).Height;
    }
}
