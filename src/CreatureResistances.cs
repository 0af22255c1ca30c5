/*
 * Holds a percent for each damage type, combined field by field by the operators.
 * Creature.UpdateStats adds the class, modifier and equipment resistances together this way.
 */
using System;

/// <summary>
/// Percent of each damage type that is resisted; a negative value is a weakness.
/// </summary>
[Serializable]
public class CreatureResistances
{
    public int Neutral;
    public int Fire;
    public int Water;
    public int Air;
    public int Earth;
    public int Light;
    public int Dark;

    public int GetResistance(DamageTypes type)
    {
        switch (type)
        {
            case DamageTypes.Neutral: return Neutral;
            case DamageTypes.Fire: return Fire;
            case DamageTypes.Water: return Water;
            case DamageTypes.Air: return Air;
            case DamageTypes.Earth: return Earth;
            case DamageTypes.Light: return Light;
            case DamageTypes.Dark: return Dark;
        }
        // Only the seven named types are handled; any other value throws.
        throw new Exception("Unknown damage type " + type.ToString());
    }

    /// <summary>
    /// Each operator returns a new instance and leaves its operands unchanged: Fire 20 plus Fire
    /// -10 gives Fire 10.
    /// </summary>
    public static CreatureResistances operator +(CreatureResistances l, CreatureResistances r)
    {
        return new CreatureResistances
        {
            Neutral = l.Neutral + r.Neutral, Fire = l.Fire + r.Fire, Water = l.Water + r.Water, Air = l.Air + r.Air,
            Earth = l.Earth + r.Earth, Light = l.Light + r.Light, Dark = l.Dark + r.Dark
        };
    }

    public static CreatureResistances operator -(CreatureResistances l, CreatureResistances r)
    {
        // Subtraction adds the right side scaled by -1, field by field.
        return l + r * -1;
    }

    public static CreatureResistances operator *(CreatureResistances l, int scale)
    {
        return new CreatureResistances
        {
            Neutral = l.Neutral * scale, Fire = l.Fire * scale, Water = l.Water * scale, Air = l.Air * scale,
            Earth = l.Earth * scale, Light = l.Light * scale, Dark = l.Dark * scale
        };
    }
}
