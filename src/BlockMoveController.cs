/*
 * Drives one grid-bound object in single-cell steps and quarter turns. MotionState snapshots the
 * GridTransform's cell and facing as both start and target. MoveTo and the turn methods set a
 * target and the isMoving flag, then Update interpolates the transform toward it over 1/WorldSpeed
 * seconds, snaps to it and clears the flag. A step's grid Position is committed through
 * BlockGridManager.MoveTo when the step begins, so the grid leads the visible transform. Start
 * registers with the Dungeon's grid manager, and OnDestroy unregisters.
 */
using UnityEngine;

class MotionState {
    public MotionState(GridTransform grid)
    {
        isMoving = false;
        lerp = 0;

        // Target equals start, so a fresh state means no movement until a caller changes one side.
        nextGridPosition = currentGridPosition = grid.Position;
        nextGridDirection = currentGridDirection = grid.Direction;
    }

    public bool isMoving;
    public float lerp;

    public Vector3 nextPosition { get { return new Vector3(nextGridPosition.X, 0, nextGridPosition.Y); } }
    public Vector3 currentPosition { get { return new Vector3(currentGridPosition.X, 0, currentGridPosition.Y); } }

    public Point nextGridPosition;
    public Point currentGridPosition;

    public Quaternion nextDirection { get { return GridTransform.DirectionToQuaternion(nextGridDirection); } }
    public Quaternion currentDirection { get { return GridTransform.DirectionToQuaternion(currentGridDirection); } }

    public GridDirection nextGridDirection;
    public GridDirection currentGridDirection;
}

[RequireComponent(typeof(GridTransform))]
public class BlockMoveController : MonoBehaviour
{
    BlockGridManager m_grid;
    GridTransform m_gridTransform;
    MotionState m_state;

    const float WorldScale = 1f;
    const float WorldSpeed = 4f;

    public GridTransform GridTransform
    {
        get
        {
            return m_gridTransform;
        }
    }

    void Start()
    {
        m_gridTransform = GetComponent<GridTransform>();
        m_state = new MotionState(m_gridTransform);

		m_grid = Dungeon.Instance.GetComponent<BlockGridManager>();

        if (null == m_grid)
        {
            Debug.LogError("No grid manager found");
        }
        m_grid.Register(m_gridTransform);
    }

    void OnDestroy()
    {
        m_grid.Unregister(m_gridTransform);
    }

    void Update()
    {
        if (m_state.isMoving)
        {
            // Advances by the frame's time, so a step takes 0.25 s at speed 4 whatever the frame
            // rate.
            m_state.lerp = Mathf.Clamp01(m_state.lerp + Time.deltaTime * WorldSpeed);

            Vector3 p = Vector3.Lerp(m_state.currentPosition, m_state.nextPosition, m_state.lerp);
            this.transform.localPosition = p;

            this.transform.localRotation =
                Quaternion.Slerp(m_state.currentDirection, m_state.nextDirection, m_state.lerp);

            if (m_state.lerp >= 1)
            {
                // This holds only if nothing changed Position after the grid manager committed the
                // step.
                if (m_gridTransform.Position != m_state.nextGridPosition)
                {
                    throw new System.Exception("Position not equal to next: " + m_gridTransform.Position 
                        + " vs. " + m_state.nextGridPosition);
                }

                m_gridTransform.Position = m_state.nextGridPosition;
                m_gridTransform.Direction = m_state.nextGridDirection;

                this.transform.rotation = m_state.nextDirection;
                this.transform.position = m_state.nextPosition;

                m_state.isMoving = false;
            }
        }
    }

    private Vector3 RoundToInt(Vector3 v)
    {
        var scale = new Vector3(WorldScale, WorldScale, WorldScale);
        // Adds half a unit, then floors, which rounds halves up: 2.5 becomes 3, 1.49 becomes 1 and
        // -0.5 becomes 0.
        v += new Vector3(0.5f * scale.x, 0.5f * scale.y, 0.5f * scale.z);

        v.x = Mathf.Floor(v.x);
        v.y = Mathf.Floor(v.y);
        v.z = Mathf.Floor(v.z);

        return v;
    }

    public bool MoveTo(GridDirection relativeDirection)
    {
        // Adding 4 keeps the sum non-negative before the modulo; facing 3 plus relative 1 gives
        // (3+1+4)%4 = 0.
        GridDirection targetDirection = 
            (GridDirection)(((int)(m_gridTransform.Direction) + (int)(relativeDirection) + 4) % 4);

        return MoveTo(GridTransform.DirectionToPoint(targetDirection));
    }

    /// <summary>
    /// Returns true while a step is under way, including when one was already running and this call
    /// started nothing.
    /// </summary>
    public bool MoveTo(Point direction)
    {
        if (!m_state.isMoving)
        {
            Point targetPosition = m_gridTransform.Position + direction;

            m_state = new MotionState(m_gridTransform);
            m_state.isMoving = true;
            m_state.nextGridPosition = targetPosition;

            if (m_state.isMoving)
            {
                float d = WorldScale;
                // Casts one world unit from half a unit above the object toward the target cell.
                // Any collider hit cancels the step before the grid is consulted.
                Ray ray = new Ray(transform.position + new Vector3(0,0.5f,0), m_state.nextPosition - m_state.currentPosition);

                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, d))
                {
                    m_state.isMoving = false;
                }
            }

            if (m_state.isMoving)
            { 
                // Check if we can move ok
                var blockingObject = m_grid.MoveTo(m_gridTransform, m_state.currentGridPosition, m_state.nextGridPosition);
                if (null != blockingObject)
                {
                    m_state.isMoving = false;
                }
            }
        }
        return m_state.isMoving;
    }

    public void ForceDirection(GridDirection newRotation)
    {
        // Rebuilds from the grid transform even mid-step, so a running step is replaced by a turn
        // from the recorded cell. The transform then jumps to that cell.
        m_state = new MotionState(m_gridTransform);
        m_state.isMoving = true;
        m_state.nextGridDirection = newRotation;
    }

    public bool TurnTo(GridDirection newRotation)
    {
        if (!m_state.isMoving)
        {
            ForceDirection(newRotation);
        }
        return m_state.isMoving;
    }

    public bool Turn(int direction)
    {
        // A direction of -1 from facing 0 gives (0-1+4)%4 = 3.
        GridDirection newDirection =
            (GridDirection)(((int)(m_gridTransform.Direction) + direction + 4) % 4);

        return TurnTo(newDirection);
    }

    public void StopMoving()
    {
        // Clears the motion flag without touching the transform, so the object stays where
        // interpolation left it until the next step.
        m_state = new MotionState(m_gridTransform);
    }

    public bool IsMoving()
    {
        return m_state.isMoving;
    }
}
