/*
 * Asset holding the monster classes a DungeonStyle refers to through MonsterSet.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class DungeonMonsterSet : ScriptableObject
{
    public List<MonsterClass> Monsters;
}
