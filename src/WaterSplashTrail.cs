/*
 * Keeps a playing particle system at the height it started at while it follows its parent
 * horizontally with no rotation, so a trail parented to a moving object stays level on the water.
 */
using UnityEngine;

public class WaterSplashTrail : MonoBehaviour
{
    private ParticleSystem m_pThisParticleSystem;

    private Transform m_transform;
    
    private float m_fInitialY;
    
    private void Awake()
    {
        m_transform = transform;
        
        m_pThisParticleSystem = GetComponent<ParticleSystem>();
        
        if (m_pThisParticleSystem == null)
        {
			enabled = false;
            return;
        }
    }

    private void Start()
    {
        // The height is captured once, so later parent motion never changes it.
        m_fInitialY = m_transform.position.y;
    }

    // Update is called once per frame
    void Update()
    {
        if (m_pThisParticleSystem.isPlaying)
        {
            Vector3 position = m_transform.parent.position;
            position.y = m_fInitialY;
            m_transform.position = position;
            m_transform.rotation = Quaternion.identity;
        }
    }
}
