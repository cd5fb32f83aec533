/*
 * Tracks what is touching an area: a designated user object, terrain colliders tagged as drivable,
 * obstructions, and spike-layer contact. Obstructions are terrain colliders without a drivable
 * tag, plus vehicle-layer objects carrying a CarPhysics component. Trigger and collision callbacks
 * both feed the same Enter, Stay and Exit handlers. Enter and Stay add colliders to the lists, and
 * Exit removes them. FixedUpdate prunes obstructions that vanish without sending an exit event.
 * OnEnable wipes all state, including the user.
 */
using System.Collections.Generic;
using UnityEngine;

public class AttackSlotListener : MonoBehaviour
{
  #region Private members
  const string k_sCompletelyDrivableTag = "Completely Drivable";
  const string k_sPartiallyDrivableTag = "Partially Drivable";
  const string k_sUntaggedTag = "Untagged";

  /// <summary>
  /// Checked before the layer switch, so an overlap by this object only sets m_bOverlappedByUser
  /// and is never classified as drivable or obstructing.
  /// </summary>
  GameObject m_oUser;
  bool m_bOverlappedByUser;
  
  List<Collider> m_oDrivableOverlaps;
  List<Collider> m_oObstructionOverlaps;
  /// <summary>
  /// One flag covers all spike-layer contact, and any spike-layer exit clears it.
  /// </summary>
  bool m_bOverlappedBySpikeStrip;
  #endregion

  #region Monobehaviour overrides
  void Awake()
  {
    m_oDrivableOverlaps = new List<Collider>();
    m_oObstructionOverlaps = new List<Collider>();
  }

  void FixedUpdate()
  {
    // A collider that is destroyed, disabled or deactivated while overlapping raises no exit
    // event, so it is dropped here on every physics step. The null test also catches destroyed
    // Unity objects.
    m_oObstructionOverlaps.RemoveAll(c => c == null || !c.enabled || !c.gameObject.activeInHierarchy);
  }

  void OnEnable()
  {
    // This clears the user, so User must be assigned after the component is enabled or the
    // assignment is lost.
    m_oUser = null;
    m_bOverlappedByUser = false;
    //NOTE: This is necessary because onTrigger events are not changed if an area is re-enabled and it's overlap is maintained, forcing
    // an update would remove all tracked overlaps
    if (m_oDrivableOverlaps != null)
    {
      m_oDrivableOverlaps.Clear();
    }
    if (m_oObstructionOverlaps != null)
    {
      m_oObstructionOverlaps.Clear();
    }
    m_bOverlappedBySpikeStrip = false;
  }

  void OnTriggerEnter(Collider trigger)
  {
    GameObject overlapObject = trigger.gameObject;

    if (overlapObject == m_oUser)
    {
      m_bOverlappedByUser = true;
    }
    else
    {
      switch (overlapObject.layer)
      {
        case GameLayers.TERRAIN_NUM:
        {
          // Terrain carrying either drivable tag counts as surface; any other terrain tag,
          // including untagged, counts as an obstruction.
          if (overlapObject.CompareTag(k_sCompletelyDrivableTag) || overlapObject.CompareTag(k_sPartiallyDrivableTag))
          {
            m_oDrivableOverlaps.Add(trigger);
          }
          else
          {
            m_oObstructionOverlaps.Add(trigger);
          }
        }
        break;

        case GameLayers.SPIKES_NUM:
        {
          m_bOverlappedBySpikeStrip = true;
        }
        break;

        case GameLayers.VEHICLE_NUM:
        {
          // Only vehicle-layer objects with a CarPhysics component obstruct; other objects on that
          // layer are ignored.
          if (overlapObject.GetComponent<CarPhysics>())
          {
            m_oObstructionOverlaps.Add(trigger);
          }
        }
        break;
      }
    }
  }

