/*
 * Records recent state strings with their Time.time stamps, and navigation samples (own position,
 * target, throttle), in fixed-size circular buffers, each driven by a running count. Nothing is
 * recorded while the component is disabled. Awake must run first, because it caches the transform
 * and allocates both buffers.
 */
using UnityEngine;

public class AttackAIDebug : MonoBehaviour
{
    #region MEMBER_VARIABLES
    const float k_fStateHistoryBorder = 5;
    const float k_fStateHistoryLabelX = 5;
    const float k_fStateHistoryLabelY = 205f;
    const float k_fStateHistoryLabelW = 345f;
    const float k_fStateHistoryLabelH = 20f;
    const int   k_nMaxNumStateHistoryEntries = 25;
    const int   k_nMaxNumNavigationHistoryEntries = 150;

    Transform m_transform;
    struct StateHistoryEntry
    {
        public float m_fTime;
        public string m_sState;
    }
    StateHistoryEntry[] m_stateHistory;
    int m_nStateHistoryCount;

    struct NavigationHistoryEntry
    {
        public Vector3 m_vCurrentPosition;
        public Vector3 m_vTargetPosition;
        public float m_fThrottle;
    }
    NavigationHistoryEntry[] m_navigationHistory;
    int m_nNavigationHistoryCount;
    #endregion
    #region MONOBEHAVIOUR_METHODS
    void Awake()
    {
        m_transform = transform;
        m_stateHistory = new StateHistoryEntry[k_nMaxNumStateHistoryEntries];
        m_navigationHistory = new NavigationHistoryEntry[k_nMaxNumNavigationHistoryEntries];
    }

    void Update()
    {
    }
    #endregion
    #region PUBLIC_METHODS
    public void AddToStateHistory(string sState)
    {
        if (!this.enabled)
            return;

        // The running count modulo capacity picks the slot, so the 26th entry (count 25)
        // overwrites slot 0 and the buffer keeps the latest 25.
        int i = m_nStateHistoryCount % k_nMaxNumStateHistoryEntries;
        m_stateHistory[i].m_fTime = Time.time;
        m_stateHistory[i].m_sState = sState;

        // The count keeps growing past capacity, so it is the total recorded, not the number of
        // filled slots.
        m_nStateHistoryCount++;

        ZalnoviaCore.DebugLog(sState);
    }

    public void AddToNavigationHistory(Vector3 vTargetPosition, float fThrottle)
    {
        if (!this.enabled)
            return;

        int i = m_nNavigationHistoryCount % k_nMaxNumNavigationHistoryEntries;
        m_navigationHistory[i].m_vCurrentPosition = m_transform.position;
        m_navigationHistory[i].m_vTargetPosition  = vTargetPosition;
        m_navigationHistory[i].m_fThrottle        = fThrottle;

        m_nNavigationHistoryCount++;
    }

    /// <summary>
    /// Only the counts reset, and old entries stay in the arrays until they are overwritten.
    /// </summary>
    public void Clear()
    {
        m_nStateHistoryCount = 0;
        m_nNavigationHistoryCount = 0;
    }
    #endregion
}
