/*
 * Deploys a spike strip when player one comes within range and animates it extending. Start
 * records the box collider's size and centre, the end object's local position and the spikes
 * object's local scale. DeploySpikeStrip stretches the trigger forward along local z and starts
 * the sparks, and Update then eases the end object and the spikes scale out by m_fSpikeStripLength
 * over k_fDeployTime seconds. RestoreState puts every recorded value back and clears the deployed
 * state so the strip can fire again, while OnDisable only stops the sparks.
 */
using UnityEngine;

public class SpikeStripTrigger : RestoreBehaviour
{
    /// <summary>
    /// The length of the extension animation in seconds. Elapsed time is divided by it to get a
    /// progress value from 0 to 1.
    /// </summary>
    const float k_fDeployTime = 1.5f;

    public GameObject m_oEndObject;
    public GameObject m_oSpikesObject;

    public ParticleSystem m_oSparksObject;

    Transform m_tTransform;
    Transform m_tEndObject;
    Transform m_tSpikesObject;
    BoxCollider m_cBoxCollider;

    /// <summary>
    /// These baselines are captured in Start. Deployment, the animation and RestoreState all work
    /// from them rather than from current values, so repeated deployments don't build on each
    /// other.
    /// </summary>
    Vector3 m_vBoxColliderSize;
    Vector3 m_vBoxColliderCenter;
    Vector3 m_vEndObjectLocalPosition;
    Vector3 m_vSpikesObjectLocalScale;

    bool m_bDeployed;
    float m_fDeployTime;

    public float m_fSpikeStripLength = 12.0f;
    public float m_fEndObjectLeeway = 0.35f;

    public float m_fTriggerRange = 40.0f;

    public override void SaveState()
    {
        
    }

    public override void RestoreState()
    {
        // Nothing changes before deployment, so an undeployed strip needs no reset.
        if (m_bDeployed)
        {
            // reset colliders
            if (m_cBoxCollider != null)
            {
                if (m_cBoxCollider.enabled == false)
                {
                    m_cBoxCollider.enabled = true;
                }
                 
                m_cBoxCollider.size = m_vBoxColliderSize;
                m_cBoxCollider.center = m_vBoxColliderCenter;
            }

            // reset game objects
            if (m_oEndObject != null)
            {
                m_tEndObject.localPosition = m_vEndObjectLocalPosition;
            }

            if (m_oSpikesObject != null)
            {
                m_tSpikesObject.localScale = m_vSpikesObjectLocalScale;
            }

            // stop the sparks as well
            if (m_oSparksObject != null)
            {
                if (m_oSparksObject.isPlaying == true)
                {
                    m_oSparksObject.Stop();
                    m_oSparksObject.Clear();
                }
            }

            m_bDeployed = false;
            m_fDeployTime = 0.0f;
        }
    }

	void Awake ()
    {
        m_tTransform = transform;
    }
	
	void Start ()
    {
        m_cBoxCollider = gameObject.GetComponent<BoxCollider>();
        if (m_cBoxCollider)
        {
            // Forcing the collider to be a trigger makes it report overlaps instead of blocking
            // physically.
            m_cBoxCollider.isTrigger = true;
            m_vBoxColliderCenter = m_cBoxCollider.center;
            m_vBoxColliderSize = m_cBoxCollider.size;
        }

        if (m_oEndObject)
        {
            m_tEndObject = m_oEndObject.transform;
            m_vEndObjectLocalPosition = m_tEndObject.localPosition;
        }

        if (m_oSpikesObject)
        {
            m_tSpikesObject = m_oSpikesObject.transform;
            m_vSpikesObjectLocalScale = m_tSpikesObject.localScale;
        }
    }

    void OnDisable()
    {
        if (m_bDeployed)
        {
            // stop the sparks as well
            if (m_oSparksObject != null)
            {
                if (m_oSparksObject.isPlaying == true)
                {
                    m_oSparksObject.Stop();
                    m_oSparksObject.Clear();
                }
            }
        }
    }

	void Update ()
    {
		if (!m_bDeployed)
        {
            Transform tPlayer = LevelManager.GetPlayer1().transform;
            if (tPlayer != null)
            {
                Vector3 vDistance = tPlayer.position - m_tTransform.position;
                // Comparing squared lengths avoids a square root, so the default range of 40 is
                // compared against 1600.
                float fTriggerRangeSq = m_fTriggerRange * m_fTriggerRange;
                if (vDistance.sqrMagnitude < fTriggerRangeSq)
                {
                    DeploySpikeStrip();
                }
            }
        }
        else
        {
            // Progress is capped at 1; for example, 0.75 s after deployment gives 0.5. The
            // animation below runs only while progress is under 1.
            float fDeployTimeScale = Mathf.Min((Time.time - m_fDeployTime) / k_fDeployTime, 1.0f);
            
            if (fDeployTimeScale < 1.0f)
            {
                if (m_oEndObject)
                {
                    float fEndObjectDesiredZ = m_vEndObjectLocalPosition.z + m_fSpikeStripLength;
                    Vector3 vEndObjectLocalPosition = m_tEndObject.localPosition;
                    // Once the end object has reached or passed its target z, it is no longer
                    // written.
                    if (vEndObjectLocalPosition.z < fEndObjectDesiredZ)
                    {
                        vEndObjectLocalPosition.z = MathUtils.EaseOutExpo(m_vEndObjectLocalPosition.z, fEndObjectDesiredZ, fDeployTimeScale);
                        m_tEndObject.localPosition = vEndObjectLocalPosition;
                    }
                }

                if (m_oSpikesObject)
                {
                    // The spikes stretch through their scale, so the length is added to the z
                    // scale rather than to a position.
                    float fSpikesObjectDesireZ = m_vSpikesObjectLocalScale.z + m_fSpikeStripLength;
                    Vector3 vSpikesObjectLocalScale = m_tSpikesObject.localScale;
                    if (vSpikesObjectLocalScale.z < fSpikesObjectDesireZ)
                    {
                        vSpikesObjectLocalScale.z = MathUtils.EaseOutExpo(m_vSpikesObjectLocalScale.z, fSpikesObjectDesireZ, fDeployTimeScale);
                        m_tSpikesObject.localScale = vSpikesObjectLocalScale;
                    }
                }
            }
        }
	}

    void DeploySpikeStrip()
    {
        m_bDeployed = true;
        m_fDeployTime = Time.time;

        // adjust the size of the trigger while we are deploying
        if (m_cBoxCollider)
        {
            // The trigger grows by the strip length minus the leeway (12 - 0.35 = 11.65 by
            // default) while its centre moves by half that (5.825). As a result, only the far face
            // moves and the near face stays where it was.
            float fColliderAdjustment = m_fSpikeStripLength - m_fEndObjectLeeway;
            Vector3 vColliderSize = m_vBoxColliderSize;
            vColliderSize.z += fColliderAdjustment;
            m_cBoxCollider.size = vColliderSize;

            float fHalfColliderAdjustment = fColliderAdjustment * 0.5f;
            Vector3 vColliderCenter = m_vBoxColliderCenter;
            vColliderCenter.z += fHalfColliderAdjustment;
            m_cBoxCollider.center = vColliderCenter;
        }

        if (m_oSparksObject != null)
        {
            // Clearing first removes any particles left from an earlier deployment before the
            // effect plays again.
            m_oSparksObject.Clear();
            m_oSparksObject.gameObject.SetActive(false);
            m_oSparksObject.gameObject.SetActive(true);
            m_oSparksObject.Play();
        }
    }
}
