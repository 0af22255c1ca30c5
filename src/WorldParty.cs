using System;
using System.Xml.Serialization;

/// <summary>
/// The world party
/// </summary>
public class WorldParty : WorldEntity
	{
	/// <summary>
	/// the party
	/// </summary>
	public Party Party;

	/// <summary>
	/// amount of movement we can make
	/// </summary>
	public int MovementPoints;

	/// <summary>
	/// max movement
	/// </summary>
	public int MaxMovementPoints;

	/// <summary>
	/// boat icon -- 1-4
	/// </summary>
	public int Index;

	/// <summary>
	/// background image
	/// </summary>
	[XmlIgnore]
	public TextureAtlasEntry BackgroundImage;

	/// <summary>
	/// icon image
	/// </summary>
	[XmlIgnore]
	public TextureAtlasEntry Icon;

	/// <summary>
	/// icon image
	/// </summary>
	[XmlIgnore]
	public TextureAtlasEntry BoatIcon;

	/// <summary>
	/// the current path
	/// </summary>
	public WorldPath Path;

	/// <summary>
	/// construct for deserialization
	/// </summary>
	public WorldParty()
		{
		}

	/// <summary>
	/// construct a party for the world
	/// </summary>
	public WorldParty(Point position, Party party)
		: base(position)
		{
		Party = party;
		}

	/// <summary>
	/// look up our icons
	/// </summary>
	public void SetIcons()
		{
		Icon = FlowController.Instance.WorldTextures.FindEntry("party_" + Index);
		// The name is built by plain concatenation, so this only lines up for single-digit Index
		// values such as 1 to 4.
		BoatIcon = FlowController.Instance.WorldTextures.FindEntry("player_boat_000" + Index);
		BackgroundImage = GameUI.Icons.FindEntry("bg_" + Index);
		}

	/// <summary>
	/// Load the entity's location
	/// </summary>
	public override void ReadXml(System.Xml.XmlReader reader)
		{
		base.ReadXml(reader);

		// Read order must match WriteXml exactly, after the base entity fields.
		Party = reader.Read<Party>();
		MovementPoints = reader.Read<int>();
		MaxMovementPoints = reader.Read<int>();
		Index = reader.Read<int>();
		Path = reader.Read<WorldPath>();

		// Member back-references are restored here, presumably because they are not serialized
		// with the party.
		foreach (var m in Party.ActiveMembers)
			m.Party = Party;

		// Icons are XmlIgnore'd, so they are rebuilt from Index once it has been read.
		SetIcons();
		}

	/// <summary>
	/// Save out the entity's position
	/// </summary>
	public override void WriteXml(System.Xml.XmlWriter writer)
		{
		base.WriteXml(writer);

		writer.Write(Party);
		writer.Write(MovementPoints);
		writer.Write(MaxMovementPoints);
		writer.Write(Index);
		writer.Write(Path);
		}
	}
