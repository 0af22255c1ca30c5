/*
 * Building definitions are ScriptableObject assets. They are loaded once from the Resources
 * "Buildings" folder, cached, and matched by asset name when a save is read. Subclasses add
 * production tables, recruit settings or store catalogues, and the building classes cast their
 * Type to these.
 */
using System;
using UnityEngine;

// Defines the various building types a town can have
public class BuildingType : ScriptableObject
{
  public Transform[] Parts;
  public Transform UI;

  public bool Unique;
  public BuildingType[] Requires;

  /// <summary>
  /// Indexed by level: Costs[n] is the price of reaching level n, so the array length sets the
  /// highest level.
  /// </summary>
  public TownResources[] Costs;
  public TownResources Maintainance;

  public string Description;
  public string WorldIconName = "town";
  public bool Constructable = true;

  // The name of the building is the same as the file name
  public string Name
  {
    get
    {
      return name;
    }
  }

  /// <summary>
  /// Filled on the first GetTypes call and never reloaded afterwards.
  /// </summary>
  static BuildingType[] s_buildingTypes;
  public static BuildingType[] GetTypes() 
  { 
    if(s_buildingTypes == null)
    {
      BuildingType[] assigned =
        Array.ConvertAll(Resources.LoadAll("Buildings", typeof(BuildingType)),
                                    o => (BuildingType)o);
      s_buildingTypes = assigned;
    }
    return s_buildingTypes;
  }
  public static BuildingType FindType(string name)
  {
    // Returns null when no asset has that name, and the first match if several do.
    return Array.Find(GetTypes(), t => t.Name == name);
  }
}

// Defines a type of building that produces a resource over time
public class ProductionBuildingType : BuildingType
{
  /// <summary>
  /// One entry per level; producers clamp the level to the last entry.
  /// </summary>
  public TownResources[] Production;
}

public class RecruitBuildingType : BuildingType
{
  public CharacterClass[] Classes;
  public int Income = 50;
  /// <summary>
  /// The town hall divides the turn number by this value, so it must not be zero.
  /// </summary>
  public int GenerationRate = 10;
  public int BaseRecruits = 1;
}

[Serializable]
public class StoreItem
{
  public int Level;
  public Item Item;
}

[Serializable]
public class StoreItemList
{
  public int Level;
  public System.Collections.Generic.List<Item> Inventory;
}

[Serializable]
public class StoreItemSet
{
  public bool SellSingleItemLevel;
  public StoreItemType ItemTypes;

  /// <summary>
  /// Null for any item type other than Armor or Weapon; stores then skip this set's generated
  /// items.
  /// </summary>
  public Item[] Items
  {
    get
    {
      switch (ItemTypes)
      {
      case StoreItemType.Armor:
        return ItemGenerator.GetArmor();
      case StoreItemType.Weapon:
        return ItemGenerator.GetWeapons();
      default:
        return null;
      }
    }
  }

  public System.Collections.Generic.List<StoreItemList> Inventory;
}

public class StoreBuildingType : BuildingType
{
  public StoreItemType ItemTypes;
  public bool SellSingleItemLevel;

  public Item[] Items
  {
    get
    {
      switch (ItemTypes)
      {
      case StoreItemType.Armor:
        return ItemGenerator.GetArmor();
      case StoreItemType.Weapon:
        return ItemGenerator.GetWeapons();
      default:
        return null;
      }
    }
  }

  /// <summary>
  /// Fixed catalogue entries, each shown once the store's level reaches the entry's Level.
  /// </summary>
  public System.Collections.Generic.List<StoreItem> Inventory;

  public System.Collections.Generic.List<StoreItemSet> InventorySets;
}
