/*
 * A chest that rolls gold and items for its dungeon level unless loaded ones already exist, and
 * hands them to the reward screen when clicked from close by. Opening lowers the chest, disables
 * its collider, plays its sound where it stood and destroys it, so a chest opens once. ReadXml and
 * WriteXml carry the rolled resources and item list.
 */
using UnityEngine;
using System.Xml;

public class Treasure : InteractiveObject
{	
	public bool IsOpen;
	public int Quality;
	
	public AudioClip SoundOpened;
	
	private TownResources m_resources;
	private ItemList m_items;

	protected void Start()
	{
		base.Start();
		
		SetState(IsOpen);
		
		// Generate Treasure
		Dungeon dungeon = FindDungeon();
		// XML loaded treasure already has items
		if (m_items == null)
		{
			ChooseTreasure(dungeon.Level + 1, Quality);
		}
	}
	
	private void ChooseTreasure(int level, int quality)
	{
		// Quality indexes every table here, so it has to be 0, 1 or 2.
		float[] qualityGold = {1.0f, 2.0f, 5.0f};
		float baseGold = 50.0f;
		float goldVariability = 0.5f / 1.5f;
		float gold = level * baseGold * qualityGold[quality];
		// Gold varies by a third either way. Level 2 at quality 1 gives 2 × 50 × 2 = 200, drawn
		// between about 133 and 267, then truncated to an int.
		float goldFinal = Random.Range(gold * (1.0f - goldVariability), gold * (1.0f + goldVariability));
		m_resources = new TownResources() {Gold = (int)goldFinal};
		float[] qualityItemCount = {0.4f, 0.6f, 1.0f};
		float[] qualityItemCreate = {0.3f, 0.35f, 0.5f};
		float[] qualityItemEnchant = {0.2f, 0.5f, 2.0f / 3.0f};
		
		float nums = qualityItemCount[quality];
		// Each entry is the chance for one item slot. With the listed counts the second entry is
		// never above 0, so Random.value < it never passes and at most one item is rolled.
		float[] items = {Mathf.Min(1.0f, nums), Mathf.Min(1.0f, nums - 1.0f)};

		m_items = new ItemList();
		for (int i = 0; i < items.Length; i++)
		{
			if (Random.value < items[i])
			{
				int itemLevel = level / 2;
				// The int Random.Range excludes its maximum: level 6 gives an itemLevel of 3 and
				// an item level of 1 or 2.
				Item item = ItemGenerator.GenerateRandomItem(Random.Range(itemLevel / 2, itemLevel));
				float plusChance = qualityItemCreate[quality] * level * qualityItemEnchant[quality];
				int plus = 0;
				// Each successful pass adds a plus and lowers the chance by 1, so a chance of 1.4
				// almost surely gives one plus and then a 40% chance of a second.
				while (Random.value < plusChance)
				{
					plus++;
					plusChance--;
				}
				if (plus > 0)
				{
					ItemGenerator.EnchantItem(item, Mathf.Max(0, level / 4 - 1), Mathf.Min(4, level / 2), plus);
				}
				m_items.Items.Add(item);
			}
		}
		Debug.Log("Treasure: " + m_resources.Gold + "G, " + string.Join(", ", m_items.Items.ConvertAll(i => i.ToString()).ToArray()));
	}
	
	private void SetState(bool state)
	{		
		IsOpen = state;
		// Only opening has an effect; SetState(false) just clears the flag and moves nothing.
		if (IsOpen)
		{
			transform.Translate(new Vector3(0, -0.2f, 0));
			collider.enabled = false;
		}
	}

	private void OnMouseUpAsButton()
	{
		if (m_turnManager.Mode == TurnManager.TurnModes.Adventure && !m_turnManager.Paused && !IsOpen)
		{
			Transform player = GameObject.FindWithTag("Player").GetComponent<Transform>();
			Vector3 playerPos = player.position;
			float distance = Vector3.Distance(playerPos, new Vector3(transform.position.x, 0.0f, transform.position.z));
			Debug.Log("Distance " + distance);
			// Unlike traps, the chest can also be opened from the cell it stands in.
			if (distance <= 1.1f)
			{
				m_turnManager.UserActed();
				Debug.Log("Chest Opened " + transform.position);
				SetState(true);
                m_turnManager.ShowReward("Treasure!", m_resources, m_items.Items, 0);
				// The chest goes this frame, so its sound plays from where it stood.
				AudioSource.PlayClipAtPoint(SoundOpened, transform.position);
				Game.TreasureFound();
				Destroy(gameObject);
			}
			else
			{
				Debug.Log("Chest too far to open " + transform.position);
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
