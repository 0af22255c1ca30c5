using System;

/// <summary>
/// What a hero's portrait is made from.
/// </summary>
[Serializable]
public class PortraitSettings
{
    public string Race;
    public string Portrait;
    public string ClassName;
}
