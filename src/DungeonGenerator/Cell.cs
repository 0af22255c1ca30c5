using UnityEngine;

namespace DungeonGenerator
{
    /// <summary>
    /// One square of the map. Walls and Doors hold a bit 1 &lt;&lt; Direction for each side; a door
    /// is a wall with a door in it.
    /// </summary>
    public class Cell
    {
        public int Walls;
        public int Doors;

        public void SetWall(Direction dir)
        {
            Walls |= 1 << (int)dir;
        }

        public bool HasWall(Direction dir)
        {
            return (Walls & (1 << (int)dir)) != 0;
        }

        public bool HasDoor(Direction dir)
        {
            return (Doors & (1 << (int)dir)) != 0;
        }
    }

    public struct CornerWall
    {
        public Point Location;
        /// <summary>
        /// Corner is a plain integer whose meaning is set by its users.
        /// </summary>
        public int Corner;
    }
    /// <summary>
    /// Declared clockwise from North, so order matters to any arithmetic on values.
    /// </summary>
    public enum Direction
    {
        North,
        East,
        South,
        West
    }
    public struct LockedDoor
    {
        /// <summary>
        /// A door spans the two points P0 and P1.
        /// </summary>
        public Point P0;
        public Point P1;
        public Point Key;
        public int Trigger;
        public bool WallSwitch;
        /// <summary>
        /// Used together with WallSwitch.
        /// </summary>
        public Direction WallOrientation;
    }
    public struct SpecialCell
    {
        public Point Location;
        public Direction Orientation;
        public int Quality;
        public SpecialCellType Type;
    }
    public struct Wall
    {
        public Point Location;
        public Direction Orientation;
        public bool Door;
    }
}
