/*
 * Fires the player's weapon through input frames. Space spawns a rocket along the player's
 * direction with sound, recoil and a flash. A held Space fires again only after the reload time.
 * Rockets explode on walls and hurt and knock back the enemies they hit. Auto-aim bends a shot
 * toward an enemy close to the line of fire. An explosion close to the player also hurts the
 * player.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using MonoGame.FourEngine.Components;
using Raycast.Win32;
using Raycast.Win32.Entities;
using Xunit;
using static Raycast.Tests.TestGame;

namespace Raycast.Tests
{
    public class ShootTests
    {
        [Fact]
        public void SpaceFiresARocketWithRecoilFlashAndSoundOnceReloadedAndItExplodesOnAWall()
        {
            Run(() =>
            {
                var scene = Restart();
                var gun = scene.Entities.OfType<PlayerGun>().Single();
                var sprites = gun.Components.OfType<SpriteComponent>().ToArray();
                Hold(1);
                // The gun's second sprite is transparent while idle; firing shows it.
                Assert.Equal(Color.Transparent, sprites[1].Color);

                Frame(Input(new[] { Keys.Space }));
                var rocket = scene.Entities.OfType<Rocket>().Single();
                Assert.Equal(scene.Player.Direction, rocket.Direction);
                Assert.Equal(SoundState.Playing, gun.Components.OfType<SfxComponent>().Single().State);
                // The first sprite drops below y 360 on firing.
                Assert.True(sprites[0].Position.Y > 360);
                Assert.NotEqual(Color.Transparent, sprites[1].Color);

                // 400 ms at 30 updates a second: twelve more updates before the gun has reloaded.
                Hold(12, Keys.Space);
                // After the 12 held frames only the first rocket exists. The 13th frame fires the
                // second, so a held key refires without a fresh press.
                Assert.Single(scene.Entities.OfType<Rocket>());
                Hold(1, Keys.Space);
                Assert.Equal(2, scene.Entities.OfType<Rocket>().Count());

                // Twenty frames carry the first rocket to the east border, where it becomes an
                // explosion past x 14 with smoke. The player far behind takes no damage.
                Hold(20);
                Assert.DoesNotContain(rocket, scene.Entities);
                Assert.Contains(scene.Entities.OfType<Explosion>(), x => x.Position.X > 14);
                Assert.NotEmpty(scene.Entities.OfType<Smoke>());
                Assert.Equal(100, scene.Player.Health);
            });
        }

        [Fact]
        public void ARocketHurtsAndKnocksBackAnEnemyItHits()
        {
            Run(() =>
            {
                var scene = Restart();
                var skull = new Skull { Position = new Vector2(6.5f, 7.5f) };
                scene.AddEntity(skull);

                Hold(1);
                Frame(Input(new[] { Keys.Space }));
                // The rocket reaches the skull three tiles ahead within five frames.
                Hold(5);

                // One rocket leaves the skull at 10 health and in Hurt. It leaves four blood
                // splashes and the rocket is gone.
                Assert.Equal(10, skull.Health);
                Assert.Equal(Enemy.EnemyState.Hurt, skull.State);
                Assert.Equal(4, scene.Entities.OfType<BloodSplash>().Count());
                Assert.Empty(scene.Entities.OfType<Rocket>());
            });
        }

        [Fact]
        public void AutoAimTurnsTheShotToTheEnemyInTheMiddleBand()
        {
            Run(() =>
            {
                var scene = Restart();
                // The skull stands 0.4 tiles to the side of the player's line at y 7.5.
                var skull = new Skull { Position = new Vector2(9.5f, 7.9f) };
                scene.AddEntity(skull);

                Hold(1);
                // The position is taken before the shot, which aims at where the skull stood on
                // that frame.
                var aimedAt = skull.Position;
                Frame(Input(new[] { Keys.Space }));

                var rocket = scene.Entities.OfType<Rocket>().Single();
                Assert.Equal(skull, scene.Player.AimedAt);
                // The rocket's direction equals the unit vector from player to skull exactly.
                Assert.Equal(Vector2.Normalize(aimedAt - scene.Player.Position), rocket.Direction);
            });
        }

        [Fact]
        public void AnExplosionNearThePlayerHurtsThePlayer()
        {
            Run(() =>
            {
                var scene = Restart();
                scene.Player.Position = new Vector2(1.5f, 7.5f);
                scene.Player.Orientation = Orientation.East;

                Hold(1);
                Frame(Input(new[] { Keys.Space }));
                Hold(1);

                // One frame after the shot, the player has lost exactly 6 health.
                Assert.Equal(94, scene.Player.Health);
            });
        }
    }
}
