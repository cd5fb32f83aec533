/*
 * Each frame, turns this object to face the main camera, or copies the camera's rotation so it
 * lies parallel to the screen.
 */
using UnityEngine;

public class LookAtCamera : MonoBehaviour
{
    public bool m_bAlignToScreen = false;

    private Transform m_transform;
    private Transform m_tMainCamera;

    private void Start()
    {
        m_transform = this.transform;
        m_tMainCamera = Camera.main.transform;
    }

    private void Update()
    {
        if (m_bAlignToScreen == false)
        {
            m_transform.LookAt(m_tMainCamera);
        }
        else
        {
            m_transform.rotation = m_tMainCamera.rotation;
        }
    }
}
