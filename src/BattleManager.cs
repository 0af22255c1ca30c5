using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TriggerExtensions;

/// <summary>
/// Drives one battle at a time as a per-frame state machine over a time-ordered event queue.
/// BeginBattle must run before Update or OnGUI, since the parties and the queue are only set there.
/// </summary>
public class BattleManager : MonoBehaviour {

	// Which selection phase are we in, if any?
	private enum ActionSelectMode {
		None,
		Skills,
		Items
	}

	// Enum describing the encounter phase
	private enum BattlePhases {
		NextEvent,		// Find the next command in logic
		ChooseAction,	// Make a selection on the event
		WaitForUserAction,
		ChooseItem,
		WaitForUserItem,
		ChooseTarget,
		WaitForUserTarget,
		EnqueueAction,	// Select the target and add the event
		ExecuteEvent,	// Invoke the action
		WaitForCompletion,	// Wait for all actions
		WaitForTimer,	// Wait for timer
		EndAction,		// Process any post action logic
		EndTurn			// Do end of turn logic
	}

    public BattleItemUI BattleItemMenu;
    public BattleSkillUI BattleSkillMenu;

	// Information about the the current player party and their enemies
	// and the surrounding window.
	public GameObject Player { get; private set; }
	public Party PlayerParty { get; private set; }
	public GameObject Enemy { get; private set; }
	public Party EnemyParty { get; private set; }
	public bool DisplayStats = true;
	public bool EnableLogging = false;
	public bool ShowQueue = false;

	private TurnManager m_turnManager;

	public static BattleManager Instance;

	// The phase of battle we are currently running
	private BattlePhases m_phase;

	// The current battle time
	private int m_battleTime;

	// Queue of commands to execute in the battle
	private PriorityQueue<BattleEvent> m_eventQueue;
	private BattleEvent m_currentEvent;
	private List<GameObject> m_actions;

	// Track if the user has selected an action
	private bool m_userActionSelected;

	// Track if the user has selected a target
	private bool m_userTargetSelected;

	private float m_waitTimer;

	private ActionSelectMode m_curSelectionMode;
	private GameObject m_activeMenu;

	private Skill m_selectedSkill;
	private List<Creature> m_selectedTargets;

	public float AttackDefenseExp = 25.0f;
	public float AttackDamageExp = 0.5f;
	public float AttackDamageScale = 2.0f;
	public float DamageVariation = 0.25f;
	public float AttackDamageBase = 1.0f;
	public float BattleOffset;

	private float m_savedCameraOffset;

	// Register the instance
	void Awake() {
		// Only the most recently awakened manager is reachable through Instance.
		Instance = this;
	}

	// Advance the battle every frame
	void Update () {
		UpdateBattlePhase();
	}

	/// <summary>
	/// The selection mode for the player to choose actions
	/// Setting to new one will clean up existing menus
	/// </summary>
	private ActionSelectMode SelectionMode {

		get { return m_curSelectionMode; }

		set {
			// Replacing the mode always destroys the open menu first, so at most one skill or item
			// menu exists at a time.
			if (null != m_activeMenu) {
				GameObject.Destroy(m_activeMenu);
				m_activeMenu = null;
			}
			m_curSelectionMode = value;
		}
	}

