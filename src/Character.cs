using UnityEngine;
using System.Xml.Serialization;

/// <summary>
/// A hero of the player's.
/// </summary>
public class Character : Creature
{
    public PortraitSettings Portrait;

    [XmlIgnore] public Texture PortraitTexture;
    [XmlIgnore] public TextureAtlasEntry PortraitBackground;

    /// <summary>
    /// A hero of the class at the level, wearing the class's starting equipment.
    /// </summary>
    public static Character CreatePlayer(CharacterClass cls, int level, PortraitSettings portrait)
    {
        Character c = new Character();
        c.Level = 1;
        c.Portrait = portrait;
        foreach (var item in cls.StartingEquipment)
        {
            c.Equipment.SetItem(item.GetSlot(), ItemGenerator.Instantiate<EquippableItem>(item));
        }
        c.Setup(cls, new CreatureAttributes());
        while (c.Level < level)
        {
            c.LevelUp(false);
        }
        c.Heal();
        return c;
    }
}
