/*
 * Holds a creature's numbers, which Clone copies and the operators combine field by field, each
 * operator returning a new instance.
 */
using System;

/// <summary>
/// A creature's combat values. HP and MP are the current values; the rest add up from the base,
/// modifiers and equipment.
/// </summary>
[Serializable]
public class CreatureState
{
    public int HP;
    public int MaxHP;
    public int MP;
    public int MaxMP;
    public int Attack;
    public int Defense;
    public int Dodge;
    public int Critical;

    public CreatureState Clone()
    {
        // A shallow copy is complete here, since every field is an int.
        return MemberwiseClone() as CreatureState;
    }

    public static CreatureState operator +(CreatureState l, CreatureState r)
    {
        // HP and MP are summed like the rest; Creature.UpdateStats then sets them back to the
        // current values, capped at the new maximums.
        return new CreatureState
        {
            HP = l.HP + r.HP, MaxHP = l.MaxHP + r.MaxHP, MP = l.MP + r.MP, MaxMP = l.MaxMP + r.MaxMP,
            Attack = l.Attack + r.Attack, Defense = l.Defense + r.Defense, Dodge = l.Dodge + r.Dodge, Critical = l.Critical + r.Critical
        };
    }

    public static CreatureState operator -(CreatureState l, CreatureState r)
    {
        return l + r * -1;
    }

    public static CreatureState operator *(CreatureState l, int scale)
    {
        return new CreatureState
        {
            HP = l.HP * scale, MaxHP = l.MaxHP * scale, MP = l.MP * scale, MaxMP = l.MaxMP * scale,
            Attack = l.Attack * scale, Defense = l.Defense * scale, Dodge = l.Dodge * scale, Critical = l.Critical * scale
        };
    }
}
