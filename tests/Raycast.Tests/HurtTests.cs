/*
 * Checks how damage and death show to the player, using pixels of the window and the numeric
 * labels. It then checks that Space after death restarts everything, and that explosion sounds
 * take pan and volume from where they are relative to the player. Red at window pixel (350, 60) is
 * compared against the plain sky colour to detect the hurt tint. The restart test takes state from
 * the old scene first (music, pooled smoke, a kill) and checks that none of it carries into the
 * new one.
 */
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using MonoGame.FourEngine.Components;
using MonoGame.FourEngine.Entities;
using Raycast.Win32;
using Raycast.Win32.Entities;
using Xunit;
using static Raycast.Tests.TestGame;

namespace Raycast.Tests
{
    public class HurtTests
    {
        /// <summary>
        /// This is the untinted sky at window pixel (350, 60), as StartTests asserts. The tint
        /// checks look for red well above it.
        /// </summary>
        private static readonly Color Sky = new Color(0x50, 0x80, 0xc0);

        [Fact]
        public void DamageFlashesRedAndLowersTheHealthLabelAndAtZeroEnemiesIdleAndTheTintStays()
        {
            Run(() =>
            {
                var scene = Restart();
                var skull = new Skull { Position = new Vector2(6.5f, 1.5f) };
                scene.AddEntity(skull);

                scene.Player.Hurt(50);
                Hold(1);
                // After one frame, the first NumericLabel in the window scene shows VisibleHealth
                // as its text.
                Assert.Equal(25, scene.Player.VisibleHealth);
                Assert.Equal("25", TestGame.Scene.Entities.OfType<NumericLabel>().First().Text);
                var flash = Pixel(350, 60);
                // Red more than 40 above the sky's 0x50 marks the flash.
                Assert.True(flash.R > Sky.R + 40);
                Hold(30);
                // Thirty frames, or one second, later the red has dropped below its flash value.
                Assert.True(Pixel(350, 60).R < flash.R);

                scene.Player.Hurt(60);
                // Sixty damage exceeds the 50 left, and health stops at 0 rather than going
                // negative.
                Assert.Equal(0, scene.Player.Health);
                Hold(60);
                // After two seconds with the player dead, the skull stands Idle and the red tint
                // has not faded.
                Assert.Equal(Enemy.EnemyState.Idle, skull.State);
                Assert.True(Pixel(350, 60).R > Sky.R + 40);
            });
        }

        [Fact]
        public void SpaceAfterDyingRestartsWithANewSceneFullHealthNoKillsAndOnlyTheNewMusic()
        {
            Run(() =>
            {
                var scene = Restart();
                var music = scene.Entities.OfType<MusicEntity>().Single();
                // This smoke is taken from the pool before the restart. The restart must rebuild
                // the pool so that none of the next 200 Gets returns it.
                var smoke = RecyclePool<Smoke>.Get();
                // One kill before dying gives the restart a non-zero kill count to reset.
                MessageCenter.TriggerEnemyDead();
                scene.Player.Hurt(100);

                // Space with no previous keys is a fresh press. With the player dead, it restarts
                // the game.
                Frame(Input(new[] { Keys.Space }));

                var restarted = Rendered;
                Assert.NotSame(scene, restarted);
                Assert.Equal(100, restarted.Player.Health);
                Assert.Equal(0, restarted.KillCount);
                Assert.Equal(SoundState.Stopped, music.State);
                Assert.Equal(SoundState.Playing, restarted.Entities.OfType<MusicEntity>().Single().State);
                Assert.DoesNotContain(smoke, Enumerable.Range(0, 200).Select(x => RecyclePool<Smoke>.Get()));

                var labels = TestGame.Scene.Entities.OfType<NumericLabel>().ToArray();
                // The two labels read health then kill count, both reset.
                Assert.Equal(new[] { "100", "0" }, labels.Select(x => x.Text));
            });
        }

        [Fact]
        public void TheMusicLoopsAndSoundsArePannedAndFadedByWhereTheyAreFromThePlayer()
        {
            Run(() =>
            {
                var scene = Restart();
                // Waits 700 ms of real time, not frames. The music must still be playing
                // afterwards.
                Thread.Sleep(700);
                Assert.Equal(SoundState.Playing, scene.Entities.OfType<MusicEntity>().Single().State);

                // The player stands at (3.5, 7.5) facing +X, so +Y is on its left.
                var sounds = new[] { new Vector2(4.5f, 8.5f), new Vector2(2.5f, 7.5f), new Vector2(14.5f, 1.5f) }.Select(x =>
                {
                    // Each explosion comes from the pool, is placed and added, and carries exactly
                    // one SfxComponent. The component is read after the next frame sets pan and
                    // volume.
                    var explosion = RecyclePool<Explosion>.Get();
                    explosion.Position = x;
                    scene.AddEntity(explosion);
                    return explosion.Components.OfType<SfxComponent>().Single();
                }).ToArray();
                Hold(1);

                // Sound 0 is one tile ahead and one to the left, 45° off the facing: pan is
                // -0.707, with left negative. Its volume is 1 - 2/150, where 2 matches the sum of
                // its x and y offsets.
                Assert.Equal(-0.707f, sounds[0].Pan, 3);
                Assert.Equal(1 - 2f / 150, sounds[0].Volume, 3);
                // Sound 1 is one tile straight behind: an offset sum of 1, with a further factor
                // of 0.75 on its volume.
                Assert.Equal((1 - 1f / 150) * 0.75f, sounds[1].Volume, 3);
                // The far sound at (14.5, 1.5) lies on the -Y side, so it pans right, and it plays
                // at 0.08.
                Assert.True(sounds[2].Pan > 0);
                Assert.Equal(0.08f, sounds[2].Volume, 3);
            });
        }
    }
}
