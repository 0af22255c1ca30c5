using System.Collections.Generic;
using UnityEngine;

namespace DungeonGenerator
{
    public class Room
    {
        public Point Location;
        readonly Cell[,] m_cells;

        /// <summary>
        /// Create a grid of Cells that form a room of the defined size.
        /// </summary>
        /// <param name="width">Number of horizontal Cells the room should have</param>
        /// <param name="height">Mumber of vertical Cells the room should have</param>
        public Room(int width, int height)
        {
            Width = width;
            Height = height;
            // The array is indexed [x, y], with x running 0..width-1.
            m_cells = new Cell[width,height];

            for (int y = 0; y < Height; ++y)
            {
                for (int x = 0; x < Width; ++x)
                {
                    Cell cell = new Cell();
                    // Walls are set only on the room border, so inner cells stay open. A 1x1 room
                    // gets all four walls.
                    cell.Walls = 0;
                    if (x == 0)
                    {
                        cell.SetWall(Direction.West);
                    }

                    if (x == Width - 1)
                    {
                        cell.SetWall(Direction.East);
                    }

                    if (y == 0)
                    {
                        cell.SetWall(Direction.North);
                    }

                    if (y == Height - 1)
                    {
                        cell.SetWall(Direction.South);
                    }

                    this[x, y] = cell;
                }
            }
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public Cell this[Point i]
        {
            get { return m_cells[i.X, i.Y]; }
            set { m_cells[i.X, i.Y] = value; }
        }

        public Cell this[int x, int y]
        {
            get { return m_cells[x, y]; }
            set { m_cells[x, y] = value; }
        }

        /// <summary>
        /// Enumeration of all positions of cell centers relative to the map origin.
        /// </summary>
        public IEnumerable<Point> CellLocations
        {
            get
            {
                for (int y = 0; y < Height; y++)
                {
                    for (int x = 0; x < Width; x++)
                    {
                        // Yields map positions row by row, from top-left to bottom-right.
                        yield return Location.GetOffset(new Point(x, y));
                    }
                }
            }
        }

        /// <summary>
        /// Check if the room contains a cell at the specified position
        /// </summary>
        public bool Contains(Point p)
        {
            // Converts p to room-local coordinates. Both bounds are checked, so any point left of
            // or above Location is rejected.
            Point i = new Point(p.X - Location.X, p.Y - Location.Y);
            return (0 <= i.X) && (i.X < Width) && (0 <= i.Y) && (i.Y < Height);
        }

        /// <summary>
        /// Check if two rooms overlap in space
        /// </summary>
        /// <param name="rm0">Room 0</param>
        /// <param name="rm1">Room 1</param>
        /// <returns>True if the rooms interect, false if they do not</returns>
        public static bool Overlaps(Room rm0, Room rm1)
        {
            int rm0_l = rm0.Location.X;
            // The right and bottom edges are inclusive. A room at X=0 with Width 3 covers 0..2, so
            // a room starting at X=3 does not overlap it.
            int rm0_r = rm0_l + rm0.Width - 1;

            int rm1_l = rm1.Location.X;
            int rm1_r = rm1_l + rm1.Width - 1;

            // Check X axis overlap
            if ((rm1_l <= rm0_r) && (rm1_r >= rm0_l))
            {
                int rm0_t = rm0.Location.Y;
                int rm0_b = rm0_t + rm0.Height - 1;

                int rm1_t = rm1.Location.Y;
                int rm1_b = rm1_t + rm1.Height - 1;

                // Check Y axis overlap
                if ((rm1_t <= rm0_b) && (rm1_b >= rm0_t))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
