/*
 * Holds arrays of destination and source rectangles, colors and emptiness flags for one wall
 * layer.
 */
using Microsoft.Xna.Framework;

namespace MonoGame.FourEngine.Raycast
{
    public struct RaycastWallLayer
    {
        public Rectangle[] DestinationRect;

        public Rectangle[] SourceRect;

        public Color[] Color;

        public bool[] IsEmpty;
    }
}
