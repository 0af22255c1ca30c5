using System.Linq;
using UnityEngine;
using Xunit;

public class FlowTests
{
	class ModeWatcher : MonoBehaviour
	{
		public GameMode Seen = GameMode.Start;
		void GameModeChanged() { Seen = Game.CurrentMode; }
	}

	[Fact]
	public void SetModeTellsTheSceneAndSwitchesTheInterfaceThatRuns()
	{
		TestGame.NewGame();
		var watcher = new GameObject("watcher").AddComponent<ModeWatcher>();

		Game.SetMode(GameMode.Adventure);

		Assert.Equal(GameMode.Adventure, watcher.Seen);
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
		Assert.Equal(string.Empty, SaveLoadXml.GetSaveGameInfo(1));
		World saved = Game.World;
		saved.Turn = 4;
		saved.Resources.Gold = 1234;
		Game.Inventory.RemoveAt(0);
		int objects = saved.Objects.Count;

		SaveLoadXml.SaveGame(1);
		Assert.Equal("Day 5, Small world", SaveLoadXml.GetSaveGameInfo(1));
		Assert.Equal(1, PlayerPrefs.GetInt("LastSaveSlot"));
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
		Assert.Equal(saved.Objects.Select(o => o.GetType()), loaded.Objects.Select(o => o.GetType()));
		Assert.Equal(saved.Parties[0].Party.ActiveMembers.Select(c => c.Name), loaded.Parties[0].Party.ActiveMembers.Select(c => c.Name));
		Assert.Equal(8, Game.Inventory.Count);
		Assert.Equal(GameMode.World, Game.CurrentMode);
	}
}