	/// <summary>
	/// 	Called by the turn manager to start combat
	/// </summary>
	/// <param name="turnManager">Turn manager which handles state of the game</param>
	/// <param name="player">Player object</param>
	/// <param name="enemy">Enemy object</param>
	/// <param name="attacker">Which object initiated attack.</param>
	public void BeginBattle(TurnManager turnManager, GameObject player, GameObject enemy, GameObject attacker) {
		
		// Zoom out the camera a bit
		var cameraObject = GameObject.FindWithTag("MainCamera");
		var camera = cameraObject.GetComponent<BlockCameraController>();
		// The offset is saved here and restored in EndBattle, so a second BeginBattle without an
		// EndBattle in between would overwrite the saved value.
		m_savedCameraOffset = camera.Offset;
		camera.Offset = BattleOffset;

		// Save the turn manager
		m_turnManager = turnManager;

		// Reset all the battle state
		m_phase = BattlePhases.NextEvent;
		m_currentEvent = null;
		m_battleTime = 0;

		// Create new queue
		m_eventQueue = new PriorityQueue<BattleEvent>();
		m_actions = new List<GameObject>();

		// Store the combatants
		Player = player;
		Enemy = enemy;

		PlayerParty = player.GetComponent<PartyComponent>().Party;
        EnemyParty = enemy.GetComponent<PartyComponent>().Party;

		// Stop game objects from moving
		player.GetComponent<BlockMoveController>().StopMoving();
		enemy.GetComponent<BlockMoveController>().StopMoving();

		// Force enemy to be directly opposite player
		var victim = player == attacker ? enemy : player;
		var attackerDirection = attacker.GetComponent<GridTransform>().Direction;
		var victimDirection = victim.GetComponent<GridTransform>().Direction;

		// Work out which direction the attack is coming from
		var victimFacing = (GridDirection)(((int)attackerDirection + 2) % 4);
		victim.GetComponent<BlockMoveController>().ForceDirection(victimFacing);

		// 0 - frontal, 1 - flank, 2 - backstab
		int flankCase = 0;
		// If both face the same way, the attacker is behind the victim.
		if (victimDirection == attackerDirection) {
			flankCase = 2;
		} else {
			var confrontDir = (int)victimDirection;
			var attackDir = (int)attackerDirection;
			// The directions must neighbour each other: they differ by 1, or by 3 for the pair 0
			// and 3.
			var flanked = (Mathf.Max(confrontDir, attackDir) - Mathf.Min(confrontDir, attackDir)) % 2 == 1;

			if (flanked) {
				flankCase = 1;
			}

		}

		// Add some extra speed or delay depending on surprise
		int flankModifier = 50;

		if (attacker == player) {
			flankModifier = 25;
		}

		// The delay grows with the square of the case. With the enemy attacking, a flank gives
		// 1*1*50 = 50 and a backstab gives 2*2*50 = 200. With the player attacking, these are 25
		// and 100.
		int flankDelay = (flankCase * flankCase) * flankModifier;
		// Only the side that was surprised is delayed. When the enemy attacks, the player party
		// waits.
		int extraAttackDelay = attacker == enemy ? flankDelay : 0;
		int extraDefendDelay = attacker == player ? flankDelay : 0;

		if (flankDelay > 0) {
			Debug.Log("Flanking: Attacker " + attackerDirection + ", Defender " + victimDirection +
				" : " + victim + " is delayed " + flankDelay);
		}

		// Add messages about the delay
		if (extraAttackDelay > 0) {
			if (flankCase == 1) {
				MessageLog.AddMessage("Flanked!");
			} else {
				MessageLog.AddMessage("Ambushed!");
			}
		} else if (extraDefendDelay > 0) {
			if (flankCase == 1) {
				MessageLog.AddMessage("Enemy Flanked!");
			} else {
				MessageLog.AddMessage("Surpise Attack!");
			}

		}

		// Add a list of commands based on active players
		foreach (var p in PlayerParty.LivingMembers) {
			// Positions come from the slot in the full member list, not from the index among the
			// living, so a dead slot still counts. Even slots go right and odd slots go left, and
			// slots 4 and above form the rear row. For example, slot 5 is rear left.
			var idx = PlayerParty.Members.IndexOf(p);

			// Store row and column
			p.BattlePosition = idx % 2 == 0 ? BattlePosition.Right : BattlePosition.Left;
			p.BattleRow = idx >= 4 ? BattleRow.Rear : BattleRow.Front;

			AddCreatureToBattle(p, true, extraAttackDelay);
		}

		// Add a list of commands based on enemies
		foreach (var p in EnemyParty.LivingMembers) {
			AddCreatureToBattle(p, false, extraDefendDelay);
		}
	}

	/// <summary>
	/// Adds the creature to battle as if they start an empty queue.
	/// </summary>
	/// <param name="c">Creature to add to battle</param>
	/// <param name="userCreature">Does this creature require user input?</param>
	/// <param name="delay">Add a delay at beginning</param>
	public void AddCreatureToBattle(Creature c, bool userCreature, int delay) {

		// Pre-reset the glow timer so all characters sync
		c.Active = false;

		// Add attack command
		AddEvent(new BattleEventCommand(c, userCreature), c.GetAttackTime() + delay);
	}

