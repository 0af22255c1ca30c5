/*
 * Base class for skill assets, which are ScriptableObjects loaded from the "Skills" resources
 * folder and cached. It defines usability and targeting checks, and PreExecute, which deducts
 * MpCost separately from Execute, a no-op here for subclasses to override. SpawnAction creates a
 * visual BattleAction at a position that depends on the action's target type and on which party is
 * hit. SelectTargets turns a targeting mode into a concrete creature list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class Skill : ScriptableObject {
	private static Skill[] s_skills = null;
	
	public string Description;
	public bool IsLearnable;
	public int MpCost;
	public SkillTargetingMode Targeting;
	public bool Silent;
	public int Level = -1;
	public SkillType Type = SkillType.CombatAndAdventure;
	public SkillResponse Response = SkillResponse.Flash;
	
	public virtual string Name {
		get {
			// The display name is the asset's object name.
			return name;
		}
	}

	public virtual bool CanExecute(Creature executor) {
		// With no executor, there is no MP check and the skill is always usable.
		if( executor == null ) {
			return true;
		}
		return executor.Stats.MP >= MpCost;
	}
	
	public virtual bool CanTarget(Creature target) {
		return target.Status == CreatureStatus.Alive;
	}
	
	public virtual void PreExecute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets) 
	{
		if( null != executor ) {
			executor.Stats.MP -= MpCost;
		}
	}
	
	public virtual void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets) {
	}
	
	/// <summary>
	/// The skills are loaded on the first call and the same array is returned afterwards.
	/// </summary>
	public static Skill[] GetSkills() {
		if( null == s_skills )
		{
			// From the Resources folder get all Skills
			s_skills = Array.ConvertAll( Resources.LoadAll( "Skills", typeof(Skill) ), o => (Skill)o );
		}
		return s_skills;
	}

	protected void SpawnAction(BattleManager manager, Creature executor, Transform effect, Creature target) {

		// Actions are battle-only. Outside battle, only a warning is logged.
		if( manager == null ) {
			Debug.LogWarning("Action " + effect.gameObject.name + " used outside battle");
			return;
		}

		BattleActionTarget actionTarget = effect.GetComponent<BattleAction>().ActionTarget;
		// TargetOnly and TargetGroundOnly actions are not spawned when the target is in the
		// player's party.
		if( actionTarget == BattleActionTarget.TargetOnly || actionTarget == BattleActionTarget.TargetGroundOnly ) {
			if( target.Party == manager.PlayerParty ) {
				return;
			}
		}

		Vector3 position;
		Quaternion rotation = manager.Player.transform.rotation;
		// Screen actions and actions on player-party targets are placed at an absolute world
		// position. Actions on monster targets are offset from the prefab's own position.
		bool worldSpace = (actionTarget == BattleActionTarget.Screen || target.Party == manager.PlayerParty);
		bool spawn = true;
		if (actionTarget == BattleActionTarget.Screen) {
			// The player party is in front
			position = manager.Player.transform.position + manager.Player.transform.forward * 0.3f;
			position.y = Camera.main.transform.position.y;
		} else if ( target.Party == manager.PlayerParty ) {
			position = manager.Player.transform.position + manager.Player.transform.forward * 0.3f;
			position.y = Camera.main.transform.position.y;
		} else {
			// The monster party is behind
			position = target.Object.transform.GetChild(0).position;
			if( (actionTarget != BattleActionTarget.TargetGround )  && (actionTarget != BattleActionTarget.TargetGroundOnly ) ) {
				position -= manager.Player.transform.forward * 0.1f;
			}
		}
			
		if( spawn ) {
			Transform action = Instantiate( effect ) as Transform;
			// Ground actions are dropped to y = 0 after the position is chosen.
			if( actionTarget == BattleActionTarget.TargetGround || actionTarget == BattleActionTarget.TargetGroundOnly ) {
				position.y = 0;
			}
			
			if( worldSpace ) {
				action.position = position;
			} else {
				action.position += position;
			}
			action.rotation = rotation;

			BattleAction battleAction = action.gameObject.GetComponent<BattleAction>();
			if( battleAction == null ) {
				Debug.LogError("Battle: Invalid Action " + this.ToString());
			} else {
				battleAction.Manager = manager;
				// Each spawned action is initialized with the single target it was spawned for.
				List<Creature> targets = new List<Creature>(new Creature[] { target });
				battleAction.Initialize(executor, targets);
				manager.AddAction( battleAction.gameObject );
			}
		}
	}
	
	/// <summary>
	/// Targeting modes are flags tested with bitwise AND. With All, Enemy picks creatures from
	/// other parties and otherwise the executor's own party. Random picks a single creature the
	/// same way, from living party members in the friendly case. Any other mode falls back to the
	/// manager's default target.
	/// </summary>
	protected List<Creature> SelectTargets( BattleManager manager, Creature executor, SkillTargetingMode targeting, List<Creature> allTargets ) {
		List<Creature> targets = new List<Creature>();

		// Self and Friend both mean the executor alone.
		if( targeting == SkillTargetingMode.Self || targeting == SkillTargetingMode.Friend ) {
			targets.Add(executor);
		} else if( (targeting & SkillTargetingMode.All) == SkillTargetingMode.All ) {
			foreach (Creature cc in allTargets) {
				if( (targeting & SkillTargetingMode.Enemy) == SkillTargetingMode.Enemy ) {
					if( executor.Party != cc.Party ) {
						targets.Add(cc);
					}
				} else {
					if( executor.Party == cc.Party ) {
						targets.Add(cc);
					}
				}
			}
		} else if( (targeting & SkillTargetingMode.Random) == SkillTargetingMode.Random ) {
			if( (targeting & SkillTargetingMode.Enemy) == SkillTargetingMode.Enemy ) {
				IEnumerable<Creature> list = allTargets.Where(c => { return c.Party != executor.Party; });
				targets.Add( RandomEx.FromArray( list ) );
			} else {
				targets.Add( RandomEx.FromArray( executor.Party.LivingMembers ) );
			}
		} else {
			targets.Add( manager.SelectDefaultTarget(executor) );
		}
		return targets;
	}
}
