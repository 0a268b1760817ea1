/*
 * Provides a base raycast object that loads its sprite at construction from a definition supplied
 * by a derived class, and draws it with caller-given rectangles and tint.
 */
using MonoGame.FourEngine.Resources;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ResourceManager = MonoGame.FourEngine.Resources.ResourceManager;

namespace MonoGame.FourEngine.Raycast
{
    public class RaycastObject : Entity, IRaycastObject
    {
        public Vector2 Position { get; set; }

        public float VerticalPosition { get; set; }

        public virtual Sprite Sprite { get; }

        public virtual Point Frame { get; protected set; }

        protected virtual SpriteDefinition SpriteDefinition { get; }

        public RaycastObject()
        {
            // SpriteDefinition is virtual and read inside the base constructor, so an override
            // runs before the derived constructor body and must not rely on fields set there.
            if (SpriteDefinition != null)
            {
                // The definition is registered first so the following Get by file name can resolve
                // it.
                ServiceLocator.ResourceManager.Add("Sprite", SpriteDefinition);

                if (!string.IsNullOrEmpty(SpriteDefinition?.FileName))
                {
                    Sprite = ServiceLocator.ResourceManager.Get<Sprite>(SpriteDefinition.FileName);
                }
            }
        }

        public virtual void Draw(SpriteBatch batch, Rectangle destinationRectangle, Rectangle sourceRectangle, Color color)
        {
            batch.Draw(Sprite.Texture, destinationRectangle, sourceRectangle, color);
        }

        /// <summary>
        /// Does nothing by default, so Frame keeps its default unless a subclass sets it.
        /// </summary>
        public virtual void UpdateFrameByCamera(IRaycastCamera camera)
        {
        }
    }
}
