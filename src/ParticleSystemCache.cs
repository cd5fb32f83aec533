/*
 * Pools pre-instantiated particle-system objects under a "CachedParticles" root, one pool per
 * prefab, keyed by the prefab name's string hash. Awake builds a pool for each inspector def, and
 * GetPoolHashCode adds a one-instance pool on demand; callers keep the returned hash and pass it
 * to Play. Play takes the pool's next instance in round-robin order and reparents and activates
 * it. Every frame, Update returns finished instances to the root. ReleasePoolParticles finds
 * instances through their ParticleSystemCacheInfo tags and returns them before their new parent is
 * destroyed. The first instance becomes the static singleton, and later ones disable themselves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class ParticleSystemCache : MonoBehaviour
{
    #region class ParticleSystemInstance
    /// <summary>
    /// One instantiated prefab: Initialise leaves it inactive under the root, Play attaches it to a
    /// caller, and Release brings it back.
    /// </summary>
    private class ParticleSystemInstance
    {
        // Public properties.
        public Transform Parent { get { return m_oParticleSystem.transform.parent; } }
        public float PlayTime { get { return m_fPlayTime; } }
        public bool IsFinished
        {
            get
            {
                // Finished means played and past one duration. Example: played at 10.0 with
                // duration 2, it is finished once Time.time exceeds 12.0.
                if (m_fPlayTime > 0.0f &&
                    m_oParticleSystem != null &&
                    Time.time > m_fPlayTime + m_oParticleSystem.duration)
                    return true;

                return false;
            }
        }
        /// <summary>
        /// False when the prefab has no ParticleSystem or the object has been destroyed, since
        /// Unity's null check covers destroyed objects.
        /// </summary>
        public bool IsParticleSystemValid { get { return(m_oParticleSystem != null); } }

        // Member data.
        private GameObject m_oParticleSystemObject;
        private ParticleSystem m_oParticleSystem;
        /// <summary>
        /// Time.time of the last Play; 0 marks an idle instance, and Release resets it.
        /// </summary>
        private float m_fPlayTime;

        // Public methods.
        public void Initialise(GameObject oPrefab, int nPoolHashCode, int nPoolIndex, Transform tParent)
        {
            m_oParticleSystemObject = UnityEngine.Object.Instantiate(oPrefab) as GameObject;
            if (m_oParticleSystemObject != null)
            {
                m_oParticleSystemObject.transform.parent = tParent;

                m_oParticleSystem = m_oParticleSystemObject.GetComponent<ParticleSystem>();
                if (m_oParticleSystem != null)
                {
                    Transform transform = m_oParticleSystem.transform;
                    transform.localPosition = Vector3.zero;
                    transform.localRotation = Quaternion.identity;
                }

                // The tag records the pool key and slot so ReleasePoolParticles can find this
                // instance from the GameObject alone.
                ParticleSystemCacheInfo oParticleSystemCacheInfo = m_oParticleSystemObject.AddComponent<ParticleSystemCacheInfo>();
                if (oParticleSystemCacheInfo != null)
                {
                    oParticleSystemCacheInfo.PoolHashCode = nPoolHashCode;
                    oParticleSystemCacheInfo.PoolIndex = nPoolIndex;
                }

                // Stays inactive until its first Play.
                m_oParticleSystemObject.SetActive(false);
            }
        }
        public void Play(Transform tParent, Vector3 vLocalPosition, Quaternion qLocalOrientation)
        {
            // Requires a ParticleSystem component; Play moves that component's transform onto the
            // caller's parent.
            Transform transform = m_oParticleSystem.transform;
            transform.parent = tParent;
            transform.localPosition = vLocalPosition;
            transform.rotation = qLocalOrientation;
            m_oParticleSystemObject.SetActive(true);
            m_oParticleSystem.Play();

            // Read by IsFinished and by the pool's reuse check.
            m_fPlayTime = Time.time;
        }
        public void Stop()
        {
            if (m_oParticleSystem != null)
            {
                m_oParticleSystem.Stop();
                m_oParticleSystem.Clear();
                m_oParticleSystem.time = 0.0f;
            }
        }
        /// <summary>
        /// Stopping, clearing and rewinding remove live particles at once, so a reused instance
        /// starts fresh under the root at the origin.
        /// </summary>
        public void Release(Transform tParent)
        {
            m_fPlayTime = 0.0f;

            if (m_oParticleSystem != null)
            {
                Transform transform = m_oParticleSystem.transform;
                m_oParticleSystem.Stop();
                m_oParticleSystem.Clear();
                m_oParticleSystem.time = 0.0f;
                transform.parent = tParent;
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
                m_oParticleSystemObject.SetActive(false);
            }
        }
    }

    #endregion

    #region class ParticleSystemPoolDef
    /// <summary>
    /// Serializable so the defs can be edited in the inspector.
    /// </summary>
    [Serializable]
    public class ParticleSystemPoolDef
    {
        public int m_nPoolSize;
        public string m_sDefaultPrefabName;
        /// <summary>
        /// Used instead of the default prefab when GameManager.PlatformPowerIndex is 0 and this
        /// name is non-empty.
        /// </summary>
        public string m_sLowPowerPrefabName;
    }
    #endregion

    #region class ParticleSystemPool

    /// <summary>
    /// Fixed-size ring of instances built from one prefab.
    /// </summary>
    public class ParticleSystemPool
    {
        // Public properties.
        public int Count
        {
            get
            {
                if (m_oParticleSystemInstances != null)
                    return m_oParticleSystemInstances.Length;

                return 0;
            }
        }

        // Member data.
        private Transform m_tParent;
        private ParticleSystemInstance[] m_oParticleSystemInstances;
        /// <summary>
        /// Slot the next Play uses; wraps to 0 at the end of the array.
        /// </summary>
        private int m_nParticleSystemInstanceIndex;

        // Public methods.
        public void Update()
        {
            // Per-frame sweep that returns every finished instance to the pool root.
            for (int nIndex = m_oParticleSystemInstances.Length, nLoop = 0; nLoop < nIndex; nLoop++)
            {
                ParticleSystemInstance oParticleSystemInstance = m_oParticleSystemInstances[nLoop];

                if (oParticleSystemInstance.IsFinished)
                    oParticleSystemInstance.Release(m_tParent);
            }
        }
        public void Create(int nPoolHashCode, ParticleSystemPoolDef oParticleSystemPoolDef, Transform tParent)
        {
            string sPrefabName = oParticleSystemPoolDef.m_sDefaultPrefabName;
            if (GameManager.PlatformPowerIndex == 0 && !string.IsNullOrEmpty(oParticleSystemPoolDef.m_sLowPowerPrefabName))
                sPrefabName = oParticleSystemPoolDef.m_sLowPowerPrefabName;

            // If the prefab fails to load, the array stays null and Count is 0, so the caller
            // skips registering the pool.
            GameObject oGameObject = Resources.Load(sPrefabName) as GameObject;
            if (oGameObject != null)
            {
                int nPoolSize = oParticleSystemPoolDef.m_nPoolSize;
                // A pool size of 0 also leaves Count at 0.
                m_oParticleSystemInstances = new ParticleSystemInstance[nPoolSize];

                if (m_oParticleSystemInstances != null)
                {
                    for (int nLoop = 0; nLoop < nPoolSize; nLoop++)
                    {
                        m_oParticleSystemInstances[nLoop] = new ParticleSystemInstance();
                        if (m_oParticleSystemInstances[nLoop] != null)
                        {
                            m_oParticleSystemInstances[nLoop].Initialise(oGameObject, nPoolHashCode, nLoop, tParent);
                        }
                    }
                }

                m_tParent = tParent;
            }
        }
        public void Play(Transform tParent, Vector3 vLocalPosition, Quaternion qLocalRotation)
        {
            ParticleSystemInstance oParticleSystemInstance = m_oParticleSystemInstances[m_nParticleSystemInstanceIndex];
            // The next slot is taken even if it is still playing, and its effect is cut short.
            // Example: a pool of 3 given a fourth Play reuses slot 0.
            if (oParticleSystemInstance.PlayTime > 0.0f)
                oParticleSystemInstance.Release(m_tParent);

            oParticleSystemInstance.Play(tParent, vLocalPosition, qLocalRotation);

            ++m_nParticleSystemInstanceIndex;
            if (m_nParticleSystemInstanceIndex == m_oParticleSystemInstances.Length)
                m_nParticleSystemInstanceIndex = 0;
        }
        /// <summary>
        /// Returns every instance currently parented to tParent.
        /// </summary>
        public void Release(Transform tParent)
        {
            for (int nIndex = m_oParticleSystemInstances.Length, nLoop = 0; nLoop < nIndex; nLoop++)
            {
                ParticleSystemInstance oParticleSystemInstance = m_oParticleSystemInstances[nLoop];

                if (oParticleSystemInstance.IsParticleSystemValid && oParticleSystemInstance.Parent == tParent)
                    oParticleSystemInstance.Release(m_tParent);
            }
        }
        public void Release(int nPoolIndex)
        {
            // An index past the end is ignored.
            if (nPoolIndex < m_oParticleSystemInstances.Length)
            {
                ParticleSystemInstance oParticleSystemInstance = m_oParticleSystemInstances[nPoolIndex];

                if (oParticleSystemInstance.IsParticleSystemValid)
                    oParticleSystemInstance.Release(m_tParent);
            }
        }
    }
    #endregion

    // Static properties
    private static ParticleSystemCache g_instance = null;
    /// <summary>
    /// Null before the first Awake and after OnDestroy.
    /// </summary>
    public static ParticleSystemCache Get { get { return g_instance; } }
    public static bool IsValid { get { return g_instance != null; } }

    // Configurable constants
    private const int k_nDefaultPoolSize = 1;

    /// <summary>
    /// Pools configured in the inspector and built in Awake.
    /// </summary>
    public ParticleSystemPoolDef[] m_oParticleSystemPoolDefs;
    /// <summary>
    /// Scratch def with pool size 1, reused by GetPoolHashCode for every on-demand pool.
    /// </summary>
    ParticleSystemPoolDef m_oParticleSystemPoolDef;

    // Member data.
    private Dictionary<int, ParticleSystemPool> m_oParticleSystemPools;
    /// <summary>
    /// Parent of every idle instance, created at the world origin.
    /// </summary>
    private GameObject m_cachedParticlesRoot;

    // Debugging methods.
    [Conditional("PARTICLESYSTEMCACHE_LOG")]
    void ParticleSystemCacheLog(string msg) { UnityEngine.Debug.Log("ParticleSystemCache: " + msg); }
    /// <summary>
    /// Like the one above, these logging helpers are compiled out, with their arguments, unless
    /// PARTICLESYSTEMCACHE_LOG is defined.
    /// </summary>
    [Conditional("PARTICLESYSTEMCACHE_LOG")]
    void ParticleSystemCacheLogWarning(string msg) { UnityEngine.Debug.LogWarning("ParticleSystemCache: " + msg); }
    [Conditional("PARTICLESYSTEMCACHE_LOG")]
    void ParticleSystemCacheLogError(string msg) { UnityEngine.Debug.LogError("ParticleSystemCache: " + msg); }

    // Update
    void Awake()
    {
        // A duplicate cache disables itself and builds no pools.
        if (!g_instance)
            g_instance = this;
        else
        {
            this.enabled = false;
            return;
        }

        m_cachedParticlesRoot = new GameObject("CachedParticles");
        m_cachedParticlesRoot.transform.position = Vector3.zero;
        m_cachedParticlesRoot.transform.rotation = Quaternion.identity;

        m_oParticleSystemPools = new Dictionary<int, ParticleSystemPool>();
		if (m_oParticleSystemPools != null && m_oParticleSystemPoolDefs != null && m_oParticleSystemPoolDefs.Length > 0)
		{
			for (int nIndex = m_oParticleSystemPoolDefs.Length, nLoop = 0; nLoop < nIndex; nLoop++)
			{
				string sDefaultPrefabName = m_oParticleSystemPoolDefs[nLoop].m_sDefaultPrefabName;
				// The key hashes the default prefab name even when the low-power prefab is loaded,
				// so lookups always use the default name. Two defs with the same default name make
				// Dictionary.Add throw.
				int nPoolHashCode = sDefaultPrefabName.GetHashCode();

				ParticleSystemPool oParticleSystemPool = new ParticleSystemPool();
				if (oParticleSystemPool != null)
				{
					oParticleSystemPool.Create(nPoolHashCode, m_oParticleSystemPoolDefs[nLoop], m_cachedParticlesRoot.transform);
					// Only pools that created instances are registered.
					if (oParticleSystemPool.Count > 0)
						m_oParticleSystemPools.Add(nPoolHashCode, oParticleSystemPool);
				}
			}
		}
		
		m_oParticleSystemPoolDef = new ParticleSystemPoolDef();
		if (m_oParticleSystemPoolDef != null)
		{
			m_oParticleSystemPoolDef.m_nPoolSize = k_nDefaultPoolSize;
		}
    }
    /// <summary>
    /// Sweeps every pool each frame.
    /// </summary>
    void Update()
    {
        if (m_oParticleSystemPools != null)
        {
            Dictionary< int, ParticleSystemPool >.ValueCollection oValueCollection = m_oParticleSystemPools.Values;
            foreach (ParticleSystemPool oParticleSystemPool in oValueCollection)
            {
                oParticleSystemPool.Update();
            }
        }
    }

    /// <summary>
    /// Only the registered instance clears the static reference.
    /// </summary>
    void OnDestroy()
    {
        if (g_instance == this)
            g_instance = null;
    }

    /// <summary>
    /// Returns the hash even when the prefab failed to load. No pool is stored in that case, so
    /// Play with the hash does nothing and the next call tries to load the prefab again.
    /// </summary>
    public int GetPoolHashCode(string sPrefabName)
    {
        int nPoolHashCode = sPrefabName.GetHashCode();

        if (m_oParticleSystemPools != null && m_oParticleSystemPools.ContainsKey(nPoolHashCode))
            return nPoolHashCode;

        ParticleSystemPool oParticleSystemPool = new ParticleSystemPool();
        if (oParticleSystemPool != null)
        {
            // The scratch def carries the prefab name only for the duration of Create.
            m_oParticleSystemPoolDef.m_sDefaultPrefabName = sPrefabName;
            oParticleSystemPool.Create(nPoolHashCode, m_oParticleSystemPoolDef, m_cachedParticlesRoot.transform);
            m_oParticleSystemPoolDef.m_sDefaultPrefabName = string.Empty;
            if (oParticleSystemPool.Count > 0)
                m_oParticleSystemPools.Add(nPoolHashCode, oParticleSystemPool);
        }

        return nPoolHashCode;
    }

    /// <summary>
    /// An unknown hash is silently ignored.
    /// </summary>
    public void Play(int nPoolNameHashCode, Transform tParent, Vector3 vLocalPosition, Quaternion qLocalRotation)
    {
        ParticleSystemPool oParticleSystemPool;
        if (m_oParticleSystemPools.TryGetValue(nPoolNameHashCode, out oParticleSystemPool))
            oParticleSystemPool.Play(tParent, vLocalPosition, qLocalRotation);
    }

    /// <summary>
    /// Call before destroying the object so pooled instances under it go back to the root instead
    /// of being destroyed with it. Inactive children are searched only when bCheckInactiveChildren
    /// is true.
    /// </summary>
    public void ReleasePoolParticles(GameObject objectBeingDestroyed, bool bCheckInactiveChildren = false)
    {
        ParticleSystemCacheInfo[] oParticleSystemCacheInfos = objectBeingDestroyed.GetComponentsInChildren<ParticleSystemCacheInfo>(bCheckInactiveChildren);
        if (oParticleSystemCacheInfos != null)
        {
            for (int nIndex = oParticleSystemCacheInfos.Length, nLoop = 0; nLoop < nIndex; nLoop++)
            {
                ParticleSystemPool oParticleSystemPool;
                ParticleSystemCacheInfo oParticleSystemCacheInfo = oParticleSystemCacheInfos[nLoop];
                if (m_oParticleSystemPools.TryGetValue(oParticleSystemCacheInfo.PoolHashCode, out oParticleSystemPool))
                    oParticleSystemPool.Release(oParticleSystemCacheInfo.PoolIndex);
            }
        }
    }
}
