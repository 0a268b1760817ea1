/*
 * A raycast view entity whose component factory builds a ShooterComponent and keeps a reference to
 * it in Component. That lets callers reach shooter state such as OpeningDoor. Component stays null
 * until the base class calls CreateComponent.
 */
using Microsoft.Xna.Framework;
using MonoGame.FourEngine;
using MonoGame.FourEngine.Raycast;
using Raycast.Win32.Components;

namespace Raycast.Win32.Entities
{
	public class ShooterViewEntity : RaycastViewEntity
	{
		public ShooterComponent Component { get; private set; }

		public ShooterViewEntity(IRaycastMap map, IRaycastCamera camera, Point resolution)
			: base(map, camera, resolution)
		{ }

		protected override RaycastComponent CreateComponent(IRaycastMap map, Scene scene, IRaycastCamera camera, Point resolution)
		{
			return Component = new ShooterComponent(map, scene, camera, resolution);
		}
	}
}
