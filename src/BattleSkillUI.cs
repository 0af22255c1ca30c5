using System.Linq;

/// <summary>
/// The executor's skills of the given kind, to pick one from; those it cannot pay for are greyed.
/// </summary>
public class BattleSkillUI : BattleMenuUI<Skill>
{
    public SkillType SkillMode;

    protected new void Start()
    {
        base.Start();
        m_items = Executor.Skills.Where(s => (s.Type & SkillMode) != 0 && !(s is PassiveSkill)).ToList();
    }

    protected override string FormatColumn(HeaderColumn column, Skill skill)
    {
        return column.Name == "MP" ? skill.MpCost.ToString() : skill.Name;
    }

    protected override bool CanSelect(Skill skill)
    {
        return skill.CanExecute(Executor);
    }
}
