/*
 * Runs the dungeon's turn loop as a per-frame state machine: it waits for the player or a timeout,
 * broadcasts turn messages, and waits until no BlockMoveController is moving. At turn end it
 * checks for battles and item interactions. Mode switches hand control to the BattleManager, to an
 * InteractiveObject polled each frame, or back to the world map. Grid enter and exit events go to
 * interactive items on the affected tile, and battle results become rewards shared across the
 * living party.
 */
using UnityEngine;

[RequireComponent (typeof(BattleManager))]
public class TurnManager : MonoBehaviour {

	/// <summary>
	/// Phases run in the order WaitForUser, UpdatePlayer, WaitForCompletion, Begin, Update,
	/// WaitForCompletion, End, then back to WaitForUser, not in declaration order.
	/// </summary>
	private enum TurnPhases
	{
		WaitForUser,
		UpdatePlayer,
		Begin,
		Update,
		WaitForCompletion,
		End,
	}

	/// <summary>
	/// Only Adventure advances the phases; in Battle, Update does nothing until BattleOver returns
	/// the mode to Adventure.
	/// </summary>
	public enum TurnModes
	{
		Adventure,
		Battle,
		Interact,
		EndAdventure,
	}

	/// <summary>
	/// Seconds to wait for the player; 0 waits with no limit.
	/// </summary>
	public float TimeLimit;
	public bool EnableLogging;

	public GameObject PlayerObject
	{
		get { return Dungeon.Instance.Player.gameObject; }
	}

	public Transform Player
	{
		get { return Dungeon.Instance.Player; }
	}

	public BattleManager BattleManager
	{
		// Null while no battle runs, since the component is enabled only between BeginBattle and
		// BattleOver.
		get { return m_battleManager.enabled? m_battleManager : null; }
	}

	public TurnModes Mode
	{
		get { return m_mode; }
	}

	public bool Paused { get; set; }

	public AdventureDialog Dialog;

	float m_timer = 0;
	int m_turn = 0;
	bool m_userActed = false;
	BlockGridManager m_grid;
	BattleManager m_battleManager;
	TurnPhases m_phase;
	/// <summary>
	/// The phase that WaitForCompletion moves to once all movement has stopped.
	/// </summary>
	TurnPhases m_nextPhase;
	TurnModes m_mode;
	InteractiveObject m_interactiveItem;

	// Use this for initialization
	void Awake () 
	{
		m_timer = 0;
		m_turn = 0;
		m_userActed = false;
		// Looks up the object named Dungeon; its grid events drive the handlers below, and each
		// handler tells items about the object move before the player-only variant runs.
		m_grid = GameObject.Find("Dungeon").GetComponent<BlockGridManager>();
		if (null == m_grid)
		{
			Debug.LogError("No grid manager found");
		}
		m_grid.OnExit += delegate(GridTransform obj, Point pos)
		{
			OnObjectExited(obj.gameObject, pos);
			if (obj.gameObject == PlayerObject)
			{
				OnPlayerExited(obj.gameObject, pos);
			}
		};
		m_grid.OnEnter += delegate(GridTransform obj, Point pos)
		{
			OnObjectEnter(obj.gameObject, pos);
			if (obj.gameObject == PlayerObject)
			{
				OnPlayerEnter(obj.gameObject, pos);
			}
		};
		m_grid.OnEntered += delegate(GridTransform obj, Point pos)
		{
			OnObjectEntered(obj.gameObject, pos);
			if (obj.gameObject == PlayerObject)
			{
				OnPlayerEntered(obj.gameObject, pos);
			}
		};

		m_battleManager = GetComponent<BattleManager>();
		if (null == m_grid)
		{
			Debug.LogError("No battle manager found");
		}
		// Kept disabled until the End phase starts a battle.
		m_battleManager.enabled = false;

		m_timer = 0;
		m_phase = TurnPhases.Begin;
		m_mode = TurnModes.Adventure;
	}
		
