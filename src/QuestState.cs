/*
 * Quest progress states, from Idle through having a mission or quest to Completed.
 */
using UnityEngine;

public enum QuestState
{
    Idle,
    HasMission,
    HasQuest,
    Completed,
}
