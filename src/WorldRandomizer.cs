using UnityEngine;

/// <summary>
/// used to test out world randomization
/// </summary>
public class WorldRandomizer : MonoBehaviour
	{
	/// <summary>
	/// If true, show the map in GUI
	/// </summary>
	public bool ShowMap;

	/// <summary>
	/// settings for the world
	/// </summary>
	public GameWorldSettings WorldSettings;

	/// <summary>
	/// world textures
	/// </summary>
	public TextureAtlas WorldTextures;

	/// <summary>
	/// map texture
	/// </summary>
	public Texture2D WorldMap;

	/// <summary>
	/// Generate the world
	/// </summary>
	[ContextMenu("Generate")]
	void Generate()
		{
		// A fresh game state is needed before generating, since Generate and CreateMap both use
		// the global Game.World.
		Game.NewGame();
		Game.World.Generate(WorldSettings, WorldTextures);
		Game.SetMode(GameMode.World);
		WorldMap = WorldUI.CreateMap(Game.World);
		}

	/// <summary>
	/// draw the map if enabled
	/// </summary>
	void OnGUI()
		{
		// The map is drawn only after Generate has run, because WorldMap stays null until then.
		if (ShowMap && null != WorldMap)
			{
			Rect rc = GameUI.CenterRect(WorldMap.width, WorldMap.height, Screen.width, Screen.height);
			GUI.DrawTexture(rc, WorldMap);
			}
		}
	}
