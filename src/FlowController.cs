using UnityEngine;

/// <summary>
/// Carries the player's choices from the menu into the game scene, starts the game there, and
/// plays the music. There is one; it stays across scene loads.
/// </summary>
public class FlowController : MonoBehaviour
{
    public static FlowController Instance { get; private set; }

    public bool LoadGame;
    public int SaveSlot = -1;
    public GameWorldSettings WorldSettings;
    /// <summary>
    /// The world map's tiles and icons.
    /// </summary>
    public TextureAtlas WorldTextures;
    /// <summary>
    /// The dungeon a loaded game was saved in. It is entered in the first Update after the load,
    /// when the world map has started, so that its Start does not drop the dungeon's interaction.
    /// </summary>
    public DungeonWorldObject LoadedDungeon;

    void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        AudioListener.volume = PlayerPrefs.GetFloat("Volume", 1);
    }

    void Update()
    {
        if (LoadedDungeon != null)
        {
            GameObject.Find("WorldUI").GetComponent<WorldUI>().LoadDungeon(Game.World.Parties[LoadedDungeon.ActiveParty], LoadedDungeon);
            LoadedDungeon = null;
        }
    }

    /// <summary>
    /// Loads the chosen save, or makes a new world from the chosen settings.
    /// </summary>
    public void StartGame()
    {
        if (LoadGame)
        {
            SaveLoadXml.LoadGame(SaveSlot);
            return;
        }
        Game.NewGame();
        Game.World.Generate(WorldSettings, WorldTextures);
        Game.SetMode(GameMode.World);
    }

    public void PlayMusic(AudioClip music)
    {
        AudioSource source = GetComponent<AudioSource>();
        if (source.clip != music)
        {
            source.clip = music;
            source.Play();
        }
    }
}
