using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class BattleTests
{
	static TurnManager Turns { get { return GameObject.Find("AdventureManager").GetComponent<TurnManager>(); } }
	/// <summary>
	/// A hero's turn is recognised by an Icons texture in the last repaint, drawn below y 200 with
	/// x between 80 and 90.
	/// </summary>
	static bool HerosTurn { get { return Host.Drawn.Any(d => d.Texture == "Icons" && d.Rect.y > 200 && d.Rect.x > 80 && d.Rect.x < 90); } }

	/// <summary>Lets the battle run, taking each hero's turn with the given commands.</summary>
	static void Fight(params string[] onHerosTurn)
	{
		// Stops once the mode leaves Battle, or after 200 rounds, so a battle that never ends
		// fails the asserts instead of hanging. On any other side's turn it only runs three
		// frames.
		for (int i = 0; i < 200 && Turns.Mode == TurnManager.TurnModes.Battle; i++)
			TestGame.Type(HerosTurn ? onHerosTurn : new[] { "frames 3" });
	}

	[Fact]
	public void AttacksWinTheBattleAndTheRewardIsSharedByTheLiving()
	{
		DungeonPlayTests.Enter();
		PartyComponent monsters = DungeonPlayTests.MeetAMonster();
		List<Creature> heroes = Game.Party.ActiveMembers;
		// The fourth hero starts dead, so the test can check that only the living share the
		// experience.
		heroes[3].Stats.HP = 0;
		int gold = Game.World.Resources.Gold;
		// The expected experience is the sum of each monster's value at its own level, which three
		// living heroes will split.
		int xp = monsters.Party.ActiveMembers.Sum(m => ((Monster)m).MonsterClass.GetXpValue(m.Level));
		// A combat-only buff with a long duration, which the asserts expect to be gone once the
		// battle is over.
		heroes[0].AddBuff(new Buff { Skill = "Guard", Duration = 99, CombatOnly = true, OnEnd = (b, c) => { } });

		Fight("click attack");
		Assert.False(monsters.Party.IsAlive);
		Assert.Contains(Host.Drawn, d => d.Text == "Victory!");
		TestGame.Type("click ok");

		Assert.True(Game.World.Resources.Gold > gold);
		// (xp + 2) / 3 rounds the share up: 10 xp gives 12 / 3 = 4 each. A level-up spends XP, so
		// a higher level is accepted instead.
		Assert.All(heroes.Take(3), c => Assert.True(c.XP == (xp + 2) / 3 || c.Level > 1));
		Assert.Equal(0, heroes[3].XP);
		Assert.Empty(heroes[0].Buffs);
		Assert.Equal(TurnManager.TurnModes.Adventure, Turns.Mode);
	}

	[Fact]
	public void AnItemChosenFromTheBattleMenuHealsTheHeroPicked()
	{
		DungeonPlayTests.Enter();
		DungeonPlayTests.MeetAMonster();
		Creature priest = Game.Party.Members[2];
		// The priest drops to half health, and hurt keeps that value for the later comparison.
		int hurt = priest.Stats.HP = priest.Stats.MaxHP / 2;
		// Waits at most 100 single frames for a hero's turn to come up.
		for (int i = 0; i < 100 && !HerosTurn; i++) TestGame.Type("frames 1");

		// A cancelled choice of target keeps the vial.
		TestGame.Type("click item", "click Healing Vial", "click Healing Vial", "frames 3", "click cancel", "frames 3");
		// The cancelled choice of target left all three vials.
		Assert.Equal(3, Game.Inventory.Count(i => i.Name == "Healing Vial"));
		// Picks the target by a click at x 20, y 80 in screen pixels (top-left origin), then gives
		// the item 20 frames to act.
		TestGame.Type("click item", "click Healing Vial", "click Healing Vial", "frames 3", "click 20 80", "frames 20");

		Assert.True(priest.Stats.HP > hurt);
		Assert.Equal(2, Game.Inventory.Count(i => i.Name == "Healing Vial"));
	}

	[Fact]
	public void ASkillForAllFriendsOrARandomFriendLandsOnTheHeroes()
	{
		DungeonPlayTests.Enter();
		PartyComponent monsters = DungeonPlayTests.MeetAMonster();
		// The same skill is tried with each targeting mode. Each copy is named after its mode, so
		// its menu button and the resulting buff's Skill can be found by that name.
		foreach (var t in new[] { SkillTargetingMode.AllFriends, SkillTargetingMode.RandomFriend })
		{
			var skill = UnityEngine.Object.Instantiate(TestGame.Load<Skill>("Skills/Stone Skin"));
			skill.name = t.ToString();
			skill.Targeting = t;
			// Costing no MP, the skill can be used whatever mana the heroes have.
			skill.MpCost = 0;
			foreach (Creature c in Game.Party.ActiveMembers) c.Skills.Add(skill);
			for (int i = 0; i < 100 && !HerosTurn; i++) TestGame.Type("frames 1");
			TestGame.Type("click skill", "click " + t, "click " + t, "frames 10");
		}

		// All living heroes carry the all-friends buff, exactly one active hero carries the random
		// one, and no monster got any.
		Assert.All(Game.Party.LivingMembers, c => Assert.Contains(c.Buffs, b => b.Skill == "AllFriends"));
		Assert.Single(Game.Party.ActiveMembers, c => c.Buffs.Any(b => b.Skill == "RandomFriend"));
		Assert.DoesNotContain(monsters.Party.ActiveMembers, c => c.Buffs.Count > 0);
	}

	[Fact]
	public void AMonsterComingFromTheSideFlanksTheParty()
	{
		DungeonPlayTests.Enter();
		Transform group = Dungeon.Instance.Monsters.GetChild(0);
		// A monster facing north or east into the party's cell, the party facing the other of the two.
		Point cell = DungeonPlayTests.Cell;
		// Finds a cell beside the party's cell, and the direction facing into it, with that
		// direction limited to North or East.
		Point spot = DungeonPlayTests.Beside(cell, out GridDirection facing, d => d == GridDirection.North || d == GridDirection.East);
		var grid = group.GetComponent<GridTransform>();
		Dungeon.Instance.GetComponent<BlockGridManager>().MoveTo(grid, grid.Position, spot);
		group.position = new Vector3(spot.X, 0, spot.Y);
		group.rotation = GridTransform.DirectionToQuaternion(facing);
		grid.Direction = facing;
		// The party faces the other of the two directions, a quarter turn from the monster, so the
		// monster comes at it from the side.
		DungeonPlayTests.Place(cell, facing == GridDirection.North ? GridDirection.East : GridDirection.North);
		TestGame.Type("key Space", "frames 15");

		Assert.Equal(TurnManager.TurnModes.Battle, Turns.Mode);
		Assert.Contains(Host.Drawn, d => d.Text == "Flanked!");
	}

	[Fact]
	public void AMonsterHealsAHurtAllyWhenItsBehaviourSaysSo()
	{
		var healer = Monster.CreateMonster(TestGame.Load<MonsterClass>("Monsters/Kobold Shaman"));
		var ally = Monster.CreateMonster(TestGame.Load<MonsterClass>("Monsters/Goblin"));
		var hero = Character.CreatePlayer(TestGame.Load<CharacterClass>("Classes/Fighter"), 1, new PortraitSettings());
		var allies = new List<Creature> { healer, ally };
		var enemies = new List<Creature> { hero };
		MonsterBehaviour heal = healer.MonsterClass.Behaviour.AllBehaviours.Single(b => b.Skill != null && b.Skill.Name == "Heal");

		// At full health the heal's conditions fail. At 1 HP the goblin is the only target. At 0
		// HP a dead ally is not healed.
		Assert.False(heal.ConditionsSatisfied(healer, allies, enemies));
		ally.Stats.HP = 1;
		Assert.True(heal.ConditionsSatisfied(healer, allies, enemies));
		Assert.Equal(new Creature[] { ally }, heal.SelectTarget(healer, allies, enemies));
		ally.Stats.HP = 0;
		Assert.False(heal.ConditionsSatisfied(healer, allies, enemies));
	}

	[Fact]
	public void APartyThatFallsEndsTheAdventureAndIsLostFromTheMap()
	{
		DungeonPlayTests.Enter();
		DungeonPlayTests.MeetAMonster();
		// With every hero at 1 HP and only waiting, the monsters win.
		foreach (Creature c in Game.Party.ActiveMembers) c.Stats.HP = 1;

		Fight("click wait");
		// A few frames more let the defeat return the game to the world map.
		TestGame.Type("frames 5");

		Assert.Equal(GameMode.World, Game.CurrentMode);
		Assert.Empty(Game.World.Parties);
		Assert.Contains(Host.Drawn, d => d.Text == "Defeat!");
	}
}
