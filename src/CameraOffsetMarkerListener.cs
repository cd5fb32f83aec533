/*
 * Reports whether this object's trigger volume overlaps any CameraOffsetMarker. Only one marker is
 * remembered: enter replaces it, stay fills it only when it is empty, and exit clears it only for
 * that same marker. So leaving one of two overlapping markers clears it until the next stay picks
 * up the other.
 */
using UnityEngine;

public class CameraOffsetMarkerListener : MonoBehaviour
{
    #region Data Members - Private
    private CameraOffsetMarker m_overlappingCameraOffsetMarker = null;
    #endregion

    private void OnEnable()
    {
        // Reset so a marker remembered before the object was disabled does not carry over.
        m_overlappingCameraOffsetMarker = null;
    }

    private void OnTriggerEnter(Collider collider)
    {
        CameraOffsetMarker cameraOffsetMarker = collider.gameObject.GetComponent<CameraOffsetMarker>();
        if (cameraOffsetMarker != null)
        {
            m_overlappingCameraOffsetMarker = cameraOffsetMarker;
        }
    }

    private void OnTriggerStay(Collider collider)
    {
        if (m_overlappingCameraOffsetMarker == null)
        {
            CameraOffsetMarker cameraOffsetMarker = collider.gameObject.GetComponent<CameraOffsetMarker>();
            if (cameraOffsetMarker != null)
            {
                m_overlappingCameraOffsetMarker = cameraOffsetMarker;
            }
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        if (m_overlappingCameraOffsetMarker != null)
        {
            CameraOffsetMarker cameraOffsetMarker = collider.gameObject.GetComponent<CameraOffsetMarker>();

            if (cameraOffsetMarker != null && m_overlappingCameraOffsetMarker == cameraOffsetMarker)
            {
                m_overlappingCameraOffsetMarker = null;
            }
        }
    }

    public bool OverlappingCameraOffsetMarker
    {
        get
        {
            return m_overlappingCameraOffsetMarker != null;
        }
    }
}
