/*
 * Tests the world generator's parts, with only the last test running a game. It covers matching
 * outposts to places, terrain from a seed, where the town stands, points of interest, the path
 * finder over terrain costs, and quest completion. Land is any tile that is neither Water nor
 * Void. The matching tests build an adjacency matrix whose first indices are outposts and whose
 * later indices are places.
 */
using System.Linq;
using Xunit;

public class WorldGenerationTests
{
	/// <summary>World.SelectOutposts pairs outposts with places through the matching: every outpost gets a place it may stand on, where such an assignment exists.</summary>
	[Fact]
	public void MatchingGivesEachOutpostAPlaceItMayStandOn()
	{
		// Outposts 0-2, places 3-5. Outpost 0 may use place 3 or 4, outpost 1 only 3, outpost 2 only 5.
		var adj = new bool[6, 6];
		// Outpost 1 can only use place 3, so a full matching must send outpost 0 to place 4. Had
		// outpost 0 kept place 3, outpost 1 would be left without a place.
		adj[0, 3] = adj[0, 4] = adj[1, 3] = adj[2, 5] = true;
		// The counts split the indices: 0 to 2 are outposts, and 3 to 5 are places.
		var matcher = new BipartiteMatching(adj, 3, 3);

		// HopcroftKarp returns how many pairs it made, here all three.
		Assert.Equal(3, matcher.HopcroftKarp());
		Assert.Equal(4, matcher.PairG1[0]);
		Assert.Equal(3, matcher.PairG1[1]);
		Assert.Equal(5, matcher.PairG1[2]);
	}

	[Fact]
	public void MatchingLeavesAnOutpostUnmatchedWhenItsOnlyPlaceIsTaken()
	{
		var adj = new bool[4, 4];
		// Both outposts may only use place 2.
		adj[0, 2] = adj[1, 2] = true;
		var matcher = new BipartiteMatching(adj, 2, 2);

		Assert.Equal(1, matcher.HopcroftKarp());
		// One of the two is left paired with NIL. The test does not fix which one.
		Assert.Contains(matcher.NIL, new[] { matcher.PairG1[0], matcher.PairG1[1] });
	}
}

public class WorldMapTests
{
	static bool Land(TileMap map, Point p)
	{
		return map[p] != (byte)TerrainType.Water && map[p] != (byte)TerrainType.Void;
	}

	[Fact]
	public void TheSameSeedGivesTheSameTerrainAndAnotherSeedAnother()
	{
		var settings = new WorldGeneratorSettings(GameWorldSize.Small) { Seed = 42 };
		TileMap a = WorldGenerator.GenerateTerrain(settings), b = WorldGenerator.GenerateTerrain(settings);
		settings.Seed = 43;
		TileMap c = WorldGenerator.GenerateTerrain(settings);

		Assert.Equal(a.Data, b.Data);
		Assert.NotEqual(a.Data, c.Data);
		// A Small world has 33 * 63 = 2079 tiles.
		Assert.Equal(33 * 63, a.Data.Length);
	}

	[Fact]
	public void TheTownStandsOnLandWithLandAllAround()
	{
		for (int seed = 0; seed < 5; seed++)
		{
			TileMap map = WorldGenerator.GenerateTerrain(new WorldGeneratorSettings(GameWorldSize.Small) { Seed = seed });
			Point town = WorldGenerator.PlaceTown(map);
			Assert.True(Land(map, town));
			// All six neighbours are present, so the town is not on the map's edge.
			Assert.Equal(6, map.Neighbours(town).Count);
			Assert.All(map.Neighbours(town), n => Assert.True(Land(map, n)));
		}
	}

