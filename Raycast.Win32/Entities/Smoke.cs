/*
 * A recyclable smoke puff that sits slightly above the floor, steps through its sprite row at one
 * frame every 64 ms, and removes itself after the last frame. It animates only while attached to a
 * RenderedScene. Recycle rewinds the frame and the timer so that an instance can be reused.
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
    public class Smoke : RaycastObject, IHaveSizeAndPosition, IHaveReadOnlySizeAndPosition, IRecyclable
    {
        private static readonly Random Random = new Random(DateTime.UtcNow.Millisecond);
        public static readonly Point Size = new Point(64);

        private RenderedScene _scene;
        private double _msPassed;

        protected override SpriteDefinition SpriteDefinition => new SpriteDefinition {FileName = Resources.Sprites.Smoke, Size = Size};

        public Smoke()
        {
            // Set once here; Recycle does not reset the height.
            this.VerticalPosition = 0.3f;
            this.Components.Add(new ActionComponent(this.OnUpdate));
        }

        public void Recycle()
        {
            this.Frame = new Point(0, 0);
            // Without resetting the timer, a reused puff would be removed on its first update.
            this._msPassed = 0;
        }

        private void OnUpdate(UpdateEventArgs args)
        {
            if (this._scene == null)
            {
                return;
            }

            this._msPassed += args.DeltaTime.TotalMilliseconds;

            // This is twice the frame rate of Explosion; for example, 200 ms gives frame 3.
            var frame = (int) (this._msPassed / 64);

            if (frame < this.Sprite.FrameCount.X)
            {
                this.Frame = new Point(frame, this.Frame.Y);
            }
            else
            {
                // With n frames in the row, removal comes once 64·n ms have passed.
                this._scene.RemoveEntity(this);
            }
        }

        public override void Draw(SpriteBatch batch, Rectangle destinationRectangle, Rectangle sourceRectangle, Color color)
        {
            // Passes its arguments to the base unchanged, with no fade.
            base.Draw(batch, destinationRectangle, sourceRectangle, color);
        }


        public override void OnAttach(Scene scene)
        {
            // If the scene is not a RenderedScene, OnUpdate does nothing.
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
