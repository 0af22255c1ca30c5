using System;
using System.Collections.Generic;
using System.Linq;

namespace DungeonGenerator
{
    public class GenerationException : Exception
    {
        public GenerationException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A dungeon level: rooms joined by corridors on a grid of cells, with the entrance, the exit
    /// and the places of treasure, traps and monsters. North is row y - 1. A cell that is not part
    /// of the dungeon is solid, with all four walls.
    /// </summary>
    public class Map
    {
        private const int RoomMinSize = 2;
        private const int RoomMaxSize = 4;
        private const int CellsPerRoom = 24;
        private const int DeadEndRounds = 6;
        private const int RoomsPerLock = 4;
        private const float DoorChance = 0.6f;
        private const float ExtraOpeningChance = 0.3f;

        private readonly Cell[,] m_cells;
        private readonly bool[,] m_floor;
        private readonly int[,] m_room;
        private readonly List<Room> m_rooms = new List<Room>();
        private readonly List<SpecialCell> m_archways = new List<SpecialCell>();
        private readonly HashSet<Point> m_used = new HashSet<Point>();

        public List<LockedDoor> LockedDoors = new List<LockedDoor>();
        public List<SpecialCell> SpecialCells = new List<SpecialCell>();

        public int Width { get; private set; }
        public int Height { get; private set; }
        public MapGraph Graph { get; private set; }
        public MapPaths Paths { get; private set; }

        private Map(int width, int height)
        {
            Width = width;
            Height = height;
            m_cells = new Cell[width, height];
            m_floor = new bool[width, height];
            m_room = new int[width, height];
            foreach (Point p in CellLocations)
            {
                m_cells[p.X, p.Y] = new Cell { Walls = 15 };
                m_room[p.X, p.Y] = -1;
            }
            Paths = new MapPaths(this);
        }

        public Cell this[Point p]
        {
            get { return m_cells[p.X, p.Y]; }
        }

        public bool InBounds(Point p)
        {
            return p.X >= 0 && p.Y >= 0 && p.X < Width && p.Y < Height;
        }

        public IEnumerable<Point> CellLocations
        {
            get
            {
                for (int y = 0; y < Height; y++)
                {
                    for (int x = 0; x < Width; x++)
                    {
                        yield return new Point(x, y);
                    }
                }
            }
        }

        public IEnumerable<Point> TileLocations
        {
            get { return CellLocations; }
        }

        /// <summary>
        /// True for a cell of the dungeon, false for solid rock or outside the map.
        /// </summary>
        public bool IsPointReachable(Point p)
        {
            return InBounds(p) && m_floor[p.X, p.Y];
        }

        public Point MoveTo(Point p, Direction dir)
        {
            switch (dir)
            {
                case Direction.North: return new Point(p.X, p.Y - 1);
                case Direction.East: return new Point(p.X + 1, p.Y);
                case Direction.South: return new Point(p.X, p.Y + 1);
                default: return new Point(p.X - 1, p.Y);
            }
        }

        private static Direction Opposite(Direction dir)
        {
            return (Direction)(((int)dir + 2) % 4);
        }

        private static readonly Direction[] s_directions = { Direction.North, Direction.East, Direction.South, Direction.West };

        /// <summary>
        /// The cells one step away with no wall between, or a door.
        /// </summary>
        public List<Point> Neighbours(Point p)
        {
            Cell cell = this[p];
            return s_directions.Where(d => !cell.HasWall(d) || cell.HasDoor(d)).Select(d => MoveTo(p, d)).Where(IsPointReachable).ToList();
        }

        private bool IsRoom(Point p)
        {
            return m_room[p.X, p.Y] != -1;
        }