	[Fact]
	public void PlacesOfInterestAreFreeLandThatThePartyCanReach()
	{
		TileMap map = WorldGenerator.GenerateTerrain(new WorldGeneratorSettings(GameWorldSize.Small) { Seed = 3 });
		Point town = WorldGenerator.PlaceTown(map);
		var objects = new WorldObject[map.Width, map.Height];
		// The town's first neighbour is taken by an object, and no point of interest may land
		// there.
		Point taken = map.Neighbours(town)[0];
		objects[taken.X, taken.Y] = new WorldObject();
		var pather = new PathFinder(map);
		// Every terrain costs 1 and only Void is impassable, so water may be crossed here.
		byte[] costs = new byte[(int)TerrainType.Count];
		for (int i = 0; i < costs.Length; i++) costs[i] = 1;
		costs[(int)TerrainType.Void] = PathFinder.Impassable;

		var points = WorldGenerator.GenerateInterestPoints(GameWorldSize.Small, map, pather, town, objects);

		Assert.Contains(points, p => p.Type == WorldInterestPointType.Outpost);
		Assert.Equal(points.Count, points.Select(p => p.Location).Distinct().Count());
		Assert.All(points, p =>
		{
			Assert.True(Land(map, p.Location));
			Assert.NotEqual(taken, p.Location);
			// A non-null path means the party can reach the point from the town.
			Assert.NotNull(pather.GetPath(town, p.Location, costs));
		});
	}

	[Fact]
	public void PathsTakeTheCheapestWayAndNoneCrossesTheImpassable()
	{
		// Row 0: a direct line through expensive hills, or a detour over grass in rows 1 and 2.
		TileMap map = new TileMap(5, 3);
		foreach (Point p in map.TileLocations) map[p] = (byte)TerrainType.Grass;
		// Hills on (1,0) to (3,0) block the straight line along row 0.
		for (int x = 1; x < 4; x++) map[x, 0] = (byte)TerrainType.Hills;
		// Terrains that are not set below stay at cost 0, and this map uses only grass, hills and
		// void.
		byte[] costs = new byte[(int)TerrainType.Count];
		costs[(int)TerrainType.Grass] = 1;
		costs[(int)TerrainType.Hills] = 9;
		costs[(int)TerrainType.Void] = PathFinder.Impassable;
		var pather = new PathFinder(map);

		// Three hill tiles at 9 each cost more than a detour over grass at 1 each, so the path
		// must avoid the hills.
		WorldPath path = pather.GetPath(new Point(0, 0), new Point(4, 0), costs);
		Assert.Equal(new Point(0, 0), path.Path.First());
		Assert.Equal(new Point(4, 0), path.Path.Last());
		Assert.DoesNotContain(path.Path, p => map[p] == (byte)TerrainType.Hills);

		// Column 2 becomes all Void, splitting the map in two.
		for (int y = 0; y < 3; y++) map[2, y] = (byte)TerrainType.Void;
		// With no way across, GetPath returns null.
		Assert.Null(pather.GetPath(new Point(0, 0), new Point(4, 0), costs));
	}

	[Fact]
	public void AMissionDoneReachesTheGiverOfItsQuestOnly()
	{
		TestGame.NewGame();
		var givers = Game.World.Objects.OfType<QuestWorldObject>().Take(2).ToList();
		givers[0].BeginInteraction(Game.World.Parties[0]);
		var ui = UnityEngine.GameObject.Find("WorldObjectUI(Clone)").GetComponent<WorldObjectUI>();
		// Accept takes the quest, so exactly one quest exists and it starts at the first giver.
		ui.OnDone("Accept");
		Quest quest = QuestManager.Quests.Single();
		Assert.Equal(givers[0].Position, quest.Start);

		// A point where no quest ends must leave the quest open.
		QuestManager.MissionComplete(new Point(-1, -1));
		Assert.Single(QuestManager.Quests);
		QuestManager.MissionComplete(quest.End);
		var type = (WorldQuestType)givers[0].Type;
		// Reaching the quest's end gives the first giver its reward text. The second giver shows
		// TextHasMissionInfo.
		Assert.Equal(type.TextRewardInfo, givers[0].Description);
		Assert.Equal(type.TextHasMissionInfo, givers[1].Description);
		// Returning to the start ends the quest and sets the giver back to idle.
		QuestManager.MissionComplete(quest.Start);
		Assert.Empty(QuestManager.Quests);
		Assert.Equal(type.TextIdle, givers[0].Description);
	}
}
