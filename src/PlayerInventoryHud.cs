/*
 * Each GUI pass draws a panel for SelectedCharacter and moves equippable items between that hero's
 * slots and the shared Game.Inventory, refreshing the hero's stats after every change. It draws
 * nothing while no hero is selected.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// The equip screen of the selected hero: the item in each slot, which a click takes off into the
/// inventory, and the inventory's items the hero can use, which a click puts on.
/// </summary>
public class PlayerInventoryHud : MonoBehaviour
{
    public Character SelectedCharacter;
    public Rect PanelRect = new Rect(44, 4, 232, 200);

    void OnGUI()
    {
        if (SelectedCharacter == null)
        {
            return;
        }
        GameUI.Setup();
        Character c = SelectedCharacter;
        GUI.Box(PanelRect, string.Empty);
        GameUI.Label(PanelRect.x + 4, PanelRect.y + 2, string.Format("{0} Lv {1}  HP {2}/{3}  MP {4}/{5}  ATK {6}  DEF {7}",
            c.Name, c.Level, c.Stats.HP, c.Stats.MaxHP, c.Stats.MP, c.Stats.MaxMP, c.Stats.Attack, c.Stats.Defense));

        float y = PanelRect.y + 16;
        // Every value from 0 up to but not including EquipmentSlots.Count is treated as one slot,
        // shown as one row 16 pixels below the last.
        for (int i = 0; i < (int)EquipmentSlots.Count; i++)
        {
            EquipmentSlots slot = (EquipmentSlots)i;
            EquippableItem item = c.Equipment.GetItem(slot);
            Rect r = new Rect(PanelRect.x + 4, y, PanelRect.width / 2 - 6, 14);
            // Empty slots still get a button, but clicking one does nothing.
            if (GUI.Button(r, slot + ": " + (item == null ? "-" : item.Name)) && item != null)
            {
                c.Equipment.SetItem(slot, null);
                Game.Inventory.Add(item);
                c.UpdateStats();
            }
            y += 16;
        }

        // The usable items start again at the top, in the right half of the panel.
        y = PanelRect.y + 16;
        // ToList takes a snapshot, so the Remove and Add below don't change the sequence being
        // walked.
        foreach (EquippableItem item in Game.Inventory.OfType<EquippableItem>().Where(e => e.CanEquip(c, e.GetSlot())).ToList())
        {
            Rect r = new Rect(PanelRect.x + PanelRect.width / 2 + 2, y, PanelRect.width / 2 - 6, 14);
            if (GUI.Button(r, item.Name))
            {
                Game.Inventory.Remove(item);
                // Whatever SetItem hands back, when not null, goes back into the inventory.
                EquippableItem old = c.Equipment.SetItem(item.GetSlot(), item);
                if (old != null)
                {
                    Game.Inventory.Add(old);
                }
                c.UpdateStats();
            }
            y += 16;
        }
    }
}
