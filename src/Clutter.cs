/*
 * Treasure container: on Start it rolls gold, crystal and up to one item scaled by the dungeon
 * level, skipped when ReadXml has already set the items. A click within 1.9 units, in adventure
 * mode and unpaused, spends the player's action, shows that reward, counts the treasure and
 * destroys the object. WriteXml saves the rolled contents, so reloading restores the same
 * treasure.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Linq;

public class Clutter : ClickableObject
{
	public TownResources BaseResources;
	public float ResourcesPerLevel;
	public List<Item> Items; //for setting what a particular clutter object could hold
	public int ItemLevelDivisor;

	TownResources m_resources = null; //actual resources at generation time
	ItemList m_items = null; //actual items at generation time

	/// <summary>
	/// Walks up the parents recursively until one has a Dungeon; such an ancestor must exist, or
	/// the walk reaches a null parent and throws.
	/// </summary>
	Dungeon FindDungeon(Transform t)
	{
		Dungeon d = t.GetComponent<Dungeon>();
		if(d == null)
		{
			d = FindDungeon(t.parent);
		}
		return d;
	}

	protected void Start()
	{
		Dungeon dungeon = FindDungeon(transform.parent);
		// A null m_items means nothing was loaded, so only fresh clutter rolls treasure.
		if(m_items == null)
		{
			ChooseTreasure(dungeon.Level + 1);
		}
	}

	void ChooseTreasure(int level)
	{
		float range = 0.33333334f;
		// Gold varies by a third either way: Gold 10, level 3 and ResourcesPerLevel 2 give 60,
		// rolled between 40 and 80.
		float amt = BaseResources.Gold * level * ResourcesPerLevel;
		float totalAmt = Random.Range(amt * (1.0f - range), amt * (1.0f + range));
		// Crystal ignores level: Crystal 2 with ResourcesPerLevel 0.5 gives ceil(3) = 3.
		m_resources = new TownResources()
		{
			Gold = (int)totalAmt,
			Crystal = Mathf.CeilToInt(BaseResources.Crystal + (BaseResources.Crystal * ResourcesPerLevel)),
		};
		
		m_items = new ItemList();
		if(Items.Count > 0)
		{
			// Keeps items whose Level is at most level / ItemLevelDivisor in integer division,
			// e.g. level 5 and divisor 2 allow Level 2 or less; the divisor must not be zero.
			var itemsAboveMinLevel = Items.Where(i => i.Level <= level / ItemLevelDivisor);
			Item item;
			if(itemsAboveMinLevel.Count() > 0)
			{
				item = ItemGenerator.Instantiate<Item>(RandomEx.FromArray(itemsAboveMinLevel));
			}
			else //if all the items are above the min level, just pick the first one (should be the weakest)
			{
				item = ItemGenerator.Instantiate<Item>(Items[0]);
			}

			m_items.Items.Add(item);
		}

		Debug.Log("Treasure: " + m_resources.Gold + "G, " + string.Join(", ", m_items.Items.ConvertAll(i => i.ToString()).ToArray()));
	}

	void OnMouseUpAsButton()
	{
		if(m_turnManager.Mode == TurnManager.TurnModes.Adventure && ! m_turnManager.Paused)
		{
			Transform player = GameObject.FindWithTag ("Player").GetComponent<Transform>();
			Vector3 playerPos = player.position;

			float distance = Vector3.Distance(playerPos, new Vector3(transform.position.x, 0, transform.position.z));
			Debug.Log("Distance " + distance);
			if(distance <= 1.9f)
			{
				m_turnManager.UserActed();
				Debug.Log("Clutter Opened " + transform.position);

				m_turnManager.ShowReward ("Treasure!", m_resources, m_items.Items, 0);
				Game.TreasureFound();
				GameObject.Destroy(gameObject);
			}
			else
			{
				Debug.Log("Clutter too far to open " + transform.position);
			}
		}
	}

	public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
		m_resources = reader.Read<TownResources>();
        m_items = reader.Read<ItemList>();
    }
    
    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.Write(m_resources);
        writer.Write(m_items);
    }
}
