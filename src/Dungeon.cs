/*
 * Builds a grid dungeon scene from a generated map, and saves or restores its changing state as
 * XML. BuildDungeon clears the children, generates a Map (retrying with shifted seeds), then
 * places static geometry, doors, switches, clutter, special cells and monsters. It reseeds Unity's
 * random generator with Seed before each phase, so each phase repeats exactly for the same seed.
 * LoadDungeon regenerates the map and static geometry from that seed, then reads grid visibility,
 * dynamic objects, monsters and the player in the element order SaveDungeon writes. Map point (x,
 * y) becomes world (x, height, Height - 1 - y), so map row 0 lies at the far z edge, and
 * OnDrawGizmos draws editor views of the map and its graphs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using DungeonGenerator;

/// <summary>
/// Must sit on a GameObject that also carries a BlockGridManager, which DestroyDungeon, SaveDungeon
/// and LoadDungeon fetch with GetComponent.
/// </summary>
public class Dungeon : MonoBehaviour
{
   
    /// <summary>
    /// Supplies the generator settings and distribution, the prefab parts, the monster set, the
    /// music and the fog values used by every build and load step.
    /// </summary>
    public DungeonStyle Style;
    /// <summary>
    /// Grid size passed to Map.Generate and BlockGridManager.Reset; Height also flips map rows to
    /// world z, e.g. with Height 16 row 0 lands at z 15 and row 15 at z 0.
    /// </summary>
    public int Width = 16;
    public int Height = 16;
    public Transform PlayerSpawner;
    public Transform MonsterParty;
    /// <summary>
    /// The three treasure prefabs are picked by treasure Quality 0, 1 and 2 during generation, and
    /// by the names TreasureChestSm, Md and Lg on load when the style has no part with that name.
    /// </summary>
    public Transform TreasureSmall;
    public Transform TreasureMedium;
    public Transform TreasureLarge;
    /// <summary>
    /// Set by GenerateMap and null until the first successful generation; every gizmo block checks
    /// it before drawing.
    /// </summary>
    private Map m_map;
	
    /// <summary>
    /// Assigned in Awake, so when several Dungeons exist the one that woke last holds it.
    /// </summary>
    public static Dungeon Instance { get; private set; }

    /// <summary>
    /// Base seed for every phase; map attempts use Seed, Seed + 1 and so on, and LoadDungeon needs
    /// the same value the save was made with to rebuild the same walls.
    /// </summary>
    public int Seed;
    /// <summary>
    /// Scales monster levels in GenerateMonsters; 0 selects a fixed weak mix instead.
    /// </summary>
    public int Level;

	public Map Map 
	{ 
		get { return m_map; }
	}
	
	public Point WorldPosition;
	
	// Gizmos stuff
	public bool ShowPaths;
	public bool ShowGraph;
	public bool ShowCells;
	public bool ShowCaps;
    public bool ShowCorners;
    public bool ShowCollapse;
	public bool ShowCollapsePoints;
	/// <summary>
	/// Indexed by the first four Direction values in the cell gizmo, so it needs at least four
	/// entries.
	/// </summary>
	public Vector3[] GizmoDirectionOffsets;

    /// <summary>
    /// These parents are replaced by fresh GameObjects on each build or load and hung under this
    /// transform, so DestroyDungeon removes them with everything else.
    /// </summary>
    public Transform Monsters; //acts as parent
    public Transform DynamicObjects; //acts as parent
    public Transform StaticObjects; //acts as parent
    public Transform Player; //acts as parent
	
    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Returns the centroid of the node's points, which must not be empty. Height starts at 0.75
    /// and rises 0.03 per point, so a 5-point node sits at 0.9 while GetNodePosition puts the same
    /// node at 0.75, keeping the two graph views apart.
    /// </summary>
    private Vector3 GetCollapsedNodePosition(MapGraph.MapNode node)
    {
        Point sum = node.Points[0];
        for (int i = 1; i < node.Points.Count; i++)
        {
            sum += node.Points[i];
        }
        return new Vector3(sum.X / (float)node.Points.Count, 0.75f + node.Points.Count * 0.03f, Height - 1 - sum.Y / (float)node.Points.Count);
    }

	/// <summary>
	/// Centroid of the node's points with the row flipped to world z. Example: points (2,3) and
	/// (4,3) with Height 16 sum to (6,6), giving x 3, z 16 - 1 - 3 = 12 and y 0.5 + 2 * 0.05 = 0.6.
	/// </summary>
	private Vector3 GetNodePosition(MapGraph.MapNode node)
	{
		Point sum = node.Points[0];
		for(int i = 1; i < node.Points.Count; i++)
		{
			sum += node.Points[i];	
		}
		return new Vector3(sum.X / (float)node.Points.Count, 0.5f + node.Points.Count * 0.05f, Height - 1 - sum.Y / (float)node.Points.Count);
	}

	private void OnDrawGizmos()

	{
	
        // Walls is treated as a bit mask. For each of bits 1 and 2 set on the cell, two diagonal
        // neighbours are checked, and a marker is drawn when the cell lacks the srcs bit and the
        // neighbour lacks both invdirs bits (6 = 4|2, 12 = 8|4, 9 = 8|1). Colour and line height
        // both come from index i*2+j, so the four cases land at heights 0.2 to 0.8 and don't
        // overlap.
        if (ShowCaps && m_map != null)
        {
            Color[] cols = new Color[] { Color.blue, Color.green, Color.red, Color.yellow };
            Vector3[] offsets = new Vector3[] { new Vector3(0, 0.2f, 0), new Vector3(0, 0.4f, 0), new Vector3(0, 0.6f, 0), new Vector3(0, 0.8f, 0) };
            foreach (Point p in m_map.CellLocations)
            {
                Cell dest = m_map[p];
                // cells, srcs, invdirs and offset are read with the same [i][j], so their entries
                // must stay in matching order.
                Point[][] cells = new Point[][] { new Point[2] { p + new Point(-1, -1), p + new Point(1, -1) }, new Point[2] { p + new Point(1, -1), p + new Point(1, 1) } };
                int[] dests = new int[] { 1, 2 };
                int[][] srcs = new int[][] { new int[] { 8, 2 }, new int[] { 1, 4 } };
                int[][] invdirs = new int[][] { new int[] { 6, 12 }, new int[] { 12, 9 } };
                Vector3 position = new Vector3(p.X, 0.5f, Height - 1 - p.Y);

                Vector3[][] offset = new Vector3[][] { new Vector3[] { new Vector3(-0.5f, 0.0f, 0.5f), new Vector3(0.5f, 0.0f, 0.5f) }, new Vector3[] { new Vector3(0.5f, 0.0f, 0.5f), new Vector3(0.5f, 0.0f, -0.5f) } };
                for (int i = 0; i < 2; ++i)
                {
                    if ((dest.Walls & dests[i]) == 0)
                        continue; //skip if there is no dest wall
                    for (int j = 0; j < 2; ++j)
                    {
                        if (!m_map.InBounds(cells[i][j])) continue; //skip if not in bounds
                        Cell src = m_map[cells[i][j]];
                        if ((dest.Walls & srcs[i][j]) == 0 && (src.Walls & invdirs[i][j]) == 0)
                        {
                            Gizmos.color = cols[i * 2 + j];
                            Gizmos.DrawSphere(position + offset[i][j], 0.25f);
                            Gizmos.DrawLine(position + offsets[i * 2 + j], position + offset[i][j] + offsets[i * 2 + j]);
                        }
                    }
                }
            }
        }

        // A corner marker needs both bits of the dests pair set on the cell and neither of the
        // other two bits on the diagonal neighbour; inv holds those other bits, e.g. 9 ^ 0xF = 6.
        if (ShowCorners && m_map != null)
        {
			Color[] cols = new Color[] { Color.blue, Color.green, Color.red, Color.yellow };
            foreach (Point p in m_map.CellLocations)
            {
                Vector3 position = new Vector3(p.X, 0.5f, Height - 1 - p.Y);
                Cell dest = m_map[p];
                Point[] cells = new Point[] { p + new Point(-1, -1), p + new Point(-1, 1), p + new Point(1, -1), p + new Point(1, 1) };
                int[] dests = new int[] { 9, 12, 3, 6 };
                Vector3[] offset = new Vector3[] { new Vector3(-0.5f, 0.0f, 0.5f), new Vector3(-0.5f, 0.0f, -0.5f), new Vector3(0.5f, 0.0f, 0.5f), new Vector3(0.5f, 0.0f, -0.5f) };

                for (int i = 0; i < 4; ++i)
                {
                    if (!m_map.InBounds(cells[i])) continue;
                    if (dests[i] == (dest.Walls & dests[i]))
                    {
                        int inv = dests[i] ^ 0xF;
                        Cell src = m_map[cells[i]];
                        if ((src.Walls & inv) == 0)
                        {
                            Gizmos.color = cols[i];
                            Gizmos.DrawSphere(position + offset[i], 0.25f);
                            Gizmos.DrawLine(position, position + offset[i]);
                        } 
                    }
                }
            }
        }

        if (ShowCells && m_map != null)
        {
            Color[] cols = new Color[] { Color.blue, Color.green, Color.red, Color.yellow };
            foreach (Point p in m_map.CellLocations)
            {
                Vector3 position = new Vector3(p.X, 0.5f, Height - 1 - p.Y);
                Cell cell = m_map[p];
                for (int i = 0; i < 4; ++i)
                {
                    // Direction values 0 to 3 index both the colour table and
                    // GizmoDirectionOffsets; a wall draws a small sphere and a door a wire cube at
                    // the same offset.
                    Direction dir = (Direction)i;
                    if (cell.HasWall(dir))
                    {
                        Gizmos.color = cols[i];
                        Gizmos.DrawSphere(position + GizmoDirectionOffsets[i], 0.05f);
                    }
                    if (cell.HasDoor(dir))
                    {
                        Gizmos.color = cols[i];
                        Gizmos.DrawWireCube(position + GizmoDirectionOffsets[i], new Vector3(0.1f, 0.1f, 0.1f));
                    }
                }   
            }
        }


		if(ShowPaths && m_map != null)
		{	
			GameObject go = GameObject.FindGameObjectWithTag("Player");
			if(null != go)
			{
				// The player's GridTransform position is in world x/z, so its row is flipped back
				// to map coordinates before asking Paths for distances.
				Point start = go.GetComponent<GridTransform>().Position;
				start = new Point(start.X, Height - 1 - start.Y);
				
				
				foreach(Point p in m_map.TileLocations)
				{
					int dist = m_map.Paths.Distance(start, p);
					Vector3 pos = new Vector3(p.X, 0.5f, Height - 1 - p.Y);
					// A distance of int.MaxValue marks a tile with no path from the player's tile,
					// drawn red; reachable tiles are green.
					Gizmos.color = ((dist == int.MaxValue) ? Color.red : Color.green);
					Gizmos.DrawWireSphere(pos, 0.5f);
				}
			}
		}
		
		if(ShowGraph && m_map != null && m_map.Graph != null)
		{
			foreach(MapGraph.MapNode node in m_map.Graph.Nodes)
			{				
				Vector3 pos = GetNodePosition(node);
				float size = 0.25f;
				// Colour comes from the node type and door nodes are drawn twice as large; open
				// nodes are halved afterwards, so an open door node gets radius 0.25.
				switch(node.Type)
				{
				case DungeonGenerator.MapGraph.MapNodeType.Start: 
					Gizmos.color = Color.green;
					break;
				case DungeonGenerator.MapGraph.MapNodeType.Door: 
					Gizmos.color = Color.red;	
					size = 0.5f;
					break;
				case DungeonGenerator.MapGraph.MapNodeType.Room:
					Gizmos.color = Color.blue;
					break;
				default:
					Gizmos.color = Color.white;
					break;
				}
				if(m_map.Graph.OpenNodes.Contains(node))
				{
					size *= 0.5f;
				}
				Gizmos.DrawWireSphere(pos, size);
				float offset = 0.0f;
				foreach(MapGraph.MapNode nextNode in node.Edges)
				{
					Vector3 nextPos = GetNodePosition(nextNode);
					Gizmos.DrawLine(pos, nextPos);
					offset += 0.1f;
				}
			}
			
			// The last open node is ringed in yellow at its Position rather than at its centroid.
			MapGraph.MapNode nextCell = m_map.Graph.OpenNodes.LastOrDefault();
			if(nextCell != null)
			{
				Vector3 pos = new Vector3(nextCell.Position.X,  0.5f, Height - 1 - nextCell.Position.Y);
                Gizmos.color = Color.yellow;
				Gizmos.DrawWireSphere(pos, 0.5f);
			}
		}

        // Draws a line from each collapsed node's centroid to every map point it covers, coloured
        // by node type.
        if (ShowCollapsePoints && m_map != null && m_map.Graph != null)
        {
            bool first = false;
            foreach (MapGraph.MapNode node in m_map.Graph.CollapsedNodes)
            {
                Color col = Color.white;
                switch (node.Type)
                {
                    case MapGraph.MapNodeType.Start:
                        col = Color.green;
                        break;
                    case MapGraph.MapNodeType.Door:
                        col = Color.red;
                        break;
                    case MapGraph.MapNodeType.Room:
                        col = Color.blue;
                        break;
                    default:
                        col = Color.white;
                        break;
                }
                if (first)
                {
                    col = Color.green;
                    first = false;
                }
                Gizmos.color = col;
                Vector3 pos = GetCollapsedNodePosition(node);
                foreach(Point p in node.Points)
                {
                    Vector3 ppos = new Vector3(p.X, 0.5f, Height - 1 - p.Y);
                    Gizmos.DrawLine(pos, ppos);
                }
            }
        }
		
        if (ShowCollapse && m_map != null && m_map.Graph != null)
        {
			// The first collapsed node is drawn green whatever its type.
			bool first = true;
			foreach(MapGraph.MapNode node in m_map.Graph.CollapsedNodes)
			{
                Vector3 pos = GetCollapsedNodePosition(node);
                float size = 0.5f;
                Color col = Color.white;
                switch (node.Type)
                {
                    case MapGraph.MapNodeType.Start:
					col = Color.green;
                        break;
                    case MapGraph.MapNodeType.Door:
					col = Color.red;	
                        break;
                    case MapGraph.MapNodeType.Room:
					col = Color.blue;
                        break;
                    default:
					col = Color.white;
                        break;
                }
				if(first)
				{
					col = Color.green;
					first = false;
				}
                Gizmos.color = col;
                Gizmos.DrawWireSphere(pos, size);

				Color wireCol = col;
				Gizmos.color = wireCol;
                foreach (MapGraph.MapNode next in node.Edges)
                {
                    Vector3 nextPos = GetCollapsedNodePosition(next);
                    Gizmos.DrawLine(pos, nextPos);
                }
				
				Gizmos.color = col;
				if(ShowCollapsePoints)
				{
	                foreach (Point p in node.Points)
	                {
	                    Vector3 offset = new Vector3(p.X,  0.5f, Height - 1 - p.Y);
	                    Gizmos.DrawLine(pos, offset);
	                }
				}
				
				// A door node must hold at least two points; the magenta line runs to the midpoint
				// of the first two cells, e.g. (3,4) and (3,5) with Height 16 give z (11 + 10) / 2
				// = 10.5. A door node with exactly one edge gets a second sphere one unit higher.
				if(MapGraph.MapNodeType.Door == node.Type)
				{
					Point dest = node.Points[0];
					Point source = node.Points[1];
					
					Vector3 doorpos = new Vector3(dest.X, 0.5f, Height - 1 - dest.Y);
					doorpos += new Vector3(source.X, 0.5f, Height - 1 - source.Y);
					doorpos *= 0.5f;
					
					Gizmos.color = Color.magenta;
					Gizmos.DrawLine(pos, doorpos);
					
					if(node.Edges.Count == 1)
					{
						Gizmos.DrawWireSphere(pos + Vector3.up, size);
					}
				}
			}
			
            MapGraph.MapNode nextCell = m_map.Graph.OpenNodes.LastOrDefault();
            if (nextCell != null)
            {
                Vector3 pos = new Vector3(nextCell.Position.X, 0.5f, Height - 1 - nextCell.Position.Y);
                Gizmos.color = Color.yellow;
                Gizmos.DrawWireSphere(pos, 0.5f);
            }

			// m_currentNode is drawn in cyan, and its edges are drawn between raw Positions, not
			// centroids.
			MapGraph.MapNode currentCell = m_map.Graph.m_currentNode;
			if(currentCell != null)
			{
				Vector3 pos = new Vector3(currentCell.Position.X, 0.5f, Height - 1 - currentCell.Position.Y);
				Gizmos.color = Color.cyan;
				Gizmos.DrawWireSphere(pos, 0.5f);
				
				foreach (MapGraph.MapNode next in currentCell.Edges)
                {
                    Vector3 nextPos = new Vector3(next.Position.X, 0.5f, Height - 1 - next.Position.Y);
                    Gizmos.DrawLine(pos, nextPos);
                }
			}
        }
	}

    private void GameModeChanged()
    {
        // Music changes only when the mode becomes Adventure; other modes leave the current track
        // playing.
        if (Game.CurrentMode == GameMode.Adventure)
            FlowController.Instance.PlayMusic(Style.Music);

    }

    [ContextMenu("Destroy Dungeon")]
    public void DestroyDungeon()
    {
        Transform parent = transform;
        // DestroyImmediate detaches the child at once, so index 0 moves on to the next child and
        // the loop stops when none are left; this removes the static, dynamic, monster and player
        // objects of the previous build.
        while (parent.GetChildCount() > 0)
        {
            DestroyImmediate(parent.GetChild(0).gameObject);
        }

        // Clears the grid manager to the current Width and Height before anything new is placed.
        GetComponent<BlockGridManager>().Reset(Width, Height);
        
    }

	[ContextMenu("Randomize")]
    void NewSeed()
    {
        // The int overload of Range excludes the upper bound, so seeds run from 0 to int.MaxValue
        // - 1.
        Seed = UnityEngine.Random.Range(0, int.MaxValue);
    }


    [ContextMenu("Create Dungeon")]
    public void BuildDungeon()
    {
        DestroyDungeon();

        Stopwatch time = new Stopwatch();
        time.Start();

        UnityEngine.Debug.LogWarning("Building Dungeon: Lv " + Level + ", Seed " + Seed + ", Style " + Style.name);
        
        // Reseeding before each phase makes each phase's random draws depend only on Seed, so a
        // change in how many draws one phase makes doesn't shift what later phases produce.
        UnityEngine.Random.seed = Seed;
        GenerateMap();
        UnityEngine.Debug.LogWarning("Dungeon Map " + time.ElapsedMilliseconds);

        // Walls are computed once and shared: the static pass places plain walls and the dynamic
        // pass places doors.
        List<Wall> walls = m_map.GetWalls();

        UnityEngine.Random.seed = Seed;
        GenerateStaticDungeon(walls);
        UnityEngine.Debug.LogWarning("Dungeon Static " + time.ElapsedMilliseconds);

        UnityEngine.Random.seed = Seed;
        GenerateDynamicDungeon(walls);
        UnityEngine.Debug.LogWarning("Dungeon Dynamic " + time.ElapsedMilliseconds);

        UnityEngine.Random.seed = Seed;
        GenerateMonsters();
        UnityEngine.Debug.LogWarning("Dungeon Monsters " + time.ElapsedMilliseconds);

        SetEnvironment();
		// Reseeds from the clock so gameplay randomness after the build differs between runs; the
		// cast truncates to whole seconds.
		UnityEngine.Random.seed = (int)Time.realtimeSinceStartup;
        UnityEngine.Debug.LogWarning("Dungeon Time " + time.ElapsedMilliseconds);
    }
	
	
	
	public void SaveDungeon(XmlWriter writer)
	{
		writer.WriteStartElement("Dungeon");

		
		// Grid
		writer.WriteStartElement("Grid");
		BlockGridManager bgm = GetComponent<BlockGridManager>();
		// Visibility flags are stored as bytes 1 and 0, and LoadDungeon maps any non-zero byte
		// back to true.
		XmlWriterEx.Write(writer, Array.ConvertAll(bgm.Visibility, b=>(b ? (byte)1 : (byte)0)));
		writer.WriteEndElement();

        // Dynamic Objects
        writer.WriteStartElement("DynamicObjects");
        writer.WriteAttributeString("count", DynamicObjects.childCount.ToString());
		int index = 0;
        foreach (Transform part in DynamicObjects.transform)
        {
            // all the names are "*Clone" so strip it out
            string name = part.name.Substring(0, part.name.Length - "(Clone)".Length);
            
            // Object <>
            writer.WriteStartElement("DynamicObject");
			writer.WriteAttributeString("index", index.ToString());
			++index;
            writer.WriteAttributeString("type", name);
            XmlWriterEx.Write(writer, part.position);
            // Objects on the grid save their GridTransform direction, so the value written is
            // always a direction that LoadDynamicObjects reads back as a GridDirection.
            GridTransform gt = part.GetComponent<GridTransform>();
            if (gt != null)
            {
                XmlWriterEx.Write(writer, gt.Direction);
            }
            else
            {
                // Objects without a grid place, such as doors, keep their turn as a direction.
                XmlWriterEx.Write(writer, GridTransform.QuaternionToDirection(part.rotation));
            }

            // Components
            foreach(SerializableDungeonComponent serObj in part.gameObject.GetComponents<SerializableDungeonComponent>())
            {
                // One element per SerializableDungeonComponent, named by its full type name;
                // LoadDynamicObjects reads them in the order GetComponents returns them on the
                // fresh prefab, so that prefab must carry the same components in the same order.
                writer.WriteStartElement(serObj.GetType().ToString());
                serObj.WriteXml(writer);
                writer.WriteEndElement();
            }

            // </Object>
            writer.WriteEndElement();
        }

        // </DynamicObjects>
        writer.WriteEndElement();
		
		
		// Monsters
        writer.WriteStartElement("Monsters");
        writer.WriteAttributeString("count", Monsters.childCount.ToString());
        foreach (Transform part in Monsters.transform)
        {
            PartyComponent pc = part.GetComponent<PartyComponent>();
            // <MonsterGroup>
            writer.WriteStartElement("MonsterGroup");
            // Only living members are counted and written, so dead monsters are not restored.
            writer.WriteAttributeString("count", pc.Party.LivingMembers.Count().ToString());
            GridTransform gt = part.GetComponent<GridTransform>();
            // GridTransform.Position is in world x/z, which LoadMonsters uses as x and z directly
            // without flipping.
            XmlWriterEx.Write(writer, gt.Position);
            XmlWriterEx.Write(writer, gt.Direction);
            foreach (Monster m in pc.Party.LivingMembers)
            {
                writer.WriteStartElement("Monster");
                XmlWriterEx.Write(writer, m.MonsterClass.name);
                XmlWriterEx.Write(writer, m.Level);
                writer.WriteEndElement();
            }

            // </MonsterGroup>
            writer.WriteEndElement();
        }

        // </Monsters>
        writer.WriteEndElement();

        
		
		// Player
        writer.WriteStartElement("Player");
        // A GameObject tagged Player must exist when saving; its raw transform is stored, not a
        // grid cell.
        GameObject Player = GameObject.FindWithTag("Player");
        XmlWriterEx.Write(writer, Player.transform.position);
        XmlWriterEx.Write(writer, Player.transform.rotation);
        // </Player>
        writer.WriteEndElement();

        // </Dungeon>
        writer.WriteEndElement();
		
	}
	
	public void LoadDungeon(XmlReader reader)
	{
        // Map and static geometry are regenerated from Seed rather than read, because the XML
        // holds no walls; Seed, Style, Width and Height must match the values in use when the save
        // was written.
        DestroyDungeon();

        Stopwatch time = new Stopwatch();
        time.Start();

        UnityEngine.Debug.LogWarning("Building Dungeon: Lv " + Level + ", Seed " + Seed + ", Style " + Style.name);

        UnityEngine.Random.seed = Seed;
        GenerateMap();
        UnityEngine.Debug.LogWarning("Dungeon Map " + time.ElapsedMilliseconds);

        List<Wall> walls = m_map.GetWalls();

        UnityEngine.Random.seed = Seed;
        GenerateStaticDungeon(walls);
        UnityEngine.Debug.LogWarning("Dungeon Static " + time.ElapsedMilliseconds);

		// Elements are read in the order SaveDungeon writes them: Dungeon, Grid, DynamicObjects,
		// Monsters, Player.
		reader.MoveToContent();
		reader.ReadStartElement("Dungeon");
		
		reader.MoveToContent();	    // <Grid>
		reader.ReadStartElement("Grid");


        BlockGridManager bgm = GetComponent<BlockGridManager>();
		bgm.Visibility = Array.ConvertAll(XmlReaderEx.Read<byte[]>(reader), b => b != 0);

        reader.ReadEndElement();

        // </Dynamic Objects>
        UnityEngine.Random.seed = Seed;
        // Dynamic objects include the entrance part, doors, switches, clutter and treasure, so
        // none of those are regenerated here.
        LoadDynamicObjects(reader);
        UnityEngine.Debug.LogWarning("Dungeon Dynamic " + time.ElapsedMilliseconds);


        UnityEngine.Random.seed = Seed;
        LoadMonsters(reader);
        UnityEngine.Debug.LogWarning("Dungeon Monsters " + time.ElapsedMilliseconds);



		reader.MoveToContent();	    // <Player>
		reader.ReadStartElement("Player");

        UnityEngine.Vector3 pos = XmlReaderEx.Read<UnityEngine.Vector3>(reader);
        UnityEngine.Quaternion rot = XmlReaderEx.Read<UnityEngine.Quaternion>(reader);
        // The player is placed at the saved transform instead of through CreateEntrance, whose
        // entrance part comes back among the dynamic objects.
        SpawnPlayer(pos, rot);
		
        reader.ReadEndElement();

        // </Dungeon>
        reader.ReadEndElement();

        SetEnvironment();
		UnityEngine.Random.seed = (int)Time.realtimeSinceStartup;
        UnityEngine.Debug.LogWarning("Dungeon Time " + time.ElapsedMilliseconds);
	}
	
	/// <summary>
	/// Each MonsterGroup holds a living-member count, a position, a direction and that many Monster
	/// elements, each with a class name and a level; the group is rebuilt with the saved classes
	/// rather than drawing new ones.
	/// </summary>
	private void LoadMonsters(XmlReader reader)
	{
		// Parent
        GameObject dynamicObjectsObject = new GameObject("Monsters");
        Monsters = dynamicObjectsObject.transform;
        Monsters.parent = transform;
		
        reader.MoveToContent();
        // <Monsters> count=N
        int monsterGroupCount = int.Parse(reader.GetAttribute("count"));
        reader.ReadStartElement("Monsters");
		
		// The end element of Monsters is consumed only when the saved count is above zero.
		if(monsterGroupCount > 0)
		{
        for (int i = 0; i < monsterGroupCount; ++i)
        {
            // <MonsterGroup>
            reader.MoveToContent();
            int monsterCount = int.Parse(reader.GetAttribute("count"));
            reader.ReadStartElement("MonsterGroup");

            Point position = XmlReaderEx.Read<Point>(reader);
            GridDirection gridDir = XmlReaderEx.Read<GridDirection>(reader);

            // <Object>
            Vector3 unityPos = new Vector3(position.X, 0, position.Y);
            Quaternion unityDir = GridTransform.DirectionToQuaternion(gridDir);

            List<int> levels = new List<int>();
            List<MonsterClass> monsters = new List<MonsterClass>();
            for (int j = 0; j < monsterCount; ++j)
            {
                // <Monster>
                reader.ReadStartElement("Monster");
                string className = XmlReaderEx.Read<string>(reader);
                int level = XmlReaderEx.Read<int>(reader);

                levels.Add(level); //just save the monster levels
                // The class is found by name in the style's monster set, taking the first match.
                MonsterClass mc = Style.MonsterSet.Monsters.Find(m => m.name == className);
                monsters.Add(mc);

                // </Monster>
                reader.ReadEndElement();
            }

            // </MonsterGroup>
            reader.ReadEndElement();

            // Uses the private overload so the group keeps its saved rotation and the battle slot
            // layout that follows from its size.
            SpawnMonsterGroup(unityPos, unityDir, levels, monsters);

        }


        // </Monsters>
        reader.ReadEndElement();
		}
	}

    private void LoadDynamicObjects(XmlReader reader)
    {
        // Parent
        GameObject dynamicObjectsObject = new GameObject("DynamicObjects");
        DynamicObjects = dynamicObjectsObject.transform;
        DynamicObjects.parent = transform;

        reader.MoveToContent();
        // <DynamicObjects> count=N
        int childCount = int.Parse(reader.GetAttribute("count"));
        reader.ReadStartElement("DynamicObjects");

        if (childCount > 0)
        {
            reader.MoveToContent();
            // The loop runs while the next element is a DynamicObject; the count attribute only
            // checks the result afterwards.
            while (reader.Name == "DynamicObject")
            {
                // <DynamicObject>
                string type = reader.GetAttribute("type");
                reader.ReadStartElement("DynamicObject");
                Vector3 position = XmlReaderEx.Read<Vector3>(reader);
                GridDirection gridDir = XmlReaderEx.Read<GridDirection>(reader);

                // <Object>
                Quaternion rotation = GridTransform.DirectionToQuaternion(gridDir);


                // A type is first looked up among the style's parts, then among the three treasure
                // names; any other name logs an error and returns, leaving the remaining objects
                // unread.
                Transform prefab = Style.FindPartByName(type);
                if (null == prefab)
                {
                    switch (type)
                    {
                        case "TreasureChestLg": prefab = TreasureLarge; break;
                        case "TreasureChestMd": prefab = TreasureMedium; break;
                        case "TreasureChestSm": prefab = TreasureSmall; break;
                        default:
                            UnityEngine.Debug.LogError("Bad object " + type);
                            return;
                    }

                }

                // The saved world position is used as is, while the rotation comes from the saved
                // grid direction.
                Transform part = Instantiate(prefab, position, rotation) as Transform;
                part.parent = DynamicObjects;
                foreach (SerializableDungeonComponent serObj in part.gameObject.GetComponents<SerializableDungeonComponent>())
                {
                    reader.ReadStartElement(serObj.GetType().ToString());
                    serObj.ReadXml(reader);
                    reader.ReadEndElement();
                }

                // </Object>
                reader.ReadEndElement();
                reader.MoveToContent();
            }


	        if(DynamicObjects.childCount != childCount)
	            UnityEngine.Debug.LogError("dynamic object count mismatch");

	        // </DynamicObjects>
	        reader.ReadEndElement();
        }
    }
	
	
    /// <summary>
    /// Tries Map.Generate with Seed, Seed + 1 and so on, up to 100 attempts, stopping at the first
    /// that doesn't throw GenerationException. If every attempt fails it logs and returns, leaving
    /// m_map as it was before the call.
    /// </summary>
    private void GenerateMap()
    {
        bool generated = false;
        int tries = 0;
        do
        {
            try
            {
                m_map = DungeonGenerator.Map.Generate(Width, Height, Seed + tries, Style.Settings, Style.Distribution);
                generated = true;
            }
            catch (DungeonGenerator.GenerationException e)
            {
                UnityEngine.Debug.LogError("Failed to generate map\n" + e.ToString());
                generated = false;
            }
            ++tries;
        }
        while (!generated && tries < 100);
        if (!generated)
        {
            UnityEngine.Debug.LogWarning("Dungeon Map Failed");
            return;
        }
    }

    /// <summary>
    /// Fog settings come from the style, and ambient light is black, so scene lighting depends on
    /// the player's light.
    /// </summary>
    private void SetEnvironment()
    {
        RenderSettings.ambientLight = Color.black;
        RenderSettings.fog = true;
        RenderSettings.fogMode = FogMode.Linear;
        RenderSettings.fogStartDistance = Style.Environment.FogStart;
        RenderSettings.fogEndDistance = Style.Environment.FogEnd;
        RenderSettings.fogColor = Style.Environment.FogColor;
    }

    private void GenerateStaticDungeon(List<Wall> walls)
    {
        // Parent
        GameObject staticObjectsObject = new GameObject("StaticObjects");
        StaticObjects = staticObjectsObject.transform;
        StaticObjects.parent = transform;

        // Each reachable map point gets a random ceiling and floor; x and the flipped row set the
        // position while the prefab keeps its own height.
        for (int y = 0; y < Height; ++y)
        {
            for (int x = 0; x < Width; ++x)
            {
                if (m_map.IsPointReachable(new Point(x, y)))
                {
                    Transform part = Instantiate(RNG.SelectOne<Transform>(Style.Parts.Ceilings)) as Transform;
                    part.position = new Vector3(x, part.position.y, Height - 1 - y);
                    part.transform.parent = StaticObjects;
                    part = Instantiate(RNG.SelectOne<Transform>(Style.Parts.Floors)) as Transform;
                    part.position = new Vector3(x, part.position.y, Height - 1 - y);
                    part.transform.parent = StaticObjects;
                }
            }
        }

        // walls -- could combine these loops by checking the wall type for the door flag
        foreach (Wall w in walls)
        {
            // Door walls are skipped here because GenerateDynamicDungeon places them as dynamic
            // objects.
            if (w.Door)
                continue;
            Vector3 position = new Vector3(w.Location.X, 0.5f, Height - 1 - w.Location.Y);
            // Each wall belongs to a cell and is shifted half a cell toward its edge: South moves
            // -0.5 in z because world z is flipped, and West moves -0.5 in x. North and East walls
            // are expected to be stored on the neighbouring cell as South and West.
            if (w.Orientation == Direction.South)
                position.z -= 0.5f;
            if (w.Orientation == Direction.West)
                position.x -= 0.5f;

            Quaternion rotation = Quaternion.identity;
            // Only South walls are turned 90 degrees about y; West walls keep the prefab's default
            // facing.
            if (w.Orientation == Direction.South)
                rotation = Quaternion.AngleAxis(90.0f, new Vector3(0.0f, 1.0f, 0.0f));

            Transform newWall;

            Transform prefabWall;
            bool locked = false;

            // find if this is a key
            foreach (LockedDoor lk in Map.LockedDoors)
            {
                // A wall counts as holding a switch when a lock with WallSwitch set has its Key at
                // this wall's cell.
                if (lk.WallSwitch && lk.Key == w.Location)
                {
                    locked = true;
                    break;
                }
            }
            if (locked)
            {
                prefabWall = Style.Parts.Walls[0]; //a white wall with no relief
            }
            else
            {
                prefabWall = RandomEx.FromArray(Style.Parts.Walls);
            }
            newWall = Instantiate(prefabWall, position, rotation) as Transform;
            newWall.parent = StaticObjects;
        }

        List<CornerWall> corners = m_map.GetCorners();
        foreach (CornerWall c in corners)
        {
            Vector3 position = new Vector3(c.Location.X, 0.0f, Height - 1 - c.Location.Y);

            // Corner selects the corner prefab; adding to localPosition keeps the prefab's own
            // offset on top of the cell position, and caps below work the same way.
            Transform newObject = Instantiate(Style.Parts.Corners[c.Corner]) as Transform;
            newObject.localPosition += position;
            newObject.parent = StaticObjects;
        }
        List<CornerWall> caps = m_map.GetCaps();
        foreach (CornerWall c in caps)
        {
            Vector3 position = new Vector3(c.Location.X, 0.0f, Height - 1 - c.Location.Y);

            Transform newObject = Instantiate(Style.Parts.Caps[c.Corner]) as Transform;
            newObject.localPosition += position;
            newObject.parent = StaticObjects;
        }
    }
    private void GenerateDynamicDungeon(List<Wall> walls)
    {
        // Parent
        GameObject dynamicObjectsObject = new GameObject("DynamicObjects");
        DynamicObjects = dynamicObjectsObject.transform;
        DynamicObjects.parent = transform;

        
        // doors -- could combine this and the walls to one big loop
        List<Transform> doors = new List<Transform>();
        List<LockedDoor> locks = new List<LockedDoor>();
        foreach (Wall w in walls)
        {
            if (!w.Door)
                continue;
            Vector3 position = new Vector3(w.Location.X, 0.5f, Height - 1 - w.Location.Y);

            if (w.Orientation == Direction.South)
                position.z -= 0.5f;
            if (w.Orientation == Direction.West)
                position.x -= 0.5f;

            Quaternion rotation = Quaternion.identity;
            if (w.Orientation == Direction.South)
                rotation = Quaternion.AngleAxis(90.0f, new Vector3(0.0f, 1.0f, 0.0f));

            bool locked = false;

            // find if this is a door
            foreach (LockedDoor lk in Map.LockedDoors)
            {
                // A door is locked only when its own cell and the neighbour across the wall are
                // both among the lock's two cells, so the lock matches exactly the wall between
                // them.
                if ((lk.P0 == w.Location || lk.P1 == w.Location))
                {
                    Point adjacent = Map.MoveTo(w.Location, w.Orientation);
                    if (lk.P0 == adjacent || lk.P1 == adjacent)
                    {
                        locked = true;
                        locks.Add(lk);
                        break;
                    }
                }
            }

            Transform prefab = locked ? Style.Parts.LockedDoor : Style.Parts.PartDoor;
            Transform newObject = Instantiate(prefab, position, rotation) as Transform;
            if (locked)
            {
                doors.Add(newObject);
            }
            newObject.parent = DynamicObjects;
        }

        if (Style.Clutter != null && Style.Clutter.Length > 0)
        {
            List<Point> clutterSpots = Map.GetClutterLocations();
            // One clutter piece per six candidate spots, drawn with replacement: 30 spots give 5
            // picks, and the same spot may be picked twice. Each piece is then jittered up to 0.4
            // in x and z.
            int clutterAmount = (clutterSpots.Count) / 6;
            List<Point> clutterLocations = new List<Point>();
            for (int i = 0; i < clutterAmount; i++)
            {
                clutterLocations.Add(RandomEx.FromArray(clutterSpots));
            }
            foreach (Point p in clutterLocations)
            {
                Vector3 position = new Vector3(p.X, 0.0f, Height - 1 - p.Y);
                position += new Vector3(UnityEngine.Random.value * 0.8f - 0.4f, 0.0f, UnityEngine.Random.value * 0.8f - 0.4f);
                Transform prefab = RandomEx.FromArray(Style.Clutter);
                Transform newObject = Instantiate(prefab, position, Quaternion.identity) as Transform;
                newObject.parent = DynamicObjects;
            }

        }
        // other "special" cells
        foreach (SpecialCell s in Map.SpecialCells)
        {
            Vector3 position = new Vector3(s.Location.X, 0.0f, Height - 1 - s.Location.Y);
            switch (s.Type)
            {
                // Besides placing the entrance part, CreateEntrance spawns the player here.
                case SpecialCellType.Entrance:
                    CreateEntrance(DynamicObjects, position, s.Orientation);
                    break;
                case SpecialCellType.Exit:
                    Transform newObject = Instantiate(Style.Parts.Artifact, position, Quaternion.identity) as Transform;
                    newObject.parent = DynamicObjects;
                    break;
				case SpecialCellType.Archway:
					position = new Vector3(s.Location.X, 0.5f, Height - 1 - s.Location.Y);
        			if (s.Orientation == Direction.South)
            			position.z -= 0.5f;
        			if (s.Orientation == Direction.West)
            			position.x -= 0.5f;

        			Quaternion rotation = Quaternion.identity;
        			if (s.Orientation == Direction.South)
            			rotation = Quaternion.AngleAxis(90.0f, new Vector3(0.0f, 1.0f, 0.0f));
					
                    newObject = Instantiate(Style.Parts.Archway, position, rotation) as Transform;
                    // An archway is made with the dynamic objects, so it is saved and loaded
                    // with them.
                    newObject.parent = DynamicObjects;
					break;
                // Monster cells are left to GenerateMonsters, which runs after this phase.
                case SpecialCellType.Monster:
                    break;
                case SpecialCellType.Treasure:
                    Transform[] treasures = new Transform[] { TreasureSmall, TreasureMedium, TreasureLarge };
                    // Quality 0, 1 and 2 pick the small, medium and large chest, and the same
                    // Quality is copied to the Treasure component found in the chest's children.
                    Transform treasure = treasures[s.Quality];
                    newObject = Instantiate(treasure, position, Quaternion.identity) as Transform;
                    newObject.parent = DynamicObjects;
                    // good old unity hierarchy!!
                    newObject.GetComponentInChildren<Treasure>().Quality = s.Quality;
                    break;
                case SpecialCellType.Trap:
                    newObject = Instantiate(RandomEx.FromArray(Style.Parts.Traps), position, Quaternion.identity) as Transform;
                    newObject.parent = DynamicObjects;
                    break;
                default:
                    // Any other cell type throws, and the exception propagates out of
                    // BuildDungeon.
                    throw new GenerationException("Unknown cell type");
            }
        }

        // when all the doors are in place, we add in the activators
        for (int i = 0; i < doors.Count; i++)
        {
            // The door and its switch receive the same TriggerId, which ties the switch to the
            // door it opens.
            Point lockLoc = locks[i].Key;
            Transform door = doors[i];
            MovingDoor doorTrig = door.GetComponent<MovingDoor>();
            doorTrig.Locked = true;
            doorTrig.TriggerId = locks[i].Trigger;
            Transform obj;
            // calculate the position of the object
            Vector3 position = new Vector3(lockLoc.X, 0.0f, Height - 1 - lockLoc.Y);
            Quaternion rotation = Quaternion.identity;

            // create it
            if (locks[i].WallSwitch)
            {
                obj = Instantiate(Style.Parts.WallSwitch) as Transform;
                // A wall switch is turned and shifted half a cell toward its wall's edge, both
                // applied on top of the prefab's own transform.
                obj.localRotation = DirectionToRotation(locks[i].WallOrientation) * obj.localRotation;
                obj.localPosition += DirectionToOffset(locks[i].WallOrientation) + position;
            }
            else
            {
                obj = Instantiate(Style.Parts.FloorSwitch, position, rotation) as Transform;
            }
            obj.parent = DynamicObjects;
            obj.GetComponent<Switch>().TriggerId = locks[i].Trigger;
            // Dir is set from WallOrientation for floor switches as well as wall switches.
            obj.GetComponent<Switch>().Dir = locks[i].WallOrientation;
        }
    }

    private void GenerateMonsters()
    {
        // Parent
        GameObject monstersObject = new GameObject("Monsters");
        Monsters = monstersObject.transform;
        Monsters.parent = transform;
		
		// Every monster cell spawns one party, and two monsters are planned per party.
		List<SpecialCell> monsterPartyCells = m_map.SpecialCells.Where(sc=>sc.Type == SpecialCellType.Monster).ToList();
		int partyCount = monsterPartyCells.Count();
		int monsterCount = 2 * partyCount;
		
		// decide the number of monsters of each class
		int[] classCounts = new int[3];
		int[] levels = new int[3];
		// Example with 5 parties (10 monsters) at Level 0: (10 + 3) / 4 = 3 monsters at level 2,
		// none at level 3, and the remaining 7 at level 1.
		if(Level == 0)
		{
			// levelless dungeons are always weakest
			levels[1] = 2;
			classCounts[1] = (monsterCount + 3) / 4;
			levels[2] = 3;
			classCounts[2] = 0;
			levels[0] = 1;
			classCounts[0] = monsterCount - classCounts[1] - classCounts[2];
		}
		else
		{
	        // Example with 10 monsters at Level 3: 10 / 3 = 3 at level 3, 10 / 5 = 2 at level 5,
	        // and the remaining 5 at level 4.
	        levels[0] = 1 + Level - 1;
	        classCounts[0] = (monsterCount) / 3;
	        levels[1] = 1 + Level + 1;
	        classCounts[1] = (monsterCount) / 5;
	        levels[2] = 1 + Level;
	        classCounts[2] = monsterCount - classCounts[0] - classCounts[1];
		}


        List<int> monsterLevels = new List<int>(monsterCount);
        for (int j = 0; j < 3; j++)
        {
            for (int i = 0; i < classCounts[j]; ++i)
            {
                monsterLevels.Add(levels[j]);
            }
        }
        // Shuffling spreads the level mix randomly across the parties filled below.
        RandomEx.Shuffle(RNG.Instance, monsterLevels);
		
		// assign at least one monster to each party
        List<int>[] monsterPartiesLevels = new List<int>[partyCount];
        // The first partyCount shuffled levels give every party one monster; this always fits,
        // since there are twice as many levels as parties.
        for (int i = 0; i < partyCount; ++i)
        {
			monsterPartiesLevels[i] = new List<int>();
            monsterPartiesLevels[i].Add(monsterLevels[i]);
        }

        int maxPerParty = 4;
        monsterCount -= partyCount;
        // The remaining partyCount levels go to random parties that still have fewer than 4
        // members. The retry loop always ends, because 2 monsters per party is less than the cap
        // of 4.
        for (int i = 0; i < monsterCount; ++i)
        {
            int index;
            do
            {
                // find a slot that is free
                index = RNG.Instance.Next(0, partyCount);
            }
            while (monsterPartiesLevels[index].Count >= maxPerParty);

            monsterPartiesLevels[index].Add(monsterLevels[i + partyCount]);
        }

        // Random number of monsters per node
        for (int i = 0; i < monsterPartyCells.Count; ++i)
        {
			SpecialCell cell = monsterPartyCells[i];
			Vector3 position = new Vector3(cell.Location.X, 0, Height - 1 - cell.Location.Y);
            // Party i spawns at monster cell i with identity rotation; classes are chosen by level
            // in the public SpawnMonsterGroup.
            SpawnMonsterGroup(position, monsterPartiesLevels[i]);
        }
    }
    /// <summary>
    /// East and any other value fall through to the identity rotation.
    /// </summary>
    private Quaternion DirectionToRotation(Direction direction)
    {
        switch (direction)
        {
            case Direction.North: return Quaternion.AngleAxis(270.0f, Vector3.up);
            case Direction.South: return Quaternion.AngleAxis(90.0f, Vector3.up);
            case Direction.West: return Quaternion.AngleAxis(180.0f, Vector3.up);
        }
        return Quaternion.identity;
    }
    /// <summary>
    /// Gives the half-cell shift from a cell centre to the given edge in world axes; East and West
    /// move x, North and South move z.
    /// </summary>
    private Vector3 DirectionToOffset(Direction direction)
    {
        Vector3 offset = Vector3.zero;
        switch (direction)
        {
            case Direction.North:
                offset.z += 0.5f;
                break;
            case Direction.South:
                offset.z -= 0.5f;
                break;
            case Direction.East:
                offset.x += 0.5f;
                break;
            case Direction.West:
                offset.x -= 0.5f;
                break;
        }
        return offset;
    }

    private void CreateEntrance(Transform parent, Vector3 position, DungeonGenerator.Direction direction)
    {
        UnityEngine.Debug.LogWarning("Entrance: " + position + " " + direction);
        // place the entrance
        Vector3 playerPos = position;

        Quaternion playerRot = Quaternion.identity;

        // only do this if we have door enterances, otherwise just set the player in the center of the room        
        if (Style.Settings.exitIsDoor)
        {
            // Door entrances are raised to wall height, moved to the cell edge and turned to face
            // along that edge.
            position.y = 0.5f;

            position += DirectionToOffset(direction);

            playerRot = DirectionToRotation(direction);

            // only need door here
        }

        Transform newObject = Instantiate(Style.Parts.PartEntrance, position, playerRot) as Transform;
        newObject.parent = parent;

        // The player's facing uses its own table, e.g. North gives 180 degrees, separate from the
        // rotation applied to the entrance part.
        switch (direction)
        {
            case Direction.North: playerRot = Quaternion.AngleAxis(180.0f, Vector3.up); break;
            case Direction.East: playerRot = Quaternion.AngleAxis(270.0f, Vector3.up); break;
            case Direction.South: playerRot = Quaternion.AngleAxis(0.0f, Vector3.up); break;
            case Direction.West: playerRot = Quaternion.AngleAxis(90.0f, Vector3.up); break;
        }

        SpawnPlayer(playerPos, playerRot);
    }

    /// <summary>
    /// The spawner needs a child named Light; its range grows with the style's AmbientLight, e.g. 2
    /// gives a range of 2.5. The spawned transform replaces the Player field.
    /// </summary>
    private void SpawnPlayer(Vector3 position, Quaternion orientation)
    {
        Transform player = Instantiate(PlayerSpawner, position, orientation) as Transform;
        player.parent = transform;
        player.FindChild("Light").light.intensity = 1.0f;
        player.FindChild("Light").light.range = Style.Environment.AmbientLight + 0.5f;
        player.GetComponent<PlayerHud>().Party = Game.Party;
        Player = player;
    }

    /// <summary>
    /// For each level, a random class is picked from the non-null classes whose Level is at most
    /// that level; if none qualifies, it logs and picks from every non-null class instead.
    /// </summary>
    public void SpawnMonsterGroup(Vector3 position, List<int> monsterLevels)
    {
        List<MonsterClass> monsters = new List<MonsterClass>();
        for (int i = 0; i < monsterLevels.Count; ++i)
        {
            int monsterLevel = monsterLevels[i];
            // grab the list of all monster that can be spawned at 'level L' and are enabled
            IEnumerable<MonsterClass> spawnable = Style.MonsterSet.Monsters.Where(m => m != null && m.Level <= monsterLevel);
            if (spawnable.Count() == 0)
            {
                UnityEngine.Debug.LogError("Bad dungeon style: " + Style.ToString());
                spawnable = Style.MonsterSet.Monsters.Where(m => m != null);
            }
            // pick one at random
			MonsterClass monster = RNG.SelectOne(spawnable);
            monsters.Add(monster);
        }
        // Every loop pass adds one class, so this branch is taken only when monsterLevels is
        // empty.
        if (monsters.Count == 0)
        {
            UnityEngine.Debug.LogError("No valid monster types found");
            return;
        }
        else
        {
            SpawnMonsterGroup(position, Quaternion.identity, monsterLevels, monsters);
            
        }
    }
    /// <summary>
    /// Slots are laid out by index: even on the left, odd on the right, the first two in the front
    /// row. With an odd count the rear monster and a lone monster move to the centre, so 1 gives
    /// front centre and 3 give front left, front right, rear center. Groups of one or two are
    /// marked SingleRow.
    /// </summary>
    private void SpawnMonsterGroup(Vector3 position, Quaternion rotation, List<int> monsterLevels, List<MonsterClass> monsterTypes)
    {
        // create the actual parent object

        Transform newParty = Instantiate(MonsterParty, position, rotation) as Transform;
        newParty.parent = Monsters;
        PartyComponent newPartyComponent = newParty.gameObject.AddComponent<PartyComponent>();
        newPartyComponent.Party = new Party();

        int slots = monsterLevels.Count;
        for (int i = 0; i < monsterLevels.Count; ++i)
        {
            BattlePosition position2 = i % 2 == 0 ? BattlePosition.Left: BattlePosition.Right;
            BattleRow row = (i < 2 ? BattleRow.Front : BattleRow.Rear);

            if ((slots & 1) == 1)
            {
                if (i >= 2)
                    position2 = BattlePosition.Center;
                if (slots == 1)
                    position2 = BattlePosition.Center;
            }
            BattleSlot slot = new BattleSlot();
            slot.Position = position2;
            slot.Row = row;
            slot.SingleRow = (slots <= 2);
            AddMonsterToParty(newPartyComponent, monsterTypes[i], monsterLevels[i], slot);
        }
    }
	
	/// <summary>
	/// The monster is levelled up monsterLevel times from its created state, healed after each
	/// step, and added to the party before its visual is built.
	/// </summary>
	public Creature AddMonsterToParty(PartyComponent party, MonsterClass monsterType, int monsterLevel, BattleSlot slot)
	{
		Monster monster = Monster.CreateMonster(monsterType);
		for(int i = 0; i < monsterLevel; ++i)
		{
			monster.Class.LevelUp(monster, false);
			monster.Heal();
		}
		party.Party.AddToParty(monster);
		
		Transform pc = party.transform;
        Transform monsterInstance = Instantiate(monsterType.Monster, pc.position, pc.rotation) as Transform;
		
		// Sprite width grows with levels above the class's base: powerScore 1 or less gives 0.02,
		// 4 gives 0.035 and 7 or more gives 0.05, while y scale stays 1.
		int powerScore = monster.Level - monster.MonsterClass.Level;
		Vector3 scale = Vector3.Lerp(new Vector3(0.02f, 1.00f, 0.02f), new Vector3(0.05f, 1.00f, 0.05f), Mathf.Clamp01((powerScore-1)/6.0f));
		monsterInstance.localScale = Vector3.one;
		Transform monsterSprite = monsterInstance.GetChild(0);
		Vector3 spritePosition = monsterInstance.GetChild(0).localPosition;
		monsterSprite.localScale = scale;
		// The sprite is raised by five times its width, e.g. 0.035 lifts it by 0.175, on top of
		// its prefab offset.
		spritePosition.y = scale.z * 5 + spritePosition.y;
		monsterSprite.localPosition = spritePosition;
		
        SpriteAnimator anim = monsterInstance.GetComponent<SpriteAnimator>();
        anim.PrefixFront = monsterType.SpritePrefix;
        // Side and rear sprite prefixes fall back to the front prefix when left empty.
        anim.PrefixSide = monsterType.SpritePrefixSide == "" ? monsterType.SpritePrefix : monsterType.SpritePrefixSide;
        anim.PrefixRear = monsterType.SpritePrefixRear == "" ? monsterType.SpritePrefix : monsterType.SpritePrefixRear;

        monster.BattleRow = slot.Row;
        monster.BattlePosition = slot.Position;

        monsterInstance.parent = party.transform;
		MonsterController mc = monsterInstance.GetComponent<MonsterController>();
		mc.Creature = monster;
		mc.SingleRow = slot.SingleRow;
		// After parenting to the party, the local position comes from the monster's battle row and
		// position, and world rotation is reset to identity.
		monsterInstance.localPosition = mc.PartyPosition(monster.BattleRow, monster.BattlePosition);
		monsterInstance.rotation = Quaternion.identity;
		monster.Object = monsterInstance.gameObject;
		return monster;
	}
	
}