        /// <summary>
        /// Takes down the wall between p and the next cell, or puts a door in it.
        /// </summary>
        private void Open(Point p, Direction dir, bool door)
        {
            Point q = MoveTo(p, dir);
            foreach (var side in new[] { new { P = p, D = dir }, new { P = q, D = Opposite(dir) } })
            {
                Cell c = this[side.P];
                int bit = 1 << (int)side.D;
                if (door)
                {
                    c.Walls |= bit;
                    c.Doors |= bit;
                }
                else
                {
                    c.Walls &= ~bit;
                    c.Doors &= ~bit;
                }
                m_floor[side.P.X, side.P.Y] = true;
            }
        }

        /// <summary>
        /// The edge between p and the next cell, named as Dungeon places it: by its cell and South or
        /// West.
        /// </summary>
        private SpecialCell Edge(Point p, Direction dir, SpecialCellType type)
        {
            if (dir == Direction.North || dir == Direction.East)
            {
                p = MoveTo(p, dir);
                dir = Opposite(dir);
            }
            return new SpecialCell { Location = p, Orientation = dir, Type = type };
        }

        /// <summary>
        /// Rooms and corridors from the seed; the same seed gives the same map. Throws
        /// GenerationException when the map has no room for what the distribution asks.
        /// </summary>
        public static Map Generate(int width, int height, int seed, DungeonGenerationSettings settings, DungeonObjectDistribution distribution)
        {
            UnityEngine.Random.seed = seed;
            Map map = new Map(width, height);
            map.PlaceRooms();
            map.CarveCorridors();
            map.ConnectRegions();
            map.RemoveDeadEnds();
            map.PlaceSpecialCells(distribution);
            map.LockDoors();
            map.BuildGraph();
            return map;
        }

        private void PlaceRooms()
        {
            int tries = Width * Height / CellsPerRoom;
            for (int i = 0; i < tries; i++)
            {
                Room room = new Room(UnityEngine.Random.Range(RoomMinSize, RoomMaxSize + 1), UnityEngine.Random.Range(RoomMinSize, RoomMaxSize + 1));
                if (room.Width + 2 > Width || room.Height + 2 > Height)
                {
                    continue;
                }
                room.Location = new Point(UnityEngine.Random.Range(1, Width - room.Width), UnityEngine.Random.Range(1, Height - room.Height));
                // Rooms keep a cell apart, so a corridor can pass between them.
                Room margin = new Room(room.Width + 2, room.Height + 2) { Location = room.Location + new Point(-1, -1) };
                if (m_rooms.Any(r => Room.Overlaps(r, margin)))
                {
                    continue;
                }
                foreach (Point p in room.CellLocations)
                {
                    Cell c = room[p.X - room.Location.X, p.Y - room.Location.Y];
                    m_cells[p.X, p.Y] = c;
                    m_floor[p.X, p.Y] = true;
                    m_room[p.X, p.Y] = m_rooms.Count;
                }
                m_rooms.Add(room);
            }
            if (m_rooms.Count == 0)
            {
                throw new GenerationException("No room fits a " + Width + "x" + Height + " map");
            }
        }

        /// <summary>
        /// A maze through every cell outside the rooms.
        /// </summary>
        private void CarveCorridors()
        {
            foreach (Point start in CellLocations.Where(p => !IsRoom(p)).ToList())
            {
                if (m_floor[start.X, start.Y])
                {
                    continue;
                }
                m_floor[start.X, start.Y] = true;
                Stack<Point> stack = new Stack<Point>();
                stack.Push(start);
                while (stack.Count > 0)
                {
                    Point p = stack.Peek();
                    List<Direction> next = s_directions.Where(d => InBounds(MoveTo(p, d)) && !IsRoom(MoveTo(p, d)) && !m_floor[MoveTo(p, d).X, MoveTo(p, d).Y]).ToList();
                    if (next.Count == 0)
                    {
                        stack.Pop();
                        continue;
                    }
                    Direction dir = next.FromArray();
                    Open(p, dir, false);
                    stack.Push(MoveTo(p, dir));
                }
            }
        }

