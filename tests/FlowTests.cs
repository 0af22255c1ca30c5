/*
 * Checks how the game moves between modes and how it saves and loads. ModeWatcher records the mode
 * each time the scene receives GameModeChanged. The save tests write through SaveLoadXml to a slot
 * or a named file, start another game, load, and compare turn, gold, terrain, towns, objects,
 * party and inventory. Other tests restart through Play.Start and use the menu's Continue. Two
 * tests enter a dungeon through DungeonPlayTests.Enter, to check that its state survives a save
 * and that a defeat there ends on the world map.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class FlowTests
{
	class ModeWatcher : MonoBehaviour
	{
		public GameMode Seen = GameMode.Start;
		/// <summary>
		/// Reads Game.CurrentMode when the message arrives, so it sees the mode that was just set.
		/// </summary>
		void GameModeChanged() { Seen = Game.CurrentMode; }
	}

	[Fact]
	public void SetModeTellsTheSceneAndSwitchesTheInterfaceThatRuns()
	{
		TestGame.NewGame();
		// Made after NewGame so it is in the game scene when SetMode sends its message.
		var watcher = new GameObject("watcher").AddComponent<ModeWatcher>();

		Game.SetMode(GameMode.Adventure);

		Assert.Equal(GameMode.Adventure, watcher.Seen);
		// In Adventure mode WorldUI is switched off and the TurnManager runs. World mode below
		// reverses both.
		Assert.False(GameObject.Find("WorldUI").GetComponent<WorldUI>().enabled);
		Assert.True(GameObject.Find("AdventureManager").GetComponent<TurnManager>().enabled);
		Game.SetMode(GameMode.World);
		Assert.Equal(GameMode.World, watcher.Seen);
		Assert.True(GameObject.Find("WorldUI").GetComponent<WorldUI>().enabled);
		Assert.False(GameObject.Find("AdventureManager").GetComponent<TurnManager>().enabled);
	}

	[Fact]
	public void AGameSavedToASlotIsListedAndReadBack()
	{
		TestGame.NewGame();
		// Slot 1 of the freshly cleared save folder is reported as the empty string.
		Assert.Equal(string.Empty, SaveLoadXml.GetSaveGameInfo(1));
		World saved = Game.World;
		saved.Turn = 4;
		saved.Resources.Gold = 1234;
		// One item is removed before saving, so the load must bring back the shorter list of
		// eight.
		Game.Inventory.RemoveAt(0);
		int objects = saved.Objects.Count;

		SaveLoadXml.SaveGame(1);
		// Turn 4 is shown as Day 5, so days count from one where turns count from zero.
		Assert.Equal("Day 5, Small world", SaveLoadXml.GetSaveGameInfo(1));
		Assert.Equal(1, PlayerPrefs.GetInt("LastSaveSlot"));
		// Saving records the slot and SaveData.Version in PlayerPrefs, which Continue and the
		// version check read later.
		Assert.Equal(SaveData.Version, PlayerPrefs.GetInt("Version"));
		Game.NewGame();
		SaveLoadXml.LoadGame(1);

		World loaded = Game.World;
		Assert.NotSame(saved, loaded);
		Assert.Equal(4, loaded.Turn);
		Assert.Equal(1234, loaded.Resources.Gold);
		Assert.Equal(objects, loaded.Objects.Count);
		Assert.Equal(saved.Terrain.Data, loaded.Terrain.Data);
		Assert.Equal(saved.Towns.Count(), loaded.Towns.Count());
		// The object types must come back in the same order.
		Assert.Equal(saved.Objects.Select(o => o.GetType()), loaded.Objects.Select(o => o.GetType()));
		Assert.Equal(saved.Parties[0].Party.ActiveMembers.Select(c => c.Name), loaded.Parties[0].Party.ActiveMembers.Select(c => c.Name));
		Assert.Equal(8, Game.Inventory.Count);
		Assert.Equal(GameMode.World, Game.CurrentMode);
	}

	[Fact]
	public void TheInGameMenuSavesTheGameAndLoadsItBack()
	{
		TestGame.NewGame();
		int gold = Game.World.Resources.Gold;
		// ok closes the opening dialog, then the settings menu saves.
		TestGame.Type("click ok", "click settings", "click save");
		World saved = Game.World;
		// Gold is changed only after saving, so the load must drop the extra 500.
		saved.Resources.Gold += 500;

		TestGame.Type("click load");

		Assert.NotSame(saved, Game.World);
		Assert.Equal(gold, Game.World.Resources.Gold);
	}

	[Fact]
	public void ContinueOnTheMenuLoadsTheLastSlotAndAnotherVersionShowsNone()
	{
		TestGame.NewGame(5);
		Game.World.Turn = 7;
		SaveLoadXml.SaveGame(1);
		byte[] terrain = Game.World.Terrain.Data;

		// As after a restart: the menu scene again, reading the saved preferences.
		Play.Start();
		TestGame.Type("frames 1", "click Load");
		// A slot's label is the save name and the day, on two lines. Turn 7 shows as Day 8.
		Assert.Contains(Host.Drawn, d => d.Text == "Game\nDay 8, Small world");
		// Cancel closes the slot list, and Continue loads the slot stored as LastSaveSlot.
		TestGame.Type("click cancel", "click Continue", "frames 2");

		Assert.Equal(7, Game.World.Turn);
		Assert.Equal(terrain, Game.World.Terrain.Data);
		Assert.Equal(GameMode.World, Game.CurrentMode);

		// A stored version one past SaveData.Version makes the menu list both slots as empty.
		PlayerPrefs.SetInt("Version", SaveData.Version + 1);
		Play.Start();
		TestGame.Type("frames 1", "click New Game");
		Assert.Equal(2, Host.Drawn.Count(d => d.Text == "Empty Slot"));
	}

	[Fact]
	public void ALoadedGameBuildsInItsTownsAgain()
	{
		TestGame.NewGame();
		SaveLoadXml.SaveGameFile("autosave");
		int gold = Game.World.Resources.Gold;
		Game.World.NextTurn();
		// The gold paid by one turn of the fresh town, compared again after loading.
		int paid = Game.World.Resources.Gold - gold;
		// Loading the autosave drops the turn just taken.
		SaveLoadXml.LoadGameFile("autosave");
		Town home = Game.World.Towns.First();
		Assert.Equal(6, home.Proxies.Count);
		// Each building comes back as its kind: the hall with its recruits, the lots empty.
		Assert.NotEmpty(Assert.IsType<BuildingTownHall>(home.Buildings[0]).Recruits);
		Assert.All(home.Buildings.Skip(1), b => Assert.IsType<BuildingEmpty>(b));
		gold = Game.World.Resources.Gold;
		Game.World.NextTurn();
		// The same income after loading shows the buildings were rebuilt.
		Assert.Equal(paid, Game.World.Resources.Gold - gold);

		Game.World.Resources.Gold = 5000;
		// A farm built on lot 2 after loading must take its place in Buildings.
		Assert.NotNull(home.ConstructBuilding(BuildingType.FindType("Farm"), 2));
		Assert.Equal("Farm", home.Buildings[2].Type.Name);
	}

	[Fact]
	public void ADungeonSavedAndLoadedComesBackAsItWas()
	{
		DungeonPlayTests.Enter();
		Trap trap = Dungeon.Instance.DynamicObjects.Cast<Transform>().Select(t => t.GetComponent<Trap>()).First(t => t != null);
		Point trapCell = trap.GetComponent<GridTransform>().Position;
		// Placing the party on the trap springs it and hurts the party, so the save holds a sprung
		// trap and lowered HP.
		DungeonPlayTests.Place(trapCell, GridDirection.East);
		int monsters = Dungeon.Instance.Monsters.childCount;
		// One group is removed, so the load must bring back one group fewer.
		UnityEngine.Object.DestroyImmediate(Dungeon.Instance.Monsters.GetChild(0).gameObject);
		int hp = Game.Party.Members[0].Stats.HP;
		// Each door's position and facing, which change when it opens.
		string Doors() => string.Join(";", Dungeon.Instance.DynamicObjects.Cast<Transform>().Where(t => t.GetComponent<MovingDoor>() != null).Select(t => t.position + "" + t.forward));
		string doors = Doors();
		string Arches() => string.Join(";", Dungeon.Instance.GetComponentsInChildren<Transform>().Where(t => t.name.StartsWith("Archway")).Select(t => t.position));
		string arches = Arches();
		Assert.NotEmpty(arches);

		SaveLoadXml.SaveGame(0);
		Game.NewGame();
		SaveLoadXml.LoadGame(0);
		// Two frames let the loaded dungeon rebuild.
		TestGame.Type("frames 2");

		Assert.Equal(GameMode.Adventure, Game.CurrentMode);
		Assert.Equal(trapCell, DungeonPlayTests.Cell);
		Assert.Equal(GridDirection.East, DungeonPlayTests.Player.GetComponent<GridTransform>().Direction);
		Assert.Equal(monsters - 1, Dungeon.Instance.Monsters.childCount);
		Trap loaded = Dungeon.Instance.DynamicObjects.Cast<Transform>().Select(t => t.GetComponent<Trap>()).First(t => t != null && t.GetComponent<GridTransform>().Position == trapCell);
		Assert.True(loaded.Sprung);
		// The cell the party stood on must still count as visited.
		Assert.True(Dungeon.Instance.GetComponent<BlockGridManager>().HasVisited(trapCell));
		// HP is checked against the value after the trap, not a full restore.
		Assert.Equal(hp, Game.Party.Members[0].Stats.HP);
		Assert.Equal(doors, Doors());
		Assert.Equal(arches, Arches());
	}

	[Fact]
	public void AGameContinuedInsideADungeonEndsItsAdventureOnTheMap()
	{
		DungeonPlayTests.Enter();
		SaveLoadXml.SaveGame(1);
		// As after a restart: the menu scene again, and Continue.
		Play.Start();
		TestGame.Type("frames 1", "click Continue", "frames 2");
		Assert.Equal(GameMode.Adventure, Game.CurrentMode);

		// Every active member at zero HP makes the next turn a defeat.
		foreach (Creature c in Game.Party.ActiveMembers) c.Stats.HP = 0;
		TestGame.Type("key Space", "frames 15");

		Assert.Equal(GameMode.World, Game.CurrentMode);
		Assert.Contains(Host.Drawn, d => d.Text == "Defeat!");
		// The new-game opening dialog must not show, so a continued game is not treated as a new
		// one.
		Assert.DoesNotContain(Host.Drawn, d => d.Text == "A World To Explore");
	}
}
