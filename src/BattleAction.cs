using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The effect shown for an action in battle; the battle waits until it has played for Duration
/// seconds.
/// </summary>
public class BattleAction : MonoBehaviour
{
    public BattleActionTarget ActionTarget;
    public float Duration = 0.5f;

    public BattleManager Manager { get; set; }

    private float m_startTime;

    public void Initialize(Creature executor, List<Creature> targets)
    {
        m_startTime = Time.time;
    }

    public bool IsDone()
    {
        return Time.time - m_startTime >= Duration;
    }
}
