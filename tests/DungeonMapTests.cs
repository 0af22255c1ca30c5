/*
 * Tests the dungeon map generator on its own. Make builds each map from a seed and a square size,
 * and every call uses the same object distribution and default settings. The tests then inspect
 * walls, doors, locked doors and special cells. Reached walks breadth-first from the first special
 * cell over Map.Neighbours, and can refuse to cross locked doors. The reachability and lock tests
 * compare that walk with the cells the map itself reports as reachable. The only state the tests
 * share is the static Distribution.
 */
using System.Collections.Generic;
using System.Linq;
using DungeonGenerator;
using Xunit;

public class DungeonMapTests
{
	/// <summary>
	/// Three plain, one quality and one special treasure, two traps and four monsters.
	/// TheSpecialCellsAreTheOnesTheDistributionAsksFor asserts these same counts, so a change here
	/// must be matched there.
	/// </summary>
	static readonly DungeonObjectDistribution Distribution = new DungeonObjectDistribution { Treasure = 3, QualityTreasure = 1, SpecialTreasure = 1, TrapCount = 2, MonsterCount = 4 };

	/// <summary>
	/// Only the seed and the size differ between calls, since the settings are always defaults and
	/// the distribution is shared.
	/// </summary>
	static Map Make(int seed, int size = 16)
	{
		return Map.Generate(size, size, seed, new DungeonGenerationSettings(), Distribution);
	}

	/// <summary>The cells reached from the entrance, through doors that are not locked.</summary>
	static HashSet<Point> Reached(Map map, bool throughLocks)
	{
		// The walk starts from SpecialCells[0], which the reachability test asserts is the
		// entrance.
		var seen = new HashSet<Point> { map.SpecialCells[0].Location };
		var open = new Queue<Point>(seen);
		while (open.Count > 0)
		{
			Point p = open.Dequeue();
			foreach (Point n in map.Neighbours(p))
			{
				// A locked door is stored as a pair of cells in either order, so both orders are
				// compared. Every locked door is scanned on every step.
				bool locked = map.LockedDoors.Any(l => (l.P0 == p && l.P1 == n) || (l.P0 == n && l.P1 == p));
				// seen.Add returns false for a cell already met, so each cell is queued at most
				// once and the loop ends.
				if ((throughLocks || !locked) && seen.Add(n)) open.Enqueue(n);
			}
		}
		return seen;
	}

	[Fact]
	public void TheSameSeedGivesTheSameMap()
	{
		Map a = Make(11), b = Make(11), c = Make(12);
		// Joins every cell's walls and doors, then each special cell's type and location, so a
		// difference in either part changes the string.
		string Layout(Map m) => string.Join(",", m.CellLocations.Select(p => m[p].Walls + ":" + m[p].Doors))
			+ string.Join(",", m.SpecialCells.Select(s => s.Type + "@" + s.Location));
		Assert.Equal(Layout(a), Layout(b));
		// A neighbouring seed must change the layout, so a generator that ignored the seed would
		// fail here.
		Assert.NotEqual(Layout(a), Layout(c));
	}

	[Fact]
	public void EveryCellOfTheDungeonCanBeReachedFromTheEntranceAndWallsAgreeOnBothSides()
	{
		for (int seed = 0; seed < 10; seed++)
		{
			Map map = Make(seed);
			Assert.Equal(SpecialCellType.Entrance, map.SpecialCells[0].Type);
			var floor = map.CellLocations.Where(map.IsPointReachable).ToList();
			// With locks crossable, the walk must count exactly as many cells as the map calls
			// reachable. Equal counts are taken to mean the whole floor is connected.
			Assert.Equal(floor.Count, Reached(map, true).Count);
			foreach (Point p in floor)
				foreach (Direction d in new[] { Direction.East, Direction.South })
				{
					Point q = map.MoveTo(p, d);
					if (map.IsPointReachable(q))
						Assert.Equal(map[p].HasWall(d), map[q].HasWall((Direction)(((int)d + 2) % 4)));
				}
		}
	}

	[Fact]
	public void EveryLockedDoorHasASwitchReachableWithTheLocksShut()
	{
		int locks = 0;
		for (int seed = 0; seed < 10; seed++)
		{
			Map map = Make(seed, 20);
			HashSet<Point> reached = Reached(map, false);
			foreach (LockedDoor door in map.LockedDoors)
			{
				locks++;
				// The switch must be reachable with every lock shut, so no locked door stands
				// between the entrance and its own switch.
				Assert.Contains(door.Key, reached);
				Assert.True(map.IsPointReachable(door.P0) && map.IsPointReachable(door.P1));
				Assert.Contains(door.P1, map.Neighbours(door.P0));
				Assert.True(map[door.P0].Doors != 0);
			}
		}
		// Ten 20 by 20 maps must produce at least one lock, or the loop above would pass without
		// checking anything.
		Assert.True(locks > 0);
	}

	[Fact]
	public void TheSpecialCellsAreTheOnesTheDistributionAsksFor()
	{
		Map map = Make(5);
		// Archways are left out, so the counts below cover only the placed objects, the entrance
		// and the exit.
		var cells = map.SpecialCells.Where(s => s.Type != SpecialCellType.Archway).ToList();
		int Count(SpecialCellType t, int q = -1) => cells.Count(s => s.Type == t && (q == -1 || s.Quality == q));

		Assert.Equal(1, Count(SpecialCellType.Entrance));
		Assert.Equal(1, Count(SpecialCellType.Exit));
		// Quality 0, 1 and 2 hold the plain, quality and special treasure counts of Distribution,
		// 3, 1 and 1.
		Assert.Equal(3, Count(SpecialCellType.Treasure, 0));
		Assert.Equal(1, Count(SpecialCellType.Treasure, 1));
		Assert.Equal(1, Count(SpecialCellType.Treasure, 2));
		Assert.Equal(2, Count(SpecialCellType.Trap));
		Assert.Equal(4, Count(SpecialCellType.Monster));
		// No two counted special cells may share a location.
		Assert.Equal(cells.Count, cells.Select(s => s.Location).Distinct().Count());
		Point entrance = map.SpecialCells[0].Location;
		// No reachable cell may lie farther by path distance from the entrance than cells[1].
		Assert.True(map.CellLocations.Where(map.IsPointReachable).All(p => map.Paths.Distance(entrance, p) <= map.Paths.Distance(entrance, cells[1].Location)));
	}

	[Fact]
	public void AMapTooSmallForItsObjectsCannotBeMade()
	{
		// Generating a 4 by 4 map with this distribution must throw GenerationException instead of
		// returning a map.
		Assert.Throws<GenerationException>(() => Make(1, 4));
	}
}
