/*
 * Names four compass directions, numbered 0 to 3 in the order East, South, West, North.
 */
namespace Raycast.Win32
{
	public enum Orientation
	{
		East	= 0,
		South	= 1,
		West	= 2,
		North	= 3
	}
}
