// Stand-in for the maker's MonoGame.FourEngine engine, which is not available: the game, its entry point, the
// drawing surfaces and the event arguments they hand to the scenes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MonoGame.FourEngine.Attributes;
using MonoGame.FourEngine.Components;
using MonoGame.FourEngine.Framework;

namespace MonoGame.FourEngine
{
    public interface IFourEngineGame
    {
        int TargetFps { get; set; }

        Point Resolution { get; set; }
    }

    public static class EntryPoint
    {
        /// <summary>
        /// Runs the game on the [Default] scene found in T's assembly.
        /// </summary>
        public static void Run<T>(Action<IFourEngineGame> configure)
        {
            using (var game = Create<T>(configure))
            {
                game.Run();
            }
        }

        internal static FourEngineGame Create<T>(Action<IFourEngineGame> configure)
        {
            var game = new FourEngineGame(typeof(T).Assembly);
            configure(game);
            return game;
        }
    }

    public class FourEngineGame : Game, IFourEngineGame
    {
        private readonly GraphicsDeviceManager _graphics;
        private readonly Assembly _startingAssembly;
        private SpriteBatch _batch;
        private KeyboardState _keyboard;
        private GamePadState _gamePad;

        public FourEngineGame(Assembly startingAssembly)
        {
            Current = this;
            _startingAssembly = startingAssembly;
            _graphics = new GraphicsDeviceManager(this);
        }

        public static FourEngineGame Current { get; private set; }

        public int TargetFps
        {
            get => (int)Math.Round(1 / TargetElapsedTime.TotalSeconds);
            set
            {
                IsFixedTimeStep = true;
                TargetElapsedTime = TimeSpan.FromSeconds(1d / value);
            }
        }

        /// <summary>
        /// The back buffer's size, which is the window's.
        /// </summary>
        public Point Resolution
        {
            get => new Point(_graphics.PreferredBackBufferWidth, _graphics.PreferredBackBufferHeight);
            set
            {
                _graphics.PreferredBackBufferWidth = value.X;
                _graphics.PreferredBackBufferHeight = value.Y;
            }
        }

        /// <summary>
        /// The root surface, of the window's size, showing the [Default] scene.
        /// </summary>
        internal DrawingSurface Surface { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            _batch = ServiceLocator.SpriteBatchFactory.Create(GraphicsDevice);
            Surface = new DrawingSurface(Resolution);

            var sceneType = _startingAssembly.GetTypes().First(x => x.IsSubclassOf(typeof(Scene)) && x.IsDefined(typeof(DefaultAttribute)));
            Surface.Show((Scene)Activator.CreateInstance(sceneType));
        }

        protected override void Update(GameTime gameTime)
        {
            var keyboard = Keyboard.GetState();
            var gamePad = GamePad.GetState(PlayerIndex.One);

            Surface.Scene.OnUpdate(new UpdateEventArgs(gameTime.ElapsedGameTime, keyboard, _keyboard, gamePad, _gamePad, Mouse.GetState()));

            _keyboard = keyboard;
            _gamePad = gamePad;
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            Surface.Render();

            GraphicsDevice.Clear(Color.Black);
            _batch.Begin();
            Surface.DrawInto(_batch);
            _batch.End();
            base.Draw(gameTime);
        }
    }

    /// <summary>
    /// An entity that shows a scene: it updates it, draws it into a target of its size, then draws that target
    /// into the parent scene through its Transformations.
    /// </summary>
    public class DrawingSurface : Entity
    {
        private SpriteBatch _batch;

        public DrawingSurface(Point size)
        {
            Width = size.X;
            Height = size.Y;

            Components.Add(new ActionComponent(x => Scene?.OnUpdate(x)));
            Components.Add(new DrawComponent(x =>
            {
                Render();
                DrawInto(x.Batch);
            }));
        }

        public int Width { get; }

        public int Height { get; }

        public List<Action<SpriteDrawEventArgs>> Transformations { get; } = new List<Action<SpriteDrawEventArgs>>();

        internal Scene Scene { get; private set; }

        internal RenderTarget2D Target { get; private set; }

        /// <summary>
        /// Shows a new scene in place of the current one, whose entities are detached and disposed.
        /// </summary>
        public T NavigateTo<T>() where T : Scene, new()
        {
            return Show(new T());
        }

        internal T Show<T>(T scene) where T : Scene
        {
            var old = Scene;

            scene.DrawingSurface = this;
            Scene = scene;

            if (old != null)
            {
                foreach (var entity in old.Entities)
                {
                    old.RemoveEntity(entity);
                    entity.Dispose();
                }
            }

            return scene;
        }