	/// <summary>
	/// Runs after Awake and on each re-enable, restarting at Begin in Adventure mode; m_turn and
	/// m_userActed keep their values.
	/// </summary>
	void OnEnable()
	{
        m_timer = 0;
		m_mode = TurnModes.Adventure;
		m_phase = TurnPhases.Begin;
	}

	// Update is called once per frame
	void Update ()
	{
		// Pausing also freezes interactions and the switch back to the world.
		if (Paused)
		{
			return;
		}

		if (TurnModes.Adventure == m_mode)
		{
			UpdateTurnPhase();
		}
		else if (TurnModes.Interact == m_mode)
		{
			UpdateInteractiveItem();
		}
		else if (m_mode == TurnModes.EndAdventure)
		{
			// Setting the mode back first makes the world switch happen once, on the frame after
			// EndAdventure.
			m_mode = TurnModes.Adventure;
			Game.SetMode(GameMode.World);
		}
	}

	void UpdateTurnPhase()
	{
		switch (m_phase)
		{
		case TurnPhases.WaitForUser:
		{
			bool done = m_userActed;
			if (TimeLimit != 0) // infinite
			{
				m_timer += Time.deltaTime;
				if (m_timer >= TimeLimit)
				{
					done = true;
					if (EnableLogging)
					{
						Debug.Log("Turn Timeout");
					}
				}
			}
			if (done)
			{
				m_userActed = false;
				// Turns are counted when the wait ends, whether by action or by timeout.
				++m_turn;
				m_phase = TurnPhases.UpdatePlayer;
				if (EnableLogging)
				{
					Debug.Log("Turn " + m_turn + ": " + m_phase);
				}
			}
			break;
		}
		case TurnPhases.UpdatePlayer:
			// The player's move must finish before BeginTurn and UpdateTurn are broadcast.
			Game.BroadcastMessage("UpdatePlayerTurn");
			m_phase = TurnPhases.WaitForCompletion;
			m_nextPhase = TurnPhases.Begin;
			if (EnableLogging)
			{
				Debug.Log("Turn " + m_turn + ": " + m_phase);
			}
			break;
		case TurnPhases.Begin:
			Game.BroadcastMessage("BeginTurn");
			m_phase = TurnPhases.Update;
			if (EnableLogging)
			{
				Debug.Log("Turn " + m_turn + ": " + m_phase);
			}
			break;
		case TurnPhases.Update:
			Game.BroadcastMessage("UpdateTurn");
			m_phase = TurnPhases.WaitForCompletion;
			m_nextPhase = TurnPhases.End;
			if (EnableLogging)
			{
				Debug.Log("Turn " + m_turn + ": " + m_phase);
			}
			break;
		case TurnPhases.WaitForCompletion:
		{
			// Scans every scene GameObject each frame and returns early, leaving the phase
			// unchanged, while any BlockMoveController still moves.
			Object[] objs = Object.FindSceneObjectsOfType(typeof(GameObject));
			foreach (GameObject go in objs)
			{
				BlockMoveController bmc = go.GetComponent<BlockMoveController>();
				if (null != bmc)
				{
					if (bmc.IsMoving())
					{
						return;
					}
				}
			}
			m_phase = m_nextPhase;
			if (EnableLogging)
			{
				Debug.Log("Turn " + m_turn + ": " + m_phase);
			}
			break;
		}
		case TurnPhases.End:
		{
			Game.BroadcastMessage("EndTurn");
			Party party = PlayerObject.GetComponent<PartyComponent>().Party;
			// A destroyed party ends the adventure, and the rest of this phase is skipped.
			if (party.NumLivingMembers == 0)
			{
				EndAdventure(AdventureResult.PartyDestroyed);
				return;
			}
			// For each object in layer 1024, the tile in front is its rounded x and z plus its
			// rounded forward; at (3, 0, 5) facing +x that tile is (4, 5).
			foreach (var obj in m_grid.AllObjectInLayer(1024))
			{
				int x = Mathf.RoundToInt(obj.transform.position.x) + Mathf.RoundToInt(obj.transform.forward.x);
				int y = Mathf.RoundToInt(obj.transform.position.z) + Mathf.RoundToInt(obj.transform.forward.z);
				var battleObjs = m_grid.FindObjects(new Point(x, y), GameManager.Layers.Creature);
				if (battleObjs.Count > 0)
				{
					// A battle needs the player on one side: either the facing object is the
					// player or the first creature on the target tile is.
					if (battleObjs[0] == PlayerObject || obj == PlayerObject)
					{
						// check for wall
						{
							// A hit within 1 unit, cast from half a unit above the facing object,
							// means a wall between them, so this pair is skipped.
							Ray ray = new Ray(obj.transform.position + new Vector3(0,0.5f,0), obj.transform.forward);
							RaycastHit hit;
							if (Physics.Raycast(ray, out hit, 1.0f))
							{
								Debug.Log( string.Format( obj + ": Battle blocked by " + hit.collider.gameObject));
								continue;
							}
						}

						if (EnableLogging)
						{
							Debug.Log(string.Format("Battle: {0} vs {1}", battleObjs[0], PlayerObject));
						}
						m_battleManager.enabled = true;
						// The second argument is the player's opponent, the third is whichever of
						// the two did the facing.
						m_battleManager.BeginBattle(this, PlayerObject, (obj == PlayerObject) ? battleObjs[0] : obj,
							(obj == PlayerObject) ? PlayerObject : obj);
						// m_phase stays End, so after BattleOver this whole phase runs again,
						// EndTurn broadcast included.
						m_mode = TurnModes.Battle;
						return; // early-out
					}
				}
			}
			// Items on the player's tile get Interact calls in order; the first to return true
			// takes over in Interact mode, and the phase again stays End.
			var interactiveObjs = m_grid.FindObjects(PlayerObject.GetComponent<GridTransform>().Position, GameManager.Layers.Item);
			if (interactiveObjs.Count > 0)
			{
				foreach (var obj in interactiveObjs)
				{
					InteractiveObject iobj = obj.GetComponent<InteractiveObject>();
					if (iobj.Interact(PlayerObject))
					{
						if (EnableLogging)
						{
							Debug.Log(string.Format("Interaction: {0} with {1}", iobj, PlayerObject));
						}
						m_mode = TurnModes.Interact;
						m_interactiveItem = iobj;
						m_interactiveItem.enabled = true;
						return; // early-out
					}
				}
			}
			// The timer restarts only here and in OnEnable, so each wait gets the full TimeLimit.
			m_timer = 0;
			m_phase = TurnPhases.WaitForUser;
			if (EnableLogging)
			{
				Debug.Log("Turn " + m_turn + ": " + m_phase);
			}
			break;
		}
		}
	}

