/*
 * Supplies reusable immediate-mode GUI drawing for tabular item lists, plus a short text summary
 * of loot. HeaderColumn holds a column's width and flags, and turns an Item into cell text or an
 * atlas icon. GameUIEx.DrawList draws a header row, the visible rows and an optional scrollbar,
 * and reports header clicks, row selection and row use through callbacks. DrawList reads its row
 * height, header height and scrollbar width through static properties that go through Instance, so
 * a GameUIEx component must have run Awake before any list is drawn.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class HeaderColumn
{
	public delegate string FormatCallback(Item item);
	public delegate string IconCallback(Item item);

	public string Name;
	public float Width;
	public bool HideName;
	public bool IsIconColumn;

	/// <summary>
	/// A custom formatter replaces DefaultFormatter entirely, and with no IconNameFormatter a
	/// column has no icon.
	/// </summary>
	public FormatCallback Formatter = null;
	public IconCallback IconNameFormatter = null;

	public string Format(Item item)
	{
		if (Formatter != null)
		{
			return Formatter(item);
		}
		return DefaultFormatter(item);
	}

	/// <summary>
	/// Picks the text by the column's Name. "ATK" and "DEF" are blank for non-equippable items and
	/// for a zero stat, and "Special" or any unknown name gives an empty string. Cost and Value are
	/// right-aligned to 5 characters, and ATK and DEF to 3.
	/// </summary>
	public string DefaultFormatter(Item item)
	{
		switch (Name)
		{
			case "Item":
				return item.Name;
			case "Cost":
				return string.Format(@"{0,5}", item.Price);
			case "Value":
				return string.Format(@"{0,5}", item.Price / 3);
			case "ATK":
				if (item is EquippableItem)
				{
					EquippableItem equippableItem = item as EquippableItem;
					return equippableItem.State.Attack == 0 ? string.Empty : string.Format(@"{0,3}", equippableItem.State.Attack);
				}
				break;
			case "DEF":
				if (item is EquippableItem)
				{
					EquippableItem equippableItem = item as EquippableItem;
					return equippableItem.State.Defense == 0 ? string.Empty : string.Format(@"{0,3}", equippableItem.State.Defense);
				}
				break;
			case "Special":
				break;
		}
		return string.Empty;
	}

	/// <summary>
	/// Returns null when no IconNameFormatter is set or when it returns null. Otherwise the name is
	/// looked up in GameUI.Icons.
	/// </summary>
	public TextureAtlasEntry Icon(Item item)
	{
		TextureAtlasEntry icon = null;
		string iconName = string.Empty;
		if (IconNameFormatter != null)
		{
			iconName = IconNameFormatter(item);
			if (iconName != null)
			{
				icon = GameUI.Icons.FindEntry(iconName);
			}
		}
		return icon;
	}
}

public class GameUIEx : MonoBehaviour {
    public static GameUIEx Instance;
	public float InventoryLineHeight = 8f;
	public float InventoryHeaderHeight = 12f;
	public float InventoryScrollBarWidth = 12f;

	/// <summary>
	/// Inset used for the header and the rows inside the box, and for the gap between the box and
	/// the scrollbar.
	/// </summary>
	public static float Padding = 2f;

    void Awake()
    {
        Instance = this;
    }

	public static float LineHeight { get { return Instance.InventoryLineHeight; } }
	public static float HeaderHeight { get { return Instance.InventoryHeaderHeight; } }
	public static float ScrollBarWidth { get { return Instance.InventoryScrollBarWidth; } }

	/// <summary>
	/// Flags, so the options combine bitwise and are tested with masks below.
	/// </summary>
	[Flags]
	public enum ListOptions
	{
		Default = 0,
		NoScrollBar = 1,
		AutoHideScrollBar = 2
	}

	/// <summary>
	/// firstItem is both input and output: it is the scroll offset used to draw, and it is
	/// rewritten from the scrollbar at the end. A click on a header, or a handled row click,
	/// returns at once, so the rest of that frame's rows and the scrollbar are not drawn.
	/// </summary>
	public static void DrawList<T>(ListOptions options, Rect baseArea, HeaderColumn[] columns, Func<HeaderColumn, T, string> Formatter, Func<HeaderColumn, T, TextureAtlasEntry> IconCallback, List<T> inventory, ref int firstItem,
	                               int selectedItem, Action<HeaderColumn> onHeaderSelected, Action<int> onItemSelected, Predicate<T> canItemBeSelected, Action<T> onItemUsed)
	{
		GUI.color = Color.white;
		GUI.Box(baseArea, string.Empty);
	
		float y = baseArea.y + Padding;
	
		bool nameVisible = columns.Any(clm => !clm.HideName);
		if (nameVisible)
		{
			float x = baseArea.x + Padding;
			foreach (var column in columns)
			{
				Rect columnHeader = new Rect(x, y, column.Width, HeaderHeight);
				// The header row is laid out and clickable when at least one column shows its
				// name. Hidden-name columns still take up their Width.
				if (onHeaderSelected != null && columnHeader.Contains(GameUI.MousePosition) && GameUI.GetMouseButtonUp(0))
				{
					onHeaderSelected(column);
					return;
				}
				if (!column.HideName)
				{
					GameUI.Label(columnHeader, column.Name);
				}
				x += column.Width;
			}
			y += HeaderHeight;
		}
	
		// Example: box y=0, height 100, Padding 2, header 12 gives y=14 and (100-14)/8 = 10 rows.
		// Up to one row more may be iterated, but the break below stops it.
		int maxVisibleItems = (int)((baseArea.yMax - y) / LineHeight);
		int lastVisibleItem = Mathf.Min(inventory.Count - 1, firstItem + maxVisibleItems);
		for (int i = firstItem; i <= lastVisibleItem; ++i)
		{
			float x = baseArea.x + Padding;
		
			bool selectable = canItemBeSelected != null && canItemBeSelected(inventory[i]);
			Rect lineArea = new Rect(x, y, baseArea.width, LineHeight);
			// Clicking the already selected row uses it, and clicking another row selects it by
			// index. If the matching callback is null, the click sound still plays and drawing
			// goes on.
			if (selectable && lineArea.Contains(GameUI.MousePosition) && GameUI.GetMouseButtonUp(0))
			{
				GameUI.Click();
				if (selectedItem == i)
				{
					if (onItemUsed != null)
					{
						onItemUsed(inventory[i]);
						return;
					}
				}
				else
				{
					if (onItemSelected != null)
					{
						onItemSelected(i);
						return;
					}
				}
			}
			
			// Selected rows are yellow even when not selectable. Selectable rows turn green under
			// the mouse, and non-selectable rows are gray.
			if (selectedItem == i)
			{
				GUI.color = Color.yellow;
			}
			else if (selectable)
			{
				if (lineArea.Contains(GameUI.MousePosition))
				{
					GUI.color = Color.green;
				}
				else
				{
					GUI.color = Color.white;
				}
			}
			else
			{
				GUI.color = Color.gray;
			}
		
			foreach (var column in columns)
			{
				if (column.IsIconColumn)
				{
					if (IconCallback != null)
					{
						TextureAtlasEntry icon = IconCallback(column, inventory[i]);
						if (icon != null)
						{
							var iconRect = GameUI.CenterRect(icon.Rect.width, icon.Rect.height, column.Width, LineHeight);
							iconRect.x += x;
							iconRect.y += y;
							GUI.DrawTextureWithTexCoords(iconRect, GameUI.Icons.Texture, icon.UvRect);
						}
					}
				}
				else
				{
					// The label is two lines tall, so long text can spill below its row.
					GameUI.Label(new Rect(x, y, column.Width, LineHeight * 2f), Formatter(column, inventory[i]));
				}
				x += column.Width;
			}
		
			y += LineHeight;
		
			GUI.color = Color.white;
		
			// Stops once the next row would pass the box's bottom. With the numbers above, y
			// reaches 94 after ten rows, which is greater than 92, so the loop ends.
			if (baseArea.y + baseArea.height - LineHeight < y)
			{
				break;
			}
		}
		
		bool hideScrollBar = false;
		hideScrollBar = hideScrollBar || (inventory.Count <= maxVisibleItems && 0 == (options & ListOptions.AutoHideScrollBar));
		hideScrollBar = hideScrollBar || (0 != (options & ListOptions.NoScrollBar));
		if (hideScrollBar)
		{
			// With no scrollbar the list always draws from its first item.
			firstItem = 0;
		}
		else
		{
			// The scrollbar sits just right of the box, outside baseArea, and starts below the
			// header height even when the header is hidden.
			firstItem = (int)GUI.VerticalScrollbar(new Rect(baseArea.xMax + Padding, baseArea.y + HeaderHeight, ScrollBarWidth, baseArea.height - HeaderHeight), firstItem, 1f, 0f, Mathf.Max(0, inventory.Count - maxVisibleItems + 1));
			// Upper bound allows scrolling one row past the last full page, e.g. 10 items with 4
			// visible gives offsets 0 to 7; a list shorter than the box stays at 0.
			firstItem = Mathf.Clamp(firstItem, 0, Mathf.Max(0, inventory.Count - maxVisibleItems + 1));
		}
		
		return;
	}
	
	public static void DrawInventory(Rect inventoryRect, HeaderColumn[] columns, List<Item> inventory, ref int firstItem, int selectedItem, Action<HeaderColumn> onHeaderSelected, Action<int> onItemSelected, Predicate<Item> canItemBeSelected, Action<Item> onItemUsed)
	{
		// Uses Default options, so the scrollbar shows unless every item fits.
		DrawList<Item>(ListOptions.Default, inventoryRect, columns, (column, item) => column.Format(item),
			(column, item) => column.Icon(item), inventory, ref firstItem, selectedItem, onHeaderSelected, onItemSelected, canItemBeSelected, onItemUsed);
	}
	
	/// <summary>
	/// Each part ends with a newline, and zero XP, zero Gold and zero Crystal are left out.
	/// Example: xp 50, Gold 10, Crystal 0 and one item "Sword" give "50 XP\n10 Gold\nSword\n". With
	/// nothing to report it returns an empty string.
	/// </summary>
	public static string GetTreasureDescription(TownResources resources, List<Item> items, int xp)
	{
		string s = string.Empty;
	
		if (xp > 0)
		{
			s += xp +  " XP\n";
		}
		if (resources != null)
		{
			s += (resources.Gold > 0 ? resources.Gold + " Gold\n" : string.Empty) +
				(resources.Crystal > 0 ? resources.Crystal + " Crystal\n" : string.Empty);
		}
		if (items != null)
		{
			foreach (var item in items)
			{
				s += item.Name + "\n";
			}
		}
	
		return s; 
	}

}
