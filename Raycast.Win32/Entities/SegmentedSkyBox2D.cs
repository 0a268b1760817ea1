/*
 * Draws a scrolling sky by splitting the screen into 25 vertical strips. Each strip copies a slice
 * of the sky sprite, shifted by the camera's heading. Each update turns the heading into a
 * fraction of a full turn, and each draw converts that fraction into a pixel shift. A strip that
 * runs past the sprite's right edge is drawn in two pieces, the second taken from the left edge.
 */
using Microsoft.Xna.Framework;
using MonoGame.FourEngine;
using MonoGame.FourEngine.Raycast;
using MonoGame.FourEngine.Resources;
using System;

namespace Raycast.Win32.Entities
{
	public class SegmentedSkyBox2D : Entity
	{
		private class SkyBox2DComponent : Component
		{
			public const int SegmentQuantity = 25;
			public const int CorrectionSize = 2;

			private readonly IRaycastCamera _camera;
			private readonly Sprite _sprite;
			private float _percent;

			public SkyBox2DComponent(IRaycastCamera camera, SpriteDefinition spriteDefinition)
			{
				_camera = camera;
				_sprite = new Sprite(spriteDefinition);
			}

			public override void OnUpdate(UpdateEventArgs args)
			{
				// Atan2 returns -π to π, so adding π and dividing by 2π gives 0 to 1. For example,
				// direction (1,0) gives 0.5 and (0,-1) gives 0.25.
				_percent = (float)((Math.PI + Math.Atan2(_camera.Direction.Y, _camera.Direction.X)) / (Math.PI * 2.0));
			}

			public override void OnDraw(DrawEventArgs args)
			{
				// Integer division: an 800-pixel surface gives 32-pixel strips.
				var segmentWidth = args.Scene.DrawingSurface.Width/SegmentQuantity;
				for (var i = 0; i < SegmentQuantity; i++)
				{
					var shift = (int)(_sprite.Size.X * _percent);
					// Example: a sprite 1024 wide at _percent 0.5 gives shift 512. Strip 0 then
					// gets sourceX -512, which wraps to 512.
					var sourceX = segmentWidth * i - shift;
					if (sourceX < 0)
					{
						sourceX += _sprite.Size.X;
					}
					var sourceRight = sourceX + segmentWidth;

					// The stretch is |i - 11| * 2 pixels, added both above and below. Strip 0 gets
					// 22, strip 11 gets 0 and strip 24 gets 26, so strips farther from 11 are
					// drawn taller.
					var correction = (Math.Abs(i - (SegmentQuantity/2) + 1) * CorrectionSize);

					if (sourceRight <= _sprite.Size.X)
					{
						args.Batch.Draw(
							_sprite.Texture,
							new Rectangle(segmentWidth * i, -correction, segmentWidth, _sprite.Size.Y + correction * 2),
							new Rectangle(sourceX, 0, segmentWidth, _sprite.Size.Y),
							Color.White);
					}
					else
					{
						// Example: sourceX 1010 on a 1024-wide sprite with 32-pixel strips gives a
						// first piece of 14 pixels. The remaining 18 pixels come from x = 0 and
						// are drawn right after it.
						var firstWidth = _sprite.Size.X - sourceX;
						var secondWidth = segmentWidth - firstWidth;

						args.Batch.Draw(
							_sprite.Texture,
							new Rectangle(segmentWidth * i, -correction, firstWidth, _sprite.Size.Y + correction * 2),
							new Rectangle(sourceX, 0, firstWidth, _sprite.Size.Y),
							Color.White);
						args.Batch.Draw(
							_sprite.Texture,
							new Rectangle(segmentWidth * i + firstWidth, -correction, secondWidth, _sprite.Size.Y + correction * 2),
							new Rectangle(0, 0, secondWidth, _sprite.Size.Y),
							Color.White);
					}
				}
			}
		}

		public SegmentedSkyBox2D(IRaycastCamera camera, SpriteDefinition spriteDefinition)
		{
			Components.Add(new SkyBox2DComponent(camera, spriteDefinition));
		}

		public SegmentedSkyBox2D(IRaycastCamera camera, string fileName, Point size)
			:this(camera, new SpriteDefinition { FileName = fileName, Size = size })
		{}
	}
}
