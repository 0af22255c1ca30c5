using System.Linq;

/// <summary>
/// The usable items of the inventory whose skill fits the filter, to pick one from.
/// </summary>
public class BattleItemUI : BattleMenuUI<Item>
{
    public SkillType ItemFilter;

    protected new void Start()
    {
        base.Start();
        m_items = Game.Inventory.OfType<UsableItem>().Where(i => (i.Skill.Type & ItemFilter) != 0).Cast<Item>().ToList();
    }

    protected override string FormatColumn(HeaderColumn column, Item item)
    {
        return column.Format(item);
    }

    protected override TextureAtlasEntry GetIcon(HeaderColumn column, Item item)
    {
        return column.Icon(item);
    }

    protected override bool CanSelect(Item item)
    {
        return ((UsableItem)item).Skill.CanExecute(null);
    }
}
