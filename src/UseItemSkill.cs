using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A skill for using an item (e.g. casting a scroll)
/// </summary>
public class UseItemSkill : Skill
{
  private UsableItem m_item;

  /// <summary>
  /// Gets or sets the item
  /// </summary>
  public UsableItem Item
  {
    get
    {
      return m_item;
    }

    set
    {
      // Type and Targeting are copied from the item's skill when the item is assigned, so changes
      // to that skill afterwards are not reflected here.
      m_item = value;
      Type = m_item.Skill.Type;
      Targeting = m_item.Skill.Targeting;
    }
  }

  /// <summary>
  /// Gets the name of the skill
  /// </summary>
  public override string Name
  {
    // Name, CanTarget and Execute all dereference m_item, so Item must be assigned before any of
    // them is used.
    get { return m_item.Name; }
  }

  /// <summary>
  /// Determines if the skill can target the specified creature
  /// </summary>
  /// <param name="target">The creature we would like to target with this skill</param>
  /// <returns>True, if the creature can be targeted; false, otherwise</returns>
  public override bool CanTarget(Creature target)
  {
    return m_item.Skill.CanTarget(target);
  }

  /// <summary>
  /// Executes this skill
  /// </summary>
  /// <param name="executor">The creature executing the skill</param>
  /// <param name="targets">The targets of this skill</param>
  public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
  {
    // The item's own skill level is used rather than skillLevel, and the executor is passed as
    // null, so the wrapped skill must not rely on an executor.
    Item.Skill.Execute(manager, Item.SkillLevel, null, targets);
  }
}
