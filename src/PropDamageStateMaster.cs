/*
 * Marks a child piece shown while the prop is intact, which PropDamageController hides on break
 * when HideWhenDamaged is set. It also forwards visibility callbacks to a renderer-less parent
 * prop.
 */
using UnityEngine;

public class PropDamageStateMaster : MonoBehaviour
{
    public bool m_bHideWhenDamaged = true;

    public bool HideWhenDamaged
    { get { return m_bHideWhenDamaged; } }

    private PropDamageController m_prop = null;

    void Awake()
    {
        Transform parentTrans = transform.parent;
        
        // Links to the controller only when the parent has no Renderer, since a parent with one
        // gets these callbacks itself.
        if (parentTrans.GetComponent<Renderer>() == null)
        {
            m_prop = parentTrans.GetComponent<PropDamageController>();
        }
    }

    void OnBecameVisible()
    {
        if (m_prop != null)
        {
            m_prop.OnVisible();
        }
    }

    void OnBecameInvisible()
    {
        if (m_prop != null)
        {
            m_prop.OnInvisible();
        }
    }

    void OnWillRenderObject()
    {
        if (m_prop != null)
        {
            m_prop.OnRender();
        }
    }
}
