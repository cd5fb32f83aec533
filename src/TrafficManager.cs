/*
 * Scene-wide traffic settings reached through the static Get: drive side, traffic light wait time,
 * generation density and generation style. The first instance to wake becomes Get, and later ones
 * only log an error. OnDestroy clears Get only when the destroyed object is that instance.
 */
using UnityEngine;

public class TrafficManager : MonoBehaviour
{
    private static TrafficManager g_instance = null;
    public static TrafficManager Get
    {
        get
        {
            return g_instance;
        }
    }

    public enum EDriveSide
    {
        k_eRightHandDrive,
        /// <summary>
        /// An alias with value 0, so k_eLeftHandDrive takes value 1.
        /// </summary>
        k_eRight = k_eRightHandDrive,
        k_eLeftHandDrive,
    }
    public EDriveSide m_eDriveSide = EDriveSide.k_eRightHandDrive;

    public float m_fTrafficLightWaitTime = 3f;

    public int m_nTrafficGenDensity = 4;

    public enum ETrafficGenStyle
    {
        k_eDefault,
        k_eEven,
        k_ePositiveQueue,
        k_eNegativeQueue
    }
    public ETrafficGenStyle m_eTrafficGenStyle = ETrafficGenStyle.k_eEven;

    void Awake()
    {
        if (g_instance == null)
        {
            g_instance = this;
        }
        else
        {
            UnityEngine.Debug.Log("ERROR: More than one TrafficManager instance is not allowed.");
        }
    }

    // Use this for initialization
    void Start()
    {

    }

    void OnDestroy()
    {
        if (g_instance == this)
        {
            g_instance = null;
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
