using System;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// An interactable object on the world map
/// </summary>
public class WorldObject : WorldEntity
	{
	/// <summary>
	/// The type of the object
	/// </summary>
	[XmlIgnore]
	public WorldObjectType Type;

	/// <summary>
	/// name this object, if !empty
	/// </summary>
	public string Name;

	/// <summary>
	/// Interacting party, if any
	/// </summary>
	public WorldParty InteractingParty;

	/// <summary>
	/// is the object alive
	/// </summary>
	public bool Alive = true;

	/// <summary>
	/// index of the icon animation currently shown
	/// </summary>
	[XmlIgnore]
	public int Icon;

	/// <summary>
	/// construct an object
	/// </summary>
	public WorldObject()
		{
		}

	#region Implementation
	/// <summary>
	/// construct an object of the specified type
	/// </summary>
	protected WorldObject(WorldObjectType type, Point position)
		: base(position)
		{
		Type = type;
		InteractingParty = null;
		Name = NameGenerator.GenerateName(type);
		}

	/// <summary>
	/// descriptive text for the object
	/// </summary>
	[XmlIgnore]
	public virtual string Description
		{
		get { return Type.Description; }
		}

	/// <summary>
	/// create a new object of the given type
	/// </summary>
	public static WorldObject CreateObject(WorldObjectType type, Point position)
		{
		// create and initialize a new object
		switch (type.BaseType)
			{
			case WorldObjectBaseType.Town:
				// The cast assumes every Town-based type is a WorldTownType; any other type throws
				// here rather than logging.
				return new Town((WorldTownType)type, position);

			case WorldObjectBaseType.Outpost:
				return new CapturableTown((WorldTownType)type, position);

			case WorldObjectBaseType.TownProxy:
				// The proxy always links to the most recently added town, so a TownProxy must be
				// created after the town it belongs to.
				return new TownProxy(type, position, Game.World.Towns.Last());

			case WorldObjectBaseType.Dungeon:
				if (type is WorldDungeonType)
					return new DungeonWorldObject(type, position);
				else
					Debug.LogError("Not valid dungeon " + type);
				// A type that does not match its base type logs an error and yields null, so
				// callers must handle a missing object.
				return null;

			case WorldObjectBaseType.Mine:
				if (type is WorldMineType)
					return new MineWorldObject(type, position);
				else
					Debug.LogError("Not valid mine " + type);
				return null;

			case WorldObjectBaseType.Treasure:
				if (type is WorldTreasureType)
					return new TreasureWorldObject(type, position);
				else
					Debug.LogError("Not valid dungeon " + type);
				return null;

			case WorldObjectBaseType.Quest:
				return new QuestWorldObject(type, position);

			case WorldObjectBaseType.Void:
				return new VoidWorldObject(type, position);

			case WorldObjectBaseType.ThievesGuild:
				return new ThievesGuildWorldObject(type, position);

			case WorldObjectBaseType.Trainer:
				return new TrainerWorldObject(type, position);
			}

		// Base types with no case fall through to a plain WorldObject with no behaviour of its
		// own.
		return new WorldObject(type, position);
		}

	#endregion

	// end of turn processing
	public virtual void NextTurn()
		{
		}

	/// <summary>
	/// determine whether we need to interact with this thing
	/// </summary>
	public virtual bool WantInteraction(WorldParty party)
		{
		return false;
		}

	/// <summary>
	/// the party is next to us, see if we want to interact automatically
	/// </summary>
	public virtual bool AutoInteraction(WorldParty party)
		{
		return false;
		}

	/// <summary>
	/// set up the interaction
	/// </summary>
	public virtual void BeginInteraction(WorldParty party)
		{
		InteractingParty = party;
		}

	/// <summary>
	/// end the interaction and go back to our inactive state
	/// </summary>
	public virtual void EndInteraction()
		{
		InteractingParty = null;
		}

	/// <summary>
	/// interact... returns true over (ok to take a turn)
	/// </summary>
	public virtual bool Interact()
		{
		return true;
		}

	/// <summary>
	/// handle a quest completion
	/// </summary>
	public virtual void QuestComplete(Quest q)
		{
		}

	/// <summary>
	/// Draw the object's active image
	/// </summary>
	/// <param name="renderer"></param>
	public virtual void Draw(HexTileRenderer renderer)
		{
		var atlas = (AnimatedTextureAtlas)renderer.TileSet;
		// Icon must be a valid index into the type's IconAnimations, or this throws.
		var anim = atlas.Animations[Type.IconAnimations[Icon]];

		// Adding X and Y offsets the frame per tile so neighbouring icons don't animate in
		// lockstep; with X=3, Y=4, time step 10 and 4 frames, frame is (3+4+10)%4 = 1.
		int frame = (Position.X + Position.Y + Mathf.FloorToInt(Time.time / anim.FrameRate)) % anim.NumFrames;
		renderer.DrawTile(Position.X, Position.Y, anim.Frames[frame]);
		}

	/// <summary>
	/// Load the entity's location
	/// </summary>
	/// <param name="reader"></param>
	public override void ReadXml(System.Xml.XmlReader reader)
		{
		base.ReadXml(reader);

		// Fields are read in the same order WriteXml writes them; changing one side alone breaks
		// every save.
		var name = reader.Read<string>();
		// Type is stored by name, so renaming a type makes older saves resolve to whatever
		// FindType returns for the old name.
		Type = WorldObjectType.FindType(name);
		Alive = reader.Read<bool>();
		Name = reader.Read<string>();
		Icon = reader.Read<int>();
		}

	/// <summary>
	/// Save out the entity's position
	/// </summary>
	public override void WriteXml(System.Xml.XmlWriter writer)
		{
		base.WriteXml(writer);

		writer.Write(Type.Name);
		writer.Write(Alive);
		writer.Write(Name);
		writer.Write(Icon);
		}
	}