	/// <summary>
	/// 	Ends the battle.
	/// </summary>
	/// <param name="winner">Winner of the battle</param>
	private void EndBattle(GameObject winner, GameObject loser) {

		// Restore the camera
		var cameraObject = GameObject.FindWithTag("MainCamera");
		var camera = cameraObject.GetComponent<BlockCameraController>();
		camera.Offset = m_savedCameraOffset;

		// Kill hourglass animations and remove timers on all creatures
		foreach (var c in PlayerParty.ActiveMembers) {
			// Only the activity flag is cleared for the player party. Their effects outlast the
			// battle.
			c.Active = false;

			// Don't remove player effects on end battle
		}

		foreach (var c in EnemyParty.ActiveMembers) {
			c.Active = false;
			// Enemy effects are cleared so that nothing carries over from this battle.
			c.Effects.Clear();
		}

		// Back in turn manager
		m_turnManager.BattleOver(winner, loser);
	}

	/// <summary>
	/// 	Enqueues a new command
	/// </summary>
	/// <param name="e">Event to execute after a delay</param>
	/// <param name="relativeTime">Delay until command</param>
	public void AddEvent(BattleEvent e, int relativeTime) {
		// Times are absolute battle times. A negative relative time, as used for skills, schedules
		// the event before anything still pending at the current time.
		e.Time = m_battleTime + relativeTime;
		m_eventQueue.Enqueue(e, e.Time);
	}