        /// <summary>
        /// Each room gets an opening, some a second one, then separate parts are joined until every
        /// cell can be reached. A room opening is a door or an archway.
        /// </summary>
        private void ConnectRegions()
        {
            for (int i = 0; i < m_rooms.Count; i++)
            {
                int openings = UnityEngine.Random.value < ExtraOpeningChance ? 2 : 1;
                for (int n = 0; n < openings; n++)
                {
                    var edges = RoomEdges(i).ToList();
                    if (edges.Count > 0)
                    {
                        var edge = edges.FromArray();
                        OpenRoom(edge.Key, edge.Value);
                    }
                }
            }
            while (true)
            {
                int[,] region = Regions();
                var joins = CellLocations.SelectMany(p => s_directions.Select(d => new KeyValuePair<Point, Direction>(p, d)))
                    .Where(e => InBounds(MoveTo(e.Key, e.Value)) && region[e.Key.X, e.Key.Y] == 0 && region[MoveTo(e.Key, e.Value).X, MoveTo(e.Key, e.Value).Y] > 0).ToList();
                if (joins.Count == 0)
                {
                    return;
                }
                var join = joins.FromArray();
                OpenRoom(join.Key, join.Value);
            }
        }

        private IEnumerable<KeyValuePair<Point, Direction>> RoomEdges(int room)
        {
            foreach (Point p in m_rooms[room].CellLocations)
            {
                foreach (Direction d in s_directions)
                {
                    Point q = MoveTo(p, d);
                    if (InBounds(q) && !IsRoom(q) && this[p].HasWall(d) && !this[p].HasDoor(d))
                    {
                        yield return new KeyValuePair<Point, Direction>(p, d);
                    }
                }
            }
        }

        private void OpenRoom(Point p, Direction dir)
        {
            bool roomSide = IsRoom(p) || IsRoom(MoveTo(p, dir));
            bool door = roomSide && UnityEngine.Random.value < DoorChance;
            Open(p, dir, door);
            if (roomSide && !door)
            {
                m_archways.Add(Edge(p, dir, SpecialCellType.Archway));
            }
        }

        /// <summary>
        /// 0 for the part that holds the first room, a higher number for each other part.
        /// </summary>
        private int[,] Regions()
        {
            int[,] region = new int[Width, Height];
            foreach (Point p in CellLocations)
            {
                region[p.X, p.Y] = -1;
            }
            int next = 0;
            List<Point> starts = new List<Point> { m_rooms[0].Location };
            starts.AddRange(CellLocations.Where(IsPointReachable));
            foreach (Point start in starts)
            {
                if (region[start.X, start.Y] != -1)
                {
                    continue;
                }
                foreach (Point p in Flood(start, null))
                {
                    region[p.X, p.Y] = next;
                }
                next++;
            }
            return region;
        }

        /// <summary>
        /// The cells reached from start, not through the closed doors.
        /// </summary>
        private HashSet<Point> Flood(Point start, ICollection<LockedDoor> closed)
        {
            HashSet<Point> seen = new HashSet<Point> { start };
            Queue<Point> open = new Queue<Point>(seen);
            while (open.Count > 0)
            {
                Point p = open.Dequeue();
                foreach (Point n in Neighbours(p))
                {
                    if (closed != null && closed.Any(l => (l.P0 == p && l.P1 == n) || (l.P0 == n && l.P1 == p)))
                    {
                        continue;
                    }
                    if (seen.Add(n))
                    {
                        open.Enqueue(n);
                    }
                }
            }
            return seen;
        }

        private void RemoveDeadEnds()
        {
            for (int round = 0; round < DeadEndRounds; round++)
            {
                foreach (Point p in CellLocations.Where(c => IsPointReachable(c) && !IsRoom(c)).ToList())
                {
                    List<Point> open = Neighbours(p);
                    if (open.Count == 1 && !IsRoom(open[0]))
                    {
                        Direction dir = s_directions.First(d => MoveTo(p, d) == open[0]);
                        this[open[0]].SetWall(Opposite(dir));
                        m_cells[p.X, p.Y] = new Cell { Walls = 15 };
                        m_floor[p.X, p.Y] = false;
                    }
                }
            }
        }

