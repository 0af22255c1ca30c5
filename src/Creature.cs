using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Anything that fights: a hero or a monster. Stats, Attributes and Resistances are worked out by
/// UpdateStats from the base values, the modifiers, the equipment and the passive skills.
/// </summary>
[XmlInclude(typeof(Character))]
[XmlInclude(typeof(Monster))]
public class Creature
{
    public string Name;
    public string ClassName;
    public int Level;
    public int XP;
    public bool Active;
    public BattleRow BattleRow;
    public BattlePosition BattlePosition;

    public CreatureState Stats = new CreatureState();
    public CreatureState BaseStats = new CreatureState();
    public CreatureState ModStats = new CreatureState();
    public CreatureAttributes Attributes = new CreatureAttributes();
    public CreatureAttributes BaseAttributes = new CreatureAttributes();
    public CreatureAttributes ModAttributes = new CreatureAttributes();
    public CreatureResistances Resistances = new CreatureResistances();
    public CreatureResistances ModResistances = new CreatureResistances();

    [XmlIgnore] public Party Party;
    [XmlIgnore] public GameObject Object;
    [XmlIgnore] public List<BattleEffect> Effects = new List<BattleEffect>();
    [XmlIgnore] public List<Buff> Buffs = new List<Buff>();
    [XmlIgnore] public List<Skill> Skills = new List<Skill>();
    [XmlIgnore] public Equipment Equipment = new Equipment();

    private CharacterClass m_class;

    /// <summary>
    /// Found by ClassName among the classes of the scene's ClassManager when not set.
    /// </summary>
    [XmlIgnore]
    public virtual CharacterClass Class
    {
        get
        {
            if (m_class == null && ClassName != null)
            {
                m_class = GameObject.Find("Game").GetComponent<ClassManager>().FindClass(ClassName);
            }
            return m_class;
        }
        set
        {
            m_class = value;
            ClassName = value.Name;
        }
    }

    /// <summary>
    /// Saved by name, and found again among all skills on loading.
    /// </summary>
    public string[] SkillNames
    {
        get { return Skills.ConvertAll(s => s.Name).ToArray(); }
        set { Skills = value.Select(n => Array.Find(Skill.GetSkills(), s => s.Name == n)).ToList(); }
    }

    /// <summary>
    /// Saved as ItemGenerator strings, null for an empty slot.
    /// </summary>
    public string[] EquipmentItems
    {
        get { return Array.ConvertAll(Equipment.Items, i => i == null ? null : ItemGenerator.SerializeItem(i)); }
        set { Equipment.Items = Array.ConvertAll(value, s => string.IsNullOrEmpty(s) ? null : (EquippableItem)ItemGenerator.DeserializeItem(s)); }
    }

    public CreatureStatus Status
    {
        get { return Stats.HP > 0 ? CreatureStatus.Alive : CreatureStatus.Dead; }
    }

    /// <summary>
    /// Level 1 needs 100 XP, and the need grows like the XP monsters are worth.
    /// </summary>
    public int NextLevelXP
    {
        get { return (int)(Mathf.Pow(Mathf.Max(1, Level), 1.6f) * 100); }
    }

    public Skill AttackSkill
    {
        get { return Class.BaseAttack; }
    }

    /// <summary>
    /// Battle time between two turns: 100 with no speed, 50 at speed 10.
    /// </summary>
    public int GetAttackTime()
    {
        return 1000 / (10 + Mathf.Max(0, Attributes.Speed));
    }

    /// <summary>
    /// Takes the amount less the resisted percent of it, and returns the HP actually lost; a
    /// negative amount heals and returns the negative of the HP gained.
    /// </summary>
    public int Damage(int amount, DamageTypes type)
    {
        int taken = amount - amount * Resistances.GetResistance(type) / 100;
        int before = Stats.HP;
        Stats.HP = Mathf.Clamp(Stats.HP - taken, 0, Stats.MaxHP);
        return before - Stats.HP;
    }

    public virtual void Heal()
    {
        Stats.HP = Stats.MaxHP;
        Stats.MP = Stats.MaxMP;
    }

    public void AddBuff(Buff buff)
    {
        Buffs.Add(buff);
        if (buff.OnApply != null)
        {
            buff.OnApply(buff, this);
        }
    }

    /// <summary>
    /// The creature's turn: passive skills act, and each buff updates and counts down, ending at
    /// zero.
    /// </summary>
    public void UpdateTurn(BattleManager manager)
    {
        foreach (PassiveSkill skill in Skills.OfType<PassiveSkill>().ToList())
        {
            skill.UpdateTurn(manager, this);
        }
        foreach (Buff buff in Buffs.ToList())
        {
            if (buff.OnUpdate != null)
            {
                buff.OnUpdate(buff, this);
            }
            if (--buff.Duration <= 0)
            {
                Buffs.Remove(buff);
                if (buff.OnEnd != null)
                {
                    buff.OnEnd(buff, this);
                }
            }
        }
    }

    public void TeachSkill(Skill skill, bool broadcast)
    {
        if (Skills.Contains(skill))
        {
            return;
        }
        Skills.Add(skill);
        if (broadcast)
        {
            MessageLog.AddMessage(Name + " learns " + skill.Name);
        }
        UpdateStats();
    }

    public void LevelUp(bool broadcast)
    {
        Class.LevelUp(this, broadcast);
    }

    /// <summary>
    /// Current HP and MP stay, within the new maximums.
    /// </summary>
    public void UpdateStats()
    {
        CreatureState stats = BaseStats + ModStats;
        CreatureAttributes attributes = BaseAttributes + ModAttributes;
        CreatureResistances resistances = Class.BaseResistances + ModResistances;
        foreach (EquippableItem item in Equipment.Items.Where(i => i != null))
        {
            stats += item.State;
            attributes += item.Attributes;
            resistances += item.Resistances;
        }
        foreach (PassiveSkill skill in Skills.OfType<PassiveSkill>())
        {
            stats = skill.ApplyToStats(stats);
            attributes = skill.ApplyToAttributes(attributes);
            resistances = skill.ApplyToResistances(resistances);
        }
        stats.HP = Mathf.Min(Stats.HP, stats.MaxHP);
        stats.MP = Mathf.Min(Stats.MP, stats.MaxMP);
        Stats = stats;
        Attributes = attributes;
        Resistances = resistances;
    }

    /// <summary>
    /// A new creature of the class, with the class's base values and the skills of its first
    /// level, at full health.
    /// </summary>
    protected void Setup(CharacterClass cls, CreatureAttributes attributes)
    {
        Name = cls.Name;
        Class = cls;
        BaseStats = cls.BaseState.Clone();
        BaseAttributes = attributes.Clone();
        foreach (var skill in cls.ClassSkills)
        {
            if (skill.Skill != null && skill.Level <= Level)
            {
                Skills.Add(skill.Skill);
            }
        }
        UpdateStats();
        Heal();
    }

    public override string ToString()
    {
        return Name;
    }
}

/// <summary>
/// What a creature wears and wields, one item a slot.
/// </summary>
public class Equipment
{
    public EquippableItem[] Items = new EquippableItem[(int)EquipmentSlots.Count];

    public EquippableItem GetItem(EquipmentSlots slot)
    {
        return Items[(int)slot];
    }

    /// <summary>
    /// Returns the item that was in the slot.
    /// </summary>
    public EquippableItem SetItem(EquipmentSlots slot, EquippableItem item)
    {
        EquippableItem old = Items[(int)slot];
        Items[(int)slot] = item;
        return old;
    }
}
