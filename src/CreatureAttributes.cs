/*
 * Stores six integer attributes and lets callers read or write one by Attribute value; the
 * arithmetic operators use this to combine whole sets field by field into new instances.
 */
using System;

[Serializable]
public class CreatureAttributes
{
    public int Strength;
    public int Endurance;
    public int Agility;
    public int Speed;
    public int Intelligence;
    public int Will;

    public CreatureAttributes Clone()
    {
        // All fields are ints, so the shallow copy shares no state with the source.
        return MemberwiseClone() as CreatureAttributes;
    }

    public int GetAttribute(Attribute attr)
    {
        switch (attr)
        {
            case Attribute.Strength: return Strength;
            case Attribute.Endurance: return Endurance;
            case Attribute.Agility: return Agility;
            case Attribute.Speed: return Speed;
            case Attribute.Intelligence: return Intelligence;
            case Attribute.Will: return Will;
        }
        // Throws on any value outside the six attributes, Count included.
        throw new Exception("Unknown attribute " + attr.ToString());
    }

    public void SetAttribute(Attribute attr, int val)
    {
        // Unlike GetAttribute, a value outside the six cases is ignored without error.
        switch (attr)
        {
            case Attribute.Strength: Strength = val; break;
            case Attribute.Endurance: Endurance = val; break;
            case Attribute.Agility: Agility = val; break;
            case Attribute.Speed: Speed = val; break;
            case Attribute.Intelligence: Intelligence = val; break;
            case Attribute.Will: Will = val; break;
        }
    }

    /// <summary>
    /// Each operator builds a new instance and leaves both operands unchanged; a null operand
    /// throws NullReferenceException on the first GetAttribute call.
    /// </summary>
    public static CreatureAttributes operator +(CreatureAttributes l, CreatureAttributes r)
    {
        var res = new CreatureAttributes();
        // Relies on Attribute values running from 0 up to Count with no gaps.
        for (int i = 0; i < (int)Attribute.Count; ++i)
        {
            var a = (Attribute)i;
            res.SetAttribute(a, l.GetAttribute(a) + r.GetAttribute(a));
        }
        return res;
    }

    /// <summary>
    /// Results can be negative; no clamping is done.
    /// </summary>
    public static CreatureAttributes operator -(CreatureAttributes l, CreatureAttributes r)
    {
        var res = new CreatureAttributes();
        for (int i = 0; i < (int)Attribute.Count; ++i)
        {
            var a = (Attribute)i;
            res.SetAttribute(a, l.GetAttribute(a) - r.GetAttribute(a));
        }
        return res;
    }

    public static CreatureAttributes operator *(CreatureAttributes l, float scale)
    {
        var res = new CreatureAttributes();
        for (int i = 0; i < (int)Attribute.Count; ++i)
        {
            var a = (Attribute)i;
            // Mathf.RoundToInt rounds halves to the even integer: 5 × 0.5 = 2.5 gives 2, and 7 ×
            // 0.5 = 3.5 gives 4.
            res.SetAttribute(a, UnityEngine.Mathf.RoundToInt(l.GetAttribute(a) * scale));
        }
        return res;
    }
}
