/*
 * Tag on each pooled particle object holding its pool key and slot index, both -1 until
 * ParticleSystemCache sets them.
 */
using UnityEngine;


public class ParticleSystemCacheInfo : MonoBehaviour
{
    private int m_nPoolHashCode = -1;
    private int m_nPoolIndex = -1;

    public int PoolHashCode
    {
        get { return m_nPoolHashCode; }
        set { m_nPoolHashCode = value; }
    }

    public int PoolIndex
    {
        get { return m_nPoolIndex; }
        set { m_nPoolIndex = value; }
    }
}