        private Direction? PlainWall(Point p)
        {
            Cell c = this[p];
            return s_directions.Where(d => c.HasWall(d) && !c.HasDoor(d)).Select(d => (Direction?)d).FirstOrDefault();
        }

        private void Place(Point p, Direction dir, SpecialCellType type, int quality)
        {
            SpecialCells.Add(new SpecialCell { Location = p, Orientation = dir, Type = type, Quality = quality });
            m_used.Add(p);
        }

        /// <summary>
        /// Takes count free cells that pass the test, at random.
        /// </summary>
        private void PlaceMany(int count, Func<Point, bool> fits, SpecialCellType type, int quality)
        {
            List<Point> free = CellLocations.Where(p => IsPointReachable(p) && !m_used.Contains(p) && fits(p)).ToList();
            if (free.Count < count)
            {
                throw new GenerationException("No room for " + count + " " + type);
            }
            for (int i = 0; i < count; i++)
            {
                Point p = free.FromArray();
                free.Remove(p);
                Place(p, Direction.North, type, quality);
            }
        }

        /// <summary>
        /// The entrance first, in a room against a wall; the exit at the cell farthest from it; then
        /// the archways, treasure of each quality, traps in corridors and monsters away from the
        /// entrance.
        /// </summary>
        private void PlaceSpecialCells(DungeonObjectDistribution distribution)
        {
            Room first = m_rooms.FromArray();
            List<Point> walled = first.CellLocations.Where(p => PlainWall(p) != null).ToList();
            Point entrance = walled.FromArray();
            Place(entrance, PlainWall(entrance).Value, SpecialCellType.Entrance, 0);

            Point exit = CellLocations.Where(p => IsPointReachable(p) && p != entrance && PlainWall(p) != null)
                .OrderByDescending(p => Paths.Distance(entrance, p)).First();
            Place(exit, PlainWall(exit).Value, SpecialCellType.Exit, 0);

            SpecialCells.AddRange(m_archways);
            PlaceMany(distribution.Treasure, p => true, SpecialCellType.Treasure, 0);
            PlaceMany(distribution.QualityTreasure, p => true, SpecialCellType.Treasure, 1);
            PlaceMany(distribution.SpecialTreasure, p => true, SpecialCellType.Treasure, 2);
            PlaceMany(distribution.TrapCount, p => !IsRoom(p) && Paths.Distance(entrance, p) >= 2, SpecialCellType.Trap, 0);
            PlaceMany(distribution.MonsterCount, p => Paths.Distance(entrance, p) >= 4, SpecialCellType.Monster, 0);
        }

        /// <summary>
        /// Locks some doors. Each switch is in a free cell that can be reached from the entrance with
        /// every locked door shut; on a plain wall of that cell where it has one.
        /// </summary>
        private void LockDoors()
        {
            Point entrance = SpecialCells[0].Location;
            var doors = CellLocations.Where(IsPointReachable)
                .SelectMany(p => new[] { Direction.South, Direction.West }.Where(d => this[p].HasDoor(d)).Select(d => new { P0 = p, P1 = MoveTo(p, d) }))
                .Where(d => d.P0 != entrance && d.P1 != entrance).ToList();
            doors.Shuffle();
            int count = Math.Min(doors.Count, m_rooms.Count / RoomsPerLock);
            for (int i = 0; i < count; i++)
            {
                LockedDoor locked = new LockedDoor { P0 = doors[i].P0, P1 = doors[i].P1, Trigger = i + 1 };
                List<LockedDoor> closed = new List<LockedDoor>(LockedDoors) { locked };
                HashSet<Point> reached = Flood(entrance, closed);
                List<Point> keys = reached.Where(p => !m_used.Contains(p)).ToList();
                // A lock that would shut away an earlier lock's switch is not made.
                if (keys.Count == 0 || LockedDoors.Any(l => !reached.Contains(l.Key)))
                {
                    continue;
                }
                locked.Key = keys.FromArray();
                Direction? wall = PlainWall(locked.Key);
                locked.WallSwitch = wall != null;
                locked.WallOrientation = wall ?? Direction.North;
                m_used.Add(locked.Key);
                LockedDoors.Add(locked);
            }
        }

