/*
 * Defines the buildings a town holds and what each does on a game turn, when the player selects it
 * in the town screen, and when it is saved. Each building keeps its type asset, level,
 * construction turn and owning town, and subclasses cast the type to a more specific asset class
 * to reach their extra data. Selecting a building opens the prefab in Type.UI, disables the town
 * UI and hands the new screen callbacks that re-enable it when done. Saving writes the base fields
 * first and then each subclass's own data, and reading consumes them in that same order.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

// Base class for a building of any kind
public class Building : IXmlSerializable
{
  public BuildingType Type;
  public int Level;
  public int ConstructionDay;

  protected Town m_town;

  public Building() { }
  public Building(Town town, BuildingType type)
  {
    m_town = town;
    // The construction turn comes from the world turn counter; the mage guild adds it to the
    // current turn to offset its 12-turn item cycle per building.
    ConstructionDay = Game.World.Turn;
    Type = type;
  }
  
  /// <summary>
  /// ReadXml never sets m_town, so a building made by the parameterless constructor needs this call
  /// before anything that uses the town.
  /// </summary>
  public void SetTown(Town t) { m_town = t; }

  // Update a single game turn
  public virtual void UpdateTurn()
  {
    // TownResources is subtracted as a whole value; BuildingProducer replaces this method without
    // calling it, so producers lose no maintenance here.
    Game.World.Resources -= Type.Maintainance;
  }

  // Can this building be upgraded?
  public bool CanUpgrade()
  {
    // Costs is indexed by level, so the next upgrade costs Costs[Level + 1]. With three costs,
    // level 1 checks Costs[2], and level 2 returns false because index 3 is past the end.
    int newLevel = Level + 1;
    return (
      newLevel < Type.Costs.Length && 
      Game.World.Resources >= Type.Costs[newLevel]);
  }

  // Player selected a building to interact with it
  // Return true if The selection has been handled
  public virtual bool OnSelected(TownUI ui)
  {
    return DefaultBuildingUI(ui);
  }

  // Default building UI.  Ok and try to upgrade
  protected bool DefaultBuildingUI(TownUI ui)
  {
    // Upgrade
    if (CanUpgrade())
    {
      // Immediate-mode button, redrawn on every GUI pass; it sits one row above the Ok button and
      // is shown only while an upgrade is affordable.
      if (GameUI.Button(
        GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing,
        GameUI.ScreenHeight - GameUI.ButtonHeight * 2 - GameUI.ButtonSpacing * 2,
        "Upgrade"))
      {
        ui.UpgradeBuilding(this);
      }
    }

    // OK
    if (GameUI.Button(
      GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing,
      GameUI.ScreenHeight - GameUI.ButtonHeight * 1 - GameUI.ButtonSpacing * 1,
      GameUI.IconTypes.Ok))
    {
      // Only the Ok press returns true; pressing Upgrade leaves the screen open.
      return true;
    }

    return false;
  }

  // Base class handlers
  public XmlSchema GetSchema() { return null; }
  public virtual void ReadXml(XmlReader reader)
  {
    reader.MoveToContent();
    // Consumes the wrapper element; the fields inside follow in the order WriteXml writes them.
    reader.ReadStartElement();
    if (!reader.IsEmptyElement)
    {
      string typeName = reader.Read<string>();
      Type = BuildingType.FindType(typeName);
      if (null == Type)
      {
        // An unknown name is only logged; Type stays null and the level and construction day are
        // still read.
        Debug.LogError("Unknown building type " + typeName);
      }
      Level = reader.Read<int>();
      ConstructionDay = reader.Read<int>();
    }
  }
  public virtual void WriteXml(XmlWriter writer)
  {
    // The type is stored by asset name, which FindType matches on load.
    writer.Write(Type.Name);
    writer.Write(Level);
    writer.Write(ConstructionDay);
  }
}

/*
 *  BuildingEmpty
 */
public class BuildingEmpty : Building
{
  public BuildingEmpty() { }
  public BuildingEmpty(Town town, BuildingType type)
    : base(town, type)
  {
  }