        /// <summary>
        /// Draws the scene into the target, cleared transparent, and puts back the render target it found.
        /// </summary>
        internal void Render()
        {
            var device = FourEngineGame.Current.GraphicsDevice;

            // Kept, so a parent's target is not cleared when this one has been drawn into.
            Target ??= new RenderTarget2D(device, Width, Height, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
            _batch ??= ServiceLocator.SpriteBatchFactory.Create(device);

            var previous = device.GetRenderTargets();
            device.SetRenderTarget(Target);
            device.Clear(Color.Transparent);

            _batch.Begin();
            Scene?.OnDraw(new DrawEventArgs(_batch, Scene));
            _batch.End();

            device.SetRenderTargets(previous);
        }

        internal void DrawInto(SpriteBatch batch)
        {
            var args = new SpriteDrawEventArgs { DestinationRectangle = new Rectangle(0, 0, Width, Height) };

            foreach (var transformation in Transformations)
            {
                transformation(args);
            }

            // The origin lands on the destination's corner, so the rectangle is moved by as much to stay in place.
            var destination = args.DestinationRectangle;
            destination.Offset((args.RelativeOrigin * destination.Size.ToVector2()).ToPoint());

            batch.Draw(Target, destination, null, Color.White, args.Rotation, args.RelativeOrigin * new Vector2(Width, Height), SpriteEffects.None, 0);
        }
    }

    public class SpriteDrawEventArgs
    {
        public Rectangle DestinationRectangle { get; set; }

        internal float Rotation { get; private set; }

        internal Vector2 RelativeOrigin { get; private set; }

        /// <summary>
        /// Turns the drawn target about a point of it, (0.5, 0.5) being its centre.
        /// </summary>
        public void Rotate(float radians, Vector2 relativeOrigin)
        {
            Rotation += radians;
            RelativeOrigin = relativeOrigin;
        }
    }

    public class UpdateEventArgs
    {
        public UpdateEventArgs(TimeSpan deltaTime, KeyboardState keyboard, KeyboardState previousKeyboard, GamePadState gamePad, GamePadState previousGamePad, MouseState mouse)
        {
            DeltaTime = deltaTime;
            Keyboard = new Framework.KeyboardInput(keyboard, previousKeyboard);
            GamePad = new GamePadInput(gamePad, previousGamePad);
            Pointer = new PointerInput(mouse);
        }

        public TimeSpan DeltaTime { get; }

        public Framework.KeyboardInput Keyboard { get; }

        public GamePadInput GamePad { get; }

        public PointerInput Pointer { get; }
    }

    public class DrawEventArgs
    {
        public DrawEventArgs(SpriteBatch batch, Scene scene)
        {
            Batch = batch;
            Scene = scene;
        }

        /// <summary>
        /// Already begun.
        /// </summary>
        public SpriteBatch Batch { get; }

        public Scene Scene { get; }
    }
}

namespace MonoGame.FourEngine.Framework
{
    /// <summary>
    /// A key or button: down now, and clicked when it was up on the previous update.
    /// </summary>
    public readonly struct ButtonInput
    {
        public ButtonInput(bool isPressed, bool wasPressed)
        {
            IsPressed = isPressed;
            HasClicked = isPressed && !wasPressed;
        }

        public bool IsPressed { get; }

        public bool HasClicked { get; }
    }

    public class InputStates<T>
    {
        private readonly Func<T, ButtonInput> _read;

        internal InputStates(Func<T, ButtonInput> read)
        {
            _read = read;
        }

        public ButtonInput this[T key] => _read(key);
    }

    public class KeyboardInput
    {
        public KeyboardInput(KeyboardState current, KeyboardState previous)
        {
            State = new InputStates<Keys>(x => new ButtonInput(current.IsKeyDown(x), previous.IsKeyDown(x)));
        }

        public InputStates<Keys> State { get; }
    }

    public class GamePadInput
    {
        public GamePadInput(GamePadState current, GamePadState previous)
        {
            State = new InputStates<Buttons>(x => new ButtonInput(current.IsButtonDown(x), previous.IsButtonDown(x)));
            LeftStick = current.ThumbSticks.Left;
            RightStick = current.ThumbSticks.Right;
        }

        public InputStates<Buttons> State { get; }

        public Vector2 LeftStick { get; }

        public Vector2 RightStick { get; }
    }

    public class PointerInput
    {
        public PointerInput(MouseState mouse)
        {
            IsPrimaryPressed = mouse.LeftButton == ButtonState.Pressed;
        }

        public bool IsPrimaryPressed { get; }
    }
}