        /// <summary>
        /// Cells of rooms against a plain wall, where nothing else stands.
        /// </summary>
        public List<Point> GetClutterLocations()
        {
            return CellLocations.Where(p => IsPointReachable(p) && IsRoom(p) && !m_used.Contains(p) && PlainWall(p) != null).ToList();
        }

        /// <summary>
        /// A node a room (the entrance's room is the start), a corridor cell and a door, joined
        /// where they meet; then merged, pruned and measured by MapGraph.
        /// </summary>
        private void BuildGraph()
        {
            Graph = new MapGraph(this);
            Point entrance = SpecialCells[0].Location;
            var nodeOf = new Dictionary<Point, MapGraph.MapNode>();
            foreach (Room room in m_rooms)
            {
                bool start = room.Contains(entrance);
                var node = NewNode(start ? MapGraph.MapNodeType.Start : MapGraph.MapNodeType.Room, start ? entrance : room.Location, room.CellLocations);
                foreach (Point p in room.CellLocations)
                {
                    nodeOf[p] = node;
                }
            }
            foreach (Point p in CellLocations.Where(c => IsPointReachable(c) && !IsRoom(c)))
            {
                nodeOf[p] = NewNode(MapGraph.MapNodeType.Hall, p, new[] { p });
            }
            foreach (Point p in CellLocations.Where(IsPointReachable))
            {
                foreach (Direction d in new[] { Direction.South, Direction.West })
                {
                    Point q = MoveTo(p, d);
                    if (!IsPointReachable(q) || nodeOf[p] == nodeOf[q] || (this[p].HasWall(d) && !this[p].HasDoor(d)))
                    {
                        continue;
                    }
                    if (this[p].HasDoor(d))
                    {
                        var door = NewNode(MapGraph.MapNodeType.Door, p, new[] { p, q });
                        Link(door, nodeOf[p]);
                        Link(door, nodeOf[q]);
                    }
                    else
                    {
                        Link(nodeOf[p], nodeOf[q]);
                    }
                }
            }
            Graph.CollapseGraph();
            Graph.PruneGraph();
            Graph.EvaluateGraph();
        }

        private MapGraph.MapNode NewNode(MapGraph.MapNodeType type, Point position, IEnumerable<Point> points)
        {
            var node = new MapGraph.MapNode { Type = type, Position = position, Points = points.ToList(), Edges = new List<MapGraph.MapNode>() };
            Graph.Nodes.Add(node);
            return node;
        }

        private static void Link(MapGraph.MapNode a, MapGraph.MapNode b)
        {
            a.Edges.Add(b);
            b.Edges.Add(a);
        }

        private bool WallOn(Point p, Direction d)
        {
            return IsPointReachable(p) && this[p].HasWall(d);
        }

        private bool DoorOn(Point p, Direction d)
        {
            return IsPointReachable(p) && this[p].HasDoor(d);
        }

