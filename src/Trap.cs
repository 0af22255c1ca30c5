/*
 * A damaging floor trap that hurts every living party member when it is stepped on or when a
 * disarm attempt fails. Subclasses hook SetState to show the state, and UpdateTurn re-arms a
 * sprung trap after ResetTimer turns. Monsters never set it off. Level comes from the dungeon in
 * Start and is not part of the saved data.
 */
using UnityEngine;
using System.Xml;

public class Trap : InteractiveObject
{
	public bool Sprung;
	public bool Disarmed;
	public int DamageMin = 1;
	public int DamageMax = 10;
	public int Level = 1;
	
	public int ResetTimer = 0; // 0 == never reset
	private int m_timer;
	
	public AudioClip SoundSprung;
	public AudioClip SoundDisarmed;
	
	protected void Start()
	{
		base.Start();
		
		// Level
		Dungeon dungeon = FindDungeon();
		Level = dungeon.Level + 1;

        SetState(Sprung, Disarmed);
	}
	
	/// <summary>
	/// Only stores the flags; overrides such as MovingTrap add visuals after calling this.
	/// </summary>
	protected virtual void SetState(bool sprung, bool disarmed)
	{
		Sprung = sprung;
		Disarmed = disarmed;
	}
	
	public void UpdateTurn()
	{
		// With ResetTimer at 3, a sprung trap counts 1, 2, 3 over three calls, then clears its
		// counter and re-arms. A value of 0 leaves it sprung for good.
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
	
	public override void OnObjectEnter (GameObject obj)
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
		foreach (Creature c in party.LivingMembers)
		{
			int dmgMin = DamageMin + Level;
			// Damage grows with trap level. With the default values at level 3, the minimum is 1 +
			// 3 = 4 and the maximum is ceil(10 × 2) = 20. The int Random.Range excludes its upper
			// bound, hence the +1.
			int dmgMax = Mathf.CeilToInt(DamageMax * (Level * 0.5f + 0.5f));
			c.Damage(Random.Range(dmgMin, dmgMax + 1), DamageTypes.Neutral);
			c.Effects.Add(new BattleEffectAttacked() {Hit = true});

			// Party members that are monsters and are no longer alive are killed through their
			// MonsterController with an argument of 0.5.
			if (c is Monster && c.Status != CreatureStatus.Alive)
			{
				c.Object.GetComponent<MonsterController>().Kill(0.5f);
			}
		}
		audio.PlayOneShot(SoundSprung);
		MessageLog.AddMessage("Trap Sprung, Ouch!", Color.red);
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
				// Only a player about one unit away, in a neighbouring cell, can try; standing on
				// the trap does not count.
				if (distance <= 1.1f && distance > 0.9f)
				{
					Party party = m_turnManager.Player.GetComponent<PartyComponent>().Party;
					float skillChance = 0.0f;
					float levelChance = 0.0f;
                    Creature skillHolder = null;
					foreach (Creature c in party.LivingMembers)
					{
						if (null != c.Skills.Find(skill => skill.Name == "Disarm Traps"))
						{
                            skillHolder = c;
							// The skill gives a flat 0.5 however many members have it, and each
							// skilled member adds 0.05 per level. The trap takes 0.02 per level
							// off the level part only, which is floored at 0, and the total is
							// capped at 0.95. A level 4 holder against a level 3 trap gets 0.5 +
							// (0.2 − 0.06) = 0.64.
							skillChance = Mathf.Max(0.5f, skillChance);
							levelChance += c.Level * 0.05f;
						}
					}
					levelChance = Mathf.Max(0.0f, levelChance - Level * 0.02f);
					float chance = Mathf.Clamp(skillChance + levelChance, 0.0f, 0.95f);
					float roll = Random.value;
                    bool success = (roll <= chance);

                    // With no skilled member the trap is left as it is.
                    if (skillHolder == null)
                    {
                        MessageLog.AddMessage("You don't know how Disarm Traps", Color.white);
                    }
                    else if (success) 
                    {
                        audio.PlayOneShot(SoundDisarmed);
                        m_turnManager.ShowRewardSimple("Trap Disarmed!", null, null, Level * 50);
                    }
                    else
                    {
                        // The percentage shown is truncated, so a chance of 0.64 shows as 64%.
                        MessageLog.AddMessage("Failed to Disarm: " + (int)(chance * 100.0f) + "% Chance", Color.yellow);
                        SpringTrap(party);
                    }

					// The attempt uses up a turn even when nobody has the skill.
					m_turnManager.UserActed();
					if (skillHolder != null)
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
        ResetTimer = reader.Read<int>();
        // The order here must match WriteXml.
        m_timer = reader.Read<int>();
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.Write(Sprung);
        writer.Write(Disarmed);
        writer.Write(ResetTimer);
        writer.Write(m_timer);
    }
}
