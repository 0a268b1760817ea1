/*
 * Finds paths over the map's first layer with RoyT.AStar. Assigning Map builds a grid in which
 * every positive tile is blocked, and NextStep returns only the first move of a lateral-only path.
 * Block and Unblock then change single cells, and CanPassThrough combines a bounds check with the
 * cell's blocked state.
 */
using Microsoft.Xna.Framework;
using MonoGame.FourEngine.Raycast;
using RoyT.AStar;
using MovementPatterns = RoyT.AStar.MovementPatterns;
using Position = RoyT.AStar.Position;

namespace Raycast.Win32.Services
{
    public class PathfindingService : IPathfindingService
    {
        private IRaycastMap _map;

        public IRaycastMap Map
        {
            get => _map;

            set
            {
                _map = value;
                // Setting Map replaces the whole grid and discards cells changed through Block or
                // Unblock. Map must be set before the other methods are used, because Grid is
                // created only here.
                UpdateGrid();
            }
        }

        protected Grid Grid { get; set; }

        public Point NextStep(Point from, Point to)
        {
            Position[] path = Grid.GetPath(Position(from), Position(to), MovementPatterns.LateralOnly);

            // Map doesnt' provide a path between from and to
            if (path.Length <= 1)
            {
                return from;
            }

            return Point(path[1]);
        }

        public void Block(Point point)
        {
            Grid.BlockCell(Position(point));
        }

        public void Unblock(Point point)
        {
            Grid.UnblockCell(Position(point));
        }

        public bool CanPassThrough(Point point)
        {
            // Bounds are checked first, so the cost lookup only sees cells inside the grid; (-1,
            // 0) returns false without touching it. Blocked cells report infinite cost.
            return point.X >= 0 && point.Y >= 0 && point.X < Grid.DimX && point.Y < Grid.DimY && !float.IsInfinity(Grid.GetCellCost(Position(point)));
        }

        private void UpdateGrid()
        {
            int[,] data = Map.Layers[0].Data;

            // The first dimension is the width, so data is indexed as data[x, y].
            int width = data.GetLength(0);
            int height = data.GetLength(1);

            // Every open cell costs 1.
            Grid grid = new Grid(width, height, 1f);

            // data[column, row] becomes Position(column, row).
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    // Any positive tile value counts as a wall, and zero or negative values are
                    // walkable.
                    if (data[x, y] > 0)
                    {
                        grid.BlockCell(new Position(x, y));
                    }
                    else
                    {
                        grid.UnblockCell(new Position(x, y));
                    }
                }
            }

            Grid = grid;
        }

        private Position Position(Point p)
        {
            return new Position(p.X, p.Y);
        }

        private Point Point(Position p)
        {
            return new Point(p.X, p.Y);
        }
    }
}