        /// <summary>
        /// Every wall next to the dungeon once, as the South or West wall of its cell; the cell
        /// may be just outside the map.
        /// </summary>
        public List<Wall> GetWalls()
        {
            List<Wall> walls = new List<Wall>();
            for (int y = -1; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    Point p = new Point(x, y), q = new Point(x, y + 1);
                    if (WallOn(p, Direction.South) || WallOn(q, Direction.North))
                    {
                        walls.Add(new Wall { Location = p, Orientation = Direction.South, Door = DoorOn(p, Direction.South) || DoorOn(q, Direction.North) });
                    }
                }
            }
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x <= Width; x++)
                {
                    Point p = new Point(x, y), q = new Point(x - 1, y);
                    if (WallOn(p, Direction.West) || WallOn(q, Direction.East))
                    {
                        walls.Add(new Wall { Location = p, Orientation = Direction.West, Door = DoorOn(p, Direction.West) || DoorOn(q, Direction.East) });
                    }
                }
            }
            return walls;
        }

        /// <summary>
        /// Corner masks in the order of the corner index: north-west, south-west, north-east,
        /// south-east.
        /// </summary>
        private static readonly int[] s_cornerMasks = { 9, 12, 3, 6 };

        /// <summary>
        /// Each corner of a dungeon cell where two of its walls meet.
        /// </summary>
        public List<CornerWall> GetCorners()
        {
            List<CornerWall> corners = new List<CornerWall>();
            foreach (Point p in CellLocations.Where(IsPointReachable))
            {
                for (int i = 0; i < s_cornerMasks.Length; i++)
                {
                    if ((this[p].Walls & s_cornerMasks[i]) == s_cornerMasks[i])
                    {
                        corners.Add(new CornerWall { Location = p, Corner = i });
                    }
                }
            }
            return corners;
        }

        /// <summary>
        /// Each free end of a wall: a grid corner that only one wall touches, named by a dungeon
        /// cell at that corner and the corner index.
        /// </summary>
        public List<CornerWall> GetCaps()
        {
            List<CornerWall> caps = new List<CornerWall>();
            for (int y = 0; y <= Height; y++)
            {
                for (int x = 0; x <= Width; x++)
                {
                    int count = (HorizontalWall(x - 1, y) ? 1 : 0) + (HorizontalWall(x, y) ? 1 : 0) + (VerticalWall(x, y - 1) ? 1 : 0) + (VerticalWall(x, y) ? 1 : 0);
                    if (count != 1)
                    {
                        continue;
                    }
                    // The cells whose north-west, south-west, north-east and south-east corner
                    // this is.
                    Point[] cells = { new Point(x, y), new Point(x, y - 1), new Point(x - 1, y), new Point(x - 1, y - 1) };
                    int i = Array.FindIndex(cells, IsPointReachable);
                    if (i != -1)
                    {
                        caps.Add(new CornerWall { Location = cells[i], Corner = i });
                    }
                }
            }
            return caps;
        }

        /// <summary>
        /// The wall along the north side of cell (x, y).
        /// </summary>
        private bool HorizontalWall(int x, int y)
        {
            return WallOn(new Point(x, y), Direction.North) || WallOn(new Point(x, y - 1), Direction.South);
        }

        /// <summary>
        /// The wall along the west side of cell (x, y).
        /// </summary>
        private bool VerticalWall(int x, int y)
        {
            return WallOn(new Point(x, y), Direction.West) || WallOn(new Point(x - 1, y), Direction.East);
        }
    }

    /// <summary>
    /// Steps between cells of a map, through open sides and doors.
    /// </summary>
    public class MapPaths
    {
        private readonly Map m_map;
        private Point m_source;
        private Dictionary<Point, int> m_distances;

        public MapPaths(Map map)
        {
            m_map = map;
        }

        /// <summary>
        /// int.MaxValue when b cannot be reached from a.
        /// </summary>
        public int Distance(Point a, Point b)
        {
            if (m_distances == null || m_source != a)
            {
                m_source = a;
                m_distances = new Dictionary<Point, int> { { a, 0 } };
                Queue<Point> open = new Queue<Point>();
                open.Enqueue(a);
                while (open.Count > 0)
                {
                    Point p = open.Dequeue();
                    foreach (Point n in m_map.Neighbours(p))
                    {
                        if (!m_distances.ContainsKey(n))
                        {
                            m_distances[n] = m_distances[p] + 1;
                            open.Enqueue(n);
                        }
                    }
                }
            }
            int d;
            return m_distances.TryGetValue(b, out d) ? d : int.MaxValue;
        }
    }
}
