using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A skill for attacking with the equipped weapon
/// </summary>
public class WeaponSkill : BaseAttackSkill
{
  /// <summary>
  /// Executes this skill
  /// </summary>
  /// <param name="executor">The creature executing this skill</param>
  /// <param name="targets">The targets of this skill</param>
  public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
  {
    // The base attack logic runs first, even when the early return below then skips the weapon
    // attack.
    base.Execute(manager, skillLevel, executor, targets);

    Weapon weapon = executor.Equipment.GetItem(EquipmentSlots.MainHand) as Weapon;
    // Without a main-hand Weapon no attack is made; only a warning is logged.
    if (weapon == null)
    {
      Debug.LogWarning(executor + " attacked with out a weapon");
      return;
    }

    foreach (Creature target in targets)
    {
      Creature newTarget = target;
      // A target that is no longer Ok is swapped for the manager's default target, so one
      // execution can hit the same creature several times.
      if (newTarget.Status != CreatureStatus.Alive)
      {
        newTarget = manager.SelectDefaultTarget(executor);
      }
      AttackTarget(manager, skillLevel, executor, newTarget, 
                   weapon.DamageType, 1.0f, 1.0f, 
                   weapon.WeaponClass.Attack, weapon.WeaponClass.Miss);
    }
  }
}
