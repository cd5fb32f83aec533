using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Disables all direct children of this GameObject
/// and enables one at random
/// </summary>
public class ChildSetActiveRandomiser : MonoBehaviour
{
    public bool m_bCloneRandomChild = false;

    private List<Transform> m_tTopLevelChildren;
    private GameObject m_oClonedChild;
    private Transform m_tTransform;

    void Awake()
    {
        m_tTransform = this.transform;
        
        // Get all child transforms and disable
        // Save principal children in list

        m_tTopLevelChildren = new List<Transform>();

        foreach (Transform tChild in this.transform)
        {
            m_tTopLevelChildren.Add(tChild);
            tChild.gameObject.SetActive(false);
        }

        // Create "seed" object, if only one child transform then the seed child is obviously this
        if (m_tTopLevelChildren.Count > 0 && !m_bCloneRandomChild)
        {
            int nRand = UnityEngine.Random.Range(0, m_tTopLevelChildren.Count);

            Transform tChild = m_tTopLevelChildren[nRand];
            GameObject oChildObj = tChild.gameObject;
            oChildObj.SetActive(true);
        }
    }

    void OnEnable()
    {
        if (m_tTopLevelChildren.Count > 0 && m_bCloneRandomChild)
        {
            int nRand = UnityEngine.Random.Range(0, m_tTopLevelChildren.Count);

            Transform tChild = m_tTopLevelChildren[nRand];
            GameObject oChildObj = tChild.gameObject;
            m_oClonedChild = Instantiate(oChildObj, tChild.position, tChild.rotation) as GameObject;
            m_oClonedChild.transform.parent = m_tTransform;
            m_oClonedChild.SetActive(true);
        }
    }

    void OnDisable()
    {
        if (m_bCloneRandomChild && m_oClonedChild != null)
        {
            Destroy(m_oClonedChild);
            m_oClonedChild = null;
        }
    }
}