	public void ForceInteraction( InteractiveObject i )
	{
		// Starts an interaction outside the phase loop without touching m_phase; if Interact
		// returns false nothing changes.
		if (i.Interact(PlayerObject))
		{
			if (EnableLogging)
			{
				Debug.Log(string.Format("Interaction: {0} with {1}", i, PlayerObject));
			}
			m_mode = TurnModes.Interact;
			m_interactiveItem = i;
			m_interactiveItem.enabled = true;
		}
	}

	void UpdateInteractiveItem()
	{
		// Interact is called every frame while in this mode; the first false return, or a missing
		// item, disables the item and resumes Adventure.
		if (null == m_interactiveItem || !m_interactiveItem.Interact(PlayerObject))
		{
			if (null != m_interactiveItem)
			{
				m_interactiveItem.enabled = false;
			}
			m_interactiveItem = null;
			m_mode = TurnModes.Adventure;
		}
	}

	public void EndAdventure(AdventureResult success)
	{
		Party party = PlayerObject.GetComponent<PartyComponent>().Party;

		// remove ALL buffs outside of battle
		foreach (Character c in party.ActiveMembers)
		{
			// Every buff gets OnEnd before the list is cleared, combat-only or not.
			foreach (var buff in c.Buffs)
			{
				buff.OnEnd(buff, c);
			}
			c.Buffs.Clear();
		}

		GoogleAnalytics.LogEvent("endAdventure", success.ToString());
		m_mode = TurnModes.EndAdventure;
		// Null if no world party wraps this party; it is still passed to AdventureEnded.
		var worldParty = Game.World.Parties.Find(wp => wp.Party == party);

		// let objects in the dungeon react to the end of the adventure
		for (int i = 0; i < Game.World.Objects.Count; ++i) // iterate in case objects are removed
		{
			WorldObject obj = Game.World.Objects[i];
			if (obj is DungeonWorldObject)
			{
				var p = obj as DungeonWorldObject;
				p.AdventureEnded(worldParty, success);

				if (p.DestroyOnExit && p.Cleared)
				{
					// Revisits the same index, which now holds the object that followed the
					// removed one.
					--i; // the array will have shifted
				}
			}
		}
	}

