using System;
/// <summary>
/// State of an event in the timeline
/// </summary>
public enum WorldEventState
{
    /// <summary>
    /// New is the zero value, so a fresh event starts as New.
    /// </summary>
    New,
    Handled,
    InProgress,
    Resolved
}
/// <summary>
/// Classification of a world event
/// </summary>
public enum WorldEventType
{
    Alert,
    Info,
    Reward
}
/// <summary>
/// Classification of a WorldMission
/// </summary>
[Serializable]
public enum WorldMissionType
{
    /// <summary>
    /// Serialized as an integer, so reordering changes saved mission types.
    /// </summary>
    Trade,
    Defend,
    Gift,
    Join,
	Attack
}
