/*
 * Draws a developer overlay that the F12 key shows and hides: a column of diagnostic labels and a
 * stack of cheat buttons, with the set of buttons chosen by the current game mode. In World mode
 * the buttons add gold, crystal or fame, or level up the active members of every world party. In
 * Adventure mode they heal, refill MP, level up, kill the first living member, or remove the
 * dungeon's monsters. All input and drawing run inside OnGUI, so each GUI event handles the toggle
 * and the button clicks.
 */
using System;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;


public class DebugUI : MonoBehaviour
{
    /// <summary>
    /// Starts hidden, and only the F12 key event in OnGUI flips it.
    /// </summary>
    private bool Visible = false;

    void OnGUI()
    {
        // pos is the game-space position of the real screen origin, so negating its x and adding
        // the scaled battle profile width plus 4 puts the labels just right of that panel.
        var pos = GameUI.RealScreenToGame(Vector3.zero);
        var x = -pos.x + GameUI.Scale * GameUI.BattleProfileWidth + 4;
        
        if (Event.current.Equals(Event.KeyboardEvent("f12")))
        {
            // Using the event stops other GUI code from reacting to the same F12 press.
            Event.current.Use();
            Visible = !Visible;
        }

        if (Visible)
        {
            GameUI.Label(new Rect(x + 50, 12, 300, 20), Screen.width + " X " + Screen.height + " (" + GameUI.Scale + ")");
            GameUI.Label(new Rect(x + 50, 24, 300, 20), "Day " + (Game.World.Turn + 1));
            GameUI.Label(new Rect(x + 50, 36, 300, 20), "Time " + Game.Stats.TimePlayed);
            GameUI.Label(new Rect(x + 50, 48, 300, 20), "Time " + Game.UniverseStats.TimePlayed);
            GameUI.Label(new Rect(x + 50, 60, 300, 20), Input.mousePosition.ToString());
            GameUI.Label(new Rect(x + 50, 74, 300, 20), GameUI.MousePosition.ToString());

            // Buttons are centred horizontally, and each one moves cy down by one button height
            // plus one spacing.
            var cx = Screen.width/2;
            // The top of the screen: real screen positions count up from the bottom.
            var cy = GameUI.RealScreenToGame(new Vector3(0, Screen.height, 0)).y + GameUI.ButtonSpacing;

            if (Game.CurrentMode == GameMode.World)
            {
                if (GameUI.Button(cx, cy, "Gold"))
                    Game.World.Resources.Gold += 1000;

                cy += GameUI.ButtonSpacing + GameUI.ButtonHeight;
                if (GameUI.Button(cx, cy, "Crystal"))
                    Game.World.Resources.Crystal += 100;

                cy += GameUI.ButtonSpacing + GameUI.ButtonHeight;
                if (GameUI.Button(cx, cy, "Lv Up"))
                {
                    foreach (var worldParty in Game.World.Parties)
                    {
                        foreach (Character member in worldParty.Party.ActiveMembers)
                            member.LevelUp(true);
                    }
                }

                cy += GameUI.ButtonSpacing + GameUI.ButtonHeight;
                if (GameUI.Button(cx, cy, "Fame"))
                    Game.AddFame(100);
            }
            else if (Game.CurrentMode == GameMode.Adventure)
            {
                if (GameUI.Button(cx, cy, "Heal"))
                {
                    foreach (var c in Game.Party.ActiveMembers)
                        c.Damage(-(c.Stats.MaxHP - c.Stats.HP), DamageTypes.Light);
                }

                // MP shares the Heal row one button width plus spacing to the right, so cy is not
                // advanced between them.
                if (GameUI.Button(cx + GameUI.ButtonSpacing + GameUI.ButtonWidth, cy, "MP"))
                {
                    foreach (var c in Game.Party.ActiveMembers)
                        c.Stats.MP = c.Stats.MaxMP;
                }

                cy += GameUI.ButtonSpacing + GameUI.ButtonHeight;
                if (GameUI.Button(cx, cy, "Lv Up"))
                {
                    foreach (Character c in Game.Party.ActiveMembers)
                        c.LevelUp(true);
                }

                cy += GameUI.ButtonSpacing + GameUI.ButtonHeight;
                if (GameUI.Button(cx, cy, "Kill"))
                {
                    // First throws when no member is living.
                    var m = Game.Party.LivingMembers.First();
                    m.Damage(9999, DamageTypes.Neutral);
                }

                cy += GameUI.ButtonSpacing + GameUI.ButtonHeight;
                if (GameUI.Button(cx, cy, "Clear"))
                {
                    var dungeon = GameObject.Find("Dungeon");
                    // Needs an object named Dungeon with a child named Monsters; each child of
                    // Monsters is destroyed.
                    var monsters = dungeon.transform.FindChild("Monsters").transform;
                    foreach (Transform m in monsters)
                        Destroy(m.gameObject);
                }

            }
        }


        // Leaves GUI.color white for any GUI drawing that follows.
        GUI.color = Color.white;
    }
}
