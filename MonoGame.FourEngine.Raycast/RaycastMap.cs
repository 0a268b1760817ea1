/*
 * Stores a floor and layers that only derived classes can assign; both start null here.
 */
using System.Collections.Generic;

namespace MonoGame.FourEngine.Raycast
{
    public class RaycastMap : IRaycastMap
    {
        public RaycastLayer Floor { get; protected set; }

        public List<RaycastLayer> Layers { get; protected set; }
    }
}
