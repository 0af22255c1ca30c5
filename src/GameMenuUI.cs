/*
 * Draws an in-game options menu inside MenuRect: a volume slider, an optional row of Load, Save
 * and Bug buttons, and an Ok button that calls OnDone. Start must run before OnGUI, because it
 * builds the Buttons array that drawing indexes and keeps Ok as its last entry. Save and Load call
 * the optional hook first and then save or load the FlowController's current slot. Bug opens a
 * report page in the browser.
 */
using System;
using UnityEngine;

public class GameMenuUI : MonoBehaviour
{
    /// <summary>
    /// Screen-space area; after BeginGroup, every position inside is relative to its top-left
    /// corner.
    /// </summary>
    public Rect MenuRect;
    public bool SaveLoadEnabled;
    /// <summary>
    /// Optional callbacks, each checked for null before it is called.
    /// </summary>
    public Action OnDone;
    public Action OnLoad;
    public Action OnSave;

    void Start()
    {
        // The order matters: OnGUI treats the last entry as Ok, and the loop picks the others by
        // Name.
        Buttons = new[]
        {
            GameUI.CreateButtonInfo("Load",GameUI.IconTypes.Load,KeyCode.None),
            GameUI.CreateButtonInfo("Save",GameUI.IconTypes.Save,KeyCode.None),
            GameUI.CreateButtonInfo("Bug",GameUI.IconTypes.Bug,KeyCode.None),
            GameUI.CreateButtonInfo("Ok",GameUI.IconTypes.Ok,new KeyCode[] { KeyCode.Escape, KeyCode.Return }),
        };
    }

    private ButtonInfo[] Buttons;

    void OnGUI()
    {
        GameUI.Setup();
        GUI.Box(MenuRect, string.Empty);
        GameUI.BeginGroup(MenuRect);

        GameUI.Label(8, 64, "Volume");
        AudioListener.volume = GUI.HorizontalSlider(new Rect(64, 64, MenuRect.width-80, 16), AudioListener.volume, 0, 1);
        // Stores the slider value on every GUI pass, not only when it changes.
        PlayerPrefs.SetFloat("Volume", AudioListener.volume);

        if (SaveLoadEnabled)
        {
            var y = MenuRect.height - (GameUI.ButtonWidth + GameUI.ButtonSpacing) * 2;
            // Centres the row of the first Length-1 buttons; with four buttons, three slots of
            // width plus spacing are taken from the menu width and the rest is halved.
            var x = (MenuRect.width - (GameUI.ButtonWidth + GameUI.ButtonSpacing) * (Buttons.Length - 1)) / 2;

            // The -1 is to avoid the Ok button
            for (int i = 0; i < Buttons.Length - 1; i++)
            {
                if (GameUI.Button(x, y, Buttons[i], GameUI.ButtonOptions.Normal))
                {
                    // These cases must match the names given to CreateButtonInfo in Start.
                    switch (Buttons[i].Name)
                    {
                        case "Save":
                            if (OnSave != null)
                                OnSave();

                            SaveLoadXml.SaveGame(FlowController.Instance.SaveSlot);
                            break;
                        case "Load":
                            if (OnLoad != null)
                                OnLoad();

                            SaveLoadXml.LoadGame(FlowController.Instance.SaveSlot);
                            break;

                        case "Bug":
                            PrepareBugReport();
                            break;
                    }
                }

                x += GameUI.ButtonHeight + GameUI.ButtonSpacing;
            }
        }

        // Ok sits at the bottom-right whether or not SaveLoadEnabled is set; Start gives it the
        // Escape and Return keys.
        if (GameUI.Button(MenuRect.width - GameUI.ButtonWidth - GameUI.ButtonSpacing, MenuRect.height - GameUI.ButtonHeight - GameUI.ButtonSpacing, Buttons[Buttons.Length-1], GameUI.ButtonOptions.Normal))
        {
            if (OnDone != null)
                OnDone();
        }



        GameUI.EndGroup();
    }

    /// <summary>
    /// Builds a query string with the app version and, in Adventure mode, the dungeon style name
    /// and seed, then opens it with Application.OpenURL.
    /// </summary>
    private void PrepareBugReport()
    {
        var path = "http://belberio.com/bugs.html?";
        path += "version=" + GoogleAnalytics.Instance.AppVersion;

        if (Game.CurrentMode == GameMode.Adventure)
        {
            // Find returns null when no object is named Dungeon, so this throws outside a built
            // dungeon.
            var dungeon = GameObject.Find("Dungeon").GetComponent<Dungeon>();
            path += "&dungeonType=" + dungeon.Style.name;
            path += "&dungeonId=" + dungeon.Seed;
        }

        Application.OpenURL(path);
    }
}