  void OnTriggerStay(Collider trigger)
  {
    GameObject overlapObject = trigger.gameObject;

    if (overlapObject == m_oUser)
    {
      m_bOverlappedByUser = true;
    }
    else
    {
      switch (overlapObject.layer)
      {
        case GameLayers.TERRAIN_NUM:
        {
          if (overlapObject.CompareTag(k_sCompletelyDrivableTag) || overlapObject.CompareTag(k_sPartiallyDrivableTag))
          {
            // Stay restores overlaps wiped by OnEnable, and the Contains check keeps it from
            // adding a collider that is already listed.
            if (!m_oDrivableOverlaps.Contains(trigger))
            {
              m_oDrivableOverlaps.Add(trigger);
            }
          }
          else if (!m_oObstructionOverlaps.Contains(trigger))
          {
            m_oObstructionOverlaps.Add(trigger);
          }
        }
        break;

        case GameLayers.SPIKES_NUM:
        {
          m_bOverlappedBySpikeStrip = true;
        }
        break;

        case GameLayers.VEHICLE_NUM:
        {
          if (overlapObject.GetComponent<CarPhysics>() != null)
          {
            if (!m_oObstructionOverlaps.Contains(trigger))
            {
              m_oObstructionOverlaps.Add(trigger);
            }
          }
        }
        break;
      }
    }
  }

  void OnTriggerExit(Collider trigger)
  {
    GameObject overlapObject = trigger.gameObject;

    if (overlapObject == m_oUser)
    {
      m_bOverlappedByUser = false;
    }
    else
    {
      switch (overlapObject.layer)
      {
        case GameLayers.TERRAIN_NUM:
        {
          if (overlapObject.CompareTag(k_sCompletelyDrivableTag) || overlapObject.CompareTag(k_sPartiallyDrivableTag))
          {
            m_oDrivableOverlaps.Remove(trigger);
          }
          else
          {
            m_oObstructionOverlaps.Remove(trigger);
          }
        }
        break;

        case GameLayers.SPIKES_NUM:
        {
          m_bOverlappedBySpikeStrip = false;
        }
        break;
        
        case GameLayers.VEHICLE_NUM:
        {
          // Unlike Enter and Stay, this has no component check; removing a collider that is not in
          // the list changes nothing.
          m_oObstructionOverlaps.Remove(trigger);
        }
        break;
      }
    }
  }  
  
  void OnCollisionEnter(Collision collision)
  {
    // Solid contacts are routed through the trigger handlers with the other collider, so they are
    // classified the same way.
    OnTriggerEnter(collision.collider);
  }
  
  void OnCollisionStay(Collision collision)
  {
    OnTriggerStay(collision.collider);
  }

  void OnCollisionExit(Collision collision)
  {
    OnTriggerExit(collision.collider);
  }
  #endregion

  #region Helpers
  public GameObject User
  {
    get { return m_oUser; }
    // Removing the new user's collider from the obstructions covers the case where it was recorded
    // before it was assigned as the user.
    set { m_oUser = value; if (m_oUser != null) m_oObstructionOverlaps.Remove(m_oUser.collider); }
  }
  public bool IsObstructed
  {
    get { return (m_oObstructionOverlaps.Count > 0); }
  }
  public int NumObstructions
  {
    get { return m_oObstructionOverlaps.Count; }
  }
  public Collider FirstObstruction
  {
    // Returns the earliest-added obstruction still present, or null when there are none.
    get { return (m_oObstructionOverlaps.Count > 0) ? m_oObstructionOverlaps[0] : null; }
  }
  public bool IsObstructedBy(Collider collider)
  {
    return m_oObstructionOverlaps.Contains(collider);
  }
  public bool OnDrivableSurface
  {
    get { return (m_oDrivableOverlaps.Count > 0); }
  }
  bool OnlyOverlappedBySpikeStrip
  {
    // True only when a spike-layer object is touching and no obstruction is present.
    get { return ((m_oObstructionOverlaps.Count == 0) && m_bOverlappedBySpikeStrip); }
  }
  bool OverlappedBySpikeStrip
  {
    get { return m_bOverlappedBySpikeStrip; }
  }
  public bool OverlappedByUser
  {
    get { return m_bOverlappedByUser; }
  }
  #endregion
}
