/*
 * Draws a scrolling panoramic sky from two copies of one sprite placed edge to edge. On every
 * update it moves both copies sideways by the camera's heading, so the picture turns with the
 * view.
 */
using Microsoft.Xna.Framework;
using MonoGame.FourEngine;
using MonoGame.FourEngine.Components;
using MonoGame.FourEngine.Raycast;
using MonoGame.FourEngine.Resources;

namespace Raycast.Win32.Entities
{
	public class PlaneSkyBox2D : Entity
	{
		private IRaycastCamera _camera;
		private SpriteComponent _spriteCopy1;
		private SpriteComponent _spriteCopy2;

		public PlaneSkyBox2D(IRaycastCamera camera, SpriteDefinition spriteDefinition)
		{
			_camera = camera;
			
			Components.Add(_spriteCopy1 = new SpriteComponent(spriteDefinition));
			Components.Add(_spriteCopy2 = new SpriteComponent(spriteDefinition));

			Components.Add(new ActionComponent(OnUpdate));
		}

		public PlaneSkyBox2D(IRaycastCamera camera, string fileName, Point size)
			: this(camera, new SpriteDefinition { FileName = fileName, Size = size })
		{
			
		}

		private void OnUpdate(UpdateEventArgs args)
		{
			// Maps the heading from atan2's range of -π..π onto 0..1. Facing (1,0) gives 0.5, so
			// an 800-pixel-wide sprite sits at x = 400 and the second copy at -400, which fills
			// the gap to its left.
			double angle = (System.Math.PI + System.Math.Atan2(_camera.Direction.Y, _camera.Direction.X)) / (System.Math.PI * 2);
			_spriteCopy1.Position = new Point((int)(_spriteCopy1.Sprite.Size.X * angle), 0);
			_spriteCopy2.Position = new Point(_spriteCopy1.Position.X - _spriteCopy1.Sprite.Size.X, 0);
		}
	}
}
