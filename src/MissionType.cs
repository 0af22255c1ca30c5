/*
 * Mission goals: clear, find an exit, treasure or artifact, or kill a creature.
 */
using UnityEngine;

public enum MissionType
{
    Clear,
    FindExit,
    FindTreasure,
    FindArtifact,
    KillCreature,
}
