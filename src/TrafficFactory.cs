/*
 * Recycles pre-built traffic vehicles, with one store per prefab index, each built from an
 * ObjectPool. Create takes a vehicle from that store and resets its AI; Destroy resets the vehicle
 * and puts it back on the free list. Callers must pass the same prefab index to both, which
 * TrafficAI keeps through SetFactory.
 */
using System.Collections.Generic;

using UnityEngine;

public class TrafficFactory
{
    private class ObjectStore
    {
        private LinkedList<GameObject> m_free;
        private LinkedList<GameObject> m_active;

        public ObjectStore(ObjectPool pool)
        {
            m_free = new LinkedList<GameObject>();
            for(int i = 0; i < pool.m_objects.Length; ++i)
            {
                GameObject obj = pool.m_objects[i];
                TrafficAI ai = obj.GetComponent<TrafficAI>();
                // Awake runs here so the vehicle's cached components exist before Create or
                // Destroy call Reset on it.
                ai.Awake();
                m_free.AddLast(obj);
            }

            m_active = new LinkedList<GameObject>();
        }

        public GameObject Alloc()
        {
            GameObject ret = null;
            if (m_free.Count != 0)
            {
                ret = m_free.First.Value;
                m_free.RemoveFirst();
                m_active.AddLast(ret);
            }
            else
            {
                // No free vehicle: the first active one out of view is taken over and moved to the
                // end of the list, so the longest-held vehicles are checked first next time. If
                // all active vehicles are visible, null is returned.
                LinkedListNode<GameObject> current = m_active.First;
                while (current != null)
                {
                    TrafficAI ai = current.Value.GetComponent<TrafficAI>();
                    if (!ai.IsVisible)
                    {
                        break;
                    }
                    current = current.Next;
                }

                if (current != null)
                {
                    ret = current.Value;
                    m_active.Remove(current);
                    m_active.AddLast(current);
                    // Deactivated, as freed vehicles are, before it is handed out again.
                    ret.SetActive(false);
                }
            }
            return ret;
        }

        public void Free(GameObject obj)
        {
            obj.SetActive(false);
            m_active.Remove(obj);
            m_free.AddLast(obj);
        }

        public void Reset()
        {
            // Both lists become empty, so Alloc returns null afterwards; the vehicles themselves
            // are left untouched.
            m_free.Clear();
            m_active.Clear();
        }
    }

    private ObjectStore[] m_stores;

    public TrafficFactory(ObjectPool[] pools)
    {
        m_stores = new ObjectStore[pools.Length];
        for (int i = 0; i < pools.Length; ++i)
        {
            m_stores[i] = new ObjectStore(pools[i]);
        }
    }

    public int NumPrefabs
    {
        get { return m_stores.Length; }
    }

    public GameObject Create(int nPrefab)
    {
        GameObject ret = m_stores[nPrefab].Alloc();
        if (ret != null)
        {
            TrafficAI ai = ret.GetComponent<TrafficAI>();
            ai.Reset();
        }
        return ret;
    }

    public void Destroy(GameObject obj, int nPrefab)
    {
        TrafficAI ai = obj.GetComponent<TrafficAI>();
        ai.Reset();

        m_stores[nPrefab].Free(obj);
    }

    public void Reset()
    {
        foreach(var v in m_stores)
        {
            v.Reset();
        }
    }
}
