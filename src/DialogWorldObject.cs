using UnityEngine;

/// <summary>
/// A message on the world map, shown as a world object with no place: Name is its title.
/// Interact is true once it has been dismissed.
/// </summary>
public class DialogWorldObject : WorldObject
{
    public string DialogText;

    private bool m_dismissed;

    public override string Description
    {
        get { return DialogText; }
    }

    public override bool Interact()
    {
        if (!m_dismissed)
        {
            GameUI.Setup();
            m_dismissed = GameUI.ShowDialog(Name, DialogText, new string[0]) != null;
        }
        return m_dismissed;
    }
}
