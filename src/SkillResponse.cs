/// <summary>
/// Responsiveness of a character from casting a skill
/// </summary>
public enum SkillResponse
{
    /// <summary>
    /// None is the zero value and so the default response.
    /// </summary>
    None,
    Flash,
    Jump
}
