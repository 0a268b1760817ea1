/*
 * Exposes a map as a list of layers plus a separate floor layer.
 */
using System.Collections.Generic;

namespace MonoGame.FourEngine.Raycast
{
    public interface IRaycastMap
    {
        List<RaycastLayer> Layers { get; }

        RaycastLayer Floor { get; }
    }
}
