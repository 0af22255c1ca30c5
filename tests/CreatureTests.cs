/*
 * Checks creature rules without a scene: damage against resistance, level-ups, how long buffs
 * last, and the battle slots of a party. Hero builds each character from a class asset, at a given
 * level, with a fixed human portrait.
 */
using System.Collections.Generic;
using System.Linq;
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
		// 50 fire resistance halves fire damage, so 10 becomes 5. UpdateStats is called before any
		// damage is dealt.
		c.ModResistances.Fire = 50;
		c.UpdateStats();
		int hp = c.Stats.HP;

		Assert.Equal(5, c.Damage(10, DamageTypes.Fire));
		Assert.Equal(10, c.Damage(10, DamageTypes.Neutral));
		Assert.Equal(hp - 15, c.Stats.HP);
		// More than is left takes only what is left; a negative amount heals, up to the maximum.
		Assert.Equal(hp - 15, c.Damage(1000, DamageTypes.Neutral));
		Assert.Equal(0, c.Stats.HP);
		// From 0 HP, healing 1000 restores exactly MaxHP, and the method returns that amount as a
		// negative number.
		Assert.Equal(-c.Stats.MaxHP, c.Damage(-1000, DamageTypes.Neutral));
	}

	[Fact]
	public void LevelUpAddsTheClassBonusTeachesItsSkillsAndKeepsSpareXp()
	{
		Character c = Hero("Priest", 3);
		CharacterClass priest = c.Class;
		int maxHP = c.BaseStats.MaxHP;
		// Seven points more than the next level needs, which are expected to remain after the
		// level-up.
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
		// Power adds 3 attack. It still holds after two UpdateTurn calls and is gone after the
		// third, along with the buff itself.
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
	public void AMonsterPartyFindsFreeBattleSlotsUntilAllFourAreTaken()
	{
		Party monsters = new Party();
		for (int i = 0; i < 4; i++)
		{
			// Each of the four mages takes the slot found for it, so a fifth search finds no row.
			BattleSlot slot = monsters.FindEmptySlot();
			Assert.NotEqual(BattlePosition.None, slot.Position);
			Creature m = Hero("Mage");
			m.BattleRow = slot.Row;
			m.BattlePosition = slot.Position;
			monsters.AddToParty(m);
		}
		Assert.Equal(BattleRow.None, monsters.FindEmptySlot().Row);
	}
}
