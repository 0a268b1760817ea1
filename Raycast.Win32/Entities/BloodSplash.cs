/*
 * A recyclable blood particle that moves along a random direction across the floor plane while it
 * rises and then falls under a constant pull, and then fades into the floor until it removes
 * itself. Recycle sets the starting motion. OnUpdate advances it only while it is attached to a
 * RenderedScene. Draw scales both its colour and its drawn height by the same fade factor. Each
 * horizontal step is first checked against the pathfinding service, so a splash stops at a blocked
 * cell instead of passing through it.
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
using Raycast.Win32.Services;

namespace Raycast.Win32.Entities
{
    public class BloodSplash : RaycastObject, IHaveSizeAndPosition, IHaveReadOnlySizeAndPosition, IRecyclable
    {
        /// <summary>
        /// Subtracted from the vertical speed on every update; starting from 0.15, the speed
        /// reaches zero after about 10 updates, so the splash rises and then falls.
        /// </summary>
        private const float VerticalAcceleration = 0.015f;
        private static readonly Random Random = new Random(DateTime.UtcNow.Millisecond);
        public static readonly Point Size = new Point(24, 48);

        private float _speed;
        private float _verticalSpeed;
        private float _fade;
        private Vector2 _direction;
        private RenderedScene _scene;

        protected override SpriteDefinition SpriteDefinition => new SpriteDefinition {FileName = Resources.Sprites.BloodSplash, Size = Size};
        /// <summary>
        /// Looked up through the service locator each time the property is read.
        /// </summary>
        private IPathfindingService Pathfinding => ServiceLocator.LazyResolver<IPathfindingService>.Resolve();

        public BloodSplash()
        {
            this.Components.Add(new ActionComponent(this.OnUpdate));
        }

        /// <summary>
        /// Resets every motion field so that a reused instance starts like a new one; without this
        /// the fields keep their default of 0, and a fade of 0 draws the splash fully transparent.
        /// </summary>
        public void Recycle()
        {
            // Random.Next's bound is exclusive, so this picks one of the sheet's frames, 0 to
            // FrameCount.X - 1.
            this.Frame = new Point(Random.Next(this.Sprite.FrameCount.X), 0);
            this._speed = 0.1f;
            this._verticalSpeed = 0.15f;
            this._fade = 1f;
            // Each component lies between -0.5 and 0.5; normalizing turns this into a unit vector,
            // so _speed alone sets the length of each step.
            this._direction = new Vector2((float)(Random.NextDouble() - 0.5), (float)(Random.NextDouble() - 0.5));
            this._direction.Normalize();
        }

        public override void Draw(SpriteBatch batch, Rectangle destinationRectangle, Rectangle sourceRectangle, Color color)
        {
            base.Draw(batch, this.Resize(destinationRectangle), sourceRectangle, color * this._fade);
        }

        private Rectangle Resize(Rectangle destinationRectangle)
        {
            // The exact comparison holds while the splash is in the air, because _fade is set to
            // 1f and is only multiplied after landing.
            if (this._fade == 1f)
            {
                return destinationRectangle;
            }

            // Keeps the bottom edge fixed and shortens the height. For example, Y=100 and
            // Height=48 at a fade of 0.5 become Y=124 and Height=24, so the sprite sinks into the
            // floor.
            var bottom = destinationRectangle.Bottom;
            var height = (int) (destinationRectangle.Height * this._fade);
            destinationRectangle.Y = bottom - height;
            destinationRectangle.Height = height;

            return destinationRectangle;
        }

        private void OnUpdate(UpdateEventArgs args)
        {
            if (this._scene == null)
            {
                return;
            }

            this._verticalSpeed -= VerticalAcceleration;

            this.VerticalPosition += this._verticalSpeed;

            // Once it has landed, the splash is clamped to the floor and loses 10% of its fade on
            // each update; about 44 updates take it from 1 to below 0.01. The early return also
            // stops any further horizontal movement.
            if (this.VerticalPosition < 0f)
            {
                this.VerticalPosition = 0;

                this._fade *= 0.9f;

                if (this._fade < 0.01f)
                {
                    this._scene.RemoveEntity(this);
                }
                
                return;
            }

            // Probes the cell the next step would land in before moving there.
            var point = (this.Position + this._direction * this._speed).ToPoint();

            if (this.Pathfinding.CanPassThrough(point))
            {
                this.Position += this._direction * this._speed;
                // Speed decays by 10% on each step that succeeds: 0.1, then 0.09, then 0.081.
                this._speed *= 0.9f;
            }
            else
            {
                // Reaching a blocked cell stops horizontal motion for good, because the speed is
                // only ever multiplied after this.
                this._speed = 0;
            }
        }

        public override void OnAttach(Scene scene)
        {
            // If the scene is not a RenderedScene, _scene stays null and OnUpdate does nothing.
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
