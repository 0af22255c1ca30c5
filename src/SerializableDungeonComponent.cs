/*
 * Base for dungeon objects that find their owning Dungeon and save themselves as XML, writing the
 * runtime type name ahead of the subclass fields.
 */
using UnityEngine;
using System.Xml;

public class SerializableDungeonComponent : MonoBehaviour
{	
	protected Dungeon FindDungeon()
	{
		return FindDungeon(transform.parent);
	}

	/// <summary>
	/// Climbs parent by parent from the given transform. If no ancestor has a Dungeon, the climb
	/// reaches a null parent and fails.
	/// </summary>
	private Dungeon FindDungeon(Transform t)
	{
		Dungeon p = t.GetComponent<Dungeon>();
		if (p == null)
		{
			p = FindDungeon(t.parent);
		}
		return p;
	}
	
	public virtual void ReadXml(XmlReader reader)
    {
        // Consumes the type name written by WriteXml, so subclass reads start at their own fields.
        reader.Read<string>();
    }

    public virtual void WriteXml(XmlWriter writer)
    {
        writer.Write(GetType().ToString());
    }
}
