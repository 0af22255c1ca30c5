/*
 * Queues the player's next action, which is a move, a turn or idle, and tells the turn manager
 * while one is waiting. Each Act method replaces any earlier queued action, so only the latest
 * survives. UpdatePlayerTurn carries the action out through the BlockMoveController and then
 * clears it.
 */
using UnityEngine;

[RequireComponent (typeof(BlockMoveController))]
public class PlayerController : MonoBehaviour
{
	private class UserAction
	{
		public UserActions action;
		public GridDirection position;
		public int rotation;

		public UserAction(UserActions actionType)
		{
			action = actionType;
		}
	}
	
	private enum UserActions
	{
		Move,
		Turn,
		Idle,
	}
	
	private UserAction m_nextAction;
	private BlockMoveController m_mover;
	private TurnManager m_turnManager;
	
	// Use this for initialization
	void Start ()
	{
		m_turnManager = GameObject.Find("AdventureManager").GetComponent<TurnManager>();
		m_mover = GetComponent<BlockMoveController>();
		Party party = Game.Party;

        // The party component is added at run time by type name and given the game's current
        // party; traps read the party from the player through this component.
        PartyComponent pc = gameObject.AddComponent("PartyComponent") as PartyComponent;
		pc.Party = party;
	}
	
	public void ActIdle()
	{
		m_nextAction = new UserAction(UserActions.Idle);
	}
	
	public void ActMove(GridDirection dir)
	{
		m_nextAction = new UserAction(UserActions.Move);
		m_nextAction.position = dir;
	}
	
	public void ActTurn(int rot)
	{
		m_nextAction = new UserAction(UserActions.Turn);
		m_nextAction.rotation = rot;
	}

	// Update is called once per frame
	void Update ()
	{
		if (m_turnManager.Paused)
		{
			return;
		}
		if (m_turnManager.Mode != TurnManager.TurnModes.Adventure)
		{
			// Outside Adventure mode a queued action is dropped, while a pause keeps it for later.
			m_nextAction = null;
			return;
		}

		if (m_nextAction != null)
		{
			// UserActed is called on every frame while an action is queued, until the action is
			// cleared.
			m_turnManager.UserActed();
		}
	}
	
	private void UpdatePlayerTurn()
	{
		if (m_nextAction != null)
		{
			// Idle has no case, so it only empties the queue.
			switch (m_nextAction.action)
			{
			case UserActions.Move:
				m_mover.MoveTo(m_nextAction.position);
				break;
			case UserActions.Turn:
				m_mover.Turn(m_nextAction.rotation);
				break;
			}
			m_nextAction = null;
		}
	}
}
