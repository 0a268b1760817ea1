/*
 * Adds shooter behaviour to the raycast renderer. The constructor gives the map to the pathfinding
 * service and takes the camera as the player. During casting, each Enemy that is drawn is offered
 * to the player's auto-aim, with the first wall layer passed along. On update, the door cell in
 * OpeningDoor slides open by raising its texture offset. Once the offset reaches 1, the cell is
 * unblocked for pathfinding, cleared from the first map layer, and OpeningDoor is set back to
 * null.
 */
using Microsoft.Xna.Framework;
using MonoGame.FourEngine;
using MonoGame.FourEngine.Raycast;
using Raycast.Win32.Entities;
using Raycast.Win32.Services;

namespace Raycast.Win32.Components
{
	public class ShooterComponent : RaycastComponent
	{
		/// <summary>
		/// The texture offset gained per update. A door starting at offset 0 needs about ten
		/// updates to reach 1; float rounding may make it eleven.
		/// </summary>
		private const float DoorOpeningSpeed = 0.1f;
		public Player Player { get; }
		public Point? OpeningDoor { get; set; }

		private IPathfindingService Pathfinding => ServiceLocator.LazyResolver<IPathfindingService>.Resolve();

		public ShooterComponent(IRaycastMap map, Scene scene, IRaycastCamera camera, Point resolution)
			: base(map, scene, camera, resolution)
		{
			Pathfinding.Map = map;

			// A direct cast, so a camera that is not a Player throws InvalidCastException here.
			Player = (Player)camera;
			Player.InitAutoAim(resolution.X);
		}

		protected override void OnBeginCast()
		{
			// Clears the auto-aim state at the start of a cast, so candidates gathered in
			// OnCastedObject belong to the current cast.
			Player.ResetAutoAim();
		}

		protected override void OnCastedObject(IRaycastObject obj, Rectangle destinationRect, int i)
		{
			if (obj is Enemy item)
			{
				Player.OnPossibleAutoAimPretendent(item, destinationRect, WallLayers[0]);
			}
		}

		public override void OnUpdate(UpdateEventArgs args)
		{
			base.OnUpdate(args);

			if (OpeningDoor.HasValue)
			{
				if (TextureOffsets[OpeningDoor.Value.X, OpeningDoor.Value.Y] < 1)
				{
					TextureOffsets[OpeningDoor.Value.X, OpeningDoor.Value.Y] += DoorOpeningSpeed;
				}
				else
				{
					// Pathfinding is told before the map cell is cleared. The redraw below then
					// shows the cell without its wall.
					Pathfinding.Unblock(OpeningDoor.Value);
					Map.Layers[0].Data[OpeningDoor.Value.X, OpeningDoor.Value.Y] = 0;
					OpeningDoor = null;
				}
				// Runs on every update while a door is moving, including the last one that removes
				// it.
				ForceRedraw();
			}
		}
	}
}
