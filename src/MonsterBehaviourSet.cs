using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The behaviours a monster class chooses from in battle.
/// </summary>
public class MonsterBehaviourSet : ScriptableObject
{
    public List<MonsterBehaviour> AllBehaviours;
}
