/*
 * Draws an explored-dungeon map over a background texture. Start builds a table from cell wall and
 * door bit patterns to atlas icons. Each OnGUI frame then draws visited cells, the entrance, a
 * flashing player arrow, monster dots when ShowMonsters is set, and the mission text. Grid
 * positions are vertically flipped against map rows, so each visited check and each player or
 * monster position converts Y with mapHeight - Y - 1.
 */
using UnityEngine;

public class MapUI : MonoBehaviour {

	public Texture Background;
	public float BackgroundWidth;
	public float BackgroundHeight;
	public bool ShowMonsters;
	public float FlashRate;
	public TextureAtlas MapIcons;
	public Rect MapRect;
	public float MapIconSpacing;

	private Dungeon m_dungeon;
	private BlockGridManager m_grid;
	private MissionManager m_missions;
	private int m_pointIcon;
	private int[] m_iconMapping;
	private int[] m_playerIcons;
	private int m_entranceIcon;

	void Start()
	{
		m_missions = GameObject.Find("AdventureManager").GetComponent<MissionManager>();
		m_dungeon = GameObject.Find("Dungeon").GetComponent<Dungeon>();
		m_grid = GameObject.Find("Dungeon").GetComponent<BlockGridManager>();
		// There are 256 entries, one per 8-bit pattern, named "mapicon_000" to "mapicon_255".
		// Patterns with no atlas entry store whatever FindIndex returns for a miss.
		m_iconMapping = new int[256];
		for (int i = 0; i < m_iconMapping.Length; ++i)
		{
			string iconName = string.Format("mapicon_{0:000}", i);
			m_iconMapping[i] = MapIcons.FindIndex(iconName);
		}
		m_pointIcon = MapIcons.FindIndex("player");
		m_playerIcons = new int[] {
			MapIcons.FindIndex("player_north"),
			MapIcons.FindIndex("player_east"),
			MapIcons.FindIndex("player_south"),
			MapIcons.FindIndex("player_west")
		};
		m_entranceIcon = MapIcons.FindIndex("entrance");
	}
	
	private void DrawIcon(int index, Point p)
	{
		// An index of -1 is skipped, so missing icons draw nothing.
		if (index != -1)
		{
			TextureAtlasEntry icon = MapIcons.Entries[index];
			Rect r = new Rect(MapRect.x + p.X * MapIconSpacing, MapRect.y + p.Y * MapIconSpacing, icon.Rect.width, icon.Rect.height);
			GUI.DrawTextureWithTexCoords(r, MapIcons.Texture, icon.UvRect);
		}
	}

	void OnGUI()
	{
		GameUI.Setup();

		Rect r = GameUI.CenterRect(BackgroundWidth, BackgroundHeight);
		GUI.DrawTexture(r, Background);

		int mapHeight = m_dungeon.Map.Height;
		foreach (var loc in m_dungeon.Map.CellLocations)
		{
			if (!m_grid.HasVisited(new Point(loc.X, mapHeight-loc.Y-1))) continue;
			DungeonGenerator.Cell cell = m_dungeon.Map[loc];
			int mask = 15;
			// The low 4 bits are walls that are not doors, and the high 4 bits are doors. Example:
			// Walls 1011 and Doors 0010 give 1001 = 9 plus 2<<4 = 32, so the index is 41.
			int iconIndex = cell.Walls & ~cell.Doors & 15 & mask;
			iconIndex += (cell.Doors & mask) << 4;
			DrawIcon(m_iconMapping[iconIndex], loc);
		}

		// SpecialCells[0] is drawn with the entrance icon.
		var e = m_dungeon.Map.SpecialCells[0];
		var ep = e.Location;
		if (m_grid.HasVisited(new Point(ep.X, mapHeight-ep.Y-1)))
		{
			DrawIcon(m_entranceIcon, ep);
		}

		var player = GameObject.FindGameObjectWithTag("Player").GetComponent<GridTransform>();
		var pp = player.Position;
		// Maps Direction values 0, 1, 2, 3 to indices 0, 3, 2, 1 of the north, east, south, west
		// array.
		var remap = new int[] {
			0, 3, 2, 1
		};
		var pd = remap[(int)player.Direction];
		var pi = m_playerIcons[pd];
		GUI.color = new Color(0, 1, 0, Mathf.Abs(Mathf.Sin(Time.time * FlashRate)));
		DrawIcon(pi, new Point(pp.X, mapHeight-pp.Y-1));
		GUI.color = Color.white;

		if (ShowMonsters)
		{
			var monstersTransform = m_dungeon.transform.FindChild("Monsters");
			foreach (Transform monster in monstersTransform)
			{
				var mp = monster.GetComponent<GridTransform>().Position;
				// Adding X+Y to the phase makes monsters flash out of step with each other.
				GUI.color = new Color(1, 0, 0, Mathf.Abs(Mathf.Sin(Time.time * FlashRate + mp.X + mp.Y)));
				DrawIcon(m_pointIcon, new Point(mp.X, mapHeight-mp.Y-1));
			}
			GUI.color = Color.white;
		}

		Rect boxRect = new Rect(MapRect.x - 20, MapRect.y - 20, r.width, 60);
		GameUI.Label(boxRect, m_missions.GetMissionText());
	}

}
