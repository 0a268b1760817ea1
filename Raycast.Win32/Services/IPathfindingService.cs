/*
 * A service contract for grid pathfinding over a raycast map. Map is set first, which
 * ShooterComponent does in its constructor; after that, cells can be blocked, unblocked and
 * queried for next steps.
 */
using Microsoft.Xna.Framework;
using MonoGame.FourEngine.Attributes;
using MonoGame.FourEngine.Raycast;

namespace Raycast.Win32.Services
{
	[Service]
	public interface IPathfindingService
	{
		IRaycastMap Map { get; set; }
		Point NextStep(Point from, Point to);
		void Block(Point point);
		void Unblock(Point point);
		bool CanPassThrough(Point point);
	}
}
