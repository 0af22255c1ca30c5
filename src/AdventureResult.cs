/*
 * Outcomes an adventure can end with: party destroyed, party exited, or completed.
 */
using UnityEngine;

public enum AdventureResult
{
    PartyDestroyed,
    PartyExited,
    Completed
}
