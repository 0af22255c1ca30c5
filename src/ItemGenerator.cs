/*
 * Creates item instances from template assets loaded from Resources folders, caching each template
 * set in a static array on first use. Lookups by name search general items, then weapons, armor
 * and accessories, and clone the first match. Random generation picks a category and level, clones
 * a random template, and may enchant it with modifiers that rename it, add stats and raise its
 * price. SerializeItem and DeserializeItem turn an item into a "Type:BaseName|Mod" string and
 * back, reapplying modifiers in their stored order.
 */
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ItemGenerator
{
    /// <summary>
    /// Highest level magic weapon to be generated
    /// </summary>
    public const int MaxItemLevel = 4;

    /// <summary>
    /// Template caches, each filled on the first call of its getter and reused afterwards.
    /// </summary>
    private static Weapon[] s_weapons = null;
    private static Armor[] s_armor = null;
    private static EquippableItem[] s_accessories = null;
    private static Item[] s_items = null;
    private static Item[] s_allItems = null;

    public static string SerializeItem(Item item)
    {
        // ToString of a Type gives its full type name. DeserializeItem ignores this part.
        string itemType = item.GetType().ToString();
        // The format is "Type:BaseName|Mod1|Mod2". For example, a weapon with two modifiers
        // becomes "Weapon:Sword|Fire|Keen". The modifier order is the order they were applied in.
        // A template asset, such as an artifact pillar's, has no BaseName: its name is the base.
        string name = itemType + ":" + (item.BaseName ?? item.name);

        // An item whose BaseName is the empty string is logged, yet still serialized.
        if (string.Empty == item.BaseName)
        {
            Debug.LogError("Unknown item " + name);
        }

        EquippableItem equippable = item as EquippableItem;
        if ((null != equippable) && (null != equippable.Modifiers))
        {
            foreach (var modifier in equippable.Modifiers)
            {
                name += "|" + modifier.Name;
            }
        }

        return name;
    }

    public static Item DeserializeItem(string id)
    {
        // With "Weapon:Sword|Fire|Keen", nameSep is 6 and modsep is 12, so bname is the five
        // characters from index 7, "Sword". With no ':' at all, nameSep is -1 and the name starts
        // at index 0.
        int nameSep = id.IndexOf(':');

        string bname;
        int modsep = id.IndexOf('|', nameSep + 1);
        bool anyMods = (modsep != -1);
        if (modsep == -1)
        {
            bname = id.Substring(nameSep + 1);
        }
        else
        {
            bname = id.Substring(nameSep + 1, modsep - nameSep - 1);
        }

        // The base name is looked up across all template sets, and a name found in none gives
        // null.
        Item item = ItemGenerator.GenerateItem(bname);
        if (null == item)
        {
            Debug.LogError("Unknown item " + id);
            return null;
        }

        if (anyMods)
        {
            int nextModName = modsep + 1;
            // Each pass takes the text up to the next '|'. In the example, "Fire" spans 13 to 16
            // and nextModName moves past the bar to 18. The last pass takes "Keen" to the end and
            // leaves -1, which ends the loop.
            do
            {
                string mod;

                int oldmod = nextModName;
                nextModName = id.IndexOf('|', nextModName);
                if (nextModName == -1)
                {
                    mod = id.Substring(oldmod);
                }
                else
                {
                    mod = id.Substring(oldmod, nextModName - oldmod);
                    ++nextModName;
                }

                // SingleOrDefault throws if two modifiers share the name. An unknown name stops
                // parsing but keeps the modifiers already applied.
                EquipmentModifier modifier = EquipmentModifier.GetModifiers().SingleOrDefault(m => m.Name == mod);
                if (null == modifier)
                {
                    Debug.LogError("Unknown modifier '" + mod + "' on '" + id + "'");
                    break;
                }

                (item as EquippableItem).Modifiers.Add(modifier);
                // Applying in stored order starts from the template name again, so the prefixes
                // and suffixes come out as they were when serialized.
                modifier.Apply(item as EquippableItem);

            } while (nextModName != -1);
        }

        return item;
    }

    public static T Instantiate<T>(Item template) where T : Item
    {
        // A failed template lookup arrives here as null and is passed on as null.
        if (null == template)
        {
            return null;
        }

        // Object.Instantiate clones the asset, so edits to stats or name stay on the copy. The
        // name is reset because a Unity clone otherwise carries a "(Clone)" suffix.
        T item = Object.Instantiate(template) as T;
        item.BaseName = template.name;
        item.name = template.name;
        return item;
    }

    public static Weapon[] GetWeapons()
    {
        if (s_weapons == null)
        {
            s_weapons = System.Array.ConvertAll(Resources.LoadAll("Items/Weapons", typeof (Weapon)), o => (Weapon)o);
        }
        return s_weapons;
    }

    public static Weapon GenerateWeapon(string type)
    {
        // Matches by asset name, and the first match wins.
        var template = System.Array.Find(GetWeapons(), w => w.Name == type);
        return Instantiate<Weapon>(template);
    }

    public static Armor[] GetArmor()
    {
        if (s_armor == null)
        {
            s_armor = System.Array.ConvertAll(Resources.LoadAll("Items/Armor", typeof (Armor)), o => (Armor)o);
        }
        return s_armor;
    }

    public static Armor GenerateArmor(string type)
    {
        var template = System.Array.Find(GetArmor(), w => w.Name == type);
        return Instantiate<Armor>(template);
    }

    public static EquippableItem[] GetAccessories()
    {
        if (s_accessories == null)
        {
            s_accessories = System.Array.ConvertAll(Resources.LoadAll("Items/Accessories", typeof (EquippableItem)), o => (EquippableItem)o);
        }
        return s_accessories;
    }

    public static Item[] GetItems()
    {
        if (s_items == null)
        {
            s_items = System.Array.ConvertAll(Resources.LoadAll("Items/Item", typeof(Item)), o => (Item)o);
        }
        return s_items;
    }

    public static Item[] GetAllItems()
    {
        if (s_allItems == null)
        {
            s_allItems = System.Array.ConvertAll(Resources.LoadAll("Items", typeof(Item)), o => (Item)o);
        }
        return s_allItems;
    }

    /// <summary>
    /// Generate a single item by name
    /// </summary>
    public static Item GenerateItem(string type)
    {
        // When names repeat across sets, the search order decides which template wins: general
        // items first, then weapons, armor and accessories.
        var template = System.Array.Find(GetItems(), w => w.Name == type);
        if (null == template)
        {
            template = System.Array.Find(GetWeapons(), w => w.Name == type);
        }
        if (null == template)
        {
            template = System.Array.Find(GetArmor(), w => w.Name == type);
        }
        if (null == template)
        {
            template = System.Array.Find(GetAccessories(), w => w.Name == type);
        }
        return Instantiate<Item>(template);
    }

    public static Item GenerateRandomItem(int minLevel, int maxLevel)
    {
        // The int form of Range excludes its upper bound, so adding one makes maxLevel reachable:
        // 1 and 3 give 1, 2 or 3. A magic chance of 0 means these items are never enchanted.
        int level = Random.Range(minLevel, maxLevel + 1);
        return GenerateRandomItem(level, 0f);
    }

    public static Item GenerateRandomItem(int level)
    {
        return GenerateRandomItem(level, 0f);
    }

    public static void EnchantItem(Item item, int minEnchantmentLevel, int maxEnchantmentLevel, int numEnchantments)
    {
        // Items that are not equippable are returned unchanged.
        EquippableItem equippable = item as EquippableItem;
        if (null == equippable)
        {
            return;
        }

        for (int i = 0; i < numEnchantments; i++)
        {
            // The item kind becomes a bit mask, and a modifier qualifies when its Type shares any
            // bit with it.
            EquipmentModifierType modType = EquipmentModifierType.None;
            if (equippable is Armor)
            {
                modType = EquipmentModifierType.Armor;
            }
            else if (equippable is Weapon)
            {
                modType = EquipmentModifierType.Weapon;
            }
            else
            {
                modType = EquipmentModifierType.Accessory;
            }

            // The upper bound is excluded, so 0 and 2 give level 0 or 1.
            int modLevel = Random.Range(minEnchantmentLevel, maxEnchantmentLevel);
            EquipmentModifier mod = RandomEx.FromArray(
                EquipmentModifier.GetModifiers()
                                 .Where(m => m.Level == modLevel && (modType & m.Type) != 0));

            equippable.Modifiers.Add(mod);
        }

        // Prevent duplicates / double-enchantments
        equippable.Modifiers = equippable.Modifiers.Distinct().ToList();

        // Each distinct modifier is applied once and multiplies the price by 1.7 to the power of
        // its level plus one. A level-0 modifier gives 1.7 and a level-1 modifier gives 2.89; both
        // together give 4.913, so a price of 100 becomes 491.
        float multiplier = 1f;
        foreach (var modifier in equippable.Modifiers)
        {
            modifier.Apply(equippable);

            float mult = Mathf.Pow(1.7f, modifier.Level + 1);
            multiplier *= mult;
        }

        item.Price = Mathf.RoundToInt(item.Price * multiplier);
    }

    public static Item GenerateRandomArmor(int level, float magicChance)
    {
        // Out-of-range levels are clamped, so a request for level 7 draws level 4 templates.
        level = Mathf.Clamp(level, 0, MaxItemLevel);
        var armor = GetAllItems().Where(i => i.Level == level && i is Armor);
        return GenerateRandomItem(level, magicChance, armor);
    }

    public static Item GenerateRandomWeapon(int level, float magicChance)
    {
        level = Mathf.Clamp(level, 0, MaxItemLevel);
        var weapons = GetAllItems().Where(i => i.Level == level && i is Weapon);
        return GenerateRandomItem(level, magicChance, weapons);
    }

    public static Item GenerateRandomItem(int level, float magicChance)
    {
        level = Mathf.Clamp(level, 0, MaxItemLevel);

        // 25% chance of each...
        int category = Random.Range(0, MaxItemLevel);
        // Category runs from 0 to 3. The default case draws from every template at the level, so
        // equippables can also come from it.
        switch (category)
        {
             case 0:
             {
                 var items = GetArmor().Where(i => i.Level == level).Select(i => i as Item);
                 return GenerateRandomItem(level, magicChance, items);
             }
             case 1:
             {
                 var items = GetWeapons().Where(i => i.Level == level).Select(i => i as Item);
                 return GenerateRandomItem(level, magicChance, items);
             }
             case 2:
             {
                 var items = GetAccessories().Where(i => i.Level == level).Select(i => i as Item);
                 return GenerateRandomItem(level, magicChance, items);
             }
             default:
             {
                 var items = GetAllItems().Where(i => i.Level == level);
                 return GenerateRandomItem(level, magicChance, items);
             }
        }
    }

    public static Item GenerateRandomItem(int level, float magicChance, IEnumerable<Item> items)
    {
        // RandomEx.FromArray picks one template from the candidates, which is then cloned.
        var template = RandomEx.FromArray(items);
        var item = Instantiate<Item>(template);

        Debug.Log(string.Format("Generate item: {0}, Magic {1} %", level, magicChance));
        if (item is EquippableItem && magicChance > 0f)
        {
            // Enchanting needs an equippable item, a positive chance, and a Random.value roll at
            // or under that chance.
            if (Random.value <= magicChance)
            {
                // A higher chance allows higher modifier levels. For example, 0.5 gives (int)2.5 =
                // 2, so EnchantItem draws levels 0 or 1.
                int maxModLevel = Mathf.Clamp((int)(magicChance * 5), 0, MaxItemLevel);
                EnchantItem(item, 0, maxModLevel, Random.Range(1, Mathf.RoundToInt(magicChance)));
            }
        }

        return item;
    }
}
