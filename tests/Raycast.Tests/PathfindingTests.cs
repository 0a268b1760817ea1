/*
 * Queries the pathfinding service on the restarted demo map. NextStep moves one orthogonal,
 * passable cell at a time, and it returns the start cell when the goal cannot be reached or equals
 * the start. CanPassThrough rejects cells off the grid. Block and Unblock switch the door cell,
 * which changes whether NextStep can head east.
 */
using Microsoft.Xna.Framework;
using MonoGame.FourEngine;
using Raycast.Win32.Services;
using Xunit;
using static Raycast.Tests.TestGame;

namespace Raycast.Tests
{
    public class PathfindingTests
    {
        [Fact]
        public void NextStepTakesTheShortestWayRoundWallsAndStaysPutWithNoWayOrNoDistance()
        {
            Run(() =>
            {
                Restart();
                var pathfinding = ServiceLocator.LazyResolver<IPathfindingService>.Resolve();

                // Two wall cells, (7, 8) and (8, 8), lie between: five lateral steps round them.
                var at = new Point(6, 8);
                // The walk is capped at 20 steps, so a wrong path fails the step count instead of
                // looping.
                int steps = 0;
                for (; at != new Point(9, 8) && steps < 20; steps++)
                {
                    var next = pathfinding.NextStep(at, new Point(9, 8));
                    // Each step moves exactly one cell, across or along, never diagonally.
                    Assert.Equal(1, System.Math.Abs(next.X - at.X) + System.Math.Abs(next.Y - at.Y));
                    Assert.True(pathfinding.CanPassThrough(next));
                    at = next;
                }
                // The straight line would take 3 steps. Going round the two wall cells takes 5.
                Assert.Equal(5, steps);

                // With the door cell (10, 5) still blocked, (12, 3) cannot be reached from (9, 5),
                // so NextStep returns the start.
                Assert.Equal(new Point(9, 5), pathfinding.NextStep(new Point(9, 5), new Point(12, 3)));
                Assert.Equal(new Point(12, 3), pathfinding.NextStep(new Point(12, 3), new Point(12, 3)));
                // Column -1 and column 16 lie just outside the 16-column demo grid.
                Assert.False(pathfinding.CanPassThrough(new Point(-1, 0)));
                Assert.False(pathfinding.CanPassThrough(new Point(16, 0)));
            });
        }

        [Fact]
        public void AnUnblockedCellIsPassableAndOnTheWay()
        {
            Run(() =>
            {
                Restart();
                var pathfinding = ServiceLocator.LazyResolver<IPathfindingService>.Resolve();

                // Unblocking the door cell opens the way, and it becomes the first step east.
                pathfinding.Unblock(new Point(10, 5));
                Assert.True(pathfinding.CanPassThrough(new Point(10, 5)));
                Assert.Equal(new Point(10, 5), pathfinding.NextStep(new Point(9, 5), new Point(12, 3)));

                // Blocking it again brings back the no-path answer.
                pathfinding.Block(new Point(10, 5));
                Assert.Equal(new Point(9, 5), pathfinding.NextStep(new Point(9, 5), new Point(12, 3)));
            });
        }
    }
}
