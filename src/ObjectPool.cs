/*
 * Serializable holder that, when constructed, instantiates a fixed number of inactive copies of a
 * prefab under one parent.
 */
using UnityEngine;

[System.Serializable]
public class ObjectPool
{
	public GameObject[] m_objects;

	public ObjectPool(GameObject prefab, int nSize, Transform parent)
	{
		m_objects = new GameObject[nSize];

		for(var i = 0; i < nSize; ++i)
		{
			GameObject obj = Object.Instantiate(prefab) as GameObject;
			obj.SetActive(false);
			obj.transform.parent = parent;
			m_objects[i] = obj;
		}	
	}
}