	public void GiveReward(TownResources resources, System.Collections.Generic.List<Item> items, int xp)
	{
		if (null != resources)
		{
			Game.World.Resources += resources;
		}
		if (null != items)
		{
			Game.Inventory.AddRange(items);
		}

		Party party = PlayerObject.GetComponent<PartyComponent>().Party;
		int livingCount = party.NumLivingMembers;
		// Ceiling division: 100 XP among 3 living members gives (100 + 2) / 3 = 34 each.
		int splitXP = (xp + livingCount - 1) / livingCount;

		// all living characters gain XP
		foreach (var c in party.LivingMembers)
		{
			c.XP += splitXP;

			// level up all characters if possible
			while (c.XP >= c.NextLevelXP)
			{
				c.LevelUp(true);
			}
		}

		// add fame
		Game.AddFame(xp / 4);
	}

	public void ShowRewardSimple(string msg, TownResources resources, System.Collections.Generic.List<Item> items, int xp)
	{
		MessageLog.AddMessage(msg);

		// show message with reward amounts
		string[] desc = GameUIEx.GetTreasureDescription(resources, items, xp).Split('\n');
		foreach (string s in desc)
		{
			MessageLog.AddMessage(s);
		}

		// give reward
		GiveReward(resources, items, xp);
	}

	public void ShowReward(string title, TownResources resources, System.Collections.Generic.List<Item> items, int xp)
	{
		// show message with reward amounts
		AdventureDialog dialog = Instantiate(Dialog) as AdventureDialog;
		dialog.Title = title;
		dialog.Text = GameUIEx.GetTreasureDescription(resources, items, xp);
		// The reward is given only when the dialog reports done, through this callback.
		dialog.OnDone = delegate(string result)
		{
			// give reward
			GiveReward(resources, items, xp);
		};
		// Enters Interact mode if the dialog's Interact returns true, so the turn loop waits on
		// it.
		ForceInteraction(dialog);
	}

