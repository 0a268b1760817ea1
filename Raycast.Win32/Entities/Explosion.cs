/*
 * A recyclable one-shot explosion that plays its sound when attached and steps through its sprite
 * row at one frame every 128 ms. It removes itself after the last frame. Each update also places
 * its sound relative to the player. Draw fades the colour from 1.1 down to 0.1 over the length of
 * the animation. Recycle rewinds the frame and the timer so that an instance can be reused.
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
    public class Explosion : RaycastObject, IHaveSizeAndPosition, IHaveReadOnlySizeAndPosition, IRecyclable
    {
        private static readonly Random Random = new Random(DateTime.UtcNow.Millisecond);
        public static readonly Point Size = new Point(128);

        private RenderedScene _scene;
        private double _msPassed;
        private float _maxTime;
        private SfxComponent _sfx;

        protected override SpriteDefinition SpriteDefinition => new SpriteDefinition {FileName = Resources.Sprites.Explosion, Size = Size};

        public Explosion()
        {
            this.Components.Add(new ActionComponent(this.OnUpdate));
            this.Components.Add(this._sfx = new SfxComponent(Resources.Sfx.RocketExplode));
            // The total length of the animation in ms; for example, 8 frames give 1024 ms, which
            // is the denominator of the fade in Draw.
            this._maxTime = 128 * this.Sprite.FrameCount.X;
        }

        public void Recycle()
        {
            this.Frame = new Point(0, 0);
            // Without resetting the timer, a reused explosion would be removed on its first
            // update.
            this._msPassed = 0;
        }

        private void OnUpdate(UpdateEventArgs args)
        {
            if (this._scene == null)
            {
                return;
            }

            this._msPassed += args.DeltaTime.TotalMilliseconds;
            // Updates the sound's 3D placement every update, so it follows the player's movement.
            this._scene.Player.Update3dSoundEffect(this._sfx, this.Position);

            // One frame per 128 ms; for example, 300 ms gives frame 2.
            var frame = (int)(this._msPassed / 128);

            if (frame < this.Sprite.FrameCount.X)
            {
                this.Frame = new Point(frame, this.Frame.Y);
            }
            else
            {
                this._scene.RemoveEntity(this);
            }
        }

        public override void Draw(SpriteBatch batch, Rectangle destinationRectangle, Rectangle sourceRectangle, Color color)
        {
            // At 0 ms the modifier is 1.1, halfway through it is 0.6, and at the end it is 0.1.
            var modifier = (float)(1 - (this._msPassed / this._maxTime)) + 0.1f;

            base.Draw(batch, destinationRectangle, sourceRectangle, color * modifier);
        }
        public override void OnAttach(Scene scene)
        {
            this._scene = scene as RenderedScene;
            // Plays on every attach, including when a recycled instance is attached again.
            this._sfx.Play();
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
