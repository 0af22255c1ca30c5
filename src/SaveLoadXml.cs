using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Saves the whole game as one XML file in the save folder: a slot is "save" and its number, the
/// autosave "autosave". World objects are written each with its class, so loading makes the same
/// subclass again; the links not saved are rebuilt, and a game saved in a dungeon goes back into it.
/// </summary>
public static class SaveLoadXml
{
    private static XmlSerializer s_worldSerializer;

    /// <summary>
    /// The World's own fields; the objects, parties and events are written on their own, and the
    /// object layer and path finder are rebuilt.
    /// </summary>
    private static XmlSerializer WorldSerializer
    {
        get
        {
            if (s_worldSerializer == null)
            {
                XmlAttributeOverrides overrides = new XmlAttributeOverrides();
                foreach (string member in new[] { "ObjectLayer", "Pather", "Objects", "Parties", "Events" })
                {
                    overrides.Add(typeof(World), member, new XmlAttributes { XmlIgnore = true });
                }
                s_worldSerializer = new XmlSerializer(typeof(World), overrides);
            }
            return s_worldSerializer;
        }
    }

    private static string FilePath(string name)
    {
        return Path.Combine(Application.persistentDataPath, name + ".xml");
    }

    private static string SlotName(int slot)
    {
        return "save" + slot;
    }

    /// <summary>
    /// What the slot holds, or string.Empty when it holds no game.
    /// </summary>
    public static string GetSaveGameInfo(int slot)
    {
        string path = FilePath(SlotName(slot));
        if (!File.Exists(path))
        {
            return string.Empty;
        }
        using (XmlReader reader = XmlReader.Create(path))
        {
            reader.ReadToFollowing("Info");
            return reader.ReadElementContentAsString();
        }
    }

    public static void SaveGame(int slot)
    {
        SaveGameFile(SlotName(slot));
        PlayerPrefs.SetInt("Version", SaveData.Version);
        PlayerPrefs.SetInt("LastSaveSlot", slot);
    }

    public static void LoadGame(int slot)
    {
        LoadGameFile(SlotName(slot));
    }

    public static void SaveGameFile(string name)
    {
        World world = Game.World;
        using (XmlWriter writer = XmlWriter.Create(FilePath(name), new XmlWriterSettings { Indent = true }))
        {
            writer.WriteStartElement("Save");
            writer.WriteElementString("Info", "Day " + (world.Turn + 1) + ", " + world.GenerationSettings.WorldSize + " world");
            WorldSerializer.Serialize(writer, world);
            WriteList(writer, "Objects", world.Objects);
            WriteList(writer, "Parties", world.Parties);
            writer.Write(new ItemList { Items = Game.Inventory });
            writer.Write(Game.Fame);
            writer.Write(Game.Stats);
            writer.Write(QuestManager.Quests);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Each item in an element of its own that names its class.
    /// </summary>
    private static void WriteList<T>(XmlWriter writer, string name, List<T> items) where T : IXmlSerializable
    {
        writer.WriteStartElement(name);
        foreach (T item in items)
        {
            writer.WriteStartElement("Item");
            writer.WriteAttributeString("class", item.GetType().Name);
            item.WriteXml(writer);
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
    }

    private static List<T> ReadList<T>(XmlReader reader) where T : IXmlSerializable
    {
        List<T> items = new List<T>();
        bool empty = reader.IsEmptyElement;
        reader.ReadStartElement();
        if (empty)
        {
            return items;
        }
        while (reader.MoveToContent() == XmlNodeType.Element)
        {
            Type type = typeof(T).Assembly.GetType(reader.GetAttribute("class"));
            items.Add((T)XmlReaderEx.ReadSerializable(reader, (T)Activator.CreateInstance(type)));
        }
        reader.ReadEndElement();
        return items;
    }

    /// <summary>
    /// Replaces the running game with the saved one and shows the world map.
    /// </summary>
    public static void LoadGameFile(string name)
    {
        using (XmlReader reader = XmlReader.Create(FilePath(name), new XmlReaderSettings { IgnoreWhitespace = true }))
        {
            reader.ReadToFollowing("Save");
            reader.ReadStartElement();
            reader.ReadElementContentAsString();
            reader.MoveToContent();
            World world = (World)WorldSerializer.Deserialize(reader);
            Game.World = world;

            world.Objects = ReadList<WorldObject>(reader);
            world.Parties = ReadList<WorldParty>(reader);
            Game.Inventory = reader.Read<ItemList>().Items;
            Game.Fame = reader.Read<int>();
            Game.Stats = reader.Read<GameStats>();
            QuestManager.Quests = reader.Read<List<Quest>>();
        }
        // Each lot's proxy follows its town in the list; the town's list of them is not saved.
        Town town = null;
        foreach (WorldObject wo in Game.World.Objects)
        {
            if (wo is Town)
            {
                town = (Town)wo;
                town.Proxies = new List<TownProxy>();
            }
            else if (wo is TownProxy)
            {
                town.Proxies.Add((TownProxy)wo);
            }
        }
        Game.Party = null;
        Game.World.PostLoadSetup();

        // A dungeon of the game that was running goes; one the saved game was in comes back once
        // the world map has started.
        Dungeon.Instance.DestroyDungeon();
        Game.SetMode(GameMode.World);
        FlowController.Instance.LoadedDungeon = Game.World.Objects.OfType<DungeonWorldObject>().FirstOrDefault(d => d.ActiveParty != -1);
    }
}
