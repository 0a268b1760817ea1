/*
 * Draws the first-person gun and its muzzle flash, fires rockets when the player's shoot message
 * arrives, and animates recoil, reload and walking sway on each update. OnPlayerShoot and Update
 * share CanShoot and _msToShoot: a shot starts a 400 ms countdown, and Update counts it down and
 * picks flash frames from its progress.
 */
using Microsoft.Xna.Framework;
using MonoGame.FourEngine;
using MonoGame.FourEngine.Components;
using MonoGame.FourEngine.Resources;
using Raycast.Win32.Scenes;

namespace Raycast.Win32.Entities
{
	public class PlayerGun : Entity
	{
		private const int MaxShake = 20;
		private const float MaxRecoil = 100f;
		private const float MaxStrafeOffset = 300f;
		private const float ReloadTime = 400f;

		private readonly Point GunPosition = new Point(168, 360);
		private readonly Point GunFireOffset = new Point(28, -56);

		private SpriteComponent _gun;
		private SpriteComponent _fire;
		private Player _player;

		private Point _gunShake;
		private int _shakePosition;
		private bool _shakeDirection;

		private Vector2 _gunRecoil;

		public bool CanShoot
		{
			get;
			private set;
		}
		
		private double _msToShoot;

		private RenderedScene _scene;
		private SfxComponent _sfx;

		/// <summary>
		/// Sway scale from the player's current speed: 0 when standing still and 2 at the full
		/// MaxMoveSpeed of 0.24.
		/// </summary>
		private float ShakeIntensity => 2 * System.Math.Abs(_player.CurrentSpeed.Length()) / Player.MaxMoveSpeed;

		public PlayerGun(Player player)
		{
			_player = player;

			Components.Add(_gun = new SpriteComponent(new SpriteDefinition
			{
				FileName = Resources.Sprites.Gun,
				Size = new Point(456, 260)
			})
			{
				Layer = int.MaxValue,
				Position = GunPosition
			});

			Components.Add(_fire = new SpriteComponent(new SpriteDefinition
			{
				FileName = Resources.Sprites.GunFire,
				Size = new Point(400, 256)
			})
			{
				Layer = _gun.Layer - 1
			});

			Components.Add(new ActionComponent(Update));
			Components.Add(_sfx = new SfxComponent(Resources.Sfx.RocketShoot));

			// Subscribes to the static PlayerShoot event, which Player raises on every frame the
			// fire input is held. CanShoot turns this into one rocket per reload.
			MessageCenter.PlayerShoot += OnPlayerShoot;
		}

		private void OnPlayerShoot(object sender, System.EventArgs e)
		{
			if (!CanShoot || _scene == null)
			{
				return;
			}

			// The rocket flies toward the auto-aim target when there is one, but it always spawns
			// half a unit ahead along the view direction.
			Vector2 direction = (_player.AimedAt == null) ? _player.Direction : _player.AutoAimDirection;

			Rocket rocket = RecyclePool<Rocket>.Get();
			rocket.Position = _player.Position + _player.Direction / 2;
			rocket.Direction = direction;

			_scene.AddEntity(rocket);

			CanShoot = false;
			_gunRecoil = new Vector2(0, MaxRecoil);
			_msToShoot = ReloadTime;
			_sfx.Play();
		}

		private void Update(UpdateEventArgs args)
		{
			// CanShoot starts false with _msToShoot at 0, so the first update arms the gun.
			if (!CanShoot)
			{
				if (_msToShoot > args.DeltaTime.TotalMilliseconds)
				{
					_msToShoot -= args.DeltaTime.TotalMilliseconds;
				}
				else
				{
					CanShoot = true;
				}
			}

			// _shakePosition ping-pongs one step per update between -20 and 20.
			if (_shakeDirection)
			{
				_shakePosition++;

				if (_shakePosition == MaxShake)
				{
					_shakeDirection = !_shakeDirection;
				}
			}
			else
			{
				_shakePosition--;

				if (_shakePosition == -MaxShake)			
				{
					_shakeDirection = !_shakeDirection;
				}
			}

			// The vertical bob uses integer division, so it changes only every four steps.
			// Full-speed strafing shifts the gun sideways by 0.24 × 300 = 72 pixels.
			Vector2 shake = new Vector2(_shakePosition, -System.Math.Abs(_shakePosition / 4)) * ShakeIntensity;
			shake -= new Vector2(_player.CurrentSpeed.X * MaxStrafeOffset, 0);

			// Eases the gun offset a quarter of the way toward the target on each update.
			var delta = (_gunShake.ToVector2() * 3 + shake) / 4;
			_gunShake = delta.ToPoint();

			_gun.Position = GunPosition + _gunShake + _gunRecoil.ToPoint();
			_fire.Position = _gun.Position + GunFireOffset;

			if (CanShoot)
			{
				_fire.Color = Color.Transparent;
			}
			else
			{
				// With 300 ms left, progress is 0.25, which is still frame 0 because the tests are
				// strict, and alpha is 0.85. Alpha falls toward 0.1 as the reload ends.
				double progress = 1.0d - (_msToShoot / ReloadTime);

				int frame = 0;

				if (progress > 0.25)
                {
					frame = 1;
				}

				if (progress > 0.5)
				{
					frame = 2;
				}

				if (progress > 0.75)
				{
					frame = 3;
				}

				float alpha = (float)(1.0d - progress) + 0.1f;

				_fire.Color = Color.White * alpha;
				_fire.Frame = new Point(0, frame);
			}

			// Recoil decays geometrically over successive updates: 100, 80, 64 pixels.
			_gunRecoil *= 0.8f;
		}

		public override void OnAttach(Scene scene)
		{
			_scene = scene as RenderedScene;
		}

		public override void OnDetach(Scene scene)
		{
			_scene = null;
		}
	}
}
