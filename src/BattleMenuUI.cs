using System;
using System.Collections.Generic;
using UnityEngine;
using TriggerExtensions;

/// <summary>
/// Battle menu class used to display skills and itmes during battle
/// </summary>
public class BattleMenuUI<T> : MonoBehaviour {
	
	public float WindowWidth = 200f;
	public float WindowHeight = 140f;
	public float WindowYOffset = 12f;
	
	public HeaderColumn[] Columns;

	// Event handler for item selection
	public event Action<T> OnUsed;

	// Event handler when the user closes the menu
	public event Action OnCancel;

	// Used to restrict skills that are available
	public Creature Executor;
	
	private int m_firstItem;
	protected int SelectedItem {
		get { return m_selectedItem; }
	}

	/// <summary>
	/// A value of -1 means no row is selected.
	/// </summary>
	private int m_selectedItem = -1;
	protected List<T> m_items;

	// Use this for initialization
	protected void Start () {
		m_firstItem = 0;
		m_selectedItem = -1;
	}

	/// <summary>
	/// Formats the column.
	/// </summary>
	/// <returns>The column.</returns>
	/// <param name="column">Column.</param>
	/// <param name="item">Item.</param>
	protected virtual string FormatColumn(HeaderColumn column, T item) {
		return string.Empty;
	}

	protected virtual TextureAtlasEntry GetIcon(HeaderColumn column, T item) {
		return null;
	}

	protected virtual void OnColumnSelected(HeaderColumn column) {
	}

	/// <summary>
	/// By default nothing can be selected, so a subclass must override this method.
	/// </summary>
	protected virtual bool CanSelect(T item) {
		return false;
	}

	protected virtual void OnGUI() {
		
		GameUI.Setup();
		
		// The window is centred as if it included the scroll bar and padding. The draw area is
		// then narrowed back to the content width.
		Rect windowRect = GameUI.CenterRect(WindowWidth + GameUIEx.ScrollBarWidth + GameUIEx.Padding * 2, WindowHeight);
		windowRect.x += GameUIEx.Padding;
		windowRect.width -= GameUIEx.ScrollBarWidth + GameUIEx.Padding * 2;
		windowRect.y = WindowYOffset;
		
		// The first visible row is passed by reference, so scrolling state persists across frames.
		GameUIEx.DrawList<T >(GameUIEx.ListOptions.Default, windowRect, Columns, FormatColumn, GetIcon, m_items, ref m_firstItem, m_selectedItem, 
		                   OnColumnSelected, (int item) => { m_selectedItem = item; }, CanSelect,
		                   (item) => { OnUsed(item); });

		// Close button
		if (GameUI.Button (windowRect.xMax - GameUI.ButtonWidth, windowRect.yMax + GameUI.ButtonSpacing, GameUI.IconTypes.Cancel)) {
		    // OnCancel must have a subscriber, or this call throws.
		    OnCancel();			
		}
	}
}
