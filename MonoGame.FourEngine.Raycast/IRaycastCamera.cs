/*
 * Describes the camera state a raycast view reads: position, direction and plane vectors.
 */
using Microsoft.Xna.Framework;

namespace MonoGame.FourEngine.Raycast
{
    public interface IRaycastCamera
    {
        Vector2 Position { get; set; }

        Vector2 Direction { get; set; }

        Vector2 Plane { get; set; }
    }
}
