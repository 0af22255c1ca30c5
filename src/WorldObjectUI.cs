using System;
using UnityEngine;

/// <summary>
/// The dialog of a world object: its name, its description and the options to choose from. The
/// chosen option goes to OnDone ("Ok" when there are none), then the dialog removes itself.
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
        string[] options = Options == null || Options.Length == 0 ? new string[] { "Ok" } : Options;
        GUI.Box(DialogRect, string.Empty);
        GameUI.Label(DialogRect.x + DialogRect.width / 2, DialogRect.y, WorldObject.Name, TextAlignment.Center);
        GUI.TextArea(new Rect(DialogRect.x + GameUI.ButtonSpacing, DialogRect.y + 16, DialogRect.width - GameUI.ButtonSpacing * 2,
            DialogRect.height - GameUI.ButtonHeight - GameUI.ButtonSpacing * 2 - 16), WorldObject.Description);

        string choice = null;
        float x = DialogRect.xMax - GameUI.ButtonWidth - GameUI.ButtonSpacing;
        float y = DialogRect.yMax - GameUI.ButtonHeight - GameUI.ButtonSpacing;
        for (int i = options.Length - 1; i >= 0; --i, x -= GameUI.ButtonWidth + GameUI.ButtonSpacing)
        {
            // Options with no entry in OptionsEnabled are enabled; "Ok" shows its icon.
            bool enabled = OptionsEnabled == null || i >= OptionsEnabled.Length || OptionsEnabled[i];
            GameUI.IconTypes icon = Icons != null && i < Icons.Length ? Icons[i] : options[i] == "Ok" ? GameUI.IconTypes.Ok : GameUI.IconTypes.Invalid;
            if (icon != GameUI.IconTypes.Invalid ? GameUI.Button(x, y, icon, enabled) : GameUI.Button(x, y, options[i], enabled))
            {
                choice = options[i];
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
