/*
 * Defines an object in a raycast scene with a 2D position, a separate vertical offset, a sprite
 * and current frame, and its own drawing call.
 */
using MonoGame.FourEngine.Resources;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MonoGame.FourEngine.Raycast
{
    public interface IRaycastObject
    {
        Vector2 Position { get; set; }

        float VerticalPosition { get; set; }

        Sprite Sprite { get; }

        Point Frame { get; }

        /// <summary>
        /// Lets the object choose its Frame from the camera's state.
        /// </summary>
        void UpdateFrameByCamera(IRaycastCamera camera);

        void Draw(SpriteBatch batch, Rectangle destinationRectangle, Rectangle sourceRectangle, Color color);
    }
}
