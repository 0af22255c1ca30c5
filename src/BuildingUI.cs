/*
 * When its collider is clicked, reports its Building to the TownUI found at Start on this object
 * or its nearest ancestor.
 */
using UnityEngine;

public class BuildingUI : MonoBehaviour 
{
	public Building Building;
	private TownUI m_townUI;
	
	void Start()
	{
        Transform parent = transform;
        // The search checks this transform first, and a TownUI must exist somewhere up the
        // hierarchy.
        do
        {
            m_townUI = parent.GetComponent<TownUI>();
            parent = parent.parent;
        } while (m_townUI == null);
	}
	
	void OnMouseUpAsButton()
	{
		m_townUI.BuildingSelected(Building);
	}
}
