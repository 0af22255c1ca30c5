/*
 * Lists a character's skills under the given columns and shows the clicked skill's description in
 * a text area.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerSkillList
{
  /// <summary>
  /// -1 means no skill has been clicked yet, which leaves the text area empty.
  /// </summary>
  private int m_selectedItem = -1;
	public PlayerSkillList (Character player, HeaderColumn[] columns)
  {
    m_skills = player.Skills;
    m_columns = columns;
  }

  private List<Skill> m_skills;
  /// <summary>
  /// First visible row, passed by ref so DrawList can scroll the list.
  /// </summary>
  private int m_firstItem;
  private HeaderColumn[] m_columns;

  public void Show (Rect rect, Rect textRect)
  {
    GameUIEx.DrawList (GameUIEx.ListOptions.Default, rect, m_columns, (column, skill) => skill.Name, null, m_skills, ref m_firstItem, m_selectedItem, null, (item) =>
    {
      m_selectedItem = item;
    }, (item) => true, null);

    GUI.TextArea(textRect, m_selectedItem == -1 ? string.Empty : m_skills[m_selectedItem].Description);
  }
}