  /// <summary>
  /// Empty lot: opens the construction screen and swaps this placeholder for the building the
  /// player picks.
  /// </summary>
  public override bool OnSelected(TownUI ui)
  {
    // Construction ui
    Transform newUI = (UnityEngine.Object.Instantiate(Type.UI) as Transform);
    ui.enabled = false;
    newUI.GetComponent<ConstructionUI>().OnDone = () =>
    {
      ui.enabled = true;
    };

    newUI.GetComponent<ConstructionUI>().OnConstruct = (BuildingType bt) =>
    {
      // The lot index is taken before ConstructBuilding, and the same index picks the LotLocation
      // where the new building's visuals are placed.
      int building = ui.Town.Buildings.IndexOf(this);
      Building newBuilding = m_town.ConstructBuilding(bt, building);
      ui.InstantiateBuilding(newBuilding, ui.LotLocation[building]);
      // After a build this callback destroys the construction screen itself; OnDone only
      // re-enables the town UI.
      UnityEngine.Object.Destroy(newUI.gameObject);
      ui.enabled = true;
    };
    newUI.GetComponent<ConstructionUI>().Town = ui.Town;
    newUI.GetComponent<ConstructionUI>().Lot = ui.Town.Buildings.IndexOf(this);
    return true;
  }
}

/*
 * BuildingTownHall
 */
public class BuildingTownHall : Building
{
  /// <summary>
  /// Null until the first SelectHeroes or ReadXml; the guild screen is handed this list object, not
  /// a copy.
  /// </summary>
  public List<Character> Recruits;

  public BuildingTownHall() { }
  public BuildingTownHall(Town town, BuildingType type)
    : base(town, type)
  {
    // A new hall gets recruits as soon as it is built; a loaded hall gets them from ReadXml
    // instead.
    SelectHeroes();
  }

  private RecruitBuildingType RecruitType
  {
    get
    {
      // Hard cast: a hall whose type asset is not a RecruitBuildingType throws here.
      return (RecruitBuildingType)Type;
    }
  }

  public override bool OnSelected(TownUI ui)
  {
    Transform newGuildUI = (UnityEngine.Object.Instantiate(Type.UI) as Transform);
    newGuildUI.GetComponent<GuildUI>().Recruits = Recruits;
    newGuildUI.GetComponent<GuildUI>().Town = ui.Town;
    // The party standing on the town's position is passed to the screen for recruiting.
    WorldParty party = Game.World.FindParty(ui.Town.Position);
    newGuildUI.GetComponent<GuildUI>().Party = party;
    newGuildUI.GetComponent<GuildUI>().OnDone = () =>
    {
      ui.enabled = true;
    };
    // The Upgrade button below is drawn by the hall's screen on each of its GUI calls.
    ui.enabled = false;
    newGuildUI.GetComponent<GuildUI>().OnGuiCallback = () =>
    {
      // Upgrade button
      if (CanUpgrade())
      {
        if (GameUI.Button(
          GameUI.ButtonSpacing,
          GameUI.ScreenHeight - GameUI.ButtonHeight * 1 - GameUI.ButtonSpacing * 1,
          "Upgrade"))
        {
          ui.UpgradeBuilding(this);
        }
      }
      // Always false, unlike the producer's callback, which returns true only after it has
      // destroyed its own screen.
      return false;
    };

    return true;
  }

  public override void UpdateTurn()
  {
    // Maintenance is paid before the income is added.
    base.UpdateTurn();

    // Generate more income
    Game.World.Resources.Gold += (1 + Level) * RecruitType.Income;

    // GenerationRate must be nonzero; at 10, recruits are rerolled on turns 10, 20, 30 and so on.
    if (Game.World.Turn % RecruitType.GenerationRate == 0)
    {
      // Generate new recruits
      SelectHeroes();
      MessageLog.AddMessage("New Heroes are ready for recruitment");
    }
  }

  public void SelectHeroes()
  {
    // Replaces the whole recruit list, so unhired recruits from the last roll are dropped.
    Recruits = new List<Character>();

    // Integer division: with BaseRecruits 1, fame level 0 gives 1 + 1 = 2 recruits and fame level
    // 3 gives 1 + 2 = 3. The count never exceeds 5.
    int numRecruits = Mathf.Min(RecruitType.BaseRecruits + (Game.FameLv + 2) / 2, 5);
    for (int i = 0; i < numRecruits; ++i)
    {
      CharacterClass characterClass = RecruitType.Classes.FromArray();
      // Needs a scene object named "Game" carrying a PortraitManager; it is looked up again on
      // each pass of the loop.
      PortraitManager portraitGenerator = GameObject.Find("Game").GetComponent<PortraitManager>();
      string portraitName = "Male";
      PortraitSettings newPortrait = portraitGenerator.CreateSettings(characterClass.Race,
                                                                      portraitName,
                                                                      characterClass.Name);
      // Recruits start one level above the current fame level.
      int charLevel = Game.FameLv + 1;
      Character hero = Character.CreatePlayer(characterClass, charLevel, newPortrait);

      Recruits.Add(hero);
    }
  }

