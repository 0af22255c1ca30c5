/// <summary>
/// Health or magic thresholds, or death, with Always as the zero default.
/// </summary>
public enum BehaviourConditionRequirement
{
    Always = 0,

    HealthFull,
    HealthHalf,
    HealthQuarter,
    HealthLow,

    MagicFull,
    MagicHalf,
    MagicQuarter,
    MagicLow,

    Dead
}
