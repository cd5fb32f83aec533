using UnityEngine;

public class SmoothFollowTarget : MonoBehaviour
{
    // The target we are following
    public Transform m_vTargetPos;
    // The offset from the target
    public Vector3 Offset = Vector3.zero;
    // Smoothening flag
    public bool UseSmoothing = false;
    // Use LookAt flag
    public bool UseLookAt = true;
    // Rigidbody flag
    public bool UseRigidbody = false;

    private Vector3[] m_vTargetPosArray;
    public int m_iSmoothAmount = 10;
    private int m_iArrayID = 0;

    private void Awake()
    {
        m_vTargetPosArray = new Vector3[m_iSmoothAmount];
    }

    private void LateUpdate()
    {
        Vector3 vTargetPos = m_vTargetPos.position;
        Quaternion vTargetRot = m_vTargetPos.rotation;

        // Smoothening
        if (UseSmoothing)
        {
            Vector3 averagePos = Vector3.zero;

            if (m_iArrayID == (m_vTargetPosArray.Length - 1))
            {
                m_iArrayID = 0;
            }
            else
            {
                ++m_iArrayID;
            }

            m_vTargetPosArray[m_iArrayID] = vTargetPos;

            for (int i = 0; i < m_vTargetPosArray.Length; ++i)
            {
                if (m_vTargetPosArray[i] == Vector3.zero)
                {
                    averagePos += vTargetPos;
                }
                else
                {
                    averagePos += m_vTargetPosArray[i];
                }
            }

            averagePos /= m_vTargetPosArray.Length;

            vTargetPos = averagePos;
        }
        // Determine follow and rotation
        // If rigidbody, the physics can move
        if (UseRigidbody)
        {
            rigidbody.MovePosition(vTargetPos + Offset);
        }
        // else, just move it
        else
        {
            transform.position = vTargetPos + Offset;
        }

        // Look at flag
        if (UseLookAt)
        {
            transform.LookAt(vTargetPos);
        }
        // Or copy rotation of the target
        else
        {
            transform.rotation = vTargetRot;
        }
    }
}
