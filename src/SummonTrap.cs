/*
 * A floor trap that summons a group of monsters next to itself when the party steps on it or fails
 * to disarm it. SetState keeps the Sprung and Disarmed flags and swaps each child renderer between
 * the active and inactive materials. UpdateTurn can re-arm the trap after ResetTimer turns.
 * Clicking from an adjacent cell rolls a disarm chance based on the party's Disarm Traps skill.
 * Spawn cells are taken from the dungeon map, whose rows run opposite to the grid's rows.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class SummonTrap : InteractiveObject
{
	public bool Sprung;
	public bool Disarmed;
	public int Level = 1;
	
	public int ResetTimer = 0; // 0 == never reset
	private int m_timer;
	
	public AudioClip SoundSprung;
	public AudioClip SoundDisarmed;
	
	public Material ActiveMaterial;
	public Material InactiveMaterial;
	
	protected void Start()
	{
		base.Start();
		
		// Level
		Dungeon dungeon = FindDungeon();
		// The trap level is the dungeon level plus one; it scales the summoned monsters' levels,
		// the disarm difficulty and the reward.
		Level = dungeon.Level + 1;
		
		SetState(Sprung, Disarmed);
	}
	
	protected virtual void SetState(bool sprung, bool disarmed)
	{
		Sprung = sprung;
		Disarmed = disarmed;
		if (Sprung || Disarmed)
		{
			// Iterating a Transform visits only its direct children, so renderers further down
			// keep their material.
			foreach (Transform t in transform)
			{
				if (null != t.renderer)
				{
					t.renderer.material = InactiveMaterial;
				}
			}
		}
		else
		{
			foreach (Transform t in transform)
			{
				if (null != t.renderer)
				{
					t.renderer.material = ActiveMaterial;
				}
			}
		}
	}
	
	/// <summary>
	/// Counts turns only while the trap is sprung and not disarmed, and starts again at each reset.
	/// </summary>
	public void UpdateTurn()
	{
		if (ResetTimer > 0 && Sprung && !Disarmed)
		{
			m_timer += 1;
			if (m_timer >= ResetTimer)
			{
				m_timer = 0;
				SetState(false, false);
			}
		}
	}
	
	public override void OnObjectEntered (GameObject obj)
	{		
		// Monsters can't trip this trap so they don't spring it before the DM has taken his action and had a chance to disarm it
		if (obj.GetComponent(typeof(MonsterWander)) != null)
		{
			return;
		}
				
		if (!Sprung && !Disarmed)
		{
			SetState(true, false);
			SpringTrap(obj.GetComponent<PartyComponent>().Party);
		}
	}

	private void SpringTrap(Party party)
	{
		Dungeon dungeon = FindDungeon();
		List<Point> locations = new List<Point>();
		// Grid rows run opposite to map rows: with a Height of 10, grid Y=2 is map row 7, and each
		// map neighbour is flipped back the same way.
		Point gridPos = new Point(m_gridTransform.Position.X, dungeon.Height - 1 - m_gridTransform.Position.Y);
		
		Debug.Log("SUMMON At : " + gridPos + " (" + m_gridTransform.Position + ")");
		
		List<Point> neighbours = dungeon.Map.Neighbours(gridPos);
		foreach (Point p in neighbours)
		{
			Point gridPos2 = new Point(p.X, dungeon.Height - 1 - p.Y);
			Debug.Log("SUMMON Neighbour: " + gridPos2);
			
			// A neighbour becomes a candidate only if nothing on the Creature layer stands there.
			if (m_grid.FindObjects(gridPos2, GameManager.Layers.Creature).Count == 0)
			{
				locations.Add(gridPos2);
				Debug.Log("SUMMON Potential: " + gridPos2);
			}
		}
		
		// Didn't find empty neighbour, look further away
		if (locations.Count == 0)
		{
			// This fallback checks the neighbours in map coordinates as returned, then the cells
			// two steps out, skipping the trap's own cell.
			foreach (Point p in neighbours)
			{
				if (m_grid.FindObjects(p, GameManager.Layers.Creature).Count == 0)
				{
					locations.Add(p);
				}
			}
			foreach (Point p in neighbours)
			{
				List<Point> neighbours2 = dungeon.Map.Neighbours(p);
				foreach (Point p2 in neighbours2)
				{
					if (p2 != m_gridTransform.Position && m_grid.FindObjects(p2) == null)
					{
						locations.Add(p2);
					}
				}
			}
		}
		
		Debug.Log("SUMMON Potential: " + locations.Count);
		
		// When no free cell is found nothing spawns and no sound or message is given, but the trap
		// stays sprung.
		if (locations.Count == 0)
		{
			return;
		}
				
		Point randomPos = RandomEx.FromArray(locations);
		// Grid X and Y become world x and z at floor height.
		Vector3 pos = new Vector3(randomPos.X, 0.0f, randomPos.Y);
		Debug.Log("SUMMON Position: " + pos + " (" + randomPos + ")");
				
		// The int form of Random.Range excludes its maximum, so 1 to 4 monsters are summoned. At
		// trap level 4 each monster's level is drawn from 2 to 5; at level 1 it is drawn from 1 to
		// 2.
		int count = Random.Range(1, 5);
		List<int> summonLevels = new List<int>();
		int minLevel = Mathf.Max(1, Level - 2);
		int maxLevel = Level + 1;
		for (int i = 0; i < count; i++)
		{
			summonLevels.Add(Random.Range(minLevel, maxLevel + 1));
		}
		
		Debug.Log("SUMMON : " + summonLevels.Count + " monsters");
		
		dungeon.SpawnMonsterGroup(pos, summonLevels);
		audio.PlayOneShot(SoundSprung);
		MessageLog.AddMessage("Trap Sprung, Monsters!", Color.red);
	}

	protected void OnMouseUpAsButton()
	{
        if (!Sprung && !Disarmed)
        {
            if (m_turnManager.Mode == TurnManager.TurnModes.Adventure && !m_turnManager.Paused)
            {
                Transform player = m_turnManager.Player.transform;
                Vector3 playerPos = player.position;
                float distance = Vector3.Distance(playerPos, new Vector3(transform.position.x, 0.0f, transform.position.z));
                Debug.Log("Distance " + distance);
                // The player has to stand about one unit away, in a neighbouring cell, and not on
                // the trap.
                if (distance <= 1.1f && distance > 0.9f)
                {
                    Party party = m_turnManager.Player.GetComponent<PartyComponent>().Party;
                    float skillChance = 0.0f;
                    float levelChance = 0.0f;
                    foreach (Creature c in party.LivingMembers)
                    {
                        // Any member with the Disarm Traps skill gives a flat 0.5 and adds 0.05
                        // per level of that member. One level 4 member against a level 3 trap
                        // gives 0.5 + (0.2 − 0.06) = 0.64. A party without the skill has a chance
                        // of 0.
                        if (null != c.Skills.Find(skill => skill.Name == "Disarm Traps"))
                        {
                            skillChance = Mathf.Max(0.5f, skillChance);
                            levelChance += c.Level * 0.05f;
                        }
                    }
                    levelChance = Mathf.Max(0.0f, levelChance - Level * 0.02f);
                    float chance = Mathf.Clamp(skillChance + levelChance, 0.0f, 0.95f);
                    float roll = Random.value;
                    bool success = (roll <= chance);

                    if (success)
                    {
                        audio.PlayOneShot(SoundDisarmed);
                        m_turnManager.ShowRewardSimple("Trap Disarmed!", null, null, Level * 50);
                    }
                    else
                    {
                        // A failed attempt summons monsters at once; the SetState call below then
                        // marks the trap sprung, or disarmed on success.
                        SpringTrap(party);
                    }

                    m_turnManager.UserActed();
                    SetState(!success, success);
                }
                else
                {
                    Debug.Log("Trap too far to disarm " + transform.position);
                }
            }
        }
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        Sprung = reader.Read<bool>();
        Disarmed = reader.Read<bool>();
        Level = reader.Read<int>();
        ResetTimer = reader.Read<int>();
        // The field order must match WriteXml. The turn counter is saved so that a pending reset
        // carries on after loading.
        m_timer = reader.Read<int>();
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.Write(Sprung);
        writer.Write(Disarmed);
        writer.Write(Level);
        writer.Write(ResetTimer);
        writer.Write(m_timer);
    }
}
