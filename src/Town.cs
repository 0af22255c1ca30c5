using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Xml.Serialization;

/// <summary>
/// Town lots are indexed by slot: slot 0 is the town hall, and slot n (n &gt; 0) maps to
/// Proxies[n-1].
/// </summary>
public class Town : WorldObject
{
    public class BuildingListWrapper
	{
		[XmlElement("Building", typeof(Building))]
		[XmlElement("BuildingTownHall", typeof(BuildingTownHall))]
		[XmlElement("BuildingStore", typeof(BuildingStore))]
		[XmlElement("BuildingMageGuild", typeof(BuildingMageGuild))]
		[XmlElement("BuildingGuild", typeof(BuildingGuild))]
		[XmlElement("BuildingEmpty", typeof(BuildingEmpty))]
		[XmlElement("BuildingProducer", typeof(BuildingProducer))]
		public List<Building> Buildings;
	}

	public Town() {}
	
	public Town(WorldTownType type, Point pos) : base(type, pos)
	{
		Proxies = new List<TownProxy>();
		BuildingList = new BuildingListWrapper();
		// One null entry per lot position, so Buildings.Count always equals
		// TownType.LotPositions.Length and a slot can be assigned by index.
		BuildingList.Buildings = new List<Building>(Enumerable.Repeat((Building)null, TownType.LotPositions.Length));
		Heroes = new Character[16];
		// The town hall goes into slot 0 and its cost is charged to the world's resources. Slot 0
		// skips the proxy lookup, so this works with Proxies still empty.
		ConstructBuilding(TownType.TownHall, 0);
	}

	public BuildingListWrapper BuildingList;

	[XmlIgnore]
	public List<Building> Buildings {get {return BuildingList.Buildings;}}

	public bool Owned;

	public List<TownProxy> Proxies;

	public WorldTownType TownType {get {return (WorldTownType)Type;}}

	// Heroes this town has access to
	// Should be able to access any that are in this list, as long as they are not in
	// a party
	public Character[] Heroes;

	// The number of found town fragments
	public int NumFragments;

	/// <summary>
	/// False if a unique type already stands here or any required type is missing. Null lots are
	/// skipped.
	/// </summary>
	public bool IsAvailable (BuildingType bt)
	{
		if (bt.Unique && Buildings.Find (b => b != null && b.Type == bt) != null)
		{
			return false;
		}
		if (bt.Requires != null)
		{
			foreach (BuildingType req in bt.Requires)
			{
				if (Buildings.Find (b => b != null && b.Type == req) == null)
				{
					return false;
				}
			}
		}
		return true;
	}
	
	public bool UniqueAndExists (BuildingType bt)
	{
		if (bt.Unique &&
		    Buildings.Find (b => b != null && b.Type == bt) != null) {
			return true;
		}
		return false;
	}


