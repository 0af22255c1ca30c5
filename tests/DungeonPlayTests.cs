/*
 * Plays a dungeon inside a running game. Enter starts a new game, sets the chosen dungeon's seed
 * and level, stands the first party on it and clicks into Adventure mode. The tests then move the
 * party with Place and Beside, send clicks with Host.Send and type keys. They check walls, locked
 * doors, traps, chests, monster meetings, leaving, and item use. Grid cells and Map cells are
 * flipped in Y against each other (y becomes Height - 1 - y), so every lookup into
 * Dungeon.Instance.Map converts first. Enter re-seeds UnityEngine.Random so the tests' rolls
 * repeat from run to run.
 */
using DungeonGenerator;
using System.Linq;
using UnityEngine;
using Xunit;

public class DungeonPlayTests
{
	/// <summary>The party enters a cave, built from the seed, from the world map.</summary>
	internal static Dungeon Enter(int seed = 3, string type = "Cave")
	{
		TestGame.NewGame();
		TestGame.Type("click ok");
		// The first dungeon object with that type name is used. Seed and Level are set before
		// entering so the build reads them.
		var cave = Game.World.Objects.OfType<DungeonWorldObject>().First(d => d.Type.Name == type);
		cave.Seed = seed;
		cave.Level = 1;
		// The party stands on the cave, the land around it uncovered; its button on the map opens the cave's dialog, ok enters.
		Game.World.Parties[0].Position = cave.Position;
		Game.World.RemoveShroud(cave.Position, 1, false);
		// Two frames after the last ok let the mode change settle before Adventure mode is
		// asserted.
		TestGame.Type("frames 1", "click 20 170", "click ok", "frames 2");
		// The build reseeds from the clock when done; the tests' rolls repeat from here.
		UnityEngine.Random.seed = seed;
		Assert.Equal(GameMode.Adventure, Game.CurrentMode);
		return Dungeon.Instance;
	}

	/// <summary>
	/// Looked up by tag on every access, so it follows a player object that was rebuilt.
	/// </summary>
	internal static GameObject Player { get { return GameObject.FindWithTag("Player"); } }
	/// <summary>
	/// Grid coordinates, not Map coordinates.
	/// </summary>
	internal static Point Cell { get { return Player.GetComponent<GridTransform>().Position; } }

	/// <summary>Puts the party on a grid cell, facing a way, as a finished move would.</summary>
	internal static void Place(Point p, GridDirection facing)
	{
		var grid = Player.GetComponent<GridTransform>();
		// BlockGridManager is only told when the cell changes, so it records the party at its new
		// cell.
		if (grid.Position != p) Dungeon.Instance.GetComponent<BlockGridManager>().MoveTo(grid, grid.Position, p);
		// Grid X and Y become world x and z.
		Player.transform.position = new Vector3(p.X, 0, p.Y);
		Player.transform.rotation = GridTransform.DirectionToQuaternion(facing);
		grid.Direction = facing;
		// Stopping the controller last drops any step in progress, leaving the party as a finished
		// move would.
		Player.GetComponent<BlockMoveController>().StopMoving();
	}

	/// <summary>
	/// Rounds world x and z back to a grid point, the inverse of the mapping Place uses.
	/// </summary>
	static Point GridOf(Transform t) { return new Point(Mathf.RoundToInt(t.position.x), Mathf.RoundToInt(t.position.z)); }

	static string Layout(Dungeon d)
	{
		// Lists the names and positions of static objects, dynamic objects and monsters, in that
		// order. Two builds from one seed must give the same string.
		return string.Join(";", d.StaticObjects.Cast<Transform>().Concat(d.DynamicObjects.Cast<Transform>()).Concat(d.Monsters.Cast<Transform>())
			.Select(t => t.name + t.position));
	}

