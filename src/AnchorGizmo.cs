/*
 * Draws an anchor icon at this object's position in the scene view, and holds a transition flag
 * plus blocker positions, rotations and objects for other code.
 */
using UnityEngine;

public class AnchorGizmo : MonoBehaviour
{
    public bool IsTransition
    {
        get { return m_bTransition; }
    }

    public bool HasBlockers
    {
        get { return m_bBlockers; }
        set { m_bBlockers = value; }
    }

    public bool m_bTransition;
    public Vector3[] m_blockerPositions;
    public Quaternion[] m_blockerRotations;
    public GameObject[] m_blockers;

    private bool m_bBlockers;

    void OnDrawGizmos()
    {
        Gizmos.DrawIcon(transform.position, "AnchorGizmo.psd", false);
    }
}
