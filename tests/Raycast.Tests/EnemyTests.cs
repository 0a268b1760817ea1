/*
 * Exercises enemies through the shared TestGame loop. Spawners with a spawn chance of 1 each send
 * out one enemy. A skull follows the path and bites. A fatty fires two projectiles that cost
 * health in steps of 8. Three hits move a skull through Hurt to Death and a single kill. Apart
 * from the spawner test, the scene is restarted with spawning off, so only the enemy added by hand
 * acts.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Raycast.Win32;
using Raycast.Win32.Entities;
using Xunit;
using static Raycast.Tests.TestGame;

namespace Raycast.Tests
{
    public class EnemyTests
    {
        [Fact]
        public void SpawnersStartTheirAnimationAndSendASkullOrAFatty()
        {
            Run(() =>
            {
                // A spawn chance of 1 makes each spawner send an enemy at its first chance. The
                // demo map has two spawners, hence the two enemies.
                var scene = Restart(spawnChance: 1);
                var spawners = scene.Entities.OfType<Spawner>().ToArray();

                Hold(2);

                // After two frames, no spawner is still on frame column 5.
                Assert.All(spawners, x => Assert.NotEqual(5, x.Frame.X));
                var enemies = scene.Entities.OfType<Enemy>().ToArray();
                Assert.Equal(2, enemies.Length);
                Assert.All(enemies, x => Assert.True(x is Skull || x is Fatty));
                // Each enemy must lie within one tile of some spawner, which ties it to where it
                // came from.
                Assert.All(enemies, x => Assert.Contains(spawners, y => Vector2.Distance(x.Position, y.Position) < 1));
            });
        }

        [Fact]
        public void ASkullChasesThePlayerAlongThePathThenRushesAndBites()
        {
            Run(() =>
            {
                var scene = Restart();
                // The skull starts at (6.5, 1.5), well away from the player at (3.5, 7.5), so it
                // has to travel the path first.
                var skull = new Skull { Position = new Vector2(6.5f, 1.5f) };
                scene.AddEntity(skull);

                // The loop ends at the first change in health or after 300 frames, which is 10 s
                // at 30 updates a second.
                for (int i = 0; i < 300 && scene.Player.Health == 100; i++)
                {
                    Hold(1);
                }

                // One bite costs exactly 3 health, taking it from 100 to 97.
                Assert.Equal(97, scene.Player.Health);
                Assert.True(Vector2.Distance(skull.Position, scene.Player.Position) < 2);
            });
        }

        [Fact]
        public void AFattyShootsTwoProjectilesThatHurtThePlayerWhenTheyExplodeNearIt()
        {
            Run(() =>
            {
                var scene = Restart();
                var fatty = new Fatty { Position = new Vector2(8.5f, 7.5f) };
                scene.AddEntity(fatty);

                // Waits up to 60 frames, about 2 s, for the fatty to reach Shoot.
                for (int i = 0; i < 60 && fatty.State != Enemy.EnemyState.Shoot; i++)
                {
                    Hold(1);
                }

                // The shots leave 600 ms into the Shoot state.
                Hold(19);
                // Nineteen frames of 1/30 s come to about 633 ms, just past the shot time, so both
                // projectiles exist here.
                Assert.Equal(2, scene.Entities.OfType<EnemyProjectile>().Count());

                Hold(20);
                Assert.Empty(scene.Entities.OfType<EnemyProjectile>());
                // Each hit costs 8, so the loss must be a multiple of 8. At least one projectile
                // must have landed.
                Assert.Equal(0, (100 - scene.Player.Health) % 8);
                Assert.True(scene.Player.Health <= 92);
            });
        }

        [Fact]
        public void RocketDamageHurtsThenKillsOnceCountingOneKillAndADeadSkullGoes()
        {
            Run(() =>
            {
                var scene = Restart();
                var skull = new Skull { Position = new Vector2(6.5f, 7.5f) };
                scene.AddEntity(skull);

                // A 10-point hit along +X puts the skull in Hurt. One frame later it has been
                // pushed past x 6.5.
                skull.Hurt(10, Vector2.UnitX, 0.5f);
                Assert.Equal(Enemy.EnemyState.Hurt, skull.State);
                Hold(1);
                Assert.True(skull.Position.X > 6.5f);

                // Two more 10-point hits bring health to exactly 0, put the skull in Death and add
                // one to the scene's kill count.
                skull.Hurt(10, Vector2.UnitX, 0.5f);
                skull.Hurt(10, Vector2.UnitX, 0.5f);
                Assert.Equal(Enemy.EnemyState.Death, skull.State);
                Assert.Equal(0, skull.Health);
                Assert.Equal(1, scene.KillCount);

                // Sixteen frames let the dead skull leave the scene.
                Hold(16);
                Assert.DoesNotContain(skull, scene.Entities);
            });
        }
    }
}
