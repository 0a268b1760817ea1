// Stand-in for the maker's MonoGame.FourEngine engine, which is not available: resources loaded from Content/
// beside the program, and the service locator that hands them out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.FourEngine.Pooling;
using MonoGame.FourEngine.Resources;
using MonoGame.FourEngine.Services;

namespace MonoGame.FourEngine
{
    public static class ServiceLocator
    {
        public static ResourceManager ResourceManager { get; } = new ResourceManager();

        public static ISpriteBatchFactory SpriteBatchFactory { get; } = new SpriteBatchFactory();

        /// <summary>
        /// One instance, made on first use, of the class that implements the [Service] interface T.
        /// </summary>
        public static class LazyResolver<T>
        {
            private static readonly Lazy<T> Instance = new Lazy<T>(() => (T)Activator.CreateInstance(
                typeof(T).Assembly.GetTypes().First(x => x.IsClass && !x.IsAbstract && typeof(T).IsAssignableFrom(x))));

            public static T Resolve()
            {
                return Instance.Value;
            }
        }
    }
}

namespace MonoGame.FourEngine.Services
{
    public interface ISpriteBatchFactory
    {
        SpriteBatch Create(GraphicsDevice graphicsDevice);
    }

    public class SpriteBatchFactory : ISpriteBatchFactory
    {
        public SpriteBatch Create(GraphicsDevice graphicsDevice)
        {
            return new SpriteBatch(graphicsDevice);
        }
    }
}

namespace MonoGame.FourEngine.Pooling
{
    /// <summary>
    /// Keeps one texture and one sound per file of Content/, so every tile and pooled effect shares them.
    /// </summary>
    internal static class ContentCache
    {
        private static readonly Dictionary<string, Texture2D> Textures = new Dictionary<string, Texture2D>();
        private static readonly Dictionary<string, SoundEffect> Sounds = new Dictionary<string, SoundEffect>();

        public static string PathOf(string fileName)
        {
            return Path.Combine(AppContext.BaseDirectory, "Content", fileName);
        }

        public static Texture2D Texture(string fileName)
        {
            if (!Textures.TryGetValue(fileName, out var texture))
            {
                Textures[fileName] = texture = Texture2D.FromFile(FourEngineGame.Current.GraphicsDevice, PathOf(fileName));
            }

            return texture;
        }

        public static SoundEffect Sound(string fileName)
        {
            if (!Sounds.TryGetValue(fileName, out var sound))
            {
                Sounds[fileName] = sound = SoundEffect.FromFile(PathOf(fileName));
            }

            return sound;
        }
    }
}

namespace MonoGame.FourEngine.Resources
{
    public class SpriteDefinition
    {
        public string FileName { get; set; }

        /// <summary>
        /// The size of one frame.
        /// </summary>
        public Point Size { get; set; }
    }

    public class Sprite
    {
        public Sprite(SpriteDefinition definition)
        {
            Texture = ContentCache.Texture(definition.FileName);
            Size = definition.Size;
            FrameCount = new Point(Texture.Width / Size.X, Texture.Height / Size.Y);
        }

        public Texture2D Texture { get; }

        public Point Size { get; }

        public Point FrameCount { get; }
    }

    /// <summary>
    /// Definitions are added by kind, and Get makes one resource per kind and file name.
    /// </summary>
    public class ResourceManager
    {
        private readonly Dictionary<(string, string), SpriteDefinition> _definitions = new Dictionary<(string, string), SpriteDefinition>();
        private readonly Dictionary<(string, string), object> _resources = new Dictionary<(string, string), object>();

        public void Add(string kind, SpriteDefinition definition)
        {
            _definitions.TryAdd((kind, definition.FileName), definition);
        }

        public T Get<T>(string fileName)
        {
            var key = (typeof(T).Name, fileName);

            if (!_resources.TryGetValue(key, out var resource))
            {
                _resources[key] = resource = new Sprite(_definitions[key]);
            }

            return (T)resource;
        }
    }

    public class FontDefinition
    {
        /// <summary>
        /// Glyph i of the alphabet is cell i of the font image, row by row.
        /// </summary>
        public string Alphabet { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// The size of one glyph cell.
        /// </summary>
        public Point Size { get; set; }

        /// <summary>
        /// Width to the characters that have it.
        /// </summary>
        public Dictionary<int, string> WidthMap { get; set; }
    }

    public class MapDefinition
    {
        public string FileName { get; set; }
    }

    /// <summary>
    /// A texture of one colour, to be stretched over a rectangle.
    /// </summary>
    public class ColoredRectangle : Texture2D
    {
        public ColoredRectangle(Color color)
            : base(FourEngineGame.Current.GraphicsDevice, 1, 1)
        {
            SetData(new[] { color });
        }
    }
}
