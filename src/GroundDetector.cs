/*
 * Tracks which drivable colliders this object touches, so OnDrivableSurface can report whether it
 * is on a drivable surface. Trigger and collision callbacks feed the same list: enter adds, stay
 * adds any collider not yet recorded, and exit removes. Update prunes entries destroyed or
 * deactivated without an exit event. The list is emptied on enable and by ResetOverlaps, and
 * IsWheel must be true for SphereColliderRadius to return more than 0.
 */
using System.Collections.Generic;
using UnityEngine;

public class GroundDetector : MonoBehaviour
{
    public const string k_sCompletelyDrivableTag = "Completely Drivable";
    public const string k_sPartiallyDrivableTag = "Partially Drivable";

    Transform m_transform;
    bool m_bIsThisAWheel;
    bool m_bIsSteeringWheel;

    List<Collider> m_oDrivableOverlaps; // Collider

    private void Awake()
    {
        m_transform = transform;
        m_oDrivableOverlaps = new List<Collider>(); // Collider
    }

    private void OnEnable()
    {
        if (m_oDrivableOverlaps != null)
        {
            m_oDrivableOverlaps.Clear();
        }
    }

    private void Update()
    {
        // Avoid asynchronous events with OnTriggerExit() rather than perform validity checks
        // every frame. Just remove any null references just in case.
        // Oddly, Unity doesnt do this automatically.

        int num = m_oDrivableOverlaps.Count;
        // Iterates backwards so RemoveAt does not skip the entry that shifts into the removed
        // slot.
        for (int i = num - 1; i >= 0; i--)
        {
            if (m_oDrivableOverlaps[i] == null || !m_oDrivableOverlaps[i].gameObject.activeInHierarchy)
            {
                m_oDrivableOverlaps.RemoveAt(i);
            }
        }
    }


    bool IsDrivableSurface(Collider otherCollider)
    {
        GameObject objectHit = otherCollider.gameObject;
        // Requires layer 10 and one of the two drivable tags, and skips the collider that is this
        // object's parent transform.
        if ((objectHit.layer == 10) && (m_transform.parent != otherCollider.transform)) // but not my parent
        {
            if (objectHit.CompareTag(k_sCompletelyDrivableTag) || objectHit.CompareTag(k_sPartiallyDrivableTag))
            {
                return true;
            }
        }
        return false;
    }

    private void OnTriggerEnter(Collider otherCollider)
    {
        if (IsDrivableSurface(otherCollider))
        {
            // Enter adds without checking for duplicates, while Stay checks before adding.
            m_oDrivableOverlaps.Add(otherCollider);
        }
    }

    private void OnTriggerStay(Collider otherCollider)
    {
        if (IsDrivableSurface(otherCollider) && (!m_oDrivableOverlaps.Contains(otherCollider)))
        {
            m_oDrivableOverlaps.Add(otherCollider);
        }
    }

    private void OnTriggerExit(Collider otherCollider)
    {
        if (IsDrivableSurface(otherCollider))
        {
            // List.Remove drops only the first matching entry.
            m_oDrivableOverlaps.Remove(otherCollider);
        }
    }

    /// <summary>
    /// Collisions are routed through the trigger handlers, so both kinds of contact share one list
    /// and one filter.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        OnTriggerEnter(collision.collider);
    }

    private void OnCollisionStay(Collision collision)
    {
        OnTriggerStay(collision.collider);
    }

    private void OnCollisionExit(Collision collision)
    {
        OnTriggerExit(collision.collider);
    }

    public bool IsWheel
    {
        get { return m_bIsThisAWheel; }
        set { m_bIsThisAWheel = value; }
    }

    public bool IsSteeringWheel
    {
        get { return m_bIsSteeringWheel; }

        set { m_bIsSteeringWheel = value; }
    }

    public bool OnDrivableSurface
    {
        get
        {
            return (m_oDrivableOverlaps.Count > 0);
        }
    }

    public float SphereColliderRadius
    {
        get 
        {
            if (m_bIsThisAWheel)
            {
                // Looked up on each call, and only for objects flagged as wheels; other objects
                // report 0.
                SphereCollider oCollider = m_transform.GetComponent<SphereCollider>();
                return oCollider.radius;
            }
            return 0;
        }
    }
	
	public void ResetOverlaps() 
	{
		m_oDrivableOverlaps.Clear();
	}
}