	/// <summary>
	/// This is a state machine which does different things at different stages.
	/// </summary>
	public void UpdateBattlePhase() {
		switch (m_phase) {
		case BattlePhases.NextEvent:
			// Get next command, but optionally update it's timer first
			// This is done so multiple commands can be enqueued at any
			// given time.

			var nextEvent = m_eventQueue.Peek();

			if (nextEvent is BattleEventCommand) {
				var bc = (BattleEventCommand)nextEvent;
				if (!bc.Updated) {
					nextEvent.Owner.UpdateTurn(this);

					// Hack to avoid resetting timer for creature multiple times
					bc.Updated = true;
				}
			}

			// Get next command
			m_currentEvent = m_eventQueue.Dequeue();

			// Sanity check
			if (m_currentEvent == null) {
			    // The method only logs here. An empty queue still fails on the next line when Time
			    // is read from a null event.
			    Debug.LogError("No action in queue");
			}

			if (ShowQueue) {
				ShowCommandQueue();
			}

			// Update battle time and phase
			m_battleTime = m_currentEvent.Time;

			if (m_currentEvent is BattleEventCommand) {
				m_phase = BattlePhases.ChooseAction;
				m_selectedSkill = null;
				m_selectedTargets = null;

				// Re-arm command as this is an active action, not a delay.
				AddEvent(new BattleEventCommand(m_currentEvent.Owner, m_currentEvent.NeedsUserInput), 
				         m_currentEvent.Owner.GetAttackTime());
			} else {
				m_phase = BattlePhases.ExecuteEvent;
			}
			if (EnableLogging) {
				Debug.Log("Battle " + m_battleTime + ": " + m_phase);
			}
			break;

		case BattlePhases.ExecuteEvent:
			// Run command
			m_currentEvent.Execute(this);
			m_phase = BattlePhases.WaitForCompletion;
			if (EnableLogging) {
				Debug.Log("Battle " + m_battleTime + ": " + m_phase);
			}
			break;

		case BattlePhases.ChooseAction:
			if (m_currentEvent.NeedsUserInput) {
				// Make creature active
				m_currentEvent.Owner.Active = true;

				// Now wait for user to choose
				m_phase = BattlePhases.WaitForUserAction;

			} else {

				// Use the behaviour to pick the target
				var aic = m_currentEvent.Owner.Object.GetComponent<MonsterController>();
				var enemyTargets = EnemyParty.ActiveMembers.ToList();
				var playerTargets = PlayerParty.ActiveMembers.ToList();
				var selectedBehaviour = aic.ChooseBehaviour(enemyTargets, playerTargets);

				// With no behaviour, the creature falls back to its plain attack and the default
				// targeting rules.
				if (null == selectedBehaviour) {
					Debug.LogError ("No behaviour selected");
					m_selectedSkill = m_currentEvent.Owner.AttackSkill;
					m_phase = BattlePhases.ChooseTarget;
				} else {
					m_selectedSkill = selectedBehaviour.Skill ?? m_currentEvent.Owner.AttackSkill;
					m_selectedTargets = selectedBehaviour.SelectTarget(m_currentEvent.Owner, enemyTargets, playerTargets);
					m_phase = BattlePhases.EnqueueAction;
				}

				// Animate the attack
				var ba = m_currentEvent.Owner.Object.GetComponent<SpriteAnimator>();
				if (null != ba) {
					ba.PlayAnimation("attack", false);
				}

				// Animate response
				switch (m_selectedSkill.Response) {
				case SkillResponse.Jump:
					m_currentEvent.Owner.Object.GetComponent<MonsterController>().Jump();
					break;
				case SkillResponse.Flash:
					m_currentEvent.Owner.Object.GetComponent<MonsterController>().Flash(0.4f, 0.2f);
					break;
				}

			}
			if (EnableLogging) {
				Debug.Log("Battle " + m_battleTime + ": " + m_phase);
			}
			break;
		case BattlePhases.ChooseTarget:
			// This check only logs. The code below still dereferences m_selectedSkill.
			if (null == m_selectedSkill) {
				Debug.LogError("Choose target with no valid skill");
			}
			if (m_currentEvent.NeedsUserInput) {

				// Player targetting mode
				if (m_selectedSkill.Targeting == SkillTargetingMode.Self) {
					m_selectedTargets = new List<Creature>();
					m_selectedTargets.Add(m_currentEvent.Owner);
					m_phase = BattlePhases.EnqueueAction;
				} else if (m_selectedSkill.Targeting == SkillTargetingMode.Enemy) {

					// Tweak selection based on row/column
					var defaultTarget = SelectDefaultTarget(m_currentEvent.Owner);
					m_selectedTargets = new List<Creature>();
					m_selectedTargets.Add(defaultTarget);
					m_phase = BattlePhases.EnqueueAction;

				} else if (m_selectedSkill.Targeting == SkillTargetingMode.Friend) {
					m_userTargetSelected = false;
					m_phase = BattlePhases.WaitForUserTarget;

					// Add message log entry
					MessageLog.SetStatus(m_selectedSkill.Name + ": Choose Target");

					// Switch player object into targeting mode
					Player.GetComponent<PlayerHud>().Mode = PlayerHudMode.Target;
					// These handlers are added here and must be removed on both exit paths, in
					// WaitForUserTarget and in PlayerTargetCancel. Otherwise they pile up on each
					// targeting.
					Player.GetComponent<PlayerHud>().OnPlayerSelected += PlayerTargetHandler;
					Player.GetComponent<PlayerHud>().CanPlayerSelect += PlayerTargetSelector;
					Player.GetComponent<PlayerHud>().OnSelectionCancel += PlayerTargetCancel;
				} else if (m_selectedSkill.Targeting == SkillTargetingMode.All) {
					m_selectedTargets = new List<Creature>(EnemyParty.LivingMembers);
					m_selectedTargets.AddRange(PlayerParty.LivingMembers);
					m_phase = BattlePhases.EnqueueAction;
				} else if ((m_selectedSkill.Targeting & SkillTargetingMode.Random) != SkillTargetingMode.Self) {
					// Determine if this is targetted at friends or enemies
					var target = ((m_selectedSkill.Targeting & SkillTargetingMode.Friend) != SkillTargetingMode.Self 
					              ? PlayerParty : EnemyParty);
					m_selectedTargets = new List<Creature>();
					// This needs at least one living member in the chosen party.
					m_selectedTargets.Add(RandomEx.FromArray(target.LivingMembers));

					m_phase = BattlePhases.EnqueueAction;
				} else if ((m_selectedSkill.Targeting & SkillTargetingMode.All) != SkillTargetingMode.Self) {
					// Determine if this is targetted at friends or enemies
					var target = ((m_selectedSkill.Targeting & SkillTargetingMode.Friend) != SkillTargetingMode.Self 
					              ? PlayerParty : EnemyParty);
					m_selectedTargets = new List<Creature>(target.LivingMembers);

					m_phase = BattlePhases.EnqueueAction;
				} else {
					Debug.LogError("Unsupported targeting mode " + m_selectedSkill.Targeting);
				}
			} else {
				// AI targetting mode, choose the default target
				var defaultTarget = SelectDefaultTarget(m_currentEvent.Owner);
				m_selectedTargets = new List<Creature>();
				m_selectedTargets.Add(defaultTarget);
				m_phase = BattlePhases.EnqueueAction;

			}
			if (EnableLogging) {
				Debug.Log("Battle " + m_battleTime + ": " + m_phase);
			}
			break;

		case BattlePhases.WaitForTimer:
			m_waitTimer -= Time.deltaTime;
			if (m_waitTimer <= 0.0f) {
				m_phase = BattlePhases.ExecuteEvent;
				if (EnableLogging) {
					Debug.Log("Battle " + m_battleTime + ": " + m_phase);
				}
			}
			break;
		case BattlePhases.WaitForUserAction:
			if (m_userActionSelected) {

				// Clear selection mode
				SelectionMode = ActionSelectMode.None;

				// Remove glow from the player's creature
				m_currentEvent.Owner.Active = false;

				// Reset flag ready for next time
				m_userActionSelected = false;
				
				// Either select a target or go straight to queue
				if (null == m_selectedSkill) {
					// A pass, meaning no skill was chosen, skips queueing. The already re-armed
					// command becomes the next turn.
					m_phase = BattlePhases.EndAction;
				} else {
					m_phase = BattlePhases.ChooseTarget;				
				}

				if (EnableLogging) {
					Debug.Log("Battle " + m_battleTime + ": " + m_phase);
				}
			}
			break;
		case BattlePhases.WaitForUserTarget:
			if (m_userTargetSelected) {

				// Clear status message
				Player.GetComponent<PlayerHud>().Mode = PlayerHudMode.Default;
				Player.GetComponent<PlayerHud>().OnPlayerSelected -= PlayerTargetHandler;
				Player.GetComponent<PlayerHud>().CanPlayerSelect -= PlayerTargetSelector;
				Player.GetComponent<PlayerHud>().OnSelectionCancel -= PlayerTargetCancel;
				MessageLog.ClearStatus();

				// Reset user action
				m_userActionSelected = false;

				// Remove glow from player hourglass
                m_currentEvent.Owner.Active = false;

				// Reset battle state
				m_phase = BattlePhases.EnqueueAction;

				if (EnableLogging) {
					Debug.Log("Battle " + m_battleTime + ": " + m_phase);
				}
			}
			break;

		case BattlePhases.EnqueueAction:
			// Pre-execute action to avoid timimg problems
			m_selectedSkill.PreExecute(this, m_currentEvent.Owner.Level, m_currentEvent.Owner, m_selectedTargets);

			// Add execution of skill
			AddEvent(new BattleEventSkill(m_currentEvent.Owner, m_selectedTargets, m_selectedSkill), -1);

			// Clear skill for next iteration
			m_selectedTargets = null;
			m_selectedSkill = null;
			m_phase = BattlePhases.EndTurn;
			if (EnableLogging) {
				Debug.Log("Battle " + m_battleTime + ": " + m_phase);
			}

			break;

		case BattlePhases.WaitForCompletion:
			if (m_actions.Count > 0) {
				// Backing the index up by one after RemoveAt keeps the element that slid into slot
				// i from being skipped.
				for (int i = 0; i < m_actions.Count; i++) {
					if (m_actions[i].GetComponent<BattleAction>().IsDone()) {
						Destroy(m_actions[i]);
						m_actions.RemoveAt(i);
						i--;
					}
				}
			}
			else {
				m_currentEvent = null;
				m_phase = BattlePhases.EndAction;
				if (EnableLogging) {
					Debug.Log("Battle " + m_battleTime + ": " + m_phase);
				}
			}
			break;

		case BattlePhases.EndAction:
			// Remove all pending actions for characters who are no longer alive
			m_eventQueue.RemoveAll(cmd => cmd.Owner.Status != CreatureStatus.Alive);
			
			// Check to see if we have a dead monster
			bool killed = false;
			foreach (var c in EnemyParty.Members) {
				if (c.Status != CreatureStatus.Alive) {
					if (EnableLogging) {
						Debug.Log(c.Object + " Killed");
					}
					// Trigger death animation
					c.Object.GetComponent<MonsterController>().Kill(0.5f);
					killed = true;
				}
			}

			// If we killed a character, try to promote rear row to the front
			if (killed) {
				// These are lazy queries. frontLivingMembers is re-read on each pass, so a member
				// promoted here counts as front for later rear members.
				var rearLivingMembers = EnemyParty.Members.Where(c => c.Status == CreatureStatus.Alive && c.BattleRow == BattleRow.Rear);
				var frontLivingMembers = EnemyParty.Members.Where(c => c.Status == CreatureStatus.Alive && c.BattleRow == BattleRow.Front);
				
				foreach (var member in rearLivingMembers) {
					
					// Check to see what members of front row are in this column
					var inColumn = frontLivingMembers.Where(c => (c.BattlePosition & member.BattlePosition) != BattlePosition.None);
					
					if (inColumn.Count() == 0) {
						member.BattleRow = BattleRow.Front;
						
					}
					
				}
			}

			m_phase = BattlePhases.EndTurn;
			if (EnableLogging) {
				Debug.Log("Battle " + m_battleTime + ": " + m_phase);
			}
			break;

		case BattlePhases.EndTurn:
			// Wait for all the monsters to be done
			bool done = true;
			foreach (var c in EnemyParty.Members) {

				var behaviour = c.Object.GetComponent<MonsterController>();
				// The turn does not end until every enemy controller reports done, including dying
				// ones, so death animations finish first.
				bool creatureDone = behaviour.IsDone();
				if (!creatureDone && EnableLogging) {
					Debug.Log(c.Object + " Not Done, Wait");
				}
				done = done && creatureDone;
			}
			
			if (done) {

				// Check for end of battle
				if (IsBattleFinished ()) {
					if (PlayerParty.NumLivingMembers > 0) {
						// A finished battle is won by whichever party still has a living member.
						EndBattle(Player, Enemy);
					} else {
						EndBattle(Enemy, Player);
					}
				}

				// The phase still returns to NextEvent after EndBattle. The battle only stops if
				// the turn manager stops updating this component.
				m_phase = BattlePhases.NextEvent;

				// This manager allows battle to continue
				if (EnableLogging) {
					Debug.Log("Battle " + m_battleTime + ": " + m_phase);
				}
			}
			break;
		}

	}

