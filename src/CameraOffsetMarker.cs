/*
 * Marks a spherical trigger zone that, while the level's first player is inside it, registers
 * itself as CameraScript's offset marker so the follow camera can blend in this marker's height
 * and forward offsets. Start adds the trigger collider, sized from Range. The trigger callbacks
 * keep the camera's OffsetMarker set to this marker on enter and during stay. On exit they clear
 * it only if it still points here. The properties expose range, offsets and the facing-bias switch
 * that the camera reads each frame.
 */
using UnityEngine;

public class CameraOffsetMarker : MonoBehaviour
{
    public float m_fForwardOffset;
    #region Data Members - Public
    #endregion

    #region Data Members - Private
    private GameObject m_gameObject = null;
    private SphereCollider m_cSphereCollider = null;
    public bool m_bUseFacingBias = true;
    public float m_fRange = 40.0f;
    public float m_fHeightOffset = 2.0f;
    #endregion

    private void Start()
    {
        m_gameObject = gameObject;

        //Set the layer for this object to trigger vol layer.
        m_gameObject.layer = 9;

        //m_gameObject now has a collider! Set it to be a trigger collider to save cpu resources.
        m_cSphereCollider = m_gameObject.AddComponent<SphereCollider>();
        m_cSphereCollider.isTrigger = true;

        // The radius is read from Range only once, so later Range changes alter the camera's blend
        // distance but not the trigger size. With the default 40 the sphere is 42, so the marker
        // is claimed slightly before the camera comes within Range.
        m_cSphereCollider.radius = m_fRange + 2.0f;
    }

    public bool UseFacingBias
    {
        get
        {
            return m_bUseFacingBias;
        }

        set
        {
            m_bUseFacingBias = value;
        }
    }

    public float Range
    {
        get
        {
            return m_fRange;
        }

        set
        {
            m_fRange = value;
        }
    }

    public float HeightOffset
    {
        get
        {
            return m_fHeightOffset;
        }

        set
        {
            m_fHeightOffset = value;
        }
    }

    public float ForwardOffset
    {
        get
        {
            return m_fForwardOffset;
        }

        set
        {
            m_fForwardOffset = value;
        }
    }

    private void OnTriggerEnter(Collider trigger)
    {
        if (LevelManager.IsValid)
        {
            if (trigger.gameObject == LevelManager.GetPlayer1())
            {
                CameraScript cameraScript = LevelManager.GetCameraScript();
                if (cameraScript != null)
                {
                    cameraScript.OffsetMarker = this;
                }
            }
        }
    }

    private void OnTriggerStay(Collider trigger)
    {
        if (LevelManager.IsValid)
        {
            if (trigger.gameObject == LevelManager.GetPlayer1())
            {
                CameraScript cameraScript = LevelManager.GetCameraScript();
                // Re-claiming during stay lets this marker take the shared slot back after an
                // overlapping marker's exit has cleared it.
                if (cameraScript != null && cameraScript.OffsetMarker != this)
                {
                    cameraScript.OffsetMarker = this;
                }
            }
        }
    }

    private void OnTriggerExit(Collider trigger)
    {
        if (LevelManager.IsValid)
        {
            if (trigger.gameObject == LevelManager.GetPlayer1())
            {
                CameraScript cameraScript = LevelManager.GetCameraScript();
                if (cameraScript != null && cameraScript.OffsetMarker == this)
                {
                    cameraScript.OffsetMarker = null;
                }
            }
        }
    }
}
