// Stand-in for the maker's MonoGame.FourEngine engine, which is not available: the components and entities
// that the game builds on.
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using MonoGame.FourEngine.Components;
using MonoGame.FourEngine.Pooling;
using MonoGame.FourEngine.Resources;
using MonoGame.FourEngine.UI;

namespace MonoGame.FourEngine.Components
{
    public class ActionComponent : Component
    {
        private readonly Action<UpdateEventArgs> _action;

        public ActionComponent(Action<UpdateEventArgs> action)
        {
            _action = action;
        }

        public override void OnUpdate(UpdateEventArgs args)
        {
            _action(args);
        }
    }

    internal class DrawComponent : Component
    {
        private readonly Action<DrawEventArgs> _draw;

        public DrawComponent(Action<DrawEventArgs> draw)
        {
            _draw = draw;
        }

        public override void OnDraw(DrawEventArgs args)
        {
            _draw(args);
        }
    }

    /// <summary>
    /// Draws one frame of its sprite at Position.
    /// </summary>
    public class SpriteComponent : Component
    {
        public SpriteComponent(SpriteDefinition spriteDefinition)
        {
            ServiceLocator.ResourceManager.Add("Sprite", spriteDefinition);
            Sprite = ServiceLocator.ResourceManager.Get<Sprite>(spriteDefinition.FileName);
        }

        public Sprite Sprite { get; }

        public Point Position { get; set; }

        /// <summary>
        /// Higher layers are drawn on top.
        /// </summary>
        public int Layer { get; set; }

        public Color Color { get; set; } = Color.White;

        public Point Frame { get; set; }

        public override void OnDraw(DrawEventArgs args)
        {
            args.Batch.Draw(Sprite.Texture, Position.ToVector2(), new Rectangle(Frame * Sprite.Size, Sprite.Size), Color);
        }
    }

    /// <summary>
    /// A sound effect; Volume, Pan and Pitch reach the sound while it plays too.
    /// </summary>
    public class SfxComponent : Component
    {
        private readonly SoundEffectInstance _sound;

        public SfxComponent(string fileName)
        {
            _sound = ContentCache.Sound(fileName).CreateInstance();
        }

        public float Volume
        {
            get => _sound.Volume;
            set => _sound.Volume = value;
        }

        public float Pan
        {
            get => _sound.Pan;
            set => _sound.Pan = value;
        }

        public float Pitch
        {
            get => _sound.Pitch;
            set => _sound.Pitch = value;
        }

        internal SoundState State => _sound.State;

        /// <summary>
        /// Plays the sound from its start.
        /// </summary>
        public void Play()
        {
            _sound.Stop();
            _sound.Play();
        }
    }
}

namespace MonoGame.FourEngine.Entities
{
    public abstract class TextEntity : Entity
    {
        private Font _font;

        protected TextEntity()
        {
            Components.Add(new DrawComponent(Draw));
        }

        protected abstract FontDefinition FontDefinition { get; }

        public string Text { get; set; } = string.Empty;

        public Color Color { get; set; } = Color.White;

        public Point Position { get; set; }

        public int Width => Text.Sum(x => Font.Width(x));

        public int Height => Font.Height;

        private Font Font => _font ??= new Font(FontDefinition);

        private void Draw(DrawEventArgs args)
        {
            int x = Position.X;

            foreach (var character in Text)
            {
                var source = Font.Source(character);

                if (source.HasValue)
                {
                    args.Batch.Draw(Font.Texture, new Vector2(x, Position.Y), source, Color);
                }

                x += Font.Width(character);
            }
        }
    }

    /// <summary>
    /// Loops a sound until it is detached.
    /// </summary>
    public class MusicEntity : Entity
    {
        private SoundEffectInstance _music;

        internal SoundState State => _music.State;

        public void Play(string fileName)
        {
            _music?.Stop();
            _music = ContentCache.Sound(fileName).CreateInstance();
            _music.IsLooped = true;
            _music.Play();
        }

        public override void OnDetach(Scene scene)
        {
            _music?.Stop();
        }
    }

    /// <summary>
    /// One cell of a tile layer of a Tiled map.
    /// </summary>
    public class TiledEntity : Entity
    {
        public TiledEntity(SpriteDefinition tileSet, Point position, Point frame, int layer)
        {
            Components.Add(SpriteComponent = new SpriteComponent(tileSet) { Position = position, Frame = frame, Layer = layer });
        }

        public SpriteComponent SpriteComponent { get; }

        public int Layer => SpriteComponent.Layer;

        /// <summary>
        /// In pixels.
        /// </summary>
        public Point Position => SpriteComponent.Position;

        public int Width => SpriteComponent.Sprite.Size.X;

        public int Height => SpriteComponent.Sprite.Size.Y;

        public Point Frame => SpriteComponent.Frame;
    }
}

namespace MonoGame.FourEngine.UI
{
    /// <summary>
    /// The glyphs of a font image: glyph i of the alphabet is cell i, row by row.
    /// </summary>
    internal class Font
    {
        private readonly FontDefinition _definition;

        public Font(FontDefinition definition)
        {
            _definition = definition;
            Texture = ContentCache.Texture(definition.FileName);
        }

        public Microsoft.Xna.Framework.Graphics.Texture2D Texture { get; }

        public int Height => _definition.Size.Y;

        /// <summary>
        /// The width that WidthMap gives the character, else the cell's.
        /// </summary>
        public int Width(char character)
        {
            var width = _definition.WidthMap.FirstOrDefault(x => x.Value.IndexOf(character) >= 0);

            return width.Value == null ? _definition.Size.X : width.Key;
        }

        public Rectangle? Source(char character)
        {
            int index = _definition.Alphabet.IndexOf(character);

            if (index < 0)
            {
                return null;
            }

            int columns = Texture.Width / _definition.Size.X;

            return new Rectangle(index % columns * _definition.Size.X, index / columns * _definition.Size.Y, _definition.Size.X, _definition.Size.Y);
        }
    }
}