  public override void ReadXml(XmlReader reader)
  {
    base.ReadXml(reader);
    // Recruits follow the base fields in the saved data.
    Recruits = reader.Read<List<Character>>();
  }

  public override void WriteXml(XmlWriter writer)
  {
    base.WriteXml(writer);
    writer.Write(Recruits);
  }
}

/*
 *  BuildingGuild
 */
public class BuildingGuild : Building
{
  public BuildingGuild() { }
  public BuildingGuild(Town town, BuildingType type)
    : base(town, type)
  {
  }

  public override bool OnSelected(TownUI ui)
  {
    // Opens the guild screen with the town only; unlike the town hall, it passes no recruits,
    // party or upgrade callback.
    Transform newGuildUI = (UnityEngine.Object.Instantiate(Type.UI) as Transform);
    ui.enabled = false;
    newGuildUI.GetComponent<GuildUI>().OnDone = () =>
    {
      ui.enabled = true;
    };
    newGuildUI.GetComponent<GuildUI>().Town = ui.Town;

    return true;
  }
}

/*
 * BuildingProducer:  Base class for buildings that produce resources
 */ 
public class BuildingProducer : Building
{
  public BuildingProducer() { }
  public BuildingProducer(Town town, ProductionBuildingType type)
    : base(town, type)
  {
  }

  // A production building will produce resources each turn
  public override void UpdateTurn()
  {
    ProductionBuildingType prodBuilding = (Type as ProductionBuildingType);
    // Levels past the end of the table reuse its last entry: with three entries, level 5 uses
    // Production[2].
    int prodLevel = Mathf.Min(Level, prodBuilding.Production.Length - 1);
    Game.World.Resources += prodBuilding.Production[prodLevel];
  }

  public override bool OnSelected(TownUI ui)
  {
    // Farm ui
    Transform newFarmUI = (UnityEngine.Object.Instantiate(Type.UI) as Transform);
    ui.enabled = false;
    // Draws the default Upgrade/Ok buttons on each GUI pass; Ok destroys this screen and restores
    // the town UI.
    newFarmUI.GetComponent<FarmUI>().OnGuiCallback = () =>
    {
      if (DefaultBuildingUI(ui))
      {
        UnityEngine.Object.Destroy(newFarmUI.gameObject);
        ui.enabled = true;
        return true;
      }
      return false;
    };

    // Set the resource description
    ProductionBuildingType producer = (Type as ProductionBuildingType);
    // Computed on request, so the text follows the building's current level after an upgrade,
    // using the same clamp as UpdateTurn.
    newFarmUI.GetComponent<FarmUI>().GetDescription = () =>
    {
      int prodLevel = Mathf.Min(Level, producer.Production.Length - 1);
      TownResources resources = producer.Production[prodLevel];
      return "This buildng produces " + resources.GetTreasureDescription();
    };

    newFarmUI.GetComponent<FarmUI>().Building = this;
    return true;
  }
}

/*
 * BuildingStore
 */
public class BuildingStore : Building
{
  /// <summary>
  /// Items placed in this one store, such as the mage guild's enchanted gear; they are shown along
  /// with the type's catalogue and leave this list when bought.
  /// </summary>
  public List<Item> Inventory;

  public BuildingStore() { }
  public BuildingStore(Town town, StoreBuildingType type)
    : base(town, type)
  {
    Inventory = new List<Item>();
  }

  private StoreBuildingType StoreType
  {
    get
    {
      return (StoreBuildingType)Type;
    }
  }

  private string ItemIconName(Item item)
  {
    return item.GetIconType();
  }

