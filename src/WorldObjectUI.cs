using System;
using UnityEngine;

/// <summary>
/// The dialog of a world object: its name, its description and the options to choose from. The
/// chosen option goes to OnDone ("Ok" when there are no options), then the dialog removes itself.
/// </summary>
public class WorldObjectUI : MonoBehaviour
{
    public WorldObject WorldObject;
    public Action<string> OnDone;
    public string[] Options;
    public GameUI.IconTypes[] Icons;
    public bool[] OptionsEnabled;
    public Rect DialogRect = new Rect(70, 30, 180, 180);

    void OnGUI()
    {
        GameUI.Setup();
        string choice = null;
        if (Options == null)
        {
            choice = GameUI.ShowDialog(DialogRect, WorldObject.Name, WorldObject.Description, new string[0]);
        }
        else
        {
            GameUI.ShowDialog(DialogRect, WorldObject.Name, WorldObject.Description, new string[] { string.Empty });
            float x = DialogRect.xMax - GameUI.ButtonWidth - GameUI.ButtonSpacing;
            float y = DialogRect.yMax - GameUI.ButtonHeight - GameUI.ButtonSpacing;
            for (int i = Options.Length - 1; i >= 0; --i, x -= GameUI.ButtonWidth + GameUI.ButtonSpacing)
            {
                bool enabled = OptionsEnabled == null || OptionsEnabled[i];
                bool icon = Icons != null && Icons[i] != GameUI.IconTypes.Invalid;
                if (icon ? GameUI.Button(x, y, Icons[i], enabled) : GameUI.Button(x, y, Options[i], enabled))
                {
                    choice = Options[i];
                }
            }
        }
        if (choice != null)
        {
            if (OnDone != null)
            {
                OnDone(choice);
            }
            Destroy(gameObject);
        }
    }
}
