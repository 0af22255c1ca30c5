/*
 * Runs the title screen as a small state machine drawn in OnGUI. Start reads saved preferences to
 * learn whether a compatible previous game exists, then enters Main mode. The Mode setter shows or
 * hides the scene's button transforms. The players's choices are handed to FlowController as
 * LoadGame, SaveSlot and WorldSettings before the "Game" scene is loaded. Save slot labels are
 * loaded when NewGame or LoadGame mode is entered, and ChooseSaveSlot reads them every frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class MainMenu : MonoBehaviour
{
	public AudioClip Music;

	public Transform GameMenu;
	public Rect NewGameRect;
	public Rect LoadGameRect;
	public Rect ContinueGameRect;

	public float SaveSlotLeftX;
	public float SaveSlotRightX;
	public float SaveSlotY;
	public float SaveSlotWidth;
	public float SaveSlotHeight;
	public float SaveSlotSpacing;

	public Rect WorldSettingsBGRect;
	public float WorldSettingsTextX;
	public Rect WorldSizeSliderRect;


	public bool DebugHitBoxes;

	/// <summary>
	/// ChooseSaveSlot and LoadSaveGameInfo both loop to this count, so m_saveGameInfo always has
	/// one entry per slot.
	/// </summary>
	private const int NumSaveGameSlots = 2;

	private bool HasPreviousGame;
	private int LastSaveSlot;
	/// <summary>
	/// True only when the stored "Version" equals SaveData.Version. Otherwise every slot reads as
	/// empty and Continue and Load stay hidden.
	/// </summary>
	private bool CorrectDataVersion;

	private Transform m_newGameSelected;
	private Transform m_loadGameSelected;
	private Transform m_continueGameSelected;

	private Transform m_newGame;
	private Transform m_loadGame;
	private Transform m_continueGame;

	private List<string> m_saveGameInfo;

	private GameWorldSize m_gameWorldSize = GameWorldSize.Small;

	private enum UIMode
	{
		Main,
		NewGame,
		SetupGame,
		LoadGame
	}

	private UIMode m_mode;
	private UIMode Mode {
		get {
			return m_mode;
		}
		// Setting the mode updates the buttons immediately, so the transforms found in Start must
		// exist first. SetupGame changes no buttons and leaves them as NewGame hid them.
		set {
			m_mode = value;
			switch (m_mode)
			{
				case UIMode.Main:
					HideButton(m_newGameSelected);
					HideButton(m_loadGameSelected);
					HideButton(m_continueGameSelected);
					ShowButton(m_newGame);
					if (HasPreviousGame)
					{
						ShowButton(m_loadGame);
						ShowButton(m_continueGame);
					}
					else
					{
						HideButton(m_loadGame);
						HideButton(m_continueGame);
					}
				    break;
				case UIMode.NewGame:
				case UIMode.LoadGame:
					// Reloaded on each entry so slot labels reflect the current saves.
					m_saveGameInfo = LoadSaveGameInfo();
					HideButton(m_newGameSelected);
					HideButton(m_loadGameSelected);
					HideButton(m_continueGameSelected);
					HideButton(m_newGame);
					HideButton(m_continueGame);
					HideButton(m_loadGame);
					break;
			}
		}
	}

    void Start()
    {
		// These lookups must run before Mode is first set below, because the Mode setter moves
		// these transforms.
		m_newGameSelected = transform.FindChild("mainmenu_new_selected");
		m_continueGameSelected = transform.FindChild("continue_selected");
		m_loadGameSelected = transform.FindChild("loadgame_selected");
		m_newGame = transform.FindChild("mainmenu_new");
		m_continueGame = transform.FindChild("continue");
		m_loadGame = transform.FindChild("loadgame");

		CorrectDataVersion = false;
		if (PlayerPrefs.HasKey("Version"))
		{
			int version = PlayerPrefs.GetInt("Version");
			if (version == SaveData.Version)
			{
				CorrectDataVersion = true;
			}
		}

		LastSaveSlot = -1;
		HasPreviousGame = false;
		if (CorrectDataVersion && PlayerPrefs.HasKey("LastSaveSlot"))
		{
			LastSaveSlot = PlayerPrefs.GetInt("LastSaveSlot");
			HasPreviousGame = true;
		}

		Game.SetMode(GameMode.MainMenu);
		Mode = UIMode.Main;

		FlowController.Instance.PlayMusic(Music);
	}

    /// <summary>
    /// Hides a sprite by pushing its local z to -5000 and keeping x and y. ShowButton restores z to
    /// 100.
    /// </summary>
    private void HideButton(Transform t)
    {
		Vector3 pos = new Vector3(t.localPosition.x, t.localPosition.y, -5000f);
		t.localPosition = pos;
	}
	
	private void ShowButton(Transform t)
	{
		Vector3 pos = new Vector3(t.localPosition.x, t.localPosition.y, 100f);
		t.localPosition = pos;
	}

	/// <summary>
	/// An empty string marks an empty slot. When the data version does not match, every slot is
	/// treated as empty without being read.
	/// </summary>
	private List<string> LoadSaveGameInfo()
	{
		List<string> saveGameInfo = new List<string>();
		for (int i = 0; i < NumSaveGameSlots; ++i)
		{
			if (CorrectDataVersion)
			{
				string info = SaveLoadXml.GetSaveGameInfo(i);
				saveGameInfo.Add(info);
			}
			else
			{
				saveGameInfo.Add(string.Empty);
			}
		}
		return saveGameInfo;
	}

	void OnGUI()
	{
		GameUI.Setup();
		if (UIMode.Main == Mode)
		{
			MainMenuGUI();

			if (GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ScreenHeight - GameUI.ButtonHeight - GameUI.ButtonSpacing, GameUI.IconTypes.Settings))
			{
				// The menu disables itself while the settings menu is open. OnDone re-enables it
				// and destroys that menu, and save and load are turned off there.
				this.enabled = false;
				GameMenuUI gmui = ((Transform)Instantiate(GameMenu)).GetComponent<GameMenuUI>();
				gmui.SaveLoadEnabled = false;
				gmui.OnDone = () =>
				{
					this.enabled = true;
					Destroy(gmui.gameObject);
				};
			}
		}
		else if (Mode == UIMode.NewGame)
		{
			NewGameGUI();
		}
		else if (Mode == UIMode.SetupGame)
		{
			SetupGameGUI();
		}
		else if (Mode == UIMode.LoadGame)
		{
			LoadGameGUI();	
		}
		// These labels draw in every mode, after the mode-specific GUI.
		GameUI.Label(316, 0, GoogleAnalytics.Instance.AppVersion, TextAlignment.Right);
		GameUI.Label(4, 216, "Sam Carter - studio.example");
		GameUI.Label(4, 228, "Copyright 2013 Example Studio Inc.");
	}

	/// <summary>
	/// Returns the index clicked this frame, or -1. Even indices go in the left column and odd ones
	/// in the right, with i/2 as the row. For two slots, slot 0 is at (SaveSlotLeftX, SaveSlotY)
	/// and slot 1 at (SaveSlotRightX, SaveSlotY). Slots that cannot be picked draw as blank boxes.
	/// </summary>
	private int ChooseSaveSlot(bool enableEmptySlots)
	{
		for (int i = 0; i < NumSaveGameSlots; ++i)
		{
			float x = SaveSlotLeftX * (1 - (i % 2)) + SaveSlotRightX * (i % 2);
			float y = SaveSlotY + (SaveSlotSpacing + SaveSlotHeight) * (i / 2);
			string info = m_saveGameInfo[i];
			bool saveIsEnabled = enableEmptySlots || (string.Empty != info);
			string saveInfo = (info == string.Empty) ? "Empty Slot" : "Game\n" + info;
			Rect r = new Rect(x, y, SaveSlotWidth, SaveSlotHeight);
			if (saveIsEnabled)
			{
				if (GUI.Button(r, saveInfo))
				{
					return i;
				}
			}
			else
			{
				GUI.Box(r, string.Empty);
			}
		}
		return -1;
	}

	private void NewGameGUI()
	{
		// Empty slots are allowed here, so a new game may take any slot, including an occupied
		// one.
		int saveSlot = ChooseSaveSlot(true);
		if (-1 != saveSlot)
		{
			FlowController.Instance.LoadGame = false;
			FlowController.Instance.SaveSlot = saveSlot;
			Mode = UIMode.SetupGame;
		}
		if (GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ScreenHeight - GameUI.ButtonHeight - GameUI.ButtonSpacing * 3, GameUI.IconTypes.Cancel))
		{
			Mode = UIMode.Main;
		}
	}

	private void SetupGameGUI()
	{
		GUI.Box(WorldSettingsBGRect, string.Empty);
		GameWorldSize minSize = GameWorldSize.Normal;
		GameUI.Label(WorldSettingsTextX, WorldSizeSliderRect.y, "World Size: " + m_gameWorldSize.ToString());
		// With a thumb size of 1 and a maximum of (int)Normal+1, the truncated value runs from 0
		// up to (int)Normal, so sizes above Normal can't be picked.
		m_gameWorldSize = (GameWorldSize)(int)GUI.HorizontalScrollbar(WorldSizeSliderRect, (float)m_gameWorldSize, 1f, 0f, (int)minSize+1);
		if (GameUI.Button(GameUI.ScreenWidth - (GameUI.ButtonWidth + GameUI.ButtonSpacing), GameUI.ScreenHeight - GameUI.ButtonHeight - GameUI.ButtonSpacing * 3, GameUI.IconTypes.World))
		{
			// Each new world gets a random Id along with the chosen size.
			FlowController.Instance.WorldSettings = new GameWorldSettings {
				Id = UnityEngine.Random.Range(0, int.MaxValue),
				WorldSize = m_gameWorldSize
			};
			Application.LoadLevel("Game");
		}
		if (GameUI.Button(GameUI.ScreenWidth - (GameUI.ButtonWidth + GameUI.ButtonSpacing) * 2, GameUI.ScreenHeight - GameUI.ButtonHeight - GameUI.ButtonSpacing * 3, GameUI.IconTypes.Cancel))
		{
			FlowController.Instance.LoadGame = false;
			// Cancelling clears the slot stored by NewGameGUI.
			FlowController.Instance.SaveSlot = -1;
			Mode = UIMode.Main;
		}
	}
	
	private void LoadGameGUI()
	{
		// Only occupied slots can be clicked when loading.
		int saveSlot = ChooseSaveSlot(false);
		if (-1 != saveSlot)
		{
			FlowController.Instance.LoadGame = true;
			FlowController.Instance.SaveSlot = saveSlot;
			Application.LoadLevel("Game");
		}
		if (GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ScreenHeight - GameUI.ButtonHeight - GameUI.ButtonSpacing * 3, GameUI.IconTypes.Cancel))
		{
			Mode = UIMode.Main;
		}
	}


	private void MainMenuGUI()
	{
		// Hovering shows the highlighted sprite. A mouse-up while it is hovered acts as the click.
		if (NewGameRect.Contains(GameUI.MousePosition))
		{
			ShowButton(m_newGameSelected);
			if (GameUI.GetMouseButtonUp(0))
			{
				Mode = UIMode.NewGame;
				GameUI.Click();
			}
		}
		else
		{
			HideButton(m_newGameSelected);
		}
		
		if (HasPreviousGame)
		{
			if (ContinueGameRect.Contains(GameUI.MousePosition))
			{
				ShowButton(m_continueGameSelected);
				if (GameUI.GetMouseButtonUp(0))
				{
					GameUI.Click();
					FlowController.Instance.LoadGame = true;
					// Continue reuses the slot number stored in preferences, read in Start.
					FlowController.Instance.SaveSlot = LastSaveSlot;
					Application.LoadLevel("Game");
				}
			}
			else
			{
				HideButton(m_continueGameSelected);
			}
			
			if (LoadGameRect.Contains(GameUI.MousePosition))
			{
				ShowButton(m_loadGameSelected);
				if (GameUI.GetMouseButtonUp(0))
				{
					GameUI.Click();
					Mode = UIMode.LoadGame;
				}
			}
			else
			{
				HideButton(m_loadGameSelected);
			}
		}

		// Outlines the click areas, which are separate from the sprites.
		if (DebugHitBoxes)
		{
			GUI.Box(NewGameRect, string.Empty);
			GUI.Box(LoadGameRect, string.Empty);
			GUI.Box(ContinueGameRect, string.Empty);
		}
	}
	
}
