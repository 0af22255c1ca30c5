using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

public class CreatureTests
{
	static Character Hero(string cls, int level = 1)
	{
		return Character.CreatePlayer(TestGame.Load<CharacterClass>("Classes/" + cls), level, new PortraitSettings { Race = "Human", Portrait = "Male", ClassName = cls });
	}

	[Fact]
	public void DamageIsLessenedByResistanceAndReturnsTheHpLost()
	{
		Character c = Hero("Fighter");
		c.ModResistances.Fire = 50;
		c.UpdateStats();
		int hp = c.Stats.HP;

		Assert.Equal(5, c.Damage(10, DamageTypes.Fire));
		Assert.Equal(10, c.Damage(10, DamageTypes.Neutral));
		Assert.Equal(hp - 15, c.Stats.HP);
		// More than is left takes only what is left; a negative amount heals, up to the maximum.
		Assert.Equal(hp - 15, c.Damage(1000, DamageTypes.Neutral));
		Assert.Equal(0, c.Stats.HP);
		Assert.Equal(-c.Stats.MaxHP, c.Damage(-1000, DamageTypes.Neutral));
	}

	[Fact]
	public void StatusFollowsHp()
	{
		Character c = Hero("Mage");
		Assert.Equal(CreatureStatus.Alive, c.Status);
		c.Damage(c.Stats.HP, DamageTypes.Neutral);
		Assert.Equal(CreatureStatus.Dead, c.Status);
		c.Stats.HP = 1;
		Assert.Equal(CreatureStatus.Alive, c.Status);
	}

	[Fact]
	public void LevelUpAddsTheClassBonusTeachesItsSkillsAndKeepsSpareXp()
	{
		Character c = Hero("Priest", 3);
		CharacterClass priest = c.Class;
		int maxHP = c.BaseStats.MaxHP;
		c.XP = c.NextLevelXP + 7;

		c.LevelUp(false);

		Assert.Equal(4, c.Level);
		Assert.Equal(7, c.XP);
		Assert.Equal(maxHP + priest.LevelUpBonus.MaxHP, c.BaseStats.MaxHP);
		Assert.Contains(c.Skills, s => s.Name == "Raise Dead");
		// The primary attribute grows by 2 or 3 a level, three times from level 1.
		Assert.InRange(c.BaseAttributes.Will, 6, 9);
	}

	[Fact]
	public void BuffsApplyTickAndEndOnTheirLastTurn()
	{
		Character c = Hero("Fighter");
		int attack = c.Stats.Attack;
		var power = TestGame.Load<Skill>("Skills/Power");
		power.Execute(null, 0, c, new List<Creature> { c });
		Assert.Equal(attack + 3, c.Stats.Attack);

		c.UpdateTurn(null);
		c.UpdateTurn(null);
		Assert.Equal(attack + 3, c.Stats.Attack);
		c.UpdateTurn(null);
		Assert.Equal(attack, c.Stats.Attack);
		Assert.Empty(c.Buffs);
	}

	[Fact]
	public void QueueGivesTheSmallestTimeFirstAndKeepsTheOrderOfTies()
	{
		var queue = new PriorityQueue<string>();
		queue.Enqueue("late", 50);
		queue.Enqueue("first", 10);
		queue.Enqueue("second", 10);
		queue.Enqueue("early", -1);

		queue.RemoveAll(s => s == "late");
		Assert.Equal(new[] { "early", "first", "second" }, queue.ToArray());
		Assert.Equal("early", queue.Dequeue());
		Assert.Equal("first", queue.Peek());
		queue.Dequeue();
		queue.Dequeue();
		Assert.Null(queue.Dequeue());
	}

	[Fact]
	public void PartyCountsTheLivingAndTheActiveAndFindsFreeBattleSlots()
	{
		Party party = new Party(6);
		Character a = Hero("Fighter"), b = Hero("Rogue");
		party.AddToParty(a, 0);
		party.AddToParty(b, 3);
		b.Damage(1000, DamageTypes.Neutral);

		Assert.Equal(6, party.NumMembers);
		Assert.Equal(new Creature[] { a, b }, party.ActiveMembers);
		Assert.Equal(new Creature[] { a }, party.LivingMembers);
		Assert.Same(party, b.Party);
		party.RemoveFromParty(a);
		Assert.False(party.IsAlive);
		Assert.False(party.IsEmpty);

		Party monsters = new Party();
		for (int i = 0; i < 4; i++)
		{
			BattleSlot slot = monsters.FindEmptySlot();
			Assert.NotEqual(BattlePosition.None, slot.Position);
			Creature m = Hero("Mage");
			m.BattleRow = slot.Row;
			m.BattlePosition = slot.Position;
			monsters.AddToParty(m);
		}
		Assert.Equal(BattleRow.None, monsters.FindEmptySlot().Row);
	}

	[Fact]
	public void PartySurvivesAnXmlRoundTrip()
	{
		TestGame.NewGame();
		Party party = Game.World.Parties[0].Party;
		party.Members[0].Stats.HP = 3;
		var text = new StringWriter();
		using (XmlWriter writer = XmlWriter.Create(text))
			writer.Write(party);

		Party loaded = XmlReader.Create(new StringReader(text.ToString())).Read<Party>();

		Assert.Equal(party.NumMembers, loaded.NumMembers);
		Assert.Null(loaded.Members[5]);
		Creature fighter = loaded.Members[0];
		Assert.Same(loaded, fighter.Party);
		Assert.Equal(3, fighter.Stats.HP);
		Assert.Same(party.Members[0].Class, fighter.Class);
		Assert.Equal("Short Sword", fighter.Equipment.GetItem(EquipmentSlots.MainHand).Name);
		Assert.Equal(party.Members[2].Skills, loaded.Members[2].Skills);
	}
}
