using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

/// <summary>
/// A group of creatures in numbered slots. Slots may be empty (null); members at 0 HP stay in
/// their slots.
/// </summary>
public class Party
{
    [XmlIgnore]
    public List<Creature> Members = new List<Creature>();

    public Party()
    {
    }

    /// <summary>
    /// A party of that many empty slots.
    /// </summary>
    public Party(int capacity)
    {
        Members.AddRange(new Creature[capacity]);
    }

    /// <summary>
    /// The slots as saved; loading them makes each member belong to this party again.
    /// </summary>
    [XmlArray("Members")]
    public Creature[] SavedMembers
    {
        get { return Members.ToArray(); }
        set
        {
            Members = new List<Creature>(value);
            foreach (Creature c in ActiveMembers)
            {
                c.Party = this;
            }
        }
    }

    /// <summary>
    /// Every member, dead ones included.
    /// </summary>
    public List<Creature> ActiveMembers
    {
        get { return Members.Where(c => c != null).ToList(); }
    }

    public List<Creature> LivingMembers
    {
        get { return Members.Where(c => c != null && c.Status == CreatureStatus.Alive).ToList(); }
    }

    public int NumLivingMembers
    {
        get { return LivingMembers.Count; }
    }

    /// <summary>
    /// The number of slots.
    /// </summary>
    public int NumMembers
    {
        get { return Members.Count; }
    }

    public bool IsAlive
    {
        get { return NumLivingMembers > 0; }
    }

    public bool IsEmpty
    {
        get { return ActiveMembers.Count == 0; }
    }

    public Creature Leader
    {
        get { return ActiveMembers.FirstOrDefault(); }
    }

    /// <summary>
    /// Into the first empty slot, or a new one at the end.
    /// </summary>
    public void AddToParty(Creature c)
    {
        int slot = Members.IndexOf(null);
        if (slot == -1)
        {
            slot = Members.Count;
            Members.Add(null);
        }
        AddToParty(c, slot);
    }

    /// <summary>
    /// A null creature empties the slot.
    /// </summary>
    public void AddToParty(Creature c, int slot)
    {
        Members[slot] = c;
        if (c != null)
        {
            c.Party = this;
        }
    }

    /// <summary>
    /// Nothing to remove for an empty slot (null).
    /// </summary>
    public void RemoveFromParty(Character c)
    {
        int slot = Members.IndexOf(c);
        if (c != null && slot != -1)
        {
            Members[slot] = null;
            c.Party = null;
        }
    }

    /// <summary>
    /// A battle place that no living member covers, front row first; None and None when all four
    /// are taken.
    /// </summary>
    public BattleSlot FindEmptySlot()
    {
        foreach (BattleRow row in new[] { BattleRow.Front, BattleRow.Rear })
        {
            foreach (BattlePosition position in new[] { BattlePosition.Left, BattlePosition.Right })
            {
                if (!LivingMembers.Any(c => c.BattleRow == row && (c.BattlePosition & position) != BattlePosition.None))
                {
                    return new BattleSlot { Row = row, Position = position };
                }
            }
        }
        return new BattleSlot { Row = BattleRow.None, Position = BattlePosition.None };
    }
}
