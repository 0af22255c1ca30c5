/*
 * Builds each scene's objects under the names the game's scripts look them up by. Build picks a
 * builder from the name table and runs it. Play registers Build as the host's scene builder. Each
 * builder creates GameObjects, adds their components and fills in the components' fields through
 * Add, loading assets through Asset. MainMenu and Game share UserInterface for their UI object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's two scenes, built as Unity would load them: the objects the scripts find by name,
/// with the field values they read. Assets come from src/Resources.
/// </summary>
public static class Scenes
{
	/// <summary>
	/// Keys are the names passed to Host.LoadLevel, such as "MainMenu" at start; Build throws for a
	/// name not listed here.
	/// </summary>
	static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>
	{
		{ "MainMenu", MainMenu },
		{ "Game", Game },
	};

	public static void Build(string name)
	{
		if (!s_scenes.TryGetValue(name, out Action build)) throw new ArgumentException("No scene " + name);
		build();
	}

	/// <summary>
	/// A loaded object that is already a T, such as a texture atlas, is returned as it is.
	/// Otherwise it is taken to be a prefab GameObject and its component of type T is returned,
	/// which is how Prefab gets a prefab's Transform.
	/// </summary>
	static T Asset<T>(string path) where T : UnityEngine.Object
	{
		UnityEngine.Object o = Host.Load(path);
		return o as T ?? ((GameObject)o).GetComponent(typeof(T)) as T;
	}

	static Transform Prefab(string path) { return Asset<Transform>(path); }

	/// <summary>
	/// The field values are set on the component only after AddComponent has returned it.
	/// </summary>
	static T Add<T>(GameObject go, Action<T> set = null) where T : Component
	{
		T c = go.AddComponent<T>();
		if (set != null) set(c);
		return c;
	}

	/// <summary>
	/// Used for the menu scene's GameUI object and for the Game object, so both scenes get the same
	/// UI fields.
	/// </summary>
	static void UserInterface(GameObject go)
	{
		go.AddComponent<AudioSource>();
		Add<GameUI>(go, ui =>
		{
			ui.IconTextures = Asset<TextureAtlas>("Atlases/Icons");
			ui.ItemTextures = Asset<TextureAtlas>("Atlases/Items");
			ui.PortraitAtlasTexture = Asset<TextureAtlas>("Atlases/Portraits");
			ui.WhiteTexture = Asset<Texture>("Textures/White");
			ui.DamageText = Prefab("Prefabs/DamageText");
			ui.PortraitActiveTintFG = ui.PortraitActiveTintBG = Color.white;
			ui.PortraitInactiveTintFG = ui.PortraitInactiveTintBG = Color.gray;
			ui.PortraitDeadTintFG = ui.PortraitDeadTintBG = Color.red;
		});
		// The inventory line height is the GUI's line height, the same height Play uses to click a
		// label on its first line.
		Add<GameUIEx>(go, ex => ex.InventoryLineHeight = GUIStyle.LineHeight);
	}

	static void MainMenu()
	{
		GameObject flow = new GameObject("FlowController");
		flow.AddComponent<AudioSource>();
		Add<FlowController>(flow, f => f.WorldTextures = Asset<TextureAtlas>("Atlases/World"));

		UserInterface(new GameObject("GameUI"));

		// Play finds the children mainmenu_new, continue and loadgame by name. It shows each one
		// as a button only while its local z is above zero, so these names must match.
		GameObject menu = new GameObject("MainMenu");
		foreach (string button in new[] { "mainmenu_new", "mainmenu_new_selected", "continue", "continue_selected", "loadgame", "loadgame_selected" })
			new GameObject(button).transform.parent = menu.transform;
		Add<MainMenu>(menu, m =>
		{
			m.GameMenu = Prefab("Prefabs/GameMenu");
			// The buttons are 120 by 30 and 40 apart, leaving a gap of 10. Play gives these rects
			// as the buttons' places when clicking by text.
			m.NewGameRect = new Rect(100, 60, 120, 30);
			m.ContinueGameRect = new Rect(100, 100, 120, 30);
			m.LoadGameRect = new Rect(100, 140, 120, 30);
			// Two save slots 130 wide: the left spans 20 to 150 and the right 170 to 300.
			m.SaveSlotLeftX = 20;
			m.SaveSlotRightX = 170;
			m.SaveSlotY = 60;
			m.SaveSlotWidth = 130;
			m.SaveSlotHeight = 60;
			m.SaveSlotSpacing = 10;
			m.WorldSettingsBGRect = new Rect(40, 60, 240, 80);
			m.WorldSettingsTextX = 60;
			m.WorldSizeSliderRect = new Rect(60, 100, 200, 16);
		});
	}

	static void Game()
	{
		Add<HexTileRenderer>(new GameObject("World Renderer"), r => r.TileSet = Asset<TextureAtlas>("Atlases/World"));
		Add<WorldUI>(new GameObject("WorldUI"), ui =>
		{
			ui.WorldObjectUI = Prefab("Prefabs/WorldObjectUI");
			ui.GameMenu = Prefab("Prefabs/GameMenu");
			ui.PartyInventoryUI = Prefab("Prefabs/PartyInventoryUI");
		});
		new GameObject("TownUI").AddComponent<TownUI>();

		GameObject dungeon = new GameObject("Dungeon");
		dungeon.AddComponent<BlockGridManager>();
		Add<Dungeon>(dungeon, d =>
		{
			d.PlayerSpawner = Prefab("Prefabs/Dungeon/Player");
			d.MonsterParty = Prefab("Prefabs/Dungeon/MonsterParty");
			d.TreasureSmall = Prefab("Prefabs/Dungeon/TreasureChestSm");
			d.TreasureMedium = Prefab("Prefabs/Dungeon/TreasureChestMd");
			d.TreasureLarge = Prefab("Prefabs/Dungeon/TreasureChestLg");
		});
		// Play's view lists objects whose parent is named Monsters or DynamicObjects as the
		// objects near the player.
		new GameObject("Monsters").transform.parent = dungeon.transform;

		GameObject adventure = new GameObject("AdventureManager");
		Add<BattleManager>(adventure, b =>
		{
			b.BattleSkillMenu = Asset<BattleSkillUI>("Prefabs/BattleSkillMenu");
			b.BattleItemMenu = Asset<BattleItemUI>("Prefabs/BattleItemMenu");
		});
		Add<TurnManager>(adventure, t => t.Dialog = Asset<AdventureDialog>("Prefabs/Dungeon/AdventureDialog"));
		adventure.AddComponent<MissionManager>();

		GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
		camera.AddComponent<Camera>();
		camera.AddComponent<AudioListener>();
		camera.AddComponent<BlockCameraController>();
		Add<CameraOrbiter>(camera, o => o.enabled = false);

		// The generator rigs, run by the menu command.
		Add<WorldRandomizer>(new GameObject("WorldRandomizer"), r =>
		{
			r.ShowMap = true;
			r.WorldSettings = new GameWorldSettings { Id = 1, WorldSize = GameWorldSize.Small };
			r.WorldTextures = Asset<TextureAtlas>("Atlases/World");
		});
		Add<DungeonRandomizer>(new GameObject("DungeonRandomizer"), r =>
		{
			r.enabled = false;
			r.Styles = new[] { Asset<DungeonStyle>("Styles/Cave"), Asset<DungeonStyle>("Styles/Stone") };
		});

		Add<MessageLog>(new GameObject("MessageLog"), log =>
		{
			log.Lifetime = 5;
			log.FadeStart = 4;
			log.Position = new Vector2(4, 120);
			log.LineHeight = 12;
			log.LineSpacing = 10;
		});

		// Last, so that every object exists when GameController starts the game in its Awake.
		GameObject game = new GameObject("Game");
		// Creature.Class finds a class by name through the ClassManager on the object named Game,
		// so it must stay on this object.
		Add<ClassManager>(game, cm =>
		{
			cm.Classes = new List<CharacterClass>();
			foreach (string c in new[] { "Fighter", "Rogue", "Priest", "Mage" })
				cm.Classes.Add(Asset<CharacterClass>("Classes/" + c));
		});
		game.AddComponent<PortraitManager>();
		UserInterface(game);
		game.AddComponent<DebugUI>();
		game.AddComponent<GameController>();
	}
}
