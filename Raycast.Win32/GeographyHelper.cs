/*
 * Converts between free direction vectors, the four compass orientations, and the unit facing and
 * camera plane vectors for each orientation, in coordinates where positive Y points South.
 * OrientTo picks the dominant axis of a vector. GetDirection and GetPlane return the matching
 * vectors for a chosen orientation.
 */
using Microsoft.Xna.Framework;
using System;

namespace Raycast.Win32
{
    public static class GeographyHelper
    {
        private const float Plane = 0.6666667f;

        public static Orientation OrientTo(this Vector2 direction)
        {
            // Ties go to the vertical axis: (1, 1) gives South, (1, -1) gives North, and a zero
            // vector gives North.
            if (Math.Abs(direction.X) > Math.Abs(direction.Y))
            {
                return direction.X > 0 ? Orientation.East : Orientation.West;
            }

            return direction.Y > 0 ? Orientation.South : Orientation.North;
        }

        public static Vector2 GetDirection(this Orientation orientation)
        {
            switch (orientation)
            {
                case Orientation.East: return new Vector2(1, 0);
                case Orientation.North: return new Vector2(0, -1);
                case Orientation.South: return new Vector2(0, 1);
                case Orientation.West: return new Vector2(-1, 0);
                // Values outside the four named cases yield a zero vector instead of throwing.
                default: return Vector2.Zero;
            }
        }

        /// <summary>
        /// Gets the plane of the specified orientation.
        /// </summary>
        /// <param name="orientation">The orientation.</param>
        /// <returns>The vector of the plane.</returns>
        public static Vector2 GetPlane(this Orientation orientation)
        {
            switch (orientation)
            {
                // Each plane is the direction with X and Y swapped and scaled by Plane, so it is
                // perpendicular to the direction: East (1, 0) gives (0, 0.667) and North (0, -1)
                // gives (-0.667, 0).
                case Orientation.East: return new Vector2(0, Plane);
                case Orientation.North: return new Vector2(-Plane, 0);
                case Orientation.South: return new Vector2(Plane, 0);
                case Orientation.West: return new Vector2(0, -Plane);
                default: return Vector2.Zero;
            }
        }
    }
}
