/*
 * Random wanderer: each UpdateTurn call advances a counter, and once it exceeds MoveRate the
 * monster either turns left or right with chance TurnRate or calls MoveTo with North on its
 * BlockMoveController; it destroys itself when its party has no living members.
 */
using UnityEngine;

[RequireComponent(typeof(BlockMoveController))]
public class MonsterWander : MonoBehaviour 
{
	BlockMoveController m_mover;

	public float MoveRate = 2;
	public float TurnRate = 0.5f;

	float m_moveTimer = 0;
	// Use this for initialization
	void Start () 
	{
		m_mover = GetComponent<BlockMoveController>();
		m_moveTimer = 0;
	}
	
	void UpdateTurn()
	{
		m_moveTimer++;
		if(m_moveTimer > MoveRate)
		{
			m_moveTimer -= MoveRate;
			bool turn = (Random.value < TurnRate);
			if(turn)
			{
				if(Random.value >= 0.5f)
				{
				  m_mover.Turn(1);
				}
				else
				{
					m_mover.Turn(-1);
				}
			}
			else
			{
				m_mover.MoveTo(GridDirection.North);
			}
		}

		if(GetComponent<PartyComponent>().Party.NumLivingMembers == 0)
		{
			Destroy(gameObject);
		}
	}
}
