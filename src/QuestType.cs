using System;
/// <summary>
/// Kind of route a quest requires
/// </summary>
[Serializable]
public enum QuestType
{
    /// <summary>
    /// Declaration order sets the serialized value, so new entries go at the end.
    /// </summary>
    Go,
    GoAndReturn,
    Return
}
