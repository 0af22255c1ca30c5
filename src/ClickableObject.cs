/*
 * Base for clickable dungeon objects; Awake caches the TurnManager on the AdventureManager object
 * for subclasses to check mode and pause state.
 */
using UnityEngine;

public class ClickableObject : SerializableDungeonComponent 
{
	protected TurnManager m_turnManager;
	protected void Awake()
	{
		m_turnManager = GameObject.Find("AdventureManager").GetComponent<TurnManager>();
	}
}
