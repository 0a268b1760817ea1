// Stand-in for the RoyT.AStar package, which NuGet does not serve here: a grid of cell costs and an A* search
// over it, with only the members that Raycast.Win32's PathfindingService calls.
using System;
using System.Collections.Generic;

namespace RoyT.AStar
{
    public readonly record struct Position(int X, int Y);

    public static class MovementPatterns
    {
        /// <summary>
        /// The offsets of one step along X or Y, with no diagonal moves.
        /// </summary>
        public static readonly Position[] LateralOnly =
        {
            new Position(1, 0), new Position(-1, 0), new Position(0, 1), new Position(0, -1)
        };
    }

    public class Grid
    {
        private readonly float[,] _costs;
        private readonly float _defaultCost;

        public Grid(int dimX, int dimY, float defaultCost)
        {
            _costs = new float[dimX, dimY];
            _defaultCost = defaultCost;

            for (int x = 0; x < dimX; x++)
            {
                for (int y = 0; y < dimY; y++)
                {
                    _costs[x, y] = defaultCost;
                }
            }
        }

        public int DimX => _costs.GetLength(0);

        public int DimY => _costs.GetLength(1);

        public void BlockCell(Position position)
        {
            _costs[position.X, position.Y] = float.PositiveInfinity;
        }

        public void UnblockCell(Position position)
        {
            _costs[position.X, position.Y] = _defaultCost;
        }

        public float GetCellCost(Position position)
        {
            return _costs[position.X, position.Y];
        }

        /// <summary>
        /// The cheapest path over unblocked cells, from first and to last, moving by the given offsets; empty when
        /// there is none. Entering a cell costs that cell's cost.
        /// </summary>
        public Position[] GetPath(Position from, Position to, Position[] movementPattern)
        {
            var cost = new Dictionary<Position, float> { [from] = 0 };
            var cameFrom = new Dictionary<Position, Position>();
            var open = new PriorityQueue<Position, float>();
            open.Enqueue(from, 0);

            while (open.TryDequeue(out var current, out _))
            {
                if (current == to)
                {
                    var path = new List<Position> { to };

                    while (path[0] != from)
                    {
                        path.Insert(0, cameFrom[path[0]]);
                    }

                    return path.ToArray();
                }

                foreach (var step in movementPattern)
                {
                    var next = new Position(current.X + step.X, current.Y + step.Y);

                    if (next.X < 0 || next.Y < 0 || next.X >= DimX || next.Y >= DimY || float.IsInfinity(_costs[next.X, next.Y]))
                    {
                        continue;
                    }

                    float nextCost = cost[current] + _costs[next.X, next.Y];

                    if (cost.TryGetValue(next, out var known) && known <= nextCost)
                    {
                        continue;
                    }

                    cost[next] = nextCost;
                    cameFrom[next] = current;
                    // Manhattan distance at the default cost never overestimates, as no open cell is cheaper.
                    open.Enqueue(next, nextCost + _defaultCost * (Math.Abs(to.X - next.X) + Math.Abs(to.Y - next.Y)));
                }
            }

            return Array.Empty<Position>();
        }
    }
}