	[Fact]
	public void OneSeedBuildsOneDungeonAndThePartyStartsAtTheEntrance()
	{
		Dungeon d = Enter();
		string first = Layout(d);
		Assert.Equal(GridOf(d.DynamicObjects.Cast<Transform>().First(t => t.name.StartsWith("Entrance"))), Cell);
		// Building again from the stored seed must reproduce the layout exactly.
		d.BuildDungeon();
		Assert.Equal(first, Layout(d));
	}

	[Fact]
	public void WallsStopAStepAndOpenSidesLetItThrough()
	{
		Enter();
		var mover = Player.GetComponent<BlockMoveController>();
		Point start = Cell;
		int blocked = 0, taken = 0;
		foreach (GridDirection dir in new[] { GridDirection.North, GridDirection.East, GridDirection.South, GridDirection.West })
		{
			Place(start, dir);
			Point ahead = start + GridTransform.DirectionToPoint(dir);
			// The cell ahead is counted as walled off when it is unreachable, or when it is not a
			// Map neighbour of the start. Both cells are flipped to Map coordinates first.
			bool wall = !Dungeon.Instance.Map.IsPointReachable(new Point(ahead.X, Dungeon.Instance.Height - 1 - ahead.Y))
				|| !Dungeon.Instance.Map.Neighbours(new Point(start.X, Dungeon.Instance.Height - 1 - start.Y)).Contains(new Point(ahead.X, Dungeon.Instance.Height - 1 - ahead.Y));
			// W steps forward, and fifteen frames let the step finish.
			TestGame.Type("key W", "frames 15");
			if (wall) { Assert.Equal(start, Cell); blocked++; }
			else { Assert.Equal(ahead, Cell); taken++; }
		}
		// The start must have both a blocked side and an open side, or one branch would go
		// untested.
		Assert.True(blocked > 0 && taken > 0);
	}

	static T Object<T>(string name) where T : Component
	{
		// Placed prefabs carry the "(Clone)" suffix. First throws if no object of that name
		// exists.
		return Dungeon.Instance.DynamicObjects.Cast<Transform>().Where(t => t.name == name + "(Clone)").Select(t => t.GetComponentInChildren<T>()).First();
	}

	/// <summary>A grid cell next to p that a party can stand on, and the way from it to p.</summary>
	internal static Point Beside(Point p, out GridDirection facing, System.Func<GridDirection, bool> way = null)
	{
		Map map = Dungeon.Instance.Map;
		int h = Dungeon.Instance.Height;
		// Neighbours are found in Map coordinates and flipped back, so g is a grid cell.
		foreach (Point m in map.Neighbours(new Point(p.X, h - 1 - p.Y)))
		{
			Point g = new Point(m.X, h - 1 - m.Y);
			// facing is the direction whose one-cell step from g lands on p.
			facing = new[] { GridDirection.North, GridDirection.East, GridDirection.South, GridDirection.West }.First(d => g + GridTransform.DirectionToPoint(d) == p);
			// way lets a caller reject a facing. Without it, the first neighbour is returned.
			if (way == null || way(facing)) return g;
		}
		// Reached when p has no neighbour, or when way rejects every one.
		throw new System.InvalidOperationException("no such cell beside " + p);
	}

