using UnityEngine;

/// <summary>
/// A WorldObjectType that adds the trainer screen as a Transform.
/// </summary>
public class WorldTrainerType : WorldObjectType
{
    public Transform TrainerUI;
}
