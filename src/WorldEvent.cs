/*
 * Map events carry a fixed type and a state that moves from New to Handled to Resolved; subclasses
 * hook into the turn through NextTurn. Notification events also register a view point, with an
 * optional message, on the WorldUI when built.
 */
using UnityEngine;
using System;

public class WorldEvent : WorldEntity
{
    public readonly WorldEventType Type;
    public WorldEventState State;

    protected WorldEvent()
    {
    }

    protected WorldEvent(Point position, WorldEventType type)
        : base(position)
    {
        Type = type;
        State = WorldEventState.New;
    }

    public virtual void NextTurn()
    {
    }
    
    public virtual bool Handle()
    {
        State = WorldEventState.Handled;
        return true;
    }

    /// <summary>
    /// Leaves Game.World.Events at once instead of waiting for World.NextTurn's sweep of Resolved
    /// events.
    /// </summary>
    public virtual bool Resolve()
    {
        State = WorldEventState.Resolved;
        Game.World.Events.Remove(this);
        return true;
    }

}

public class NotificationWorldEvent : WorldEvent
{

    public NotificationWorldEvent(Point position, WorldEventType type) : base (position, type)
    {
        var wui = GameObject.Find("WorldUI").GetComponent<WorldUI>();
        wui.AddViewPoint(position);
    }

    public NotificationWorldEvent(Point position, WorldEventType type, string msg)
        : base(position, type)
    {
        var wui = GameObject.Find("WorldUI").GetComponent<WorldUI>();
        wui.AddViewPoint(position, msg);
    }
}