	[Fact]
	public void ALockedDoorOpensFromItsSwitchOnly()
	{
		var style = TestGame.Load<DungeonStyle>("Styles/Cave");
		// Tries seeds 1 to 100 with the Cave style's own settings until a 16 by 16 map has a
		// locked door. Enter is expected to build that same map, so LockedDoors[0] corresponds.
		int seed = Enumerable.Range(1, 100).First(s => DungeonGenerator.Map.Generate(16, 16, s, style.Settings, style.Distribution).LockedDoors.Count > 0);
		Dungeon d = Enter(seed);
		var lk = d.Map.LockedDoors[0];
		// The door and its switch are paired through the lock's Trigger id.
		MovingDoor door = d.DynamicObjects.Cast<Transform>().Select(t => t.GetComponent<MovingDoor>()).First(m => m != null && m.TriggerId == lk.Trigger);
		Switch lever = d.DynamicObjects.Cast<Transform>().Select(t => t.GetComponent<Switch>()).First(m => m != null && m.TriggerId == lk.Trigger);
		Assert.True(door.Locked);

		// Clicking the locked door itself must leave it shut.
		Host.Send(door.gameObject, "OnMouseUpAsButton");
		Assert.False(door.IsOpen);
		// Key is in Map coordinates and is flipped here, so the party stands on the switch's cell.
		Place(new Point(lk.Key.X, d.Height - 1 - lk.Key.Y), GridDirection.North);
		Host.Send(lever.gameObject, "OnMouseUpAsButton");

		Assert.False(door.Locked);
		Assert.True(door.IsOpen);
		// An open door's box collider is expected to sit at a centre height of 0.8.
		Assert.Equal(0.8f, ((BoxCollider)door.collider).center.y);
	}

	[Fact]
	public void ATrapSpringsOnTheStepOntoItAndHurtsTheParty()
	{
		Enter();
		Trap trap = Object<Trap>("SpikeTrap");
		Party party = Game.Party;
		Point cell = trap.GetComponent<GridTransform>().Position;
		// With the rogue down nobody knows how to disarm it: a try from beside leaves it armed.
		party.Members[1].Stats.HP = 0;
		// UpdateStats makes the zeroed HP count, so the rogue is no longer among the living.
		party.Members[1].UpdateStats();
		Place(Beside(cell, out GridDirection facing), facing);
		Host.Send(trap.gameObject, "OnMouseUpAsButton");
		Assert.False(trap.Sprung);
		int hp = party.LivingMembers.Sum(c => c.Stats.HP);

		// Placing the party on the cell springs the trap at once, before any turn passes.
		Place(cell, GridDirection.North);

		Assert.True(trap.Sprung);
		Assert.True(party.LivingMembers.Sum(c => c.Stats.HP) < hp);

		// Set to re-arm after two turns, it waits two turns again after it is sprung again.
		trap.ResetTimer = 2;
		// Two turns pass, after which the trap is armed again.
		TestGame.Type("key Space", "frames 15", "key Space", "frames 15");
		Assert.False(trap.Sprung);
		Place(Beside(cell, out facing), facing);
		// Stepping off and back on springs it again. One more turn must leave it sprung, because
		// its two-turn wait started over.
		Place(cell, GridDirection.North);
		TestGame.Type("key Space", "frames 15");
		Assert.True(trap.Sprung);
	}

	[Fact]
	public void AChestOpenedFromBesideItPaysOut()
	{
		Enter();
		Treasure chest = Object<Treasure>("TreasureChestSm");
		Point spot = Beside(chest.GetComponent<GridTransform>().Position, out GridDirection facing);
		Place(spot, facing);
		int gold = Game.World.Resources.Gold;

		Host.Send(chest.gameObject, "OnMouseUpAsButton");
		// The click opens a dialog, and ok takes the payout.
		TestGame.Type("frames 2", "click ok", "frames 2");

		Assert.True(Game.World.Resources.Gold > gold);
		// A destroyed Unity object compares as false, so the chest must be gone after paying out.
		Assert.False(chest);
	}

	[Fact]
	public void LeavingByTheEntranceAfterTheMonstersAreGoneCompletesTheMission()
	{
		Enter();
		// ActiveParty == 0 picks the dungeon the first party is in.
		var cave = Game.World.Objects.OfType<DungeonWorldObject>().First(o => o.ActiveParty == 0);
		Point entrance = Cell;
		// ToList copies the children first, because destroying them changes Monsters' child list.
		foreach (Transform group in Dungeon.Instance.Monsters.Cast<Transform>().ToList()) UnityEngine.Object.DestroyImmediate(group.gameObject);
		// One turn lets the mission manager notice that no monsters are left.
		TestGame.Type("key Space", "frames 15");
		Assert.Equal("Mission Completed", GameObject.Find("AdventureManager").GetComponent<MissionManager>().GetMissionText());

		// The party steps off and back onto the entrance, and the following turn offers Leave.
		Point away = Beside(entrance, out GridDirection facing);
		Place(away, facing);
		Place(entrance, facing);
		TestGame.Type("key Space", "frames 15", "click Leave", "frames 3");

		Assert.Equal(GameMode.World, Game.CurrentMode);
		Assert.True(cave.Cleared);
		Assert.True(Dungeon.Instance.Player == null, "the dungeon is taken down");
	}

