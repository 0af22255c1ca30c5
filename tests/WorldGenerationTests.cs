using Xunit;

public class WorldGenerationTests
{
	/// <summary>World.SelectOutposts pairs outposts with places through the matching: every outpost gets a place it may stand on, where such an assignment exists.</summary>
	[Fact]
	public void MatchingGivesEachOutpostAPlaceItMayStandOn()
	{
		// Outposts 0-2, places 3-5. Outpost 0 may use place 3 or 4, outpost 1 only 3, outpost 2 only 5.
		var adj = new bool[6, 6];
		adj[0, 3] = adj[0, 4] = adj[1, 3] = adj[2, 5] = true;
		var matcher = new BipartiteMatching(adj, 3, 3);

		Assert.Equal(3, matcher.HopcroftKarp());
		Assert.Equal(4, matcher.PairG1[0]);
		Assert.Equal(3, matcher.PairG1[1]);
		Assert.Equal(5, matcher.PairG1[2]);
	}

	[Fact]
	public void MatchingLeavesAnOutpostUnmatchedWhenItsOnlyPlaceIsTaken()
	{
		var adj = new bool[4, 4];
		adj[0, 2] = adj[1, 2] = true;
		var matcher = new BipartiteMatching(adj, 2, 2);

		Assert.Equal(1, matcher.HopcroftKarp());
		Assert.Contains(matcher.NIL, new[] { matcher.PairG1[0], matcher.PairG1[1] });
	}
}
