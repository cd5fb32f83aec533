/*
 * Plays splash particles when an object on the enemy, player, prop or traffic layer enters this
 * trigger at the water surface. Start resolves pool hash codes for the two particle systems by
 * name from ParticleSystemCache and stores them by slot index. OnTriggerEnter flags cars as fallen
 * in, then picks the large splash or the trail from the body's vertical speed, and PlayParticles
 * looks up the stored code for that slot. The controller disables itself when there is no
 * LevelManager or no collider.
 */
using UnityEngine;

public class WaterSplashController : MonoBehaviour
{
    private const int k_nParticleSystemSplashLarge = 0;
    private const int k_nParticleSystemSplashTrail = 1;
    private const int k_nNumParticleSystems = 2;
    
    public float m_fWaterHeight;
    
    /// <summary>
    /// Downward speed limit for the large splash: a body with velocity.y of -5 gives -5 &lt; -3 and
    /// splashes large, while -2 gets the trail.
    /// </summary>
    private float m_fSplashLargeThreshold = -3f;

    private Transform m_transform;
    
    private int[] m_nParticlePoolHashCodes;
    public string m_sSplashLargeName = "SplashLarge";
    public string m_sSplashTrailName = "SplashTrail";

    private void Awake()
    {
        m_transform = transform;
    }

	// Use this for initialization
    void Start()
    {
        if (!LevelManager.Get || !collider)
        {
			enabled = false;
            return;
        }
        
        if (ParticleSystemCache.IsValid)
        {
            m_nParticlePoolHashCodes = new int[k_nNumParticleSystems];
            for (int i = 0; i < k_nNumParticleSystems; i++)
            {
                // Both slots start at -1 before the name lookups below overwrite them.
                m_nParticlePoolHashCodes[i] = -1;
            }

            m_nParticlePoolHashCodes[k_nParticleSystemSplashLarge] = ParticleSystemCache.Get.GetPoolHashCode(m_sSplashLargeName);
            m_nParticlePoolHashCodes[k_nParticleSystemSplashTrail] = ParticleSystemCache.Get.GetPoolHashCode(m_sSplashTrailName);
        }
    }

    private void OnTriggerEnter(Collider coll) 
    {
        if (coll.gameObject.layer != CollisionLayers.k_nEnemy
            && coll.gameObject.layer != CollisionLayers.k_nPlayer
            && coll.gameObject.layer != CollisionLayers.k_nProp
            && coll.gameObject.layer != CollisionLayers.k_nTraffic)
        {
            return;
        }

        // Special case for cars who fell into this water; set a flag so cars will drive off the top of the cliff,
        //   to facilitate the Wingman special
        CarPhysics carPhysics = coll.gameObject.GetComponent<CarPhysics>();
        
        if (carPhysics != null)
        {
            carPhysics.FellIntoWater = true;
        }
        
        Transform collisionObjectTransform = coll.transform;
        Vector3 vSplash = collisionObjectTransform.position;
        // The splash keeps the entry point's x and z but sits at the water surface height.
        vSplash.y = m_fWaterHeight;

        Rigidbody rigidBody = coll.attachedRigidbody;

        if (rigidBody)
        {
            // The dot product with up is just velocity.y.
            if (Vector3.Dot(rigidBody.velocity, Vector3.up) < m_fSplashLargeThreshold)
            {
                // The large splash is parented to the water object, so its position is converted
                // into the water's local space.
                PlayParticles(m_transform.InverseTransformPoint(vSplash), m_transform, k_nParticleSystemSplashLarge);
    
                if (!rigidBody.isKinematic)
                {
                    // Slow them down when they hit the water, to make the splash less dramatic
                    Vector3 vVelocity = coll.attachedRigidbody.velocity;
                    // Horizontal speed drops to a twentieth and vertical speed to a fifth, so (10,
                    // -8, 0) becomes (0.5, -1.6, 0).
                    vVelocity.x /= 20f;
                    vVelocity.y /= 5f;
                    vVelocity.z /= 20f;
                    coll.attachedRigidbody.velocity = vVelocity;
                }
            }
            else
            {
                // Slower entries get a trail parented to the entering object, offset by (0, water
                // height minus object y, 0) expressed in that object's local axes.
                PlayParticles(collisionObjectTransform.InverseTransformDirection(vSplash - collisionObjectTransform.position), collisionObjectTransform, k_nParticleSystemSplashTrail);
            }
        }
    }


    /// <summary>
    /// iHashCode is a slot index (0 or 1) into m_nParticlePoolHashCodes, not the hash itself.
    /// </summary>
    private void PlayParticles(Vector3 vPosition, Transform tParent, int iHashCode) {
        if (ParticleSystemCache.IsValid)
        {
            ParticleSystemCache.Get.Play(m_nParticlePoolHashCodes[iHashCode], tParent, vPosition, Quaternion.identity); 
        }
    }
}