	public void BattleOver(GameObject winner, GameObject loser)
	{
		// if hero loses, end the dungeon
		Party party = PlayerObject.GetComponent<PartyComponent>().Party;

		// remove buffs for not-in-combat
		foreach (Character c in party.ActiveMembers)
		{
			// Combat-only buffs get OnEnd and are taken out of the Buffs list.
			foreach (var buff in c.Buffs)
			{
				if (buff.CombatOnly)
				{
					buff.OnEnd(buff, c);
				}
			}
			c.Buffs.RemoveAll(b => b.CombatOnly);
		}

		m_mode = TurnModes.Adventure;
		m_battleManager.enabled = false;
		if (loser == PlayerObject)
		{
			Destroy(winner);
			EndAdventure(AdventureResult.PartyDestroyed);
		}
		else
		{
			// Unity defers Destroy to the end of the frame, so the loser's PartyComponent can
			// still be read below.
			Destroy(loser);

			Party loserParty = loser.GetComponent<PartyComponent>().Party;
			int xp = 0;
			int gold = 0;
			var items = new System.Collections.Generic.List<Item>();
			foreach (Creature c in loserParty.ActiveMembers)
			{
				Monster m = c as Monster;
				xp += m.MonsterClass.GetXpValue(m.Level);
				int gv = m.MonsterClass.GetGoldValue(m.Level);
				// Random.Range with ints excludes the top, so gv 24 gives 18 to 29 gold.
				gold += Random.Range(Mathf.CeilToInt(gv * 0.75f), Mathf.CeilToInt(gv * 1.25f));
				float ir = m.MonsterClass.GetItemDropRate(m.Level);
				if (Random.value < ir)
				{
					// A generated item's level runs from one below the class Level up to it, or
					// one above with the 10% rare roll.
					int minLevel = m.MonsterClass.Level - 1;
					int maxLevel = m.MonsterClass.Level;

					// roll for rare item
					float rareRate = 0.1f;
					if (Random.value < rareRate)
					{
						maxLevel += 1;
					}

					// Generate a random item based on level, which is based off of the monster class
					items.Add(ItemGenerator.GenerateRandomItem(minLevel, maxLevel));
				}

				// roll for specific item drops
				foreach (var di in m.MonsterClass.DroppableItems)
				{
					// Each listed drop rolls on its own, so one monster can drop several items.
					if (Random.value < di.DropRate)
					{
						Item item = ItemGenerator.Instantiate<Item>(di.Item);
						items.Add(item);
					}
				}
			}

			// show message with reward amounts
			TownResources resources = new TownResources();
			resources.Gold = gold;
			ShowReward("Victory!", resources, items, xp);
		}
	}

	public void UserActed()
	{
		// Actions outside WaitForUser are dropped, so they can't end a later wait early.
		if (TurnPhases.WaitForUser == m_phase)
		{
			m_userActed = true;
		}
	}

	/// <summary>
	/// These handlers pass each grid event to InteractiveObject components on the Item layer at
	/// that tile, skipping objects without one.
	/// </summary>
	void OnPlayerEnter(GameObject obj, Point pos)
	{
		var interactiveObjs = m_grid.FindObjects(pos, GameManager.Layers.Item);
		foreach (GameObject go in interactiveObjs)
		{
			InteractiveObject io = go.GetComponent<InteractiveObject>();
			if (null != io)
			{
				io.OnPlayerEnter(obj);
			}
		}
	}
	void OnPlayerEntered(GameObject obj, Point pos)
	{
		var interactiveObjs = m_grid.FindObjects(pos, GameManager.Layers.Item);
		foreach (GameObject go in interactiveObjs)
		{
			InteractiveObject io = go.GetComponent<InteractiveObject>();
			if (null != io)
			{
				io.OnPlayerEntered(obj);
			}
		}
	}
	void OnPlayerExited(GameObject obj, Point pos)
	{
		var interactiveObjs = m_grid.FindObjects(pos, GameManager.Layers.Item);
		foreach (GameObject go in interactiveObjs)
		{
			InteractiveObject io = go.GetComponent<InteractiveObject>();
			if (null != io)
			{
				io.OnPlayerExited(obj);
			}
		}
	}
	void OnObjectEnter(GameObject obj, Point pos)
	{
		var interactiveObjs = m_grid.FindObjects(pos, GameManager.Layers.Item);
		foreach (GameObject go in interactiveObjs)
		{
			InteractiveObject io = go.GetComponent<InteractiveObject>();
			if (null != io)
			{
				io.OnObjectEnter(obj);
			}
		}
	}
	void OnObjectEntered(GameObject obj, Point pos)
	{
		var interactiveObjs = m_grid.FindObjects(pos, GameManager.Layers.Item);
		foreach (GameObject go in interactiveObjs)
		{
			InteractiveObject io = go.GetComponent<InteractiveObject>();
			if (null != io)
			{
				io.OnObjectEntered(obj);
			}
		}
	}
	void OnObjectExited(GameObject obj, Point pos)
	{
		var interactiveObjs = m_grid.FindObjects(pos, GameManager.Layers.Item);
		foreach (GameObject go in interactiveObjs)
		{
			InteractiveObject io = go.GetComponent<InteractiveObject>();
			if (null != io)
			{
				io.OnObjectExited(obj);
			}
		}
	}
}
