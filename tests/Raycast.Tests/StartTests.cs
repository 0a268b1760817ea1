/*
 * Checks the game as it starts and its app configuration. It checks the frame rate, the window
 * size, the demo scene's player, map and entities, and fixed window pixels for sky and other
 * colours. The config test rewrites the test host's config file, refreshes the appSettings section
 * so the next read sees the change, and applies it. In finally, it restores the shipped file and
 * refreshes again so later tests read the original values.
 */
using System;
using ConfigurationManager = System.Configuration.ConfigurationManager;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using MonoGame.FourEngine;
using MonoGame.FourEngine.Entities;
using Raycast.Win32;
using Raycast.Win32.Entities;
using Xunit;
using static Raycast.Tests.TestGame;

namespace Raycast.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheWindowShowsTheDemoMapWithTheSkyWallsGunAndFullHealth()
        {
            Run(() =>
            {
                // Thirty frames a second matches the 1/30 s tick that TestGame gives each update.
                Assert.Equal(30, FourEngineGame.Current.TargetFps);
                Assert.Equal(new Point(700, 500), FourEngineGame.Current.Resolution);

                var scene = Restart();
                Hold(1);

                Assert.Equal(new Vector2(3.5f, 7.5f), scene.Player.Position);
                Assert.Equal(100, scene.Player.Health);
                Assert.Equal(0, scene.KillCount);
                Assert.NotNull(scene.Map.Floor);
                Assert.Equal(2, scene.Map.Layers.Count);
                Assert.Single(scene.Entities.OfType<PlayerGun>());
                Assert.Single(scene.Entities.OfType<MusicEntity>());
                Assert.Equal(2, scene.Entities.OfType<Spawner>().Count());
                Assert.Single(scene.Entities.OfType<Door>());
                // This sky colour at (350, 60) is the reference that HurtTests compares tints
                // against.
                Assert.Equal(new Color(0x50, 0x80, 0xc0), Pixel(350, 60));
                Assert.Equal(new Color(0x8c, 0x8c, 0x8c), Pixel(620, 250));
                Assert.Equal(new Color(0x30, 0x50, 0xa0), Pixel(530, 250));
                Assert.Equal(new Color(0x40, 0x40, 0x40), Pixel(350, 450));
            });
        }

        [Fact]
        public void AppConfigIsAppliedAndAValueThatDoesNotParseKeepsTheDefault()
        {
            // The config file sits beside the test host and is named after testhost.dll.
            var path = Path.Combine(AppContext.BaseDirectory, "testhost.dll.config");
            var shipped = File.ReadAllText(path);

            try
            {
                // Setting "0.25" in place of "0.003" should change one setting; "fast" in place of
                // "2" cannot parse as a number.
                File.WriteAllText(path, shipped.Replace("\"0.003\"", "\"0.25\"").Replace("\"2\"", "\"fast\""));
                // Without a refresh, ConfigurationManager would keep the cached appSettings and
                // not see the rewritten file.
                ConfigurationManager.RefreshSection("appSettings");

                // Apply runs on the game thread, against the running game.
                Run(() => Configuration.Apply(FourEngineGame.Current));

                Assert.Equal(0.25f, Configuration.SpawnChance);
                // The unparsable "fast" leaves MouseSensitivity at 2, and AutoAimAmount, which was
                // not touched, stays at 0.1.
                Assert.Equal(2f, Configuration.MouseSensitivity);
                Assert.Equal(0.1f, Configuration.AutoAimAmount);
            }
            finally
            {
                File.WriteAllText(path, shipped);
                ConfigurationManager.RefreshSection("appSettings");
            }
        }
    }
}