	private bool IsBattleFinished() {
		return !PlayerParty.IsAlive || !EnemyParty.IsAlive;
	}

	private bool PlayerTargetSelector(Creature target) {

		if (null != m_selectedSkill) {
			return m_selectedSkill.CanTarget(target);
		}

		return false;
	}

	/// <summary>
	/// A cancel drops the chosen skill and goes back to choosing an action for the same creature.
	/// Its re-armed command stays in the queue.
	/// </summary>
	private void PlayerTargetCancel() {
		// Clear status message
		Player.GetComponent<PlayerHud>().Mode = PlayerHudMode.Default;
		Player.GetComponent<PlayerHud>().OnPlayerSelected -= PlayerTargetHandler;
		Player.GetComponent<PlayerHud>().CanPlayerSelect -= PlayerTargetSelector;
		Player.GetComponent<PlayerHud>().OnSelectionCancel -= PlayerTargetCancel;
		MessageLog.ClearStatus();

		// A cancelled item goes back into the inventory
		if (m_selectedSkill is UseItemSkill)
			Game.Inventory.Add(((UseItemSkill)m_selectedSkill).Item);

		// Choose action again
		m_selectedSkill = null;
		m_selectedTargets = null;
		m_phase = BattlePhases.ChooseAction;
	}

	private void PlayerTargetHandler(Creature selected) {
		if (null == m_selectedTargets) {
			m_selectedTargets = new List<Creature>();
		}
		m_selectedTargets.Add(selected);

		// If targeting everyone, skip extra selection
		if ((m_selectedSkill.Targeting & SkillTargetingMode.All) == SkillTargetingMode.Self) {
			m_userTargetSelected = true;
		}
	}

