/*
 * Implements two shop dialogs that list the store's stock above the player's inventory, sort
 * either list when a column header is clicked, and buy or sell the selected row. Each OnGUI pass
 * re-sorts both lists and draws them through GameUIEx.DrawInventory, whose callbacks update the
 * sort and selection fields. It then shows Buy or Sell for whichever list holds the selection, and
 * closes through Ok or OnGuiCallback by calling OnDone and destroying the object. StoreUI holds
 * one stock list, while TabbedStoreUI takes its stock and columns from the current StoreTab and
 * adds tab buttons. Start must run first to find the Cost and Value columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StoreUI : BuildingDialogUI
{
    /// <summary>
    /// Called with the bought item. True removes that instance from the stock and hands it over;
    /// false, or no callback, keeps the stock and gives a copy made by ItemGenerator.Instantiate.
    /// </summary>
    public Func<Item, bool> OnBuy;
    public List<Item> StoreInventory;
    public bool ConsumeSoldItems;
    public HeaderColumn[] StoreColumns;
    public HeaderColumn[] InventoryColumns;
    public float InventoryWidth = 200;

    /// <summary>
    /// Row index into StoreInventory, or -1 for none; each selection callback clears the other
    /// list's index, so at most one is set.
    /// </summary>
    protected int m_selectedStoreItem = -1;
    protected int m_selectedInventoryItem = -1;

    /// <summary>
    /// First visible row of each list, passed by ref so DrawInventory can scroll it.
    /// </summary>
    private int m_firstInventoryItem;
    private int m_firstStoreItem;

    /// <summary>
    /// The values are 0 and 1, so 1 - mode flips between them.
    /// </summary>
    private enum SortMode
    {
        Descending,
        Ascending,
    }

    /// <summary>
    /// Each list keeps its own sort column and direction, and its cost column breaks ties.
    /// </summary>
    private SortMode m_storeSortMode = SortMode.Ascending;
    private HeaderColumn m_storeSortColumn;
    private HeaderColumn m_storeCostColumn;

    private SortMode m_inventorySortMode = SortMode.Ascending;
    private HeaderColumn m_inventorySortColumn;
    private HeaderColumn m_inventoryCostColumn;

    void Start()
    {
        // Single throws unless exactly one store column is named Cost and exactly one inventory
        // column is named Value.
        m_storeCostColumn = StoreColumns.Single(c => c.Name == "Cost");
        m_storeSortColumn = m_storeCostColumn;

        m_inventoryCostColumn = InventoryColumns.Single(c => c.Name == "Value");
        m_inventorySortColumn = m_inventoryCostColumn;
    }

    /// <summary>
    /// Sorts in place by the column's formatted text, or by icon name for icon columns, and
    /// compares the tie column's text when those are equal. Only the main key is reversed in
    /// Descending; ties always order by ascending tie text. Strings are compared, so "100" sorts
    /// before "20".
    /// </summary>
    void SortItems(List<Item> items, HeaderColumn column, HeaderColumn tieColumn, SortMode mode)
    {
        Comparison<Item> textSort = (x, y) =>
        {
            if (mode == SortMode.Ascending)
            {
                int i = string.Compare(column.Format(x), column.Format(y));
                return i == 0 ? string.Compare(tieColumn.Format(x), tieColumn.Format(y)) : i;
            }
            else
            {
                int i = string.Compare(column.Format(y), column.Format(x));
                return i == 0 ? string.Compare(tieColumn.Format(x), tieColumn.Format(y)) : i;
            }
        };
        Comparison<Item> iconSort = (x, y) =>
        {
            if (mode == SortMode.Ascending)
            {
                int i = string.Compare(column.IconNameFormatter(x), column.IconNameFormatter(y));
                return i == 0 ? string.Compare(tieColumn.Format(x), tieColumn.Format(y)) : i;
            }
            else
            {
                int i = string.Compare(column.IconNameFormatter(y), column.IconNameFormatter(x));
                return i == 0 ? string.Compare(tieColumn.Format(x), tieColumn.Format(y)) : i;
            }
        };

        if (column.IsIconColumn)
            items.Sort(iconSort);
        else
            items.Sort(textSort);
    }

    /// <summary>
    /// Tests gold only; DrawInventory uses it to enable store rows, and a purchase checks it again.
    /// </summary>
    bool CanBuyItem(Item item)
    {
        return Game.World.Resources.Gold >= item.Price;
    }

    void OnGUI()
    {
        GameUI.Setup();

        // Sorting runs on every GUI pass, so the selection indices always refer to positions in
        // the sorted lists.
        if (m_storeSortColumn != null)
            SortItems(StoreInventory, m_storeSortColumn, m_storeCostColumn, m_storeSortMode);

        if (m_inventorySortColumn != null)
            SortItems(Game.Inventory, m_inventorySortColumn, m_inventoryCostColumn, m_inventorySortMode);

        // Centres a box of InventoryWidth plus scrollbar and two paddings, moves it left one
        // padding, then shrinks it back to InventoryWidth; with 200, 16 and 4 it centres on 228
        // and ends 200 wide.
        var storeRect = GameUI.CenterRect(InventoryWidth + GameUIEx.ScrollBarWidth + GameUIEx.Padding * 2, 120 - GameUI.ButtonSpacing * 2);
        storeRect.x -= GameUIEx.Padding;
        storeRect.width -= GameUIEx.ScrollBarWidth + GameUIEx.Padding * 2;
        storeRect.y = GameUI.ButtonSpacing;

        GameUIEx.DrawInventory(storeRect, StoreColumns, StoreInventory, ref m_firstStoreItem, m_selectedStoreItem, column =>
        {
            // Clicking the current sort column flips the direction; clicking another column
            // switches to it and keeps the direction.
            if (m_storeSortColumn == column)
                m_storeSortMode = (SortMode)(1 - (int)m_storeSortMode);
            m_storeSortColumn = column;
        }, item =>
        {
            m_selectedStoreItem = item;
            m_selectedInventoryItem = -1;
        }, CanBuyItem, null);

        var inventoryRect = storeRect;
        // The inventory list has the store list's size and sits one spacing below it.
        inventoryRect.y = storeRect.yMax + GameUI.ButtonSpacing;

        GameUIEx.DrawInventory(inventoryRect, InventoryColumns, Game.Inventory, ref m_firstInventoryItem, m_selectedInventoryItem, column =>
        {
            if (m_inventorySortColumn == column)
                m_inventorySortMode = (SortMode)(1 - (int)m_inventorySortMode);
            m_inventorySortColumn = column;
        }, item =>
        {
            m_selectedStoreItem = -1;
            m_selectedInventoryItem = item;
        }, item => true, null);

        if (GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ScreenHeight - GameUI.ButtonHeight - GameUI.ButtonSpacing, GameUI.IconTypes.Ok))
        {
            if (OnDone != null)
                OnDone();

            Destroy(gameObject);
        }

        if (m_selectedStoreItem != -1)
        {
            if (GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ButtonSpacing, "Buy"))
                BuySelectedItem();
        }
        else if (m_selectedInventoryItem != -1)
        {
            if (GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ButtonSpacing, "Sell"))
                SellSelectedItem();
        }

        // OnGuiCallback comes from BuildingDialogUI; when it returns true, the dialog closes the
        // same way as with Ok.
        if (OnGuiCallback != null && OnGuiCallback())
        {
            if (OnDone != null)
                OnDone();

            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Takes the price and adds the item, then fixes the selection for the possibly shorter list.
    /// With three items, buying a consumed item at index 2 leaves two, so the index clamps to 1; if
    /// that row is unaffordable, or the list is empty, the selection is cleared.
    /// </summary>
    protected virtual void BuySelectedItem()
    {
        bool visible = true;
        var item = StoreInventory[m_selectedStoreItem];
        if (OnBuy != null && OnBuy(item))
        {
            visible = false;
            StoreInventory.RemoveAt(m_selectedStoreItem);
        }

        Game.World.Resources.Gold -= item.Price;
        item = visible ? ItemGenerator.Instantiate<Item>(item) : item;
        Game.Inventory.Add(item);

        if (StoreInventory.Count > 0)
        {
            m_selectedStoreItem = Mathf.Clamp(m_selectedStoreItem, 0, StoreInventory.Count - 1);

            if (!CanBuyItem(StoreInventory[m_selectedStoreItem]))
                m_selectedStoreItem = -1;
        }
        else
            m_selectedStoreItem = -1;
    }

    /// <summary>
    /// Pays a third of Price and removes the row, keeping the selection in range: selling index 4
    /// of five items leaves four and selects index 3.
    /// </summary>
    protected virtual void SellSelectedItem()
    {
        Game.World.Resources.Gold += Game.Inventory[m_selectedInventoryItem].Price / 3;
        Game.Inventory.RemoveAt(m_selectedInventoryItem);

        if (Game.Inventory.Count > 0)
            m_selectedInventoryItem = Mathf.Clamp(m_selectedInventoryItem, 0, Game.Inventory.Count - 1);
        else
            m_selectedInventoryItem = -1;
    }
}

/// <summary>
/// A named page of stock with its own columns; it is serializable so Unity can fill it in the
/// inspector.
/// </summary>
[Serializable]

public class StoreTab
{
    public string Name;
    public HeaderColumn[] StoreColumns;
    public List<Item> Inventory = new List<Item>();
}

/// <summary>
/// Works like StoreUI, but StoreColumns and StoreInventory are read through CurrentTab, so they
/// follow the tab index.
/// </summary>
public class TabbedStoreUI : BuildingDialogUI
{
    public Func<Item, bool> OnBuy;
    public bool ConsumeSoldItems;

    private enum SortMode
    {
        Descending,
        Ascending,
    }

    private int m_currentTab;
    public int CurrentTabIndex
    {
        get { return m_currentTab; }
        set { m_currentTab = value; }
    }

    public StoreTab CurrentTab
    {
        get { return Tabs[m_currentTab]; }
        // Finds the tab by reference; a tab that is not in Tabs gives index -1.
        set { CurrentTabIndex = Array.IndexOf(Tabs, value); }
    }

    public StoreTab[] Tabs;

    public HeaderColumn[] StoreColumns
    {
        get { return CurrentTab.StoreColumns; }
    }

    public List<Item> StoreInventory
    {
        get { return CurrentTab.Inventory; }
    }

    public float InventoryWidth = 200;

    protected int m_selectedStoreItem = -1;
    protected int m_selectedInventoryItem = -1;

    private int m_firstInventoryItem;
    private int m_firstStoreItem;

    public HeaderColumn[] InventoryColumns;

    private SortMode m_storeSortMode = SortMode.Ascending;
    private HeaderColumn m_storeSortColumn;
    private HeaderColumn m_storeCostColumn;

    private SortMode m_inventorySortMode = SortMode.Ascending;
    private HeaderColumn m_inventorySortColumn;
    private HeaderColumn m_inventoryCostColumn;

    void Start()
    {
        // The Cost column comes from the tab that is current at Start, and it stays the store's
        // sort and tie column after a tab switch.
        m_storeCostColumn = StoreColumns.Single(c => c.Name == "Cost");
        m_storeSortColumn = m_storeCostColumn;

        m_inventoryCostColumn = InventoryColumns.Single(c => c.Name == "Value");
        m_inventorySortColumn = m_inventoryCostColumn;
    }

    void SortItems(List<Item> items, HeaderColumn column, HeaderColumn tieColumn, SortMode mode)
    {
        Comparison<Item> textSort = (x, y) =>
        {
            if (mode == SortMode.Ascending)
            {
                int i = string.Compare(column.Format(x), column.Format(y));
                return i == 0 ? string.Compare(tieColumn.Format(x), tieColumn.Format(y)) : i;
            }
            else
            {
                int i = string.Compare(column.Format(y), column.Format(x));
                return i == 0 ? string.Compare(tieColumn.Format(x), tieColumn.Format(y)) : i;
            }
        };
        Comparison<Item> iconSort = (x, y) =>
        {
            if (mode == SortMode.Ascending)
            {
                int i = string.Compare(column.IconNameFormatter(x), column.IconNameFormatter(y));
                return i == 0 ? string.Compare(tieColumn.Format(x), tieColumn.Format(y)) : i;
            }
            else
            {
                int i = string.Compare(column.IconNameFormatter(y), column.IconNameFormatter(x));
                return i == 0 ? string.Compare(tieColumn.Format(x), tieColumn.Format(y)) : i;
            }
        };

        if (column.IsIconColumn)
            items.Sort(iconSort);
        else
            items.Sort(textSort);
    }

    bool CanBuyItem(Item item)
    {
        return Game.World.Resources.Gold >= item.Price;
    }

    void OnGUI()
    {
        GameUI.Setup();

        // Tab buttons are drawn only for two or more tabs, stacked down the left edge; the current
        // tab's button gets false as its last argument.
        if (Tabs.Length > 1)
        {
            var tabX = GameUI.ButtonSpacing;
            var tabY = GameUI.ButtonSpacing;
            foreach (var tab in Tabs)
            {
                if (GameUI.Button(tabX, tabY, tab.Name, CurrentTab != tab))
                {
                    CurrentTab = tab;
                    // The old tab's selection goes, and this returns at once after switching so the
                    // rest of this frame does not draw with the old tab's indices.
                    m_selectedStoreItem = -1;
                    return;
                }

                tabY += GameUI.ButtonHeight + GameUI.ButtonSpacing;
            }
        }

        if (m_storeSortColumn != null)
            SortItems(StoreInventory, m_storeSortColumn, m_storeCostColumn, m_storeSortMode);

        if (m_inventorySortColumn != null)
            SortItems(Game.Inventory, m_inventorySortColumn, m_inventoryCostColumn, m_inventorySortMode);

        // Three paddings are added and only two removed, and x is not moved, so this list ends
        // InventoryWidth plus one padding wide.
        var storeRect = GameUI.CenterRect(InventoryWidth + GameUIEx.ScrollBarWidth + GameUIEx.Padding * 3, 120 - GameUI.ButtonSpacing * 2);
        storeRect.width -= GameUIEx.ScrollBarWidth + GameUIEx.Padding * 2;
        storeRect.y = GameUI.ButtonSpacing;

        GameUIEx.DrawInventory(storeRect, StoreColumns, StoreInventory, ref m_firstStoreItem, m_selectedStoreItem, column =>
        {
            if (m_storeSortColumn == column)
                m_storeSortMode = (SortMode)(1 - (int)m_storeSortMode);
            m_storeSortColumn = column;
        }, item =>
        {
            m_selectedStoreItem = item;
            m_selectedInventoryItem = -1;
        }, CanBuyItem, null);

        var inventoryRect = storeRect;
        inventoryRect.y = storeRect.yMax + GameUI.ButtonSpacing;

        GameUIEx.DrawInventory(inventoryRect, InventoryColumns, Game.Inventory, ref m_firstInventoryItem, m_selectedInventoryItem, column =>
        {
            if (m_inventorySortColumn == column)
                m_inventorySortMode = (SortMode)(1 - (int)m_inventorySortMode);
            m_inventorySortColumn = column;
        }, item =>
        {
            m_selectedStoreItem = -1;
            m_selectedInventoryItem = item;
        }, item => true, null);

        if (GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ScreenHeight - GameUI.ButtonHeight - GameUI.ButtonSpacing, GameUI.IconTypes.Ok))
        {
            if (OnDone != null)
                OnDone();

            Destroy(gameObject);
        }

        if (m_selectedStoreItem != -1)
        {
            if (GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ButtonSpacing, "Buy"))
                BuySelectedItem();
        }
        else if (m_selectedInventoryItem != -1)
        {
            if (GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ButtonSpacing, "Sell"))
                SellSelectedItem();
        }

        if (OnGuiCallback != null && OnGuiCallback())
        {
            if (OnDone != null)
                OnDone();

            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Follows the same steps as StoreUI.BuySelectedItem, applied to the current tab's stock.
    /// </summary>
    protected virtual void BuySelectedItem()
    {
        bool visible = true;
        var item = StoreInventory[m_selectedStoreItem];
        if (OnBuy != null && OnBuy(item))
        {
            visible = false;
            StoreInventory.RemoveAt(m_selectedStoreItem);
        }

        Game.World.Resources.Gold -= item.Price;
        item = visible ? ItemGenerator.Instantiate<Item>(item) : item;
        Game.Inventory.Add(item);

        if (StoreInventory.Count > 0)
        {
            m_selectedStoreItem = Mathf.Clamp(m_selectedStoreItem, 0, StoreInventory.Count - 1);

            if (!CanBuyItem(StoreInventory[m_selectedStoreItem]))
                m_selectedStoreItem = -1;
        }
        else
            m_selectedStoreItem = -1;
    }

    /// <summary>
    /// Pays a third of Price and clamps the selection, as StoreUI does.
    /// </summary>
    protected virtual void SellSelectedItem()
    {
        Game.World.Resources.Gold += Game.Inventory[m_selectedInventoryItem].Price / 3;
        Game.Inventory.RemoveAt(m_selectedInventoryItem);

        if (Game.Inventory.Count > 0)
            m_selectedInventoryItem = Mathf.Clamp(m_selectedInventoryItem, 0, Game.Inventory.Count - 1);
        else
            m_selectedInventoryItem = -1;
    }
}