  public override bool OnSelected(TownUI ui)
  {
    // Store ui
    Transform newStoreUI = (UnityEngine.Object.Instantiate(Type.UI) as Transform);
    // The prefab may carry a StoreUI, a TabbedStoreUI or both; each one found is set up separately
    // below.
    StoreUI store = newStoreUI.GetComponent<StoreUI>();
    if (null != store)
    {
      HeaderColumn typeColumn;
      // The "Type" columns of both lists draw an item icon instead of text.
      typeColumn = System.Array.Find(store.StoreColumns, (HeaderColumn c) => { return c.Name == "Type";});
      if (typeColumn != null)
      {
        typeColumn.IsIconColumn = true;
        typeColumn.IconNameFormatter = ItemIconName;
      }
      typeColumn = System.Array.Find(store.InventoryColumns, (HeaderColumn c) => { return c.Name == "Type";});
      if (typeColumn != null)
      {
        typeColumn.IsIconColumn = true;
        typeColumn.IconNameFormatter = ItemIconName;
      }
      ui.enabled = false;
      store.OnDone = () =>
      {
        ui.enabled = true;
      };
      // Returns true only for items from this store's own Inventory, which are removed so they
      // sell once; catalogue items stay available.
      store.OnBuy = (Item item) =>
      {
        if (Inventory.Contains(item))
        {
          Inventory.Remove(item);
          return true;
        }
        else
        {
          return false;
        }
      };
      
      store.OnGuiCallback = () =>
      {
        return UpgradeStore(ui, store);
      };

      // Load the store rotating inventory
      int levelMin = 0, levelMax = Level;
      // Items are taken from level 0 up to Level. With SellSingleItemLevel only items of exactly
      // Level are taken, and the prefab's list is cleared first. At level 2 this gives levels 0–2,
      // or only level 2.
      if (StoreType.Items != null)
      {
        if (StoreType.SellSingleItemLevel)
        {
          levelMin = Level;
          store.StoreInventory.Clear();
        }

        store.StoreInventory.AddRange(
          StoreType.Items.Where(
            i => i.Level >= levelMin && i.Level <= levelMax && i.CanBuy
          )
        );
      }

      // Load the permanent inventory
      store.StoreInventory.AddRange(
        StoreType.Inventory
          .Where(i => i.Level >= levelMin && i.Level <= levelMax)
          .Select(i => i.Item));

      // Add any unique player items
      store.StoreInventory.AddRange(Inventory);
    }

    TabbedStoreUI tabbedStore = newStoreUI.GetComponent<TabbedStoreUI>();
    if (null != tabbedStore)
    {
      ui.enabled = false;
      tabbedStore.OnDone = () =>
      {
        ui.enabled = true;
      };
      tabbedStore.OnBuy = (Item item) =>
      {
        if (Inventory.Contains(item))
        {
          Inventory.Remove(item);
          return true;
        }
        else
        {
          return false;
        }
      };
      
      tabbedStore.OnGuiCallback = () =>
      {
        return UpgradeStore(ui, tabbedStore);
      };

      // Load the store rotating inventory
      int levelMin = 0, levelMax = Level;
      // Tabs must line up with InventorySets by index and have at least as many entries.
      for (int i = 0; i < StoreType.InventorySets.Count; ++i)
      {
        // Each set starts from level 0; a single-level set is filtered from Level upward.
        levelMin = 0;
        if (StoreType.InventorySets[i].Items != null)
        {
          if (StoreType.InventorySets[i].SellSingleItemLevel)
          {
            levelMin = Level;
            tabbedStore.Tabs[i].Inventory.Clear();
          }

          tabbedStore.Tabs[i].Inventory.AddRange(
            StoreType.InventorySets[i].Items.Where(
              item => item.Level >= levelMin && item.Level <= levelMax && item.CanBuy
            )
          );
        }

        // Each item list whose level is in range is added to the tab as a whole.
        IEnumerable<StoreItemList> itemSets =
          StoreType.InventorySets[i].Inventory
            .Where(itemSet => itemSet.Level >= levelMin && itemSet.Level <= levelMax);
        foreach (StoreItemList itemSet in itemSets)
        {
          tabbedStore.Tabs[i].Inventory.AddRange(itemSet.Inventory);
        }
      }
    }

    return true;
  }

