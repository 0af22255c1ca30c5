/*
 * Animates one monster's sprite in battle: a damage flash, a fade-out kill, a short jump, easing
 * toward its slot in the party, and a facing index from the party's and player's grid directions.
 * Update runs these each frame until the monster is hidden or fully faded, and IsDone lets callers
 * wait for the flash and fade to finish. ChooseBehaviour picks a random usable behaviour from the
 * monster class for the turn.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class MonsterController : MonoBehaviour 
{
	public Monster Creature				{get;set;}
	public bool SingleRow				{get;set;}
	public int NumFrames				= 4; //UV frames in texture
	public int Frame					= 0;
	public float AngleSpread			= 0.0f; //how far to spread out multiple sprites (0 = all in center, 180 = all around wall but not overlapping, 360 = all around at same edges)

	//flashing when damaged
	float m_flashTimer					= 0.0f;
	float m_nextFlash					= 0.0f;
	float m_flashRate					= 0;
	bool m_flashState					= false;
	bool m_hidden						= false;

	//destroying, for boss battle
	bool m_killing						= false;
	bool m_killed						= false;
	float m_fadeTime					= 0;
	float m_fadeTimer					= 0;

	//jumping up and down if target
	bool m_jumping						= false;
	float m_jumpOffset					= 0.0f;
	float m_jumpTimer					= 0.0f;

	//angle of body on screen from POV
    public int Direction                = 0;

	public bool IsDone()
	{
		if(m_hidden) return true; //arbitrary
		if(m_killed) return true;
		if(m_killing) return false;
		if(m_flashTimer > 0) return false;

		return true;
	}

	public void Flash(float length, float rate)
	{
		// Example: Flash(1, 0.25) toggles visibility at 0.25, 0.5 and 0.75 seconds, then forces it
		// visible when the second runs out.
		m_flashTimer = length;
		m_flashRate = rate;
		m_nextFlash = m_flashRate;
	}

	public void Kill(float speed)
	{
		if(!m_killing)
		{
			m_fadeTime = speed;
			m_fadeTimer = speed;
			m_killing = true;
			m_killed = false;
		}
	}

	public void Jump()
	{
		// Lifts the sprite 0.5 along z for 0.5 seconds; repeated calls while jumping do nothing.
		if(!m_jumping)
		{
			m_jumping = true;
			m_jumpOffset = 0.5f;
			m_jumpTimer = 0.5f;
		}
	}

	public void Hide()
	{
		m_hidden = true;
		// Alpha goes to zero on every material; Update then returns early, so no flash or fade
		// undoes it.
		foreach(var r in gameObject.GetComponentsInChildren<MeshRenderer>())
		{
			foreach(var m in r.materials)
			{
				m.color = new Color(m.color.r, m.color.g, m.color.b, 0.0f);
			}
		}
	}

	static float FullAngle(Vector3 forward, Vector3 target, Vector3 up)
    {
        float angle = Vector3.Angle(forward, target); 
        // Turns the unsigned angle into 0–360 by side: with forward +z and up +y, target +x gives
        // 90 and target -x gives 360 - 90 = 270.
        if (AngleDir(forward, target, up) == -1) 
        {
            return 360.0f - angle;
        }

        return angle;
    }

    static float AngleDir(Vector3 forward, Vector3 target, Vector3 up)
    {
        Vector3 perp = Vector3.Cross(forward, target);
        float dir = Vector3.Dot(perp, up);
		if(dir > 0.0f)
		{
			return 1f;
		}
        else if(dir < 0.0f)
		{
			return -1f;
		}
        else
		{
			return 0f;
		}
    }

    public void UpdatePosition()
    {
      
        // Each frame covers Time.deltaTime * 1.5 of the remaining gap, so the sprite eases toward
        // its slot, about 2.5% per frame at 60 fps.
        transform.localPosition = Vector3.Lerp(transform.localPosition, PartyPosition(Creature.BattleRow, Creature.BattlePosition), Time.deltaTime * 1.5f);
    }

	public Vector3 PartyPosition(BattleRow battleRow, BattlePosition battlePos)
	{			
		Vector3 pos = new Vector3(0f, 0f, 0f);
		switch(battlePos)
		{
			case BattlePosition.Left:
				pos.x = -0.25f;
				break;
			case BattlePosition.Right:
				pos.x = 0.25f;
				break;
		}

		// With SingleRow both rows sit at z = 0; otherwise Front is +0.25 and Rear -0.25, so Left
		// in Rear while jumping gives (-0.25, 0, 0.25).
		if(!SingleRow)
		{
			switch(battleRow)
			{
				case BattleRow.Front:
					pos.z = 0.25f;
					break;
				case BattleRow.Rear:
					pos.z = -0.25f;
					break;
			}
		}

		pos.z += m_jumpOffset;

		return pos;
	}

	private void Update()
	{
		if(m_killed) return;
		if(m_hidden) return;

		if(m_jumping)
		{
			m_jumpTimer -= Time.deltaTime;
			if(m_jumpTimer <= 0)
			{
				m_jumping = false;
				m_jumpOffset = 0.0f;
			}
		}

		foreach(BattleEffect e in Creature.Effects)
		{
            if(e is BattleEffectDamage)
            {
            	var effect = e as BattleEffectDamage;
                Transform t = GameUI.CreateDamageText(effect.Damage, effect.DamageType);
                t.position += (transform.position - (Camera.main.transform.forward * 0.1f));
                t.localRotation = transform.rotation;
            }
		}
		// Clears every effect, damage or not, so each one is shown at most once.
		Creature.Effects.Clear();

        SpriteAnimator anim = GetComponent<SpriteAnimator>();
        // Animation speeds up at or below a third of MaxHP, e.g. with MaxHP 30 it speeds up from
        // HP 10.
        if(Creature.Stats.HP <= (Creature.Stats.MaxHP / 3))
        {
            anim.PlaybackSpeed = 1.5f;
        }
        else
        {
            anim.PlaybackSpeed = 1.0f;
        }

        Transform player = Dungeon.Instance.Player.GetComponent<GridTransform>().transform;
        Transform party = transform.parent.GetComponent<GridTransform>().transform;
        
        int partyDir = (int)party.GetComponent<GridTransform>().Direction;
        int playerDir = (int)player.GetComponent<GridTransform>().Direction;
        
        int result = Mathf.Abs(playerDir-partyDir);
        
        // Equal facings give 2, facings one or three enum values apart give 1, and two apart give
        // 0.
        Direction = Mathf.Abs(2-result);

		if(m_killing)
		{
			m_fadeTimer -= Time.deltaTime;
			// Alpha falls linearly from 1 to 0 over the kill time: Kill(2) leaves 0.75 after half
			// a second.
			float alpha = Mathf.Clamp01(m_fadeTimer / m_fadeTime);
			foreach(var r in gameObject.GetComponentsInChildren<MeshRenderer>())
			{
				foreach(var m in r.materials)
				{
					m.color = new Color(m.color.r, m.color.g, m.color.b, alpha);
				}
			}
			if(m_fadeTimer <= 0)
			{
				m_killed = true;
			}
		}

		if(m_flashTimer > 0)
		{
			m_flashTimer -= Time.deltaTime;

			m_nextFlash -= Time.deltaTime;
			bool toggleFlash = false;
			if(m_nextFlash <= 0)
			{
				toggleFlash = true;
				m_flashState = !m_flashState;
				m_nextFlash += m_flashRate;
			}

			if(m_flashTimer <= 0)
			{
				toggleFlash = true;
				// The end of a flash always leaves the sprite fully visible.
				m_flashState = false;
			}

			if(toggleFlash)
			{
				foreach(var r in gameObject.GetComponentsInChildren<MeshRenderer>())
				{
					foreach(var m in r.materials)
					{
						m.color = new Color(m.color.r, m.color.g, m.color.b, m_flashState ? 0 : 1f);
					}
				}
			}
		}

		UpdatePosition();
	}

	public bool DebugBehaviour = false;
	public MonsterBehaviour ChooseBehaviour(List<Creature> allies, List<Creature> enemies)
	{
		MonsterBehaviourSet bSet = Creature.MonsterClass.Behaviour;

		List<MonsterBehaviour> availableBehaviours = bSet.AllBehaviours.Where(bhv => (bhv.Skill == null || bhv.Skill.CanExecute(Creature)) && bhv.ConditionsSatisfied(Creature, allies, enemies)).ToList();

		DebugBehaviour = true;
		if(DebugBehaviour)
		{
			string bhvStr = this.Creature.ToString() + " behaviours :\n";
			foreach(MonsterBehaviour bhv in availableBehaviours)
			{
				bhvStr = bhvStr + bhv.ToString() +"\n";
			}
			Debug.Log(bhvStr);
		}

		int numAvailBehaviors = availableBehaviours.Count();
		// Returns null when no behaviour has a runnable skill and satisfied conditions.
		if(numAvailBehaviors == 0) return null;
		return RandomEx.FromArray(availableBehaviours);
	}
}
