/*
 * Base for objects placed on the world map: holds a Point position and hand-writes its XML, which
 * subclasses extend by overriding ReadXml and WriteXml.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

public class WorldEntity : IXmlSerializable
{
    public Point Position;
    public WorldEntity ()
	{		
	}

    protected WorldEntity(Point position)
    {
        this.Position = position;
    }

    public XmlSchema GetSchema()
    {
        return (null);
    }

    /// <summary>
    /// The wrapper element is consumed first, so Position is read from the entity's first child.
    /// </summary>
    public virtual void ReadXml(XmlReader reader)
    {
        reader.MoveToContent();

        // Read this element
        reader.ReadStartElement();

        // Make sure we haven't hit an empty element
        if (!reader.IsEmptyElement)
        {
            Position = XmlReaderEx.Read<Point>(reader);
        }
    }

    public virtual void WriteXml(XmlWriter writer)
    {
        XmlWriterEx.Write<Point>(writer, Position);
    }
}
