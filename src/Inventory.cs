/*
 * Defines the item model. A base Item asset has a level and a price. Equippable items carry stat
 * blocks and a modifier list, and armor is one kind of them. Modifiers rename an item and add
 * their stats to it, and the full set of modifiers is loaded from resources once and cached.
 * ItemList writes its items to XML as strings made by ItemGenerator and rebuilds the items from
 * those strings when read.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Armor is a collection of equipment that defends against damage.
/// </summary>
public class Armor : EquippableItem
{
    public ArmorClass ArmorClass;
}

/// <summary>
/// An ArmorClass defines a grouping of Armor
/// </summary>
public class ArmorClass : ScriptableObject
{}

/// <summary>
/// Defines the base for any mods that can be applied to weapons or armor, and
/// spellcasting scrolls
/// </summary>
public class EquipmentModifier : ScriptableObject
{
    /// <summary>
    /// A bit of this value must match the item kind for EnchantItem to pick the modifier.
    /// </summary>
    public EquipmentModifierType Type = EquipmentModifierType.Any;
    public int Level;

    public CreatureState State;
    public CreatureAttributes Attributes;
    public CreatureResistances Resistances;

    /// <summary>
    /// Preficx or suffix the name to the item
    /// </summary>
    public bool IsPrefix = true;

    private static EquipmentModifier[] s_modifiers;

    public string Name
    {
        get { return name; }
    }

    /// <summary>
    /// Renames through the Unity object name, building on the current name. For example, modifier
    /// "Fire" on "Sword" gives "Fire Sword" as a prefix and "Sword Fire" as a suffix.
    /// </summary>
    private void ApplyName(Item item)
    {
        if (IsPrefix)
        {
            item.name = Name + " " + item.Name;
        }
        else
        {
            item.name = item.Name + " " + Name;
        }
    }

    public void Apply(EquippableItem item)
    {
        ApplyName(item);
        ApplyEffect(item);
    }

    /// <summary>
    /// Adds this modifier's state, attribute and resistance blocks onto the item's own through
    /// those types' + operators. Subclasses extend this.
    /// </summary>
    public virtual void ApplyEffect(EquippableItem item)
    {
        item.State += State;
        item.Attributes += Attributes;
        item.Resistances += Resistances;
    }

    public static EquipmentModifier[] GetModifiers()
    {
        if (s_modifiers == null)
        {
            // Loaded on the first call and reused for every call after.
            s_modifiers = System.Array.ConvertAll(Resources.LoadAll("EquipmentModifier", typeof(EquipmentModifier)),
                                                  o => (EquipmentModifier) o);
        }
        return s_modifiers;
    }
}

public class EquippableItem : Item
{
    public EquipmentType Location;
    public CreatureState State;
    public CreatureAttributes Attributes;
    public CreatureResistances Resistances;
    public List<EquipmentModifier> Modifiers = new List<EquipmentModifier>();

    public override string GetIconType()
    {
        // For example, Location Head gives "icon_head".
        return ("icon_" + Location.ToString()).ToLower();
    }

    public bool CanEquip(Creature player, EquipmentSlots slotType)
    {
        // An item fits only the slot its Location maps to. Weapons must also be of a class listed
        // in the creature's class AllowedWeapons.
        bool equippable = (GetSlot() == slotType);
        if (equippable)
        {
            Weapon weapon = this as Weapon;
            if (null != weapon)
            {
                equippable = player.Class.AllowedWeapons.Contains(weapon.WeaponClass);
            }
        }

        return equippable;
    }

    public EquipmentSlots GetSlot()
    {
        switch (Location)
        {
            case EquipmentType.Head:
                return EquipmentSlots.Head;
            case EquipmentType.Torso:
                return EquipmentSlots.Torso;
            case EquipmentType.Hands:
                return EquipmentSlots.Hands;
            case EquipmentType.Feet:
                return EquipmentSlots.Feet;
            case EquipmentType.Accessory:
                return EquipmentSlots.Accessory;
            case EquipmentType.Weapon:
            // One-handed and two-handed weapons both map to the main hand. Any EquipmentType not
            // listed throws.
            case EquipmentType.Weapon2H:
                return EquipmentSlots.MainHand;
            case EquipmentType.Shield:
                return EquipmentSlots.OffHand;
            default:
                throw new System.Exception();
        }
    }
}

public class Item : ScriptableObject
{
    /// <summary>
    /// Set by ItemGenerator.Instantiate to the template's name, and unchanged when modifiers
    /// rewrite name.
    /// </summary>
    public string BaseName { get; set; }

    public int Level;
    public int Price;
    public bool CanBuy = true;

    public string Name
    {
        get { return name; }
    }

    public virtual string GetIconType()
    {
        return null;
    }
}

public class StackedItem
{
    public int Count;
    public Item Item;
}

public class ItemList : System.Xml.Serialization.IXmlSerializable
{
    public List<Item> Items = new List<Item>();

    public System.Xml.Schema.XmlSchema GetSchema()
    {
        return null;
    }

    public void ReadXml(System.Xml.XmlReader reader)
    {
        reader.MoveToContent();
        reader.ReadStartElement();

        if (!reader.IsEmptyElement)
        {
            var itemNames = reader.Read<List<string>>();
            // Each stored string is rebuilt by ItemGenerator.DeserializeItem, which yields null
            // for an unknown name, so Items can hold nulls.
            Items = itemNames.ConvertAll(item => ItemGenerator.DeserializeItem(item));
        }
    }

    public void WriteXml(System.Xml.XmlWriter writer)
    {
        // Each item becomes a "Type:BaseName|Mod" string so it can be rebuilt from templates when
        // read.
        var itemNames = Items.ConvertAll(item => ItemGenerator.SerializeItem(item));
        writer.Write(itemNames);
    }
}
