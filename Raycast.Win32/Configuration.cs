/*
 * Holds game-wide tuning values with defaults. When the engine calls Apply at startup, it
 * overrides three of them from the application settings and then fixes the frame rate and the
 * window resolution.
 */
using MonoGame.FourEngine;
using MonoGame.FourEngine.Resources;
using System.Configuration;
using Microsoft.Xna.Framework;

namespace Raycast.Win32
{
    public class Configuration
    {
        public static readonly Point Size = new Point(700, 500);

        public static float MouseSensitivity = 2F;

        public static float AutoAimAmount = 0.1F;

        public static float SpawnChance = 0.003F;

        public static void Apply(IFourEngineGame game)
        {
            // A setting that is missing or does not parse as a float under the current culture
            // leaves the default unchanged.
            if (float.TryParse(ConfigurationManager.AppSettings["MouseSensitivity"], out var mouseSensitivity))
            {
                MouseSensitivity = mouseSensitivity;
            }

            if (float.TryParse(ConfigurationManager.AppSettings["AutoAimAmount"], out var autoAimAmount))
            {
                AutoAimAmount = autoAimAmount;
            }

            if (float.TryParse(ConfigurationManager.AppSettings["SpawnChance"], out var spawnChance))
            {
                SpawnChance = spawnChance;
            }

            game.TargetFps = 30;
            // Size is 700 by 500, and RenderedScene builds its own surface size from it.
            game.Resolution = Size;
        }
    }
}