	[Fact]
	public void AStoneDungeonStartsWithItsExitDoorBehindTheParty()
	{
		Enter(type: "Tower");
		ExitDoor door = Object<ExitDoor>("ExitDoor");
		// Two Q presses turn the party twice, to face the exit door behind it.
		TestGame.Type("key Q", "frames 10", "key Q", "frames 10");

		Host.Send(door.gameObject, "OnMouseUpAsButton");
		TestGame.Type("frames 1");
		// The dialog's buttons stand in a row centred under its box.
		Rect box = Host.Drawn.Last(d => d.Kind == "Box").Rect;
		float left = Host.Drawn.Single(d => d.Text == "Stay").Rect.x, right = Host.Drawn.Single(d => d.Text == "Leave").Rect.xMax;
		// The midpoint between Stay's left edge and Leave's right edge must be within 4 pixels of
		// the box's centre.
		Assert.InRange((left + right) / 2, box.center.x - 4, box.center.x + 4);
		TestGame.Type("click Stay", "frames 1");
		// Stay keeps the party in the dungeon. Only Leave below returns to the world map.
		Assert.Equal(GameMode.Adventure, Game.CurrentMode);
		Host.Send(door.gameObject, "OnMouseUpAsButton");
		TestGame.Type("frames 1", "click Leave", "frames 3");
		Assert.Equal(GameMode.World, Game.CurrentMode);
	}

	/// <summary>Brings the first monster group in front of the party and passes a turn.</summary>
	internal static PartyComponent MeetAMonster()
	{
		Transform group = Dungeon.Instance.Monsters.GetChild(0);
		Point spot = Beside(Cell, out GridDirection facing);
		var grid = group.GetComponent<GridTransform>();
		// The group is moved in both the grid manager and the world, as Place does for the party.
		Dungeon.Instance.GetComponent<BlockGridManager>().MoveTo(grid, grid.Position, spot);
		group.position = new Vector3(spot.X, 0, spot.Y);
		// Beside's facing points from the spot toward the party, so (facing + 2) % 4 turns the
		// party to face the group.
		Place(Cell, (GridDirection)(((int)facing + 2) % 4));
		TestGame.Type("key Space", "frames 15");
		return group.GetComponent<PartyComponent>();
	}

	[Fact]
	public void AMonsterInFrontStartsABattle()
	{
		Enter();
		MeetAMonster();
		Assert.Equal(TurnManager.TurnModes.Battle, GameObject.Find("AdventureManager").GetComponent<TurnManager>().Mode);
	}

	[Fact]
	public void AHealingVialFromTheHudHealsTheHeroItIsUsedOn()
	{
		Enter();
		Creature priest = Game.Party.Members[2];
		priest.Stats.HP = 3;

		// A cancelled choice of target keeps the vial.
		TestGame.Type("click 20 20", "click item", "click Healing Vial", "click Healing Vial", "click cancel");
		Assert.Equal(3, Game.Inventory.Count(i => i.Name == "Healing Vial"));
		// The click at 20 80 picks the target, expected here to be the priest at member index 2.
		TestGame.Type("click item", "click Healing Vial", "click Healing Vial", "click 20 80");

		Assert.True(priest.Stats.HP > 3);
		Assert.Equal(2, Game.Inventory.Count(i => i.Name == "Healing Vial"));
	}
}