	/// <summary>
	/// Checks only the first-level cost and uniqueness, not Requires.
	/// </summary>
	public bool CanConstruct (BuildingType bt)
	{		
		if (Game.World.Resources >= bt.Costs [0])
		{
			if (bt.Unique &&
				Buildings.Find (b => b != null && b.Type == bt) != null) {
				return false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Costs[n] is the price of reaching level n, so the charge uses the level being entered.
	/// </summary>
	public void UpgradeBuilding(Building building)
	{		
		// Level 0 is for tearing it down, so +1
		int nextLevel = building.Level + 1;

		// Increment the building's level
		++building.Level;

		// Remove the resource cost
		Game.World.Resources -= building.Type.Costs[nextLevel];
	}

	/// <summary>
	/// Refunds half of Costs[0] through Costs[Level], all that was paid, then puts an empty lot in
	/// the same slot. For example, 100 gold plus 60 gold paid gives an 80 gold refund.
	/// </summary>
	public Building DestroyBuilding(Building building)
	{
		// What do we keep?
		TownResources reward = new TownResources();
		for (int i = 0; i <= building.Level; ++i)
		{
			reward += building.Type.Costs[i];
		}

		// Integer division rounds odd amounts down.
		reward.Gold /= 2;
		reward.Crystal /= 2;

		// Return half
		Game.World.Resources += reward;
		
		// Find and reset the building's slot
		// Destroy building using the old one
		int buildingIndex = Buildings.IndexOf(building);
		// Cleared before rebuilding so the new EmptyLot is not refused by the uniqueness check.
		Buildings[buildingIndex] = null;

		// Replace it with an empty plot
		return ConstructBuilding(BuildingType.FindType("EmptyLot"), buildingIndex);
	}

	/// <summary>
	/// Returns null, and leaves the slot unchanged, when bt is null or it cannot be afforded. An
	/// EmptyLot placement also charges its Costs[0].
	/// </summary>
	public Building ConstructBuilding(BuildingType bt, int slot)
	{
		if (bt == null)
		{
			return null;
		}
		Building building = null;

		// Construct a new building of the specified type
		if (CanConstruct(bt))
		{
			Game.World.Resources -= bt.Costs[0];

            // Dispatch is by display name, so renaming a type in data changes which Building
            // subclass it gets.
            switch (bt.Name)
            {
                case "Crystal Hall":
                case "Outpost Fort":
				case "Swamp Outpost Tree":
                    building = new BuildingTownHall(this, bt);
                    break;
                case "Guild":
                    building = new BuildingGuild(this, bt);
                    break;
                case "Weaponsmith":
                case "Armorsmith":
                case "Alchemist":
                    building = new BuildingStore(this, (StoreBuildingType)bt);
                    break;
                case "Mage Guild":
                    building = new BuildingMageGuild(this, (StoreBuildingType)bt);
                    break;
                case "EmptyLot":
                    building = new BuildingEmpty(this, bt);
                    break;
				default:
					if (bt is ProductionBuildingType) 
					{
						building = new BuildingProducer(this, (ProductionBuildingType)bt);
					} 
					else
					{
						Debug.LogError("Unknown building type " + bt.Name);
						building = new Building(this, bt);
					}	
					break;
			} 
			Buildings[slot] = building;

			// Update the animation index in the animation frame.
			// Skip the town hall slot
			if (slot > 0)
			{
				// Update slot.worldIcon
				// Find the object renderer first
				var renderer = GameObject.Find("World Renderer").GetComponent<HexTileRenderer>();
				var tileset = (AnimatedTextureAtlas)renderer.TileSet;

				// Requires a proxy to exist for every lot above 0 before anything is built on that
				// lot.
				var proxy = Proxies[slot-1];
				int index = tileset.FindAnimationIndex(building.Type.WorldIconName);

				// Update the animation
				proxy.WorldIcon = index;
			}

		}
		return building;
	}
	
	public void DisassembleParty (Party party)
	{
		// Members go into the town's hero array in place, filling the first free slots in order.
		Creature[] slots = Heroes;

		// If we find an empty hero slot, insert into the first one.
		// If not, throw an exception; we should have verified this prior to call.
		foreach (var member in party.Members) {
			if (member == null) {
				continue;
			}
			bool inserted = false;
			for (int slot = 0; slot < slots.Length; ++slot) {
				if (slots [slot] == null) {
					inserted = true;
					slots [slot] = member;
					break;
				}
			}
			if (!inserted) {
				// Members placed before this throw stay in the hero array.
				throw new System.Exception ("Not enough hero slots!");
			}
		}
	}

	public override void NextTurn ()
	{
		// Only update buildings if this is a player owned town
		if (Owned) {
			// Update all building states
			foreach (Building building in Buildings) {
				// Every slot must hold a building. A null lot would throw here.
				building.UpdateTurn ();
			}
		}
	}
	
	// Accept all interactions
	public override bool WantInteraction (WorldParty party)
	{
		return true;
	}
	
	public override bool Interact ()
    {
		if (Owned) {
			// Try to open Town UI
			GameObject.Find ("TownUI").GetComponent<TownUI> ().Town = this;
			Game.SetMode (GameMode.Town);
			return true;
		}
		
		return false;	
	}
	
	// Serialization
	
	public override void ReadXml (System.Xml.XmlReader reader)
    {
		base.ReadXml (reader);
		
		Owned = XmlReaderEx.Read<bool> (reader);
		NumFragments = XmlReaderEx.Read<int> (reader);
        // Replaces the whole list, so the lot count comes from the saved data.
        BuildingList = XmlReaderEx.Read<BuildingListWrapper>(reader);		
		Heroes = XmlReaderEx.Read<Character[]> (reader);
		
		foreach (var building in Buildings)
		{
			// Loaded buildings have no town set until this step, so it must run after BuildingList
			// is read.
			building.SetTown(this);
		}
	}
	
	/// <summary>
	/// Write order must match ReadXml exactly: Owned, NumFragments, buildings, heroes.
	/// </summary>
	public override void WriteXml (System.Xml.XmlWriter writer)
    {
		base.WriteXml (writer);
			
		XmlWriterEx.Write<bool> (writer, Owned);
		XmlWriterEx.Write<int> (writer, NumFragments);
       
		XmlWriterEx.Write(writer, BuildingList);
		XmlWriterEx.Write<Character[]> (writer, Heroes);
	}
}
