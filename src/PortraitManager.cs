using UnityEngine;

/// <summary>
/// Makes the portrait settings of new heroes.
/// </summary>
public class PortraitManager : MonoBehaviour
{
    public PortraitSettings CreateSettings(string race, string portrait, string className)
    {
        return new PortraitSettings { Race = race, Portrait = portrait, ClassName = className };
    }
}
