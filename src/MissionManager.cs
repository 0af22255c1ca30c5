/*
 * Tracks the current mission and completes it once: EndTurn completes a Clear mission when the
 * dungeon's Monsters child count is zero, and FoundArtifact completes a FindArtifact mission.
 * Completion grants experience and fame, reports the quest, and decides whether leaving counts as
 * Completed or PartyExited.
 */
using UnityEngine;

[RequireComponent (typeof(TurnManager))]
public class MissionManager : MonoBehaviour 
{
	public MissionType CurrentMission = MissionType.Clear;
	bool m_missionComplete = false;
	TurnManager m_turnManager;
	Dungeon m_dungeon;

	void Awake()
	{
		m_turnManager = GetComponent<TurnManager>();
		m_dungeon = GameObject.Find("Dungeon").GetComponent<Dungeon>();
	}

	void OnEnable()
	{
		// Each enable starts a fresh, uncompleted mission.
		m_missionComplete = false;
	}

	//check end conditions, see if we have won
	void EndTurn()
	{
		switch(CurrentMission)
		{
			case MissionType.Clear:
				if(m_dungeon.Monsters.GetChildCount() == 0)
				{
					CompleteMission();
				}
				break;
			default:
				break;
		}
	}

	void CompleteMission()
	{
		// Guard so rewards are handed out only once per enable, even if several triggers fire.
		if(!m_missionComplete)
		{
			m_missionComplete = true;

			// The reward grows with the square of the level: level 3 gives 900 experience and 3600
			// fame; levels below 1 count as 1, giving 100 and 400.
			int multiplier = Mathf.Max(1, m_dungeon.Level);
			int expReward = 100 * (multiplier * multiplier);

			m_turnManager.ShowRewardSimple("Mission Complete!", null, null, expReward);
			MessageLog.AddMessage("Head to the exit when ready.");

			Game.AddFame(expReward * 4);

			GoogleAnalytics.LogEvent("questComplete", CurrentMission.ToString() + "_" + expReward);

			QuestManager.MissionComplete(m_dungeon.WorldPosition);
			Game.QuestComplete();
		}
	}

	public void ExitDungeon(MonoBehaviour exitPoint)
	{
		m_turnManager.EndAdventure(m_missionComplete ? AdventureResult.Completed : AdventureResult.PartyExited);
	}

	public void FoundArtifact()
	{
		if(CurrentMission == MissionType.FindArtifact)
		{
			CompleteMission();
		}
	}

	public string GetMissionText()
	{
		if(m_missionComplete)
		{
			return "Mission Completed";
		}

		if(CurrentMission == MissionType.FindArtifact)
		{
			return string.Format("Find the artifact", Dungeon.Instance.Monsters.GetChildCount());
		}

		if(CurrentMission == MissionType.Clear)
		{
			return string.Format("{0} Monsters Left", Dungeon.Instance.Monsters.GetChildCount());
		}

		return string.Empty;
	}

	public static string GetMissionGoal(MissionType type)
	{
		switch(type)
		{
			case MissionType.Clear:
				return "Destroy all monsters within.";
			case MissionType.FindArtifact:
				return "Find the artifact.";
			default:
				return string.Empty;
		}
	}
}
