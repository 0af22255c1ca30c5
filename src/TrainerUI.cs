using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A trainer's lessons, each taught for Price gold to a hero picked on the party hud beside it.
/// </summary>
[RequireComponent(typeof(PlayerHud))]
public class TrainerUI : MonoBehaviour
{
    public WorldTrainerType TrainerType;
    public WorldObject WorldObject;
    public TrainingSkill[] Lessons;
    public int Price = 500;
    public Rect ListRect = new Rect(60, 40, 200, 120);

    void OnGUI()
    {
        PlayerHud hud = GetComponent<PlayerHud>();
        if (hud.Mode == PlayerHudMode.Target)
        {
            return;
        }
        GameUI.Setup();
        GUI.Box(ListRect, string.Empty);
        GameUI.Label(new Rect(ListRect.x + 4, ListRect.y + 4, ListRect.width - 8, 20), WorldObject.Name);
        float y = ListRect.y + 24;
        foreach (TrainingSkill lesson in Lessons)
        {
            Rect r = new Rect(ListRect.x + 4, y, ListRect.width - 8, 20);
            if (GameUI.Button(r, lesson.Skill.Name + " " + Price, Game.World.Resources.Gold >= Price))
            {
                Teach(hud, lesson);
            }
            y += 22;
        }
    }

    /// <summary>
    /// The hud asks for a hero who does not know the skill yet.
    /// </summary>
    private void Teach(PlayerHud hud, TrainingSkill lesson)
    {
        hud.Mode = PlayerHudMode.Target;
        hud.CanPlayerSelect = c => c != null && lesson.CanTarget(c);
        hud.OnPlayerSelected = c =>
        {
            Game.World.Resources.Gold -= Price;
            lesson.Execute(null, 0, null, new List<Creature> { c });
            hud.Mode = PlayerHudMode.Disable;
        };
        hud.OnSelectionCancel = () => hud.Mode = PlayerHudMode.Disable;
    }
}
