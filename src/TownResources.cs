using System;

/// <summary>
/// Gold and crystal: what the world owns, what things cost and what they yield.
/// </summary>
[Serializable]
public class TownResources
{
    public int Gold;
    public int Crystal;

    public string GetTreasureDescription()
    {
        return GameUIEx.GetTreasureDescription(this, null, 0);
    }

    public static TownResources operator +(TownResources l, TownResources r)
    {
        return new TownResources { Gold = l.Gold + r.Gold, Crystal = l.Crystal + r.Crystal };
    }

    public static TownResources operator -(TownResources l, TownResources r)
    {
        return new TownResources { Gold = l.Gold - r.Gold, Crystal = l.Crystal - r.Crystal };
    }

    /// <summary>
    /// True when there is at least as much of each, so l pays for r.
    /// </summary>
    public static bool operator >=(TownResources l, TownResources r)
    {
        return l.Gold >= r.Gold && l.Crystal >= r.Crystal;
    }

    public static bool operator <=(TownResources l, TownResources r)
    {
        return l.Gold <= r.Gold && l.Crystal <= r.Crystal;
    }
}