  private bool UpgradeStore(TownUI ui, TabbedStoreUI tabbedStore)
  {
    if (CanUpgrade())
    {
      if (GameUI.Button(
        GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing,
        GameUI.ScreenHeight - GameUI.ButtonHeight * 2 - GameUI.ButtonSpacing * 2,
        "Upgrade"))
      {
        // Inventory is added only if UpgradeBuilding reports success; each list then gains only
        // entries whose level equals Level as read after the upgrade.
        if (ui.UpgradeBuilding(this))
        {
          // Store ui
          for (int i = 0; i < StoreType.InventorySets.Count; ++i)
          {
            if (StoreType.InventorySets[i].SellSingleItemLevel)
            {
              // Single-level tabs are emptied so that only the new level's items remain; other
              // tabs keep the lower levels they already show.
              tabbedStore.Tabs[i].Inventory.Clear();
            }

            if (StoreType.InventorySets[i].Items != null)
            {
              tabbedStore.Tabs[i].Inventory.AddRange(
                StoreType.InventorySets[i].Items.Where(
                  item => item.Level == Level && item.CanBuy
                )
              );
            }
            
            IEnumerable<StoreItemList> itemSets =
              StoreType.InventorySets[i].Inventory
                .Where(itemSet => itemSet.Level == Level);
            foreach (StoreItemList itemSet in itemSets)
            {
              tabbedStore.Tabs[i].Inventory.AddRange(itemSet.Inventory);
            }
          }
        }
      }
    }

    return false;
  }

  private bool UpgradeStore(TownUI ui, StoreUI store)
  {
    if (CanUpgrade())
    {
      if (GameUI.Button(
        GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing,
        GameUI.ScreenHeight - GameUI.ButtonHeight * 2 - GameUI.ButtonSpacing * 2,
        "Upgrade"))
      {
        if (ui.UpgradeBuilding(this))
        {
          if (StoreType.SellSingleItemLevel)
          {
            // A single-level store is rebuilt from its unique items plus the new level's items;
            // other stores only gain the new level's items.
            store.StoreInventory.Clear();
            store.StoreInventory.AddRange(Inventory);
          }

          // Add items for this level
          if (StoreType.Items != null)
          {
            store.StoreInventory.AddRange(
              StoreType.Items.Where(i => i.Level == Level && i.CanBuy));
          }

          store.StoreInventory.AddRange(
            StoreType.Inventory
                .Where(i => i.Level == Level)
                .Select(i => i.Item));
        }
      }
    }

    return false;
  }

  public override void ReadXml(XmlReader reader)
  {
    base.ReadXml(reader);
    
    List<string> serializedInventory = reader.Read<List<string>>();
    // Items are stored as strings and converted back through ItemGenerator, in the order they were
    // written.
    Inventory = serializedInventory.ConvertAll(item => ItemGenerator.DeserializeItem(item));
  }

  public override void WriteXml(XmlWriter writer)
  {
    base.WriteXml(writer);
    List<string> serializedInventory = Inventory.ConvertAll(item => ItemGenerator.SerializeItem(item));
    writer.Write(serializedInventory);
  }
}

/*
 * BuildingMageGuild
 */
public class BuildingMageGuild : BuildingStore
{
  public BuildingMageGuild() { }
  public BuildingMageGuild(Town town, StoreBuildingType type)
    : base(town, type)
  {
  }

  public override void UpdateTurn()
  {
    base.UpdateTurn();

    // Runs when ConstructionDay + Turn is a multiple of 12: a guild built on turn 5 acts on turns
    // 7, 19, 31 and so on.
    if ((ConstructionDay + Game.World.Turn) % 12 == 0)
    {
      // Every so often we will generate enchanted works for magical weapons and armor
      bool newItems = false;
      // Finds the first building named Weaponsmith in the same town; it must be a BuildingStore,
      // because the result of the cast below is used without a check.
      Building weaponsmith = m_town.Buildings.Find(b => b.Type.Name == "Weaponsmith");
      if (weaponsmith != null)
      {
        newItems = true;
        Item weapon = ItemGenerator.GenerateRandomWeapon(weaponsmith.Level, 0.0f);
        // The weapon's base level follows the smithy, and its enchantment follows this guild's
        // level.
        ItemGenerator.EnchantItem(weapon, Level, Level, 1);

        BuildingStore store = weaponsmith as BuildingStore;
        store.Inventory.Add(weapon);
      }

      Building armorsmith = m_town.Buildings.Find(b => b.Type.Name == "Armorsmith");
      if (armorsmith != null)
      {
        newItems = true;
        Item armor = ItemGenerator.GenerateRandomArmor(armorsmith.Level, 0.0f);
        ItemGenerator.EnchantItem(armor, Level, Level, 1);

        BuildingStore store = armorsmith as BuildingStore;
        store.Inventory.Add(armor);
      }

      if (newItems)
      {
        // One message covers both items.
        MessageLog.AddMessage("New items are available");
      }
    }
  }
}
