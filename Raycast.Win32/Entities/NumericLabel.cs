/*
 * Defines a text label that draws only digits from a font sheet with 36 by 28 cells. The width map
 * draws 1 at 24 pixels, 8 at 36 and every other digit at 32.
 */
using MonoGame.FourEngine.Entities;
using MonoGame.FourEngine.Resources;
using System.Collections.Generic;

namespace Raycast.Win32.Entities
{
	public class NumericLabel : TextEntity
	{
		protected override FontDefinition FontDefinition => new FontDefinition
		{
			Alphabet = "0123456789",
			FileName = Resources.Fonts.FreeDoomNumeric,
			Size = new Microsoft.Xna.Framework.Point(36, 28),
			WidthMap = new Dictionary<int, string>
					{
						{ 32, "02345679" },
						{ 24, "1" },
						{ 36, "8" },
					}
		};
	}
}
