using System.Xml.Serialization;

/// <summary>
/// A creature of a monster class. It starts at level 0; the dungeon levels it up.
/// </summary>
public class Monster : Creature
{
    [XmlIgnore]
    public MonsterClass MonsterClass;

    [XmlIgnore]
    public override CharacterClass Class
    {
        get { return MonsterClass; }
        set { MonsterClass = (MonsterClass)value; ClassName = value.Name; }
    }

    public static Monster CreateMonster(MonsterClass monsterClass)
    {
        Monster m = new Monster();
        m.Setup(monsterClass, monsterClass.BaseAttributes);
        return m;
    }
}
