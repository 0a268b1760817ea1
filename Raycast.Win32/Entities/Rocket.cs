/*
 * Moves a pooled rocket along its direction on each update while easing its speed toward MinSpeed.
 * It explodes on contact with a live enemy, or when the path to its next position reaches a
 * blocked map cell. Exploding damages live enemies and the player within range, spawns an
 * explosion and removes the rocket from the scene. Rockets are taken from RecyclePool, and Recycle
 * sets the starting speed.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using MonoGame.FourEngine;
using MonoGame.FourEngine.Components;
using MonoGame.FourEngine.Extensions;
using MonoGame.FourEngine.Interfaces;
using MonoGame.FourEngine.Raycast;
using MonoGame.FourEngine.Resources;
using Raycast.Win32.Scenes;
using Raycast.Win32.Services;

namespace Raycast.Win32.Entities
{
	public class Rocket : RaycastObject, IHaveSizeAndPosition, IHaveReadOnlySizeAndPosition, IRecyclable
	{
		public const float Radius = 0.12f;
		public const float HurtRadius = 0.4f;
		public const float MinSpeed = 0.4f;
		/// <summary>
		/// Corners of the rocket's square collision box; each one is tested at the new position.
		/// </summary>
		private readonly Vector2 Corner1 = new Vector2(-Radius, -Radius);
		private readonly Vector2 Corner2 = new Vector2(Radius, -Radius);
		private readonly Vector2 Corner3 = new Vector2(-Radius, Radius);
		private readonly Vector2 Corner4 = new Vector2(Radius, Radius);
		public static readonly Point Size = new Point(15);
		/// <summary>
		/// Shared by all rockets; used only for the smoke-trail chance.
		/// </summary>
		private static readonly System.Random Random = new System.Random(System.DateTime.UtcNow.Millisecond);

		private Vector2 _direction;
		private float _speed;
		private RenderedScene _scene;
		protected IPathfindingService Pathfinding => MonoGame.FourEngine.ServiceLocator.LazyResolver<IPathfindingService>.Resolve();

		public Vector2 Direction
        {
			get { return _direction; }
			set { _direction = value; }
        }

		protected override SpriteDefinition SpriteDefinition => new SpriteDefinition
		{	
			FileName = Resources.Sprites.Rocket,
			Size = Size
		};

		public Rocket()
		{
			VerticalPosition = 0.45f;
			Components.Add(new ActionComponent(OnUpdate));
		}

		public void Recycle()
        {
			// Starting speed. OnUpdate eases it a quarter of the way to 0.4 on each update: 0.8,
			// 0.7, 0.625, and so on.
			_speed = 0.8f;
		}

		private void OnUpdate(UpdateEventArgs args)
		{
			if (_scene == null)
			{
				return;
			}

			_speed = ((_speed * 3 + MinSpeed) / 4);

			bool hurt = false;
			// Any live enemy within the two radii triggers an explosion. The loop stops at the
			// first hit, and the damage itself is dealt in Explode.
			foreach (var enemy in _scene.Entities.Filter<Enemy>().Where((x) => x.State != Enemy.EnemyState.Death))
			{
				if (System.Math.Abs((this.Position - enemy.Position).Length()) < Radius + enemy.Radius)
				{
					if (!hurt)
                    {
						hurt = true;

						break;
					}
				}
			}

			if (hurt)
            {
				Explode();

				return;
			}

			// Now recursion
			bool CheckWalls(Vector2 from, Vector2 to, int depthLeft)
			{
				// When from and to lie in different cells, the half nearer from is checked first,
				// then the cell at to. With depth 3, a move that crosses cells tests the cells at
				// 1/4, 1/2 and the end of the segment, and depth 0 passes without a test.
				if (depthLeft == 0)
				{
					return true;
				}

				Point fromP = from.ToPoint();
				Point toP = to.ToPoint();
				
				Point delta = toP - fromP;

				if (System.Math.Abs(delta.X) + System.Math.Abs(delta.Y) >= 1)
				{
					var middle = (from + to) / 2;

					if (!CheckWalls(from, middle, depthLeft - 1))
					{
						return false;
					}
				}

				return Pathfinding.CanPassThrough(toP);
			}

			// Now let's calculate where's the new position
			Vector2 newPosition = Position + Direction * _speed;
			
			// All four corners must clear, so a rocket grazing a wall still explodes.
			if (CheckWalls(Position, newPosition + Corner1, 3) && CheckWalls(Position, newPosition + Corner2, 3) && CheckWalls(Position, newPosition + Corner3, 3) && CheckWalls(Position, newPosition + Corner4, 3))
			{
				Position = newPosition;
				
				// Leave a smoke trail now and then
				if (Random.NextDouble() > 0.7)
				{
					// Reached on roughly 30% of successful moves.
					Smoke smoke = RecyclePool<Smoke>.Get();
					smoke.Position = Position;

					_scene.AddEntity(smoke);
				}
			}
			else
			{
				Explode();
			}
		}

		/// <summary>
		/// Each damaged enemy gets four blood splashes at the rocket's position and height. It is
		/// then hit for 10 with the rocket's direction and current speed.
		/// </summary>
		private void Hurt(Enemy enemy)
		{
			for (int i = 0; i < 4; ++i)
			{
				BloodSplash blood = RecyclePool<BloodSplash>.Get();
				blood.Position = Position;
				blood.VerticalPosition = VerticalPosition;
				
				_scene.AddEntity(blood);
			}
			
			enemy.Hurt(10, Direction, _speed);
		}

		private void Hurt(Player player)
		{
			player.Hurt(6);
		}

		private void Explode()
		{
			foreach (var enemy in _scene.Entities.Filter<Enemy>().Where((x) => x.State != Enemy.EnemyState.Death))
			{
				if (System.Math.Abs((this.Position - enemy.Position).Length()) < HurtRadius + enemy.Radius)
				{
					Hurt(enemy);
				}
			}

			// The player has a fixed blast radius of 0.8 and takes 6 damage, so a rocket fired at
			// close range hurts its shooter.
			if (_scene.Player != null)
			{
				if (System.Math.Abs((this.Position - _scene.Player.Position).Length()) < HurtRadius * 2)
                {
					Hurt(_scene.Player);
				}
			}

			Explosion explosion = RecyclePool<Explosion>.Get();
			explosion.Position = Position;
			_scene.AddEntity(explosion);

			_scene.RemoveEntity(this);
		}
		public override void OnAttach(Scene scene)
		{
			_scene = scene as RenderedScene;
		}

		public override void OnDetach(Scene scene)
		{
			_scene = null;
		}

		/// <summary>
		/// Position truncates to whole cells on read. Width and Height are stored separately and
		/// are not tied to Size.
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