	/// <summary>
	/// 	Delay a command on the event queue
	/// </summary>
	/// <param name="creature">Creature.</param>
	/// <param name="delay">Delay.</param>
	public void DelayCommand(Creature creature, int delay) {
		// Work out which commands match current creature
		var commands = m_eventQueue.Where(e => (e is BattleEventCommand && e.Owner == creature)).ToList();

		// Remove these commands
		m_eventQueue.RemoveAll(e => commands.Contains(e));

		// Add them back to the queue in new locations
		foreach (var c in commands) {
			c.Time += delay;
			m_eventQueue.Enqueue(c, c.Time);
		}
	}
	
	/// <summary>
	/// Show enemy stats and the action buttons
	/// </summary>
	void OnGUI() {
		if (DisplayStats) {
			// Display enemy stats for now
			float y = 0;
			foreach (var c in EnemyParty.ActiveMembers) {
				GameUI.Label(new Rect(
					GameUI.BattleProfileWidth * GameUI.Scale + 4, 
					y, 240 * GameUI.Scale, 32), 
				             string.Format(c.ClassName + "(" + c.Level + ") : HP {0}/{1} MP {5}/{6} A {2}/D {3}/E {4}", 
				             c.Stats.HP, c.Stats.MaxHP, c.Stats.Attack, c.Stats.Defense, c.Stats.Dodge, c.Stats.MP, c.Stats.MaxMP));
			
				y += 11;
			}
		}
		
		GameUI.Setup();
		
		// Draw next button, present if we need something from user
		float ButtonSize = 40f;
		float Spacing = 2.0f;
		
		float IconSize = ButtonSize - Spacing * 2.0f;
		// The buttons sit on the bottom row of the virtual screen, centred horizontally.
		float RowY = GameUI.ScreenHeight - ButtonSize + Spacing;
		
		// The ones below only appear when asking for user input
		string[] Options = new string[] { "Attack", "Skill", "Item", "Pass" };
		GameUI.IconTypes[] Icons = new GameUI.IconTypes[] {
			GameUI.IconTypes.Attack, GameUI.IconTypes.Skill, GameUI.IconTypes.Item, GameUI.IconTypes.Hourglass };
		
		float TotalButton = (Spacing + IconSize) * Options.Length;
		float StartX = (GameUI.ScreenWidth - TotalButton) / 2f;
		
		// Phases where user needs to take action
		if (BattlePhases.WaitForUserAction == m_phase) {
			float CurX = StartX;
			
			for (int i = 0; i < Options.Length; i++) {
				
				string Action = Options[i];
				
				if (GameUI.ButtonSilent(CurX, RowY, Icons[i])) {
					
					if ("Skill" == Action) {
						// Toggle skill menu
						if (SelectionMode != ActionSelectMode.Skills) {
							SelectionMode = ActionSelectMode.Skills;
							var skillList = GameObject.Instantiate(BattleSkillMenu) as BattleSkillUI;

							// Show available skills
							skillList.Executor = m_currentEvent.Owner;
							skillList.SkillMode = SkillType.Combat;

							m_activeMenu = skillList.gameObject;
							// The menu only records the choice. WaitForUserAction picks it up on
							// the next Update and closes the menu through SelectionMode.
							skillList.OnUsed += (skill) => {
								m_selectedSkill = skill;
								m_userActionSelected = true;
							};

							skillList.OnCancel += () => {
								SelectionMode = ActionSelectMode.None;
							};
						} else {
							SelectionMode = ActionSelectMode.None;
						}
					} else if ("Pass" == Action) {
						// Do nothing with no skill selected
						m_userActionSelected = true;
						m_selectedSkill = null;
					} else if ("Item" == Action) {

						// Toggle item menu
						if (SelectionMode != ActionSelectMode.Items) {
							SelectionMode = ActionSelectMode.Items;
							var itemList = GameObject.Instantiate(BattleItemMenu) as BattleItemUI;

							// Show player's items
							itemList.Executor = m_currentEvent.Owner;
							itemList.ItemFilter = SkillType.Combat;
							m_activeMenu = itemList.gameObject;
							itemList.OnUsed += (item) => {

								// Reduce item count
								Game.Inventory.Remove(item);

								// Create a one-off skill that uses this item as a skill
								var skill = ScriptableObject.CreateInstance<UseItemSkill>();
								skill.Item = (UsableItem)item;

								m_selectedSkill = skill;
								m_userActionSelected = true;
							};

							itemList.OnCancel += () => {
								SelectionMode = ActionSelectMode.None;
							};
						} else {
							SelectionMode = ActionSelectMode.None;
						}
					} else {
						// Attack
						m_selectedSkill = m_currentEvent.Owner.AttackSkill;
						m_userActionSelected = true;
					}
					
				}
				
				CurX += IconSize + Spacing;
			}
			
		} else if (BattlePhases.WaitForUserTarget == m_phase) {
		}

	}

