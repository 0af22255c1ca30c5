/*
 * Base for grid-bound interactive objects: Start registers the GridTransform with the dungeon's
 * BlockGridManager and OnDestroy unregisters it, while the virtual enter and exit hooks do nothing
 * by default. Active gates Interact and is persisted after the base fields.
 */
using UnityEngine;
using System.Xml;

[RequireComponent(typeof(GridTransform))]
public class InteractiveObject : SerializableDungeonComponent 
{
	protected BlockGridManager m_grid;
	protected GridTransform m_gridTransform;
	protected TurnManager m_turnManager;

    public bool Active = true;

    void Awake()
    {
		m_turnManager = GameObject.Find("AdventureManager").GetComponent<TurnManager>();
    }

    void OnDestroy()
    {
        // m_grid stays null if Start never ran, and then there is nothing to unregister.
        if(m_grid)
        {
            m_grid.Unregister(m_gridTransform);
        }
    }

    protected void Start()
	{
		m_gridTransform = GetComponent<GridTransform>();
		m_grid = Dungeon.Instance.GetComponent<BlockGridManager>();
        m_grid.Register(m_gridTransform);
        // AdventureDialog and ExitDoor re-enable after this call so their OnGUI runs.
        enabled = false;
    }

	public virtual void OnPlayerEnter(GameObject player)
	{
	}

	public virtual void OnPlayerEntered(GameObject player)
	{
	}

	public virtual void OnPlayerExited(GameObject player)
	{
	}


	public virtual void OnObjectEnter(GameObject obj)
	{
	}
	
	public virtual void OnObjectEntered(GameObject obj)
	{
	}
	
	public virtual void OnObjectExited(GameObject obj)
	{
	}

	public virtual bool Interact(GameObject player)
	{
		return Active;
	}

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        Active = reader.Read<bool>();
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.Write(Active);
    }
}
