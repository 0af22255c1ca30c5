/*
 * Tracks registered GridTransforms in one list, finds objects by cell or layer with linear scans,
 * and decides grid moves. MoveTo refuses a step into a cell held by an object on the mover's layer
 * or on layer 12. Otherwise it raises OnExit and OnEnter, updates Position, marks the cell visited
 * for Player-tagged movers and raises OnEntered. Reset must run before Register or any query,
 * because it creates the list and the visited array.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BlockGridManager : MonoBehaviour
{
    public bool LoggingEnabled;
    public bool ShowObjects;

    public delegate void MovedEvent(GridTransform obj, Point pos);
    public event MovedEvent OnExit;
    public event MovedEvent OnEnter;
    public event MovedEvent OnEntered;

    List<GridTransform> m_movers;

    int m_width;
    int m_height;
    /// <summary>
    /// Row-major flags, one per cell, indexed X + width*Y and set when a Player-tagged mover enters
    /// that cell.
    /// </summary>
    bool[] m_visited;

    public bool[] Visibility
    {
        get { return m_visited; }
        set { m_visited = value; }
    }

    public bool HasVisited(Point p)
    {
        // Cell (3,2) on a 10-wide grid reads index 23. p must lie inside the size given to Reset.
        return m_visited[p.X + m_width * p.Y];
    }

    public void Reset(int w, int h)
    {
        m_width = w;
        m_height = h;

        m_movers = new List<GridTransform>();
        // Replaces the list, so movers registered before a reset are dropped and must register
        // again.
        m_visited = new bool[m_width * m_height];
    }

    public void Register(GridTransform mover)
    {
        if (mover == null)
        {
            throw new System.Exception("Grid transform is null");
        }

        m_movers.Add(mover);
        // Checks at once, so registering a layer-10 object onto a cell already held on layer 10
        // throws here.
        Validate();
    }

    public void Unregister(GridTransform mover)
    {
        bool removed = m_movers.Remove(mover);
        if (!removed)
        {
            Debug.LogError(string.Format("Error: unregister failed: {0}", mover));
        }
    }

    void OnDrawGizmos()
    {
        if (ShowObjects && null != m_movers)
        {
            foreach (var obj in m_movers)
            {
                Gizmos.DrawWireSphere(new Vector3(obj.Position.X, 0, obj.Position.Y), 0.25f);
                Gizmos.DrawWireCube(obj.transform.position, new Vector3(0.5f, 0.5f, 0.5f));
            }
        }
    }

    public IEnumerable<GameObject> AllObjectInLayer(int layerMask)
    {
        foreach(var obj in m_movers)
        {
            // layerMask is a bit set: an object on layer 10 matches when bit 1<<10 (1024) is set.
            // Results are produced lazily, so registering or unregistering during iteration breaks
            // the enumeration.
            if (0 != ((1 << obj.gameObject.layer) & layerMask))
            {
                yield return obj.gameObject;
            }
        }
    }

    public List<GameObject> FindObjects(Point pos)
    {
        var ret = new List<GameObject>();
        foreach (var obj in m_movers)
        {
            if (pos == obj.Position)
            {
                ret.Add(obj.gameObject);
            }
        }

        return ret;
    }

    public List<GameObject> FindObjects(Point pos, GameManager.Layers layermask)
    {
        var ret = new List<GameObject>();
        foreach (var obj in m_movers)
        {
            // Unlike AllObjectInLayer, this compares the layer value exactly as a layer index, not
            // as a bitmask.
            if (obj.gameObject.layer == (int)layermask && pos == obj.Position)
            {
                ret.Add(obj.gameObject);
            }
        }

        return ret;
    }

    /// <summary>
    /// Returns the first object blocking toPos, leaving the mover unmoved and raising no events.
    /// Returns null once the move is committed.
    /// </summary>
    public GameObject MoveTo(GridTransform mover, Point fromPos, Point toPos)
    {
        // Check new location for hit
        foreach (var obj in m_movers)
        {
            if (obj != mover)
            {
                if (obj.gameObject.layer == mover.gameObject.layer ||
                    obj.gameObject.layer == 12)
                {
                    if (obj.Position == toPos)
                        return obj.gameObject;
                }
            }
        }

        Validate();
        if (null != OnExit)
        {
            if (LoggingEnabled)
            {
                Debug.Log(mover + " exited " + fromPos);
            }
            // OnExit and OnEnter see the mover still at fromPos; only OnEntered runs after
            // Position changes.
            OnExit(mover, fromPos);
        }

        if (null != OnEnter)
        {
            if (LoggingEnabled)
            {
                Debug.Log(mover+ " enter " + toPos);
            }
            OnEnter(mover, toPos);
        }

        mover.Position = toPos;

        if (mover.CompareTag("Player"))
        {
            m_visited[toPos.X + m_width * toPos.Y] = true;
        }

        Validate();

        if (null != OnEntered)
        {
            if (LoggingEnabled)
            {
                Debug.Log(mover + " entered " + toPos);
            }
            OnEntered(mover, toPos);
        }
        return null;
    }

    /// <summary>
    /// Compares every ordered pair, so cost grows with the square of the mover count. Only two
    /// layer-10 objects sharing a cell throw.
    /// </summary>
    void Validate()
    {
        for (int i = 0; i < m_movers.Count; ++i)
        {
            for (int j = 0; j < m_movers.Count; ++j)
            {
                if (i != j)
                {
                    if (m_movers[i].gameObject.layer == 10 &&
                        m_movers[i].Position == m_movers[j].Position && 
                        m_movers[i].gameObject.layer == m_movers[j].gameObject.layer)
                    {
                        throw new System.Exception(string.Format("Error: two objects in one place: {0} & {1} ({2})",
                            m_movers[i], m_movers[j], m_movers[i].Position));
                    }
                }
            }
        }
    }
}
