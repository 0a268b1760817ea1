/*
 * A contract for objects that can be reset through one Recycle call.
 */
namespace Raycast.Win32
{
	public interface IRecyclable
	{
		void Recycle();
	}
}
