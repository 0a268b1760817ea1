/*
 * Acts as the raycast camera and the player. Each update it picks an auto-aim target, then reads
 * keyboard, gamepad and mouse input to move, turn, fire and open doors. Auto-aim is spread over
 * several calls: InitAutoAim sets a screen band, OnPossibleAutoAimPretendent collects enemies seen
 * in that band, AutoAim picks the nearest one, and ResetAutoAim empties the set. Movement is
 * checked against the pathfinding service one axis at a time. Direction and Plane are always
 * rotated together. Firing and damage are reported through MessageCenter rather than handled here.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.FourEngine;
using MonoGame.FourEngine.Components;
using MonoGame.FourEngine.Extensions;
using MonoGame.FourEngine.Interfaces;
using MonoGame.FourEngine.Raycast;
using MonoGame.FourEngine.Services;
using Raycast.Win32.Scenes;
using Raycast.Win32.Services;

namespace Raycast.Win32.Entities
{
	public class Player : Entity, IRaycastCamera, IHaveSizeAndPosition, IHaveReadOnlySizeAndPosition
	{
		/// <summary>
		/// The nearest collected enemy, or null when the candidate set is empty. AutoAim reassigns
		/// it on every update while a scene is attached.
		/// </summary>
		public IRaycastObject AimedAt { get; private set; }

		/// <summary>
		/// Holds the enemies that passed the visibility test in OnPossibleAutoAimPretendent. The
		/// set blocks duplicates and is only emptied by ResetAutoAim.
		/// </summary>
		private readonly HashSet<Enemy> _autoAimPretendents = new HashSet<Enemy>();

		/// <summary>
		/// Screen-column bounds of the auto-aim band, set by InitAutoAim. Both stay 0 until
		/// InitAutoAim is called.
		/// </summary>
		private int _autoAimLeft;
		private int _autoAimRight;
		/// <summary>
		/// Unit vector from the player toward AimedAt. It reads AimedAt without a check, so callers
		/// must first make sure it is non-null, as PlayerGun does.
		/// </summary>
		public Vector2 AutoAimDirection
		{
			get
			{
				Vector2 result = AimedAt.Position - Position;
				result.Normalize();

				return result;
			}
		}

		/// <summary>
		/// Centres the band on the screen. With a width of 800 and an AutoAimAmount of 0.1, left =
		/// 400 - 80 = 320 and right = 400 + 80 = 480.
		/// </summary>
		public void InitAutoAim(int width)
		{
			_autoAimLeft = (width / 2) - (int)(width * Configuration.AutoAimAmount);
			_autoAimRight = (width / 2) + (int)(width * Configuration.AutoAimAmount);
		}

		public void ResetAutoAim()
		{
			_autoAimPretendents.Clear();
		}

		/// <summary>
		/// Accepts an enemy only if it is alive, overlaps the band, and is taller than the drawn
		/// wall slice in at least one overlapped column.
		/// </summary>
		public void OnPossibleAutoAimPretendent(Enemy enemy, Rectangle destinationRect, RaycastWallLayer layer)
		{
			if (_autoAimPretendents.Contains(enemy))
			{
				return;
			}

			if (enemy.State == Enemy.EnemyState.Death)
			{
				return;
			}

			// Rejects sprites lying wholly to the left of the band; the next test does the same
			// for the right.
			if (destinationRect.Left < _autoAimLeft && destinationRect.Right < _autoAimLeft)
			{
				return;
			}

			if (destinationRect.Left > _autoAimRight && destinationRect.Right > _autoAimRight)
			{
				return;
			}

			// Clamp the sprite span to the auto-aim zone
			int left = System.Math.Max(destinationRect.Left, _autoAimLeft);
			int right = System.Math.Min(destinationRect.Right, _autoAimRight);

			bool canAutoAim = false;
			// Walks only the columns inside the band. If the clamped span is empty (left equals
			// right), the enemy is not added.
			for (int i = left; i < right; ++i)
			{
				// We're checking, whether sprite height is greater than wall height.
				if (layer.DestinationRect[i].Height < destinationRect.Height)
				{
					canAutoAim = true;
					break;
				}
			}

			if (canAutoAim)
			{
				_autoAimPretendents.Add(enemy);
			}
		}
		
		private void AutoAim(UpdateEventArgs args)
		{
			if (_scene == null)
			{
				return;
			}

			// Orders candidates by squared distance, so the nearest one wins. FirstOrDefault
			// yields null when nothing was collected.
			AimedAt = _autoAimPretendents.OrderBy((x) => System.Math.Abs((this.Position - x.Position).LengthSquared())).FirstOrDefault();
		}
		public Vector2 CurrentSpeed
		{
			get;
			private set;
		}

		public float RotationSpeed
		{
			get;
			private set;
		}

		public float RotationSpeedLimit
		{
			get;
			private set;
		}

		/// <summary>
		/// Setting the orientation replaces Direction and Plane with the helper's vectors, then
		/// mirrors Direction's X. Plane is left as the helper returned it.
		/// </summary>
		public Orientation Orientation
		{
			get
			{
				return _orientation;
			}

			set
			{
				_orientation = value;

				Direction = GeographyHelper.GetDirection(this.Orientation);
				Plane = GeographyHelper.GetPlane(this.Orientation);

				_direction.X *= -1;
			}
		}

		public Vector2 Position
		{
			get
			{
				return _position;
			}

			set
			{
				_position = value;
			}
		}

		public Vector2 Direction
		{
			get
			{
				return _direction;
			}

			set
			{
				_direction = value;
			}
		}

		public Vector2 Plane
		{
			get
			{
				return _plane;
			}

			set
			{
				_plane = value;
			}
		}

		/// <summary>
		/// Health also drives VisibleHealth, which follows a squared curve. For example, 50 shows
		/// as 25, and 5 would truncate to 0 but is raised to 1, so a living player never shows
		/// zero.
		/// </summary>
		public int Health
		{
			get
			{
				return _health;
			}

			protected set
			{
				_health = value;

				VisibleHealth = (int)(System.Math.Pow(Health / 100d, 2d) * 100d);

				if (Health > 0 && VisibleHealth == 0)
				{
					VisibleHealth = 1;
				}
			}
		}

		public int VisibleHealth
		{
			get;
			private set;
		}

		/// <summary>
		/// These are per-update amounts: MaxMoveSpeed is in map cells and the rotation values are
		/// in radians. StrafeCompensation serves three roles: the diagonal-input threshold, the
		/// diagonal speed factor, and the volume factor for sounds behind the player. Radius is the
		/// collision half-size used by Move.
		/// </summary>
		public const bool MouseLookEnabled = true;
		public const float MaxMoveSpeed = 0.24f;
		public const float MaxRotationSpeed = 0.12f;
		public const float StrafeCompensation = 0.75f;
		public const float RotationSpeedDelta = 0.008f;
		public const float Radius = 0.4f;

		private Orientation _orientation;
		private Vector2 _position;
		private Vector2 _direction;
		private Vector2 _plane;
		
		private int _health;
		private RenderedScene _scene;

		private IPathfindingService Pathfinding => MonoGame.FourEngine.ServiceLocator.LazyResolver<IPathfindingService>.Resolve();

		/// <summary>
		/// Centres the mouse at start, so the first mouse-look reading in Control is measured from
		/// the middle of the screen.
		/// </summary>
		public Player()
		{
			Components.Add(new ActionComponent(AutoAim));
			Components.Add(new ActionComponent(Control));

			Health = 100;

			Point shift = (Configuration.Size.ToVector2() / 2).ToPoint();
			Mouse.SetPosition(shift.X, shift.Y);
		}

		private void Control(UpdateEventArgs args)
		{
			if (_scene == null)
			{
				return;
			}

			var keyboard = args.Keyboard.State;
			var gamePad = args.GamePad;

			// A dead player only listens for restart input; movement, turning and firing stop.
			if (Health <= 0)
			{
				if (keyboard[Keys.Space].HasClicked || keyboard[Keys.Enter].HasClicked || gamePad.State[Buttons.Start].HasClicked || gamePad.State[Buttons.Back].HasClicked || gamePad.State[Buttons.A].HasClicked)
				{
					MessageCenter.TriggerRestartCommand(null, null);
				}

				return;
			}

			// Inputs are layered. The keyboard comes first, the gamepad fills any input the
			// keyboard left at zero, and the mouse turns the view only if nothing else did.
			float rotationDirection = 0;
			float forwardDirection = 0;
			float strafe = 0;

			if (keyboard[Keys.Left].IsPressed)
			{
				rotationDirection += 1.0f;
			}

			if (keyboard[Keys.Right].IsPressed)
			{
				rotationDirection -= 1.0f;
			}

			if (keyboard[Keys.Up].IsPressed || keyboard[Keys.W].IsPressed)
			{
				forwardDirection += 1.0f;
			}
			
			if (keyboard[Keys.Down].IsPressed || keyboard[Keys.S].IsPressed)
			{
				forwardDirection -= 1.0f;
			}

			if (keyboard[Keys.A].IsPressed)
			{
				strafe -= 1.0f;
			}

			if (keyboard[Keys.D].IsPressed)
			{
				strafe += 1.0f;
			}

			bool shoot = keyboard[Keys.Space].IsPressed;
			bool open = keyboard[Keys.E].HasClicked || keyboard[Keys.F].HasClicked;

			RotationSpeedLimit = MaxRotationSpeed;
			bool useRawRotation = false;

			// A partial right-stick tilt lowers the turn limit in proportion; for example, a tilt
			// of 0.5 caps RotationSpeed at 0.06.
			if (rotationDirection == 0f)
			{
				rotationDirection = -args.GamePad.RightStick.X;

				if (rotationDirection != 0f)
				{
					RotationSpeedLimit *= System.Math.Abs(rotationDirection);
				}
			}

			if (forwardDirection == 0f && strafe == 0f)
			{
				forwardDirection = gamePad.LeftStick.Y;
				strafe = gamePad.LeftStick.X;
			}

			if (!shoot)
			{
				shoot = gamePad.State[Buttons.RightTrigger].IsPressed;
			}

			if (!open)
			{
				open = gamePad.State[Buttons.A].HasClicked || gamePad.State[Buttons.X].HasClicked;
			}

			// Mouse-look takes the cursor's offset from the screen centre, divides it by 1.5,
			// scales it by MouseSensitivity and hands it to RotateRaw. Re-centering every frame
			// makes each reading a per-frame delta.
			if (rotationDirection == 0f)
			{
				Point shift = (Configuration.Size.ToVector2() / 2).ToPoint();

				float rotation = ((shift.X - Mouse.GetState().X) / 1.5f);
				if (rotation != 0)
				{
					rotationDirection = rotation * Configuration.MouseSensitivity;

					useRawRotation = true;
				}

				RotationSpeedLimit = MaxRotationSpeed;
				// Re-center the mouse cursor
				Mouse.SetPosition(shift.X, shift.Y);
			}

			if (!shoot)
			{
				shoot = args.Pointer.IsPrimaryPressed;
			}

			float moveSpeed = MaxMoveSpeed;

			// Only true diagonal input is slowed. Keyboard W+D gives 1 and 1, so each axis moves
			// 0.24 × 0.75 = 0.18.
			if (System.Math.Abs(forwardDirection) > StrafeCompensation && System.Math.Abs(strafe) > StrafeCompensation)
			{
				moveSpeed *= StrafeCompensation;
			}

			Move(forwardDirection * moveSpeed, strafe * moveSpeed);

			if (useRawRotation)
            {
				RotateRaw(rotationDirection * RotationSpeedDelta);
            }
			else
            {
				Rotate(rotationDirection * RotationSpeedDelta);
            }

			if (shoot)
			{
				Shoot();
			}

			if (open)
			{
				Use();
			}
		}

		/// <summary>
		/// x is the forward amount along Direction and y is the strafe amount along (Direction.Y,
		/// -Direction.X). Facing (1,0), Move(0.24, 0) gives (0.24, 0) and Move(0, 0.24) gives (0,
		/// -0.24).
		/// </summary>
		private void Move(float x, float y)
		{
			Vector2 moveVector = new Vector2(Direction.X * x + Direction.Y * y, Direction.Y * x - Direction.X * y);

			// This is the leading edge of the player's square on each axis. Each axis is probed at
			// both corners of that edge and applied separately, so a blocked axis is dropped while
			// the other still moves, letting the player slide along walls.
			Vector2 corner = new Vector2(moveVector.X > 0 ? Radius : -Radius,
				moveVector.Y > 0 ? Radius : -Radius);

			var currentPosition = Position;

			if (CheckMove(Position.X + moveVector.X + corner.X, Position.Y + Radius) && CheckMove(Position.X + moveVector.X + corner.X, Position.Y - Radius))
			{
				_position.X += moveVector.X;
			}

			if (CheckMove(Position.X + Radius, Position.Y + moveVector.Y + corner.Y) && CheckMove(Position.X - Radius, Position.Y + moveVector.Y + corner.Y))
			{
				_position.Y += moveVector.Y;
			}

			// CurrentSpeed is the displacement actually made, turned back into the player's frame:
			// X is the strafe part and Y is the negated forward part. Facing (1,0), a full forward
			// step gives (0, -0.24), and a fully blocked move gives zero. PlayerGun reads this for
			// gun sway.
			moveVector = _position - currentPosition;

			CurrentSpeed = new Vector2(Direction.Y * moveVector.X - Direction.X * moveVector.Y,
				-(Direction.X * moveVector.X + Direction.Y * moveVector.Y));

			// Tests the map cell the point falls in, since ToPoint truncates the coordinates to
			// whole numbers.
			bool CheckMove(float moveX, float moveY)
			{
				Vector2 probe = new Vector2(moveX, moveY);

				return Pathfinding.CanPassThrough(probe.ToPoint());
			}
		}

		/// <summary>
		/// Turning has inertia. With no input, RotationSpeed decays by 20% and the view does not
		/// turn that call. Input adds the angle while the speed is under the limit, and reversing
		/// direction drops the speed to zero first. The limit is checked before adding, so the
		/// speed can end up to one step past it.
		/// </summary>
		public void Rotate(float angle)
		{
			if (angle == 0)
			{
				RotationSpeed *= 0.8f;

				return;
			}

			if (angle > 0 && RotationSpeed < RotationSpeedLimit)
			{
				RotationSpeed += angle;

				if (RotationSpeed < 0)
				{
					RotationSpeed = 0;
				}
			}
			else if (angle < 0 && RotationSpeed > -RotationSpeedLimit)
			{
				RotationSpeed += angle;

				if (RotationSpeed > 0)
				{
					RotationSpeed = 0;
				}
			}
			
			// Rotates both vectors by RotationSpeed. The old X values are kept because X is
			// overwritten before Y is computed. Plane is turned by the same amount so it keeps its
			// angle to Direction.
			Vector2 oldDirection = Direction;
			Vector2 oldPlane = Plane;

			_direction.X = (float)(Direction.X * System.Math.Cos(RotationSpeed) - _direction.Y * System.Math.Sin(RotationSpeed));
			_direction.Y = (float)(oldDirection.X * System.Math.Sin(RotationSpeed) + _direction.Y * System.Math.Cos(RotationSpeed));

			_plane.X = (float)(Plane.X * System.Math.Cos(RotationSpeed) - Plane.Y * System.Math.Sin(RotationSpeed));
			_plane.Y = (float)(oldPlane.X * System.Math.Sin(RotationSpeed) + Plane.Y * System.Math.Cos(RotationSpeed));
		}

		/// <summary>
		/// Maps the mouse angle onto -1..1 for RotationSpeed: values past ±MouseSensitivity become
		/// ±1, and values under 0.02 in size return without turning. It then clamps RotationSpeed
		/// to the limit, but turns the view by the raw angle itself, so mouse turns have no
		/// inertia.
		/// </summary>
		public void RotateRaw(float angle)
        {
			float rotation = angle > Configuration.MouseSensitivity ? 1 : angle < -Configuration.MouseSensitivity ? -1 : (System.Math.Abs(angle) < 0.02f ? 0 : angle / Configuration.MouseSensitivity);

			if (rotation == 0)
			{
				RotationSpeed *= 0.8f;

				return;
			}

			if (rotation > 0 && RotationSpeed < RotationSpeedLimit)
			{
				RotationSpeed += rotation;

				if (RotationSpeed < 0)
				{
					RotationSpeed = 0;
				}
			}
			else if (rotation < 0 && RotationSpeed > -RotationSpeedLimit)
			{
				RotationSpeed += rotation;

				if (RotationSpeed > 0)
				{
					RotationSpeed = 0;
				}
			}

			if (RotationSpeed > RotationSpeedLimit)
            {
				RotationSpeed = RotationSpeedLimit;
            }

			if (RotationSpeed < -RotationSpeedLimit)
            {
				RotationSpeed = -RotationSpeedLimit;
            }

			Vector2 oldDirection = Direction;
			Vector2 oldPlane = Plane;

			_direction.X = (float)(Direction.X * System.Math.Cos(angle) - _direction.Y * System.Math.Sin(angle));
			_direction.Y = (float)(oldDirection.X * System.Math.Sin(angle) + _direction.Y * System.Math.Cos(angle));

			_plane.X = (float)(Plane.X * System.Math.Cos(angle) - Plane.Y * System.Math.Sin(angle));
			_plane.Y = (float)(oldPlane.X * System.Math.Sin(angle) + Plane.Y * System.Math.Cos(angle));
		}

		private void Shoot()
		{
			MessageCenter.TriggerPlayerShoot(this, null);
		}

		private void Use()
		{
			// Opens the first door whose squared distance is at most 2, which means within about
			// 1.41 map cells.
			var door = _scene.Entities.Filter<Door>().Where((x) => System.Math.Abs((this.Position - x.Position).LengthSquared()) <= 2).FirstOrDefault();

			door?.Open();
		}
		
		/// <summary>
		/// Volume is 1 - d²/150 with a floor of 0.08, so a source 5 cells away plays at 1 - 25/150
		/// ≈ 0.83. The offset is rotated by π/2 minus the heading so that the facing direction
		/// lands on +Y. After normalizing, X becomes the pan, and sources with Y &lt; 0 (behind the
		/// player) are scaled by StrafeCompensation.
		/// </summary>
		public void Update3dSoundEffect(SfxComponent sfx, Vector2 position)
		{
			double entityAngle = System.Math.Atan2(this.Direction.Y, this.Direction.X);

			// 2d -> 3d
			position -= Position;

			float volume = position.LengthSquared() / 150;
			volume = 1 - volume;

			if (volume < 0.08f)
			{
				volume = 0.08f;
			}

			var angle = MathHelper.PiOver2 - entityAngle;

			// Rotating
			position = new Vector2((float)(System.Math.Cos(angle) * position.X - System.Math.Sin(angle) * position.Y),
				(float)(System.Math.Sin(angle) * position.X + System.Math.Cos(angle) * position.Y));

			position.Normalize();

			if (position.Y < 0)
			{
				volume *= StrafeCompensation;
			}

			sfx.Volume = volume;
			sfx.Pan = position.X;
		}

		/// <summary>
		/// Health floors at 0. The message carries the damage while the player is alive, and 10 on
		/// the killing hit.
		/// </summary>
		public void Hurt(int damage)
		{
			int temp = (Health - damage);
			Health = temp > 0 ? temp : 0;
			
			MessageCenter.TriggerPlayerHurt(this, Health > 0 ? damage : 10);
		}

		/// <summary>
		/// _scene stays null when the scene is not a RenderedScene, and then Control and AutoAim do
		/// nothing.
		/// </summary>
		public override void OnAttach(Scene scene)
		{
			_scene = scene as RenderedScene;
		}

		public override void OnDetach(Scene scene)
		{
			_scene = null;
		}

		/// <summary>
		/// Position truncates to whole cells on read and is written back as whole cells. Width and
		/// Height are separately stored values.
		/// </summary>
		Point IHaveSizeAndPosition.Position
		{
			get { return Position.ToPoint(); }
			set { Position = value.ToVector2(); }
		}

		int IHaveSizeAndPosition.Width { get; set; }

		int IHaveSizeAndPosition.Height { get; set; }

		Point IHaveReadOnlySizeAndPosition.Position => ((IHaveSizeAndPosition)this).Position;

		int IHaveReadOnlySizeAndPosition.Width => ((IHaveSizeAndPosition)this).Width;

		int IHaveReadOnlySizeAndPosition.Height => ((IHaveSizeAndPosition)this).Height;
	}
}
