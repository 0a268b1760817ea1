using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.FourEngine.Resources;
using MonoGame.FourEngine;

namespace MonoGame.FourEngine.Raycast
{
    /// <summary>
    /// La couche est composée par un tableau de tiles, chaque tile a une hauteur.
    /// </summary>
    public class RaycastLayer
    {
        //On accède aùla hauteur des tiles avec Data[x,y]
        public int[,] Data { get; }

        //Les textures utilisées dans le raycast
        public Sprite TileSet { get; }

        /// <summary>
        /// Neither argument is checked, so null is accepted here.
        /// </summary>
        public RaycastLayer(int[,] data, Sprite tileSet)
        {
            // The array is kept by reference, not copied, so later writes by the caller change the
            // heights the renderer reads.
            Data = data;
            TileSet = tileSet;
        }
    }
}
