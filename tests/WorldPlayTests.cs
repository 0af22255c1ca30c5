/*
 * Plays the world map through typed input commands and checks the world's state afterwards. Each
 * test calls StartOnTheMap to begin a new game and dismiss the opening dialog. It then either
 * drives the interface with TestGame.Type (clicks, keys and frame waits) or calls world objects
 * directly. The asserts read Game.World, its parties, resources and objects, QuestManager, and
 * what Host.Drawn recorded. All of this state is static and shared, so each test builds its world
 * from a fresh NewGame.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class WorldPlayTests
{
	/// <summary>
	/// Hands back the first party in the world once the opening dialog is closed, and the tests
	/// treat it as the player's party.
	/// </summary>
	static WorldParty StartOnTheMap()
	{
		TestGame.NewGame();
		TestGame.Type("click ok");
		return Game.World.Parties[0];
	}

	[Fact]
	public void TheViewScrollsAndZoomsAndAClickOnATileSelectsWhatStandsThere()
	{
		StartOnTheMap();
		WorldUI ui = GameObject.Find("WorldUI").GetComponent<WorldUI>();
		float y = ui.View.y;
		// W scrolls the view up, so View.y must shrink. Two Minus presses, each given frames to
		// take effect, must leave the renderer at exactly 0.25 magnification.
		TestGame.Type("key W", "key Minus", "frames 10", "key Minus", "frames 10");
		Assert.True(ui.View.y < y);
		Assert.Equal(0.25f, GameObject.Find("World Renderer").GetComponent<HexTileRenderer>().Magnification);

		// Past the map's edge is no tile: the map goes on, with the button of the party's place.
		TestGame.Type("click 1 1");
		Assert.Contains(Host.Drawn, d => d.Kind == "Button" && d.Rect.x == 4 && d.Rect.y == 156);

		DungeonWorldObject cave = Game.World.Objects.OfType<DungeonWorldObject>().First();
		// The cave's tile is unshrouded first, so that clicking it reaches the cave.
		Game.World.RemoveShroud(cave.Position, 0, false);
		TestGame.Type("click " + TestGame.Tile(cave.Position));
		Assert.Same(cave, ui.SelectedObject);

		// Two parties on the cave: the chooser offers each, and the cave, whose dialog opens.
		TestGame.Type("click ok");
		WorldParty party = Game.World.Parties[0];
		// The member at index 1 is moved into a new party at the cave. With the first party also
		// moved there, two parties share the tile and clicking it brings up the chooser.
		var rogue = (Character)party.Party.Members[1];
		party.Party.RemoveFromParty(rogue);
		Game.World.AssembleParty(new Party(6), cave.Position).Party.AddToParty(rogue);
		party.Position = cave.Position;
		TestGame.Type("click " + TestGame.Tile(cave.Position), "click " + cave.Name);
		Assert.Contains(Host.Drawn, d => d.Kind == "TextArea" && d.Text == cave.Description);
	}

	[Fact]
	public void APlaceIsFoundOnlyWhereAPartyCanGo()
	{
		WorldParty party = StartOnTheMap();
		World world = Game.World;
		// Only the land near the town stays; the rest of the island is void.
		foreach (Point p in world.Terrain.TileLocations.Where(p => world.Terrain[p] != 0 && PointEx.DistanceSqr(p, party.Position) > 9).ToList())
			world.Terrain[p] = (byte)TerrainType.Void;
		// Only tiles within squared distance 9 (three tiles) of the party keep their land. Over
		// ten tries, every tile that FindEmptyTile returns within radius 6 must still have a path
		// from the party.
		for (int i = 0; i < 10; i++)
			Assert.NotNull(world.Pather.GetPath(party.Position, world.FindEmptyTile(party.Position, 6), world.TileCosts));
	}

	[Fact]
	public void ARoutedPartyWalksToItsTileSpendingItsMovement()
	{
		WorldParty party = StartOnTheMap();
		// The destination is two steps off: a grass neighbour holding a TownProxy, then a visible,
		// passable (cost under 255) neighbour of it that is neither the party's tile nor adjacent
		// to it.
		Point dest = Game.World.Terrain.Neighbours(party.Position).First(p => Game.World.Terrain[p] == (byte)TerrainType.Grass && Game.World.FindObject(p) is TownProxy);
		dest = Game.World.Terrain.Neighbours(dest).First(p => Game.World.IsTileVisible(p) && Game.World.GetMovementCost(party.Position, p) < 255 && !Game.World.Terrain.IsNeighbour(party.Position, p) && p != party.Position);
		// Cost is that of the path's first step, Path[1], since Path[0] is the party's own tile.
		int cost = Game.World.GetMovementCost(party.Position, Game.World.Pather.GetPath(party.Position, dest, Game.World.TileCosts).Path[1]);

		// The first right-click only sets a route ending at dest. A second right-click on the same
		// tile starts the walk, and 20 frames let it arrive.
		TestGame.Type("rclick " + TestGame.Tile(dest));
		Assert.Equal(dest, party.Path.Path.Last());
		TestGame.Type("rclick " + TestGame.Tile(dest), "frames 20");

		Assert.Equal(dest, party.Position);
		Assert.Null(party.Path);
		// From 6 points, a first step costing 2 leaves at most 4.
		Assert.True(party.MovementPoints <= 6 - cost);
	}

	[Fact]
	public void EndOfTurnPaysIncomeHealsAtHomeAndAutosaves()
	{
		WorldParty party = StartOnTheMap();
		Creature hero = party.Party.Members[0];
		hero.Stats.HP = 1;
		int gold = Game.World.Resources.Gold;

		// Wait ends the turn, paying 50 gold and bringing the wounded hero back to full HP.
		TestGame.Type("click wait", "frames 20");

		Assert.Equal(1, Game.World.Turn);
		Assert.Equal(gold + 50, Game.World.Resources.Gold);
		Assert.Equal(hero.Stats.MaxHP, hero.Stats.HP);
		Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "autosave.xml")));

		// Two places claimed by the void in one turn are shown in turn, then End Turn works again.
		foreach (Point p in Game.World.Terrain.TileLocations.Where(p => Game.World.FindObject(p) == null && Game.World.Terrain[p] == (byte)TerrainType.Grass).Take(2).ToList())
			Game.World.AddObject(WorldObject.CreateObject(WorldObjectType.FindType("Void"), p));
		// Ten turns run the void countdown down. The 800 frames let both notices play before the
		// second Wait is clicked, and Turn then advancing by two shows that both clicks ended a
		// turn.
		for (int turn = 0; turn < 10; turn++) Game.World.NextTurn();
		int day = Game.World.Turn;
		TestGame.Type("click wait", "frames 800", "click wait", "frames 20");
		Assert.Equal(day + 2, Game.World.Turn);
	}

	[Fact]
	public void WorldObjectsGiveWhatTheyHold()
	{
		WorldParty party = StartOnTheMap();

		// An outpost's quest, done and reported, raises the alliance.
		CapturableTown outpost = Game.World.Towns.OfType<CapturableTown>().First();
		int alliance = outpost.Alliance;
		outpost.BeginInteraction(party);
		TestGame.Type("frames 1", "click ok");
		// Talking to the outpost gives exactly one quest, and it must end at a dungeon.
		Quest quest = QuestManager.Quests.Single();
		Assert.IsType<DungeonWorldObject>(Game.World.FindObject(quest.End));
		// The quest is completed at its end point. The interaction is then closed and reopened so
		// the outpost can take the report.
		QuestManager.MissionComplete(quest.End);
		outpost.EndInteraction();
		outpost.BeginInteraction(party);
		TestGame.Type("frames 1", "click ok");
		// The reward raises the alliance by 10 to 39.
		Assert.InRange(outpost.Alliance, alliance + 10, alliance + 39);
		Assert.Empty(QuestManager.Quests);

		// Treasure is taken into the world's resources.
		TreasureWorldObject chest = Game.World.Objects.OfType<TreasureWorldObject>().First(t => t.Type.Name == "Resource Crystal");
		int crystal = Game.World.Resources.Crystal;
		chest.BeginInteraction(party);
		TestGame.Type("frames 1", "click ok");
		Assert.True(Game.World.Resources.Crystal >= crystal + 5);
		Assert.DoesNotContain(chest, Game.World.Objects);

		// The thieves guild sells the place of a treasure; for 500, one of the first tier, under 300 gold.
		var guild = WorldObject.CreateObject(WorldObjectType.FindType("Thieves Guild"), party.Position);
		// Counts are kept so that only the treasures bought here are checked later.
		int gold = Game.World.Resources.Gold, treasures = Game.World.Objects.OfType<TreasureWorldObject>().Count();
		guild.BeginInteraction(party);
		TestGame.Type("frames 1", "click 500");
		Assert.Equal(gold - 500, Game.World.Resources.Gold);
		Assert.Equal(treasures + 1, Game.World.Objects.OfType<TreasureWorldObject>().Count());
		// 2500 more gold pays for five more purchases at 500 each.
		Game.World.Resources.Gold += 2500;
		for (int i = 0; i < 5; i++)
		{
			guild.BeginInteraction(party);
			TestGame.Type("frames 1", "click 500");
		}
		// Newly bought treasures are taken as those after the original count. Any description
		// naming a gold amount must show less than 300, and descriptions with no gold figure pass.
		Assert.All(Game.World.Objects.OfType<TreasureWorldObject>().Skip(treasures).Select(t => Regex.Match(t.Description, @"(\d+) Gold")),
			m => Assert.True(!m.Success || int.Parse(m.Groups[1].Value) < 300));

		// A cleared mine yields each turn.
		MineWorldObject mine = Game.World.Objects.OfType<MineWorldObject>().First();
		crystal = Game.World.Resources.Crystal;
		Game.World.NextTurn();
		// Uncleared, the mine yields nothing; cleared, it yields one crystal per turn.
		Assert.Equal(crystal, Game.World.Resources.Crystal);
		mine.Cleared = true;
		Game.World.NextTurn();
		Assert.Equal(crystal + 1, Game.World.Resources.Crystal);

		// The void counts down, then sends the party on it home and eats the land.
		Point far = Game.World.Terrain.TileLocations.First(p => Game.World.FindObject(p) == null && Game.World.Terrain[p] == (byte)TerrainType.Grass);
		party.Position = far;
		Game.World.AddObject(WorldObject.CreateObject(WorldObjectType.FindType("Void"), far));
		// After ten turns the party is still on the map. The eleventh removes it, sends its four
		// heroes to the first town and turns the tile into void.
		for (int turn = 0; turn < 10; turn++) Game.World.NextTurn();
		Assert.Contains(party, Game.World.Parties);
		Game.World.NextTurn();
		Assert.DoesNotContain(party, Game.World.Parties);
		Assert.Equal(4, Game.World.Towns.First().Heroes.Count(h => h != null));
		Assert.Equal((byte)TerrainType.Void, Game.World.Terrain[far]);
	}

	[Fact]
	public void ATrainerTeachesAHeroForItsPrice()
	{
		WorldParty party = StartOnTheMap();
		var trainer = (TrainerWorldObject)WorldObject.CreateObject(WorldObjectType.FindType("School of Water"), party.Position);
		Creature mage = party.Party.Members[3];
		int gold = Game.World.Resources.Gold;

		trainer.BeginInteraction(party);
		// Frost is chosen at 500 gold, and the second click must give the skill to the member at
		// index 3.
		TestGame.Type("frames 1", "click Frost 500", "click 300 80");

		Assert.Contains(mage.Skills, s => s.Name == "Frost");
		Assert.Equal(gold - 500, Game.World.Resources.Gold);
	}

	[Fact]
	public void EquippingFromThePartyInventoryChangesTheHerosStats()
	{
		WorldParty party = StartOnTheMap();
		Creature fighter = party.Party.Members[0];
		int attack = fighter.Stats.Attack;

		// These clicks take the fighter's Short Sword into Game.Inventory, lowering Attack by 4.
		// Clicking it again re-equips it and restores the value.
		TestGame.Type("click 20 210", "click 20 210", "click 20 20", "click equipment", "click MainHand: Short Sword");
		Assert.Equal(attack - 4, fighter.Stats.Attack);
		Assert.Contains(Game.Inventory, i => i.Name == "Short Sword");
		TestGame.Type("click Short Sword");
		Assert.Equal(attack, fighter.Stats.Attack);
	}
}
