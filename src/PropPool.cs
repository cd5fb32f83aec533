/*
 * Pool of inactive prop instances used as a stack. Create fills the array, Alloc pops from the
 * top, and Free pushes back, sending extras to an overflow list that ReleaseOverflow destroys.
 * InitOverflow must run before Free is given an object while the array is full.
 */
using UnityEngine;
using System.Collections.Generic;

public class PropPool : MonoBehaviour
{
	public GameObject[] m_instances;
	public int m_nNum;
	public bool m_bStreamed;
	public int m_nIndex;

	public GameObject m_swapPrefab = null;

	private List<GameObject> m_overflow = null; 

	public bool IsSwapPool
	{
		get
		{
			return m_swapPrefab != null;
		}
	}

	public void Create(GameObject prefab, int nSize, Transform parent, bool bSwap = false)
	{
		m_instances = new GameObject[nSize];
		for(int i = 0; i < nSize; ++i)
		{
			GameObject obj = Instantiate(prefab) as GameObject;

			GameObjectRestoreBehaviour.SaveObjectState(obj);
			obj.SetActive(false);
			obj.transform.parent = parent;
			m_instances[i] = obj;
		}
		m_nNum = nSize;

		if(bSwap)
			m_swapPrefab = prefab;
	}

	public void InitOverflow()
	{
		m_overflow = new List<GameObject>();
	}

	public void ReleaseOverflow()
	{
		if(m_overflow != null)
		{
			for(int i = 0; i < m_overflow.Count; i++)
			{
				Destroy(m_overflow[i]);
			}
			m_overflow.Clear();
		}
	}

	public GameObject Alloc()
	{
		if(m_nNum == 0) // then pool is empty
		{
			return null;
		}

		// m_nNum counts the instances left, held in slots [0, m_nNum); with 4 left, this takes
		// slot 3 and clears it.
		GameObject obj = m_instances[--m_nNum];
		m_instances[m_nNum] = null;

		return obj;
	}

	public void Free(GameObject obj)
	{
		obj.SetActive(false);
		obj.transform.parent = this.transform;

		// Objects past the array's capacity go to the overflow list instead.
		if(m_nNum != m_instances.Length)
			m_instances[m_nNum++] = obj;
		else
			m_overflow.Add(obj);
	}

	void Awake()
	{
		// Streamed pools register with the tile set that is loading at the time.
		if(m_bStreamed)
		{
			TileSet tileSet = TileSetStreamer.Get.LoadingTileSet;
			tileSet.RegisterPropPool(this);
		}
	}
}