	/// <summary>
	/// Selects the default target based on another creature's attack position
	/// </summary>
	/// <returns>The default target.</returns>
	/// <param name="actor">Creature to select target for.</param>
	public Creature SelectDefaultTarget(Creature actor) {
		// Creatures outside the player party attack the player party, and the reverse.
		var targetParty = actor.Party == PlayerParty ? EnemyParty : PlayerParty;
		return SelectDefaultTarget(actor, targetParty.Members);
	}

	/// <summary>
	/// Selects the default target based on another creature's attack position
	/// </summary>
	/// <returns>The default target.</returns>
	/// <param name="actor">Creature to select for.</param>
	/// <param name="targetParty">Target party.</param>
	public static Creature SelectDefaultTarget(Creature actor, IEnumerable<Creature> targetParty) {
		
		Creature selectedTarget = null;

		// Try to match the column and the row
		var alignedTargets = targetParty.Where (c => (c != null &&
			c.Status == CreatureStatus.Alive &&
			c.BattlePosition == actor.BattlePosition &&
	        c.BattleRow == BattleRow.Front)).ToArray();

		// Try to match both columns and the row
		if (alignedTargets.Length == 0) {
			alignedTargets = targetParty.Where (c => (c != null &&
				c.Status == CreatureStatus.Alive &&
				c.BattlePosition == (actor.BattlePosition | BattlePosition.Center) &&
		        c.BattleRow == BattleRow.Front)).ToArray();
		}

		// Try to match the center and the row
		if (alignedTargets.Length == 0) {
			alignedTargets = targetParty.Where (c => (c != null &&
				c.Status == CreatureStatus.Alive &&
				c.BattlePosition == BattlePosition.Center &&
		        c.BattleRow == BattleRow.Front)).ToArray();
		}

		// Try to match the row at all
		if (alignedTargets.Length == 0) {
			alignedTargets = targetParty.Where (c => (c != null &&
				c.Status == CreatureStatus.Alive &&
                c.BattleRow == BattleRow.Front)).ToArray();
		}

		// Try to match anyone
		if (alignedTargets.Length == 0) {
			alignedTargets = targetParty.Where (c => (c != null &&
				c.Status == CreatureStatus.Alive)).ToArray();
		}
		
		if (alignedTargets.Length > 0) {
			selectedTarget = alignedTargets[UnityEngine.Random.Range(0, alignedTargets.Length)];
		}

		if (null == selectedTarget) {
			Debug.LogError("No target available for " + actor);
		}

		return selectedTarget;
	}

	/// <summary>
	/// Adds a battle action to the battle screen.
	/// </summary>
	/// <param name="action">animation to play.</param>
	public void AddAction(GameObject action) {
		// Every object added here must have a BattleAction component. WaitForCompletion reads that
		// component and destroys the object once it is done.
		m_actions.Add(action);
	}
	
	[ContextMenu("Show Command Queue")]
	public void ShowCommandQueue() {
		Debug.Log(string.Format("Battle: {0}", m_battleTime));
		if (m_currentEvent != null) {
			Debug.Log(string.Format("\tCurrent: {0}: {1}", m_currentEvent.Time, m_currentEvent.ToString()));
		}

		// Print all stuff in the queue
		foreach (var battleEvent in m_eventQueue) {
			Debug.Log (string.Format ("\t{0}: {1}", battleEvent.Time, battleEvent.ToString ()));

		}
	}
}
