/*
 * Defines a character class asset and its level-up rule: surplus XP turns into a new level, the
 * class's fixed stat bonus is added, attribute gains are rolled, skills tied to the new level are
 * taught, and the creature's stats are recomputed last.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ClassSkill
{
    public int Level;
    public Skill Skill;
}

[Serializable]
public class CharacterClass : ScriptableObject
{
    public string Race;
    public Attribute PrimaryAttribute;
    public Attribute SecondaryAttribute;
    public CreatureState BaseState;
    public CreatureState LevelUpBonus;
    public CreatureResistances BaseResistances;
    public List<WeaponClass> AllowedWeapons;
    public Skill BaseAttack;
    public List<ClassSkill> ClassSkills;
    public List<EquippableItem> StartingEquipment;

    public string Name
    {
        get { return this.name; }
    }

    public void LevelUp(Creature c, bool broadcast)
    {
        // NextLevelXP is read before Level changes; with 130 XP and a threshold of 100, 30 carries
        // over.
        c.XP = Mathf.Max(0, c.XP - c.NextLevelXP); // c.XP = 0; would cause an exploit with splitting XP gains
        c.Level++;

        c.BaseStats.Attack += LevelUpBonus.Attack;
        c.BaseStats.Defense += LevelUpBonus.Defense;
        c.BaseStats.Dodge += LevelUpBonus.Dodge;
        c.BaseStats.Critical += LevelUpBonus.Critical;
        c.BaseStats.MaxHP += LevelUpBonus.MaxHP;
        c.BaseStats.MaxMP += LevelUpBonus.MaxMP;

        // attribute boosts
        for (int i = 0; i < (int)Attribute.Count; ++i)
        {
            Attribute attr = (Attribute)i;
            int increase;
            // Picks come from the creature's own class; Random.Range with ints excludes the top,
            // so gains are 2-3, 1-2 or 0-1, and a primary equal to the secondary takes the primary
            // roll.
            if (attr == c.Class.PrimaryAttribute)
            {
                increase = UnityEngine.Random.Range(2, 4);
            }
            else if (attr == c.Class.SecondaryAttribute)
            {
                increase = UnityEngine.Random.Range(1, 3);
            }
            else
            {
                increase = UnityEngine.Random.Range(0, 2);
            }
            int val = c.BaseAttributes.GetAttribute(attr) + increase;
            c.BaseAttributes.SetAttribute(attr, val);
        }

        // level up message
        if (broadcast)
        {
            MessageLog.AddMessage(c.Name + " gains a level!");
        }

        // Learn new skills
        foreach (var skill in ClassSkills)
        {
            // Only skills whose Level equals the new level exactly are taught; null entries are
            // skipped.
            if (null != skill.Skill && skill.Level == c.Level)
            {
                c.TeachSkill(skill.Skill, broadcast);
            }
        }

        c.UpdateStats();
    }
}
