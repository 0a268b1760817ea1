using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.FourEngine;
using Raycast.Win32;
using Raycast.Win32.Scenes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Raycast.Tests
{
    /// <summary>
    /// The game as Program.Main makes it, run on one thread of its own, where its graphics device lives.
    /// </summary>
    public static class TestGame
    {
        private static readonly TimeSpan Tick = TimeSpan.FromSeconds(1d / 30);

        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

        static TestGame()
        {
            // The thread must not touch this class's fields while this constructor waits for it.
            var work = Work;
            new Thread(() =>
            {
                foreach (var action in work.GetConsumingEnumerable())
                {
                    action();
                }
            }) { IsBackground = true }.Start();

            Run(() =>
            {
                EntryPoint.Create<ScaleScene>(Configuration.Apply).RunOneFrame();
            });
        }

        public static ScaleScene Scene => (ScaleScene)FourEngineGame.Current.Surface.Scene;

        public static RenderedScene Rendered => (RenderedScene)Scene.GameSurface.Scene;

        public static void Run(Action action)
        {
            ExceptionDispatchInfo error = null;

            using (var done = new ManualResetEventSlim())
            {
                Work.Add(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }

                    done.Set();
                });
                done.Wait();
            }

            error?.Throw();
        }

        /// <summary>
        /// Restarts as the player does after dying, with no enemy spawning unless asked.
        /// </summary>
        public static RenderedScene Restart(float spawnChance = 0)
        {
            Configuration.SpawnChance = spawnChance;
            MessageCenter.TriggerRestartCommand();
            return Rendered;
        }

        public static UpdateEventArgs Input(Keys[] keys, Keys[] previousKeys = null, GamePadState gamePad = default, GamePadState previousGamePad = default)
        {
            return new UpdateEventArgs(Tick, new KeyboardState(keys), new KeyboardState(previousKeys ?? new Keys[0]), gamePad, previousGamePad, default(MouseState));
        }

        /// <summary>
        /// One update and one draw of the window, as the game runs them.
        /// </summary>
        public static void Frame(UpdateEventArgs args)
        {
            FourEngineGame.Current.Surface.Scene.OnUpdate(args);
            FourEngineGame.Current.Surface.Render();
        }

        /// <summary>
        /// Frames with these keys held down.
        /// </summary>
        public static void Hold(int frames, params Keys[] keys)
        {
            for (int i = 0; i < frames; i++)
            {
                Frame(Input(keys, keys));
            }
        }

        /// <summary>
        /// A pixel of what a surface drew last, the window's by default.
        /// </summary>
        public static Color Pixel(int x, int y, DrawingSurface surface = null)
        {
            var color = new Color[1];
            (surface ?? FourEngineGame.Current.Surface).Target.GetData(0, new Rectangle(x, y, 1, 1), color, 0, 1);
            return color[0];
        }
    }
}
