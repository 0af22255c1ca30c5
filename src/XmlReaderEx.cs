using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

/// <summary>
/// One value as one element, end tag included, through XmlSerializer. The game's own
/// IXmlSerializable classes read their start tag but leave their end tag: as on the Mono runtime
/// the game was written for, what is left of such an element is skipped after ReadXml.
/// </summary>
public static class XmlReaderEx
{
    private static readonly Dictionary<Type, XmlSerializer> s_serializers = new Dictionary<Type, XmlSerializer>();

    public static XmlSerializer Serializer(Type type)
    {
        XmlSerializer s;
        if (!s_serializers.TryGetValue(type, out s))
        {
            s = new XmlSerializer(type);
            s_serializers[type] = s;
        }
        return s;
    }

    public static T Read<T>(this XmlReader reader)
    {
        reader.MoveToContent();
        if (typeof(IXmlSerializable).IsAssignableFrom(typeof(T)))
        {
            if (reader.GetAttribute("nil", XmlSchema.InstanceNamespace) == "true")
            {
                reader.Skip();
                return default(T);
            }
            return (T)ReadSerializable(reader, (IXmlSerializable)Activator.CreateInstance(typeof(T)));
        }
        FieldInfo list = ElementList(typeof(T));
        if (list != null)
        {
            return (T)ReadElementList(reader, typeof(T), list);
        }
        return (T)Serializer(typeof(T)).Deserialize(reader);
    }

    public static IXmlSerializable ReadSerializable(XmlReader reader, IXmlSerializable value)
    {
        int depth = reader.Depth;
        value.ReadXml(reader);
        reader.MoveToContent();
        while (reader.Depth > depth)
        {
            reader.Skip();
        }
        if (reader.Depth == depth && reader.NodeType == XmlNodeType.EndElement)
        {
            reader.ReadEndElement();
        }
        return value;
    }

    /// <summary>
    /// The field of a class holding a list of IXmlSerializable items, one element each, named by
    /// the field's XmlElement attributes; null for any other class.
    /// </summary>
    public static FieldInfo ElementList(Type type)
    {
        return type.GetFields().FirstOrDefault(f => f.GetCustomAttributes<XmlElementAttribute>().Any());
    }

    private static object ReadElementList(XmlReader reader, Type type, FieldInfo field)
    {
        object result = Activator.CreateInstance(type);
        IList items = (IList)Activator.CreateInstance(field.FieldType);
        field.SetValue(result, items);
        var types = field.GetCustomAttributes<XmlElementAttribute>().ToDictionary(a => a.ElementName, a => a.Type);
        bool empty = reader.IsEmptyElement;
        reader.ReadStartElement();
        if (empty)
        {
            return result;
        }
        while (reader.MoveToContent() == XmlNodeType.Element)
        {
            items.Add(ReadSerializable(reader, (IXmlSerializable)Activator.CreateInstance(types[reader.LocalName])));
        }
        reader.ReadEndElement();
        return result;
    }
}

public static class XmlWriterEx
{
    private static readonly XmlSerializerNamespaces s_noNamespaces = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });

    public static void Write<T>(this XmlWriter writer, T value)
    {
        FieldInfo list = XmlReaderEx.ElementList(typeof(T));
        if (list == null)
        {
            XmlReaderEx.Serializer(typeof(T)).Serialize(writer, value, s_noNamespaces);
            return;
        }
        // Each item under the element name of its own class, as ReadElementList reads it; as
        // XmlSerializer does, an empty entry is left out.
        writer.WriteStartElement(typeof(T).Name);
        foreach (IXmlSerializable item in ((IList)list.GetValue(value)).OfType<IXmlSerializable>())
        {
            writer.WriteStartElement(list.GetCustomAttributes<XmlElementAttribute>().First(a => a.Type == item.GetType()).ElementName);
            item.WriteXml(writer);
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
    }
}
