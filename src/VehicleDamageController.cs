/*
 * Applies staged collision damage to a vehicle and explodes it once. OnCollisionEnter turns each
 * qualifying hit into a force value and compares it with three thresholds. The first hit above the
 * high threshold swaps in damage meshes, enables joint breaking and plays effects; medium and low
 * hits only play effects, and they are accepted only after that first high hit. Update counts down
 * the low-hit cooldown and any explode timer set from outside, and once the vehicle is
 * high-damaged it waits for the car to slow down or for m_fMaxExplosionDelay to run out before
 * exploding. The first player hit also scores, and RestoreState returns every flag, mesh and joint
 * to its starting state.
 */
using UnityEngine;

public class VehicleDamageController : RestoreBehaviour
{
    /// <summary>
    /// These are indices into m_nParticlePoolHashCodes, one per effect name.
    /// </summary>
    const int k_nParticleSystemDamageLow = 0;
    const int k_nParticleSystemDamageMedium = 1;
    const int k_nParticleSystemDamageHigh = 2;
    const int k_nParticleSystemExplosion = 3;
    const int k_nNumParticleSystems = 4;

    public string m_sImpactHighName;
    public string m_sImpactMediumName;
    public string m_sImpactLowName;
    public string m_sExplosionName;

    Transform m_transform;
    Rigidbody m_rigidbody;

    bool m_bDamagedHigh;
    bool m_bDamagedMedium;
    /// <summary>
    /// Counts Update frames, not seconds, after a low hit, and further low hits are ignored while
    /// it is above zero.
    /// </summary>
    int m_iDamagedLowDelayTimer;
    bool m_bExploded;
    /// <summary>
    /// Set by any processed collision and exposed through Moved; Start clears it.
    /// </summary>
    bool m_bMoved;
    /// <summary>
    /// Becomes true on the first Update in which the explode timer is positive and stays true until
    /// RestoreState. While true, later hits also apply recoil.
    /// </summary>
    bool m_bStartedExplodeTimer;

    MeshSwapper[] m_MeshSwappers;

    JointController[] m_JointControllers;

    public float m_fRecoilForceScale = 0.35f;
    public float m_fDamageThresholdHigh = 30.0f;
    public float m_fDamageThresholdMedium = 20.0f;
    public float m_fDamageThresholdLow = 10.0f;

    public bool m_bUseCameraShake = true;
    public float m_fCameraShakeAmount = 0.1f;
    public float m_fCameraShakeDuration = 0.5f;

    public bool m_bEmitParticles = true;

    public bool m_bAllowExplosion = true;
    public Vector3 m_vExplosionOffset = Vector3.zero;
    public float m_fExplosionForce = 1000.0f;
    public float m_fLowPowerExplosionForce = 750.0f;
    public float m_fMaxExplosionDelay = 5.0f;
    /// <summary>
    /// Holds the inspector value of m_fMaxExplosionDelay so that RestoreState can refill the
    /// countdown that Update uses up.
    /// </summary>
    float m_fInitialMaxExplosionDelay;

    int m_iDamagedLowDelayTime = 40;

    private float   k_fMinForceDuringCutscenes = 35; // If the player hits a vehicle with this force during a cutscene it'll be the same as this value

    /// <summary>
    /// Pool handles looked up by name in Start; the array stays null when no ParticleSystemCache
    /// exists.
    /// </summary>
    int[] m_nParticlePoolHashCodes;

    /// <summary>
    /// A negative value means no countdown. A positive value counts down in Update and then leads
    /// into the explosion path.
    /// </summary>
    float m_fExplodeTimer = -1.0f;

    AudioSource m_audioSourceDestroy;
    AudioSource m_audioSourceImpact;

    /// <summary>
    /// Set on the first player hit so that the score and the stat are awarded only once per
    /// restore.
    /// </summary>
    bool m_bHasBeenHitByPlayer = false;

    public bool HitByPlayer { get { return m_bHasBeenHitByPlayer; } }

    public override void SaveState()
    {
        
    }

    public override void RestoreState()
    {
        m_bDamagedHigh = false;
        m_bDamagedMedium = false;
        m_iDamagedLowDelayTimer = 0;
        m_bExploded = false;
        m_bMoved = false;
        m_fExplodeTimer = -1.0f;
        m_bStartedExplodeTimer = false;
        m_bHasBeenHitByPlayer = false;
        m_fMaxExplosionDelay = m_fInitialMaxExplosionDelay;

        int nNumMeshSwappers = m_MeshSwappers.Length;
        for (int i = 0; i < nNumMeshSwappers; ++i)
        {
            m_MeshSwappers[i].RestoreOriginalMesh();
        }

        int nNumJointControllers = m_JointControllers.Length;
        for (int i = 0; i < nNumJointControllers; ++i)
        {
            m_JointControllers[i].Reset();
        }
    }

    public void Awake()
    {
        // Awake is public, so this early return keeps a second call from adding more AudioSources.
        if (m_transform != null)
        {
            return;
        }

        m_transform = transform;

        m_fInitialMaxExplosionDelay = m_fMaxExplosionDelay;

        m_rigidbody = rigidbody;

        m_MeshSwappers = GetComponentsInChildren<MeshSwapper>();

        m_JointControllers = GetComponentsInChildren<JointController>();

        // Only the explosion source takes its volume and falloff from the defaults here; the
        // impact source is given a volume with each shot.
        AudioManager.SoundParams cSoundParams = ZalnoviaSingleton<AudioManager>.Get.GetDefaultParams(AudioManager.SoundType.k_eExplode);

        m_audioSourceDestroy = gameObject.AddComponent<AudioSource>();
        m_audioSourceDestroy.loop = false;
        m_audioSourceDestroy.playOnAwake = false;
        m_audioSourceDestroy.clip = null;
        m_audioSourceDestroy.volume = cSoundParams.m_fVolume;
        m_audioSourceDestroy.minDistance = cSoundParams.m_fFalloffMin;
        m_audioSourceDestroy.maxDistance = cSoundParams.m_fFalloffMax;

        m_audioSourceImpact = gameObject.AddComponent<AudioSource>();
        m_audioSourceImpact.loop = false;
        m_audioSourceImpact.playOnAwake = false;
        m_audioSourceImpact.clip = null;
    }

	void Start ()
    {
        if (ParticleSystemCache.IsValid)
        {
            m_nParticlePoolHashCodes = new int[k_nNumParticleSystems];

            for (int i = 0; i < k_nNumParticleSystems; ++i)
            {
                // Every slot starts at -1 and is then replaced with the cache's code for the
                // matching effect name.
                m_nParticlePoolHashCodes[i] = -1;
            }

            m_nParticlePoolHashCodes[k_nParticleSystemDamageLow] = ParticleSystemCache.Get.GetPoolHashCode(m_sImpactLowName);
            m_nParticlePoolHashCodes[k_nParticleSystemDamageMedium] = ParticleSystemCache.Get.GetPoolHashCode(m_sImpactMediumName);
            m_nParticlePoolHashCodes[k_nParticleSystemDamageHigh] = ParticleSystemCache.Get.GetPoolHashCode(m_sImpactHighName);
            m_nParticlePoolHashCodes[k_nParticleSystemExplosion] = ParticleSystemCache.Get.GetPoolHashCode(m_sExplosionName);
        }

        m_bMoved = false;
    }

    void OnCollisionEnter(Collision collision)
    {
        GameObject gCollisionObject = collision.gameObject;
        // Only collisions with objects on layers 18, 8 or 13 are processed, and layer 10 counts
        // only after this vehicle has exploded. Anything else is ignored entirely.
        if (gCollisionObject.layer == 18 || 
            gCollisionObject.layer == 8 || 
            gCollisionObject.layer == 13 
            || ( gCollisionObject.layer == 10 && m_bExploded ) )
        {
            float fCollisionForce = 0.0f;

            Collider otherCollider = collision.collider;
            Vector3 vCollisionRelVelocity = collision.relativeVelocity;

            Vector3 vCollisionDirection = vCollisionRelVelocity.normalized;

            if (otherCollider.attachedRigidbody != null)
            {
                // The force is the relative velocity along the first contact normal times the
                // other body's mass, scaled by 0.001. For example, a speed of 20 along the normal
                // against a mass of 1500 gives 30, which does not exceed the default high
                // threshold of 30. A collider without a rigidbody leaves the force at 0.
                fCollisionForce = Vector3.Dot(collision.contacts[0].normal, vCollisionRelVelocity) * otherCollider.attachedRigidbody.mass;
                fCollisionForce *= 0.001f;
            }
            
            m_bMoved = true;

            // When there is no LevelManager, the other object is treated as not being a player.
            bool bCollidedWithPlayer = LevelManager.Get != null ? LevelManager.Get.IsAPlayer(otherCollider.gameObject) : false;

            if (bCollidedWithPlayer && LevelManager.Get.IsCutsceneControlling(gameObject))
            {
                // A player hit during a cutscene that controls this vehicle uses the fixed force
                // of 35, which is above the default high threshold and so causes high damage.
                fCollisionForce = k_fMinForceDuringCutscenes;
            }

            if (m_bDamagedHigh || m_bStartedExplodeTimer)
            {
                // After high damage, or once an explode timer has started, each hit pushes the car
                // by its relative velocity times its own mass times m_fRecoilForceScale.
                m_rigidbody.AddForce(vCollisionRelVelocity * m_rigidbody.mass * m_fRecoilForceScale, ForceMode.Impulse);
            }

            if (fCollisionForce > m_fDamageThresholdHigh && !m_bDamagedHigh)
            {
                int nNumMeshSwappers = m_MeshSwappers.Length;
                if (nNumMeshSwappers > 0)
                {
                    // The hit direction is projected onto the car's forward and right axes so that
                    // each MeshSwapper is told which side was struck.
                    float fDirectionForward = Vector3.Dot(m_transform.forward, vCollisionDirection);
                    float fDirectionSide = Vector3.Dot(m_transform.right, vCollisionDirection);

                    for (int i = 0; i < nNumMeshSwappers; ++i)
                    {
                        m_MeshSwappers[i].SwapToDamageMesh(fDirectionForward, fDirectionSide);
                    }
                }

                int nNumJointControllers = m_JointControllers.Length;
                for (int i = 0; i < nNumJointControllers; ++i)
                {
                    m_JointControllers[i].EnableBreak(true, false);
                }

                // make the camera shake
                if ( m_bUseCameraShake && bCollidedWithPlayer )
                {
                    // The shake scale falls with the damage level: 1.0 for high, 0.6 for medium
                    // and 0.3 for low.
                    DoCameraShake( 1.0f );
                }

                // play some particles (smoke)
                if (m_bEmitParticles)
                {
                    if (ParticleSystemCache.IsValid)
                    {
                        ParticleSystemCache.Get.Play(m_nParticlePoolHashCodes[k_nParticleSystemDamageHigh], m_transform, m_vExplosionOffset, Quaternion.identity);
                    }
                }

                // play impact sound
                PlayImpactSound(AudioManager.SoundType.k_eImpactLarge);

                m_bDamagedHigh = true;
            }
            else if (fCollisionForce > m_fDamageThresholdMedium && m_bDamagedHigh && !m_bDamagedMedium)
            {
                // make the camera shake
                if ( m_bUseCameraShake && bCollidedWithPlayer )
                {
                    DoCameraShake( 0.6f );
                }

                // play some particles (smoke)
                if (m_bEmitParticles)
                {
                    if (ParticleSystemCache.IsValid)
                    {
                        ParticleSystemCache.Get.Play(m_nParticlePoolHashCodes[k_nParticleSystemDamageMedium], m_transform, m_vExplosionOffset, Quaternion.identity);
                    }
                }

                // play impact sound
                PlayImpactSound(AudioManager.SoundType.k_eImpactMedium);

                // This branch is reached only after high damage. Because the first branch then
                // fails, the next hit above the medium threshold lands here, including one above
                // the high threshold, and it does so only once.
                m_bDamagedMedium = true;
            }
            else if (fCollisionForce > m_fDamageThresholdLow && m_bDamagedHigh && m_iDamagedLowDelayTimer == 0)
            {
                // make the camera shake
                if ( m_bUseCameraShake && bCollidedWithPlayer )
                {
                    DoCameraShake( 0.3f );
                }

                // play some particles (smoke)
                if (m_bEmitParticles)
                {
                    if (ParticleSystemCache.IsValid)
                    {
                        ParticleSystemCache.Get.Play(m_nParticlePoolHashCodes[k_nParticleSystemDamageLow], m_transform, m_vExplosionOffset, Quaternion.identity);
                    }
                }

                // Low hits can repeat, but only after high damage and only after the frame
                // cooldown has run out. Once the medium effect has been used, later hits above the
                // medium threshold also end up here.
                PlayImpactSound(AudioManager.SoundType.k_eImpactSmall);

                // do delay to stop multiple damaged sounds and camera shakes
                m_iDamagedLowDelayTimer = m_iDamagedLowDelayTime;
            }

            if (!m_bHasBeenHitByPlayer)
            {
                if (bCollidedWithPlayer)
                {
                    // In race mode the score and the stat are skipped, but the flag below is still
                    // set, so this car cannot award them later before a restore.
                    if (!ZalnoviaSingleton<GameManager>.Get.IsInRaceMode())
                    {
                        // award points for hitting this car
                        LevelManager.Get.UpdatePlayerScore(LevelManager.EPointsSource.k_eHitTrafficCar, m_transform, 0);

                        // incremement the stat
                        if (LevelManager.Get.CanScore())
                        {
                            ZalnoviaSingleton<StatsManager>.Get.IncrementInt("TrafficCarsHit", 1);
                        }
                    }

                    m_bHasBeenHitByPlayer = true;
                }
            }
        }
    }

    void PlayImpactSound(AudioManager.SoundType type)
    {
        if (m_audioSourceImpact && ZalnoviaSingleton<GameManager>.Get.IsSoundOn)
        {
            // play impact sound
            AudioManager.SoundParams defaults = ZalnoviaSingleton<AudioManager>.Get.GetDefaultParams(type);
            // The pitch is 1 plus a random offset within ±m_fMaxRandomPitchShift; for example, a
            // shift of 0.1 gives a pitch between 0.9 and 1.1.
            m_audioSourceImpact.pitch = 1.0f + (Random.Range(-defaults.m_fMaxRandomPitchShift, defaults.m_fMaxRandomPitchShift));
            m_audioSourceImpact.PlayOneShot(ZalnoviaSingleton<AudioManager>.Get.GetSound(type), defaults.m_fVolume);
        }
    }

    void Update()
    {
        if (m_iDamagedLowDelayTimer > 0)
        {
            // With the default of 40, low hits are accepted again 40 frames later.
            m_iDamagedLowDelayTimer--;
        }

        if (m_fExplodeTimer > 0.0f)
        {
            m_bStartedExplodeTimer = true;
            m_fExplodeTimer -= Time.deltaTime;
        }

        // An expired external timer sets the high-damage flag without swapping meshes or breaking
        // joints, so that the explosion check below runs.
        if ( m_fExplodeTimer <= 0.0f && m_bStartedExplodeTimer )
        {
            m_bDamagedHigh = true;
        }

        if (m_bDamagedHigh && !m_bExploded && m_bAllowExplosion)
        {
            if (m_fMaxExplosionDelay > 0.0f)
            {
                // This delay only counts down while the car is high-damaged, not yet exploded and
                // allowed to explode, and it is 5 s by default.
                m_fMaxExplosionDelay -= Time.deltaTime;
            }

            // The car explodes as soon as its speed is at most 1 or the delay has run out,
            // whichever happens first. m_bExploded then blocks this step until RestoreState.
            if (m_rigidbody.velocity.magnitude <= 1.0f || m_fMaxExplosionDelay <= 0.0f)
            {
                // The strongest shake is used only if the player hit the car or an external timer
                // started the explosion.
                if ( m_bUseCameraShake && ( m_bHasBeenHitByPlayer || m_bStartedExplodeTimer ) )
                {
                    DoCameraShake( 2.0f );
                }

                // play some particles (smoke)
                if (ParticleSystemCache.IsValid)
                {
                    ParticleSystemCache.Get.Play(m_nParticlePoolHashCodes[k_nParticleSystemExplosion], m_transform, m_vExplosionOffset, Quaternion.identity);
                }

                // Setting explosion force down for low power mode
                float fCurrentExplosionForce = GameManager.PlatformPowerIndex == 0 ? m_fLowPowerExplosionForce : m_fExplosionForce;

                // The upward force is multiplied by the mass, so vehicles of different mass get
                // the same acceleration. A power index of 0 uses the lower force, 750 instead of
                // 1000 by default.
                m_rigidbody.AddForceAtPosition(Vector3.up * fCurrentExplosionForce * m_rigidbody.mass, m_transform.position);

                if (m_audioSourceDestroy && ZalnoviaSingleton<GameManager>.Get.IsSoundOn)
                {
                    // play explosion sound
                    AudioManager.SoundParams defaults = ZalnoviaSingleton<AudioManager>.Get.GetDefaultParams(AudioManager.SoundType.k_eExplode);
                    m_audioSourceDestroy.pitch = 1.0f + (Random.Range(-defaults.m_fMaxRandomPitchShift, defaults.m_fMaxRandomPitchShift));
                    m_audioSourceDestroy.PlayOneShot(ZalnoviaSingleton<AudioManager>.Get.GetSound(AudioManager.SoundType.k_eExplode), defaults.m_fVolume);
                }

                m_bExploded = true;
            }
        }
    }

    void DoCameraShake(float fScale)
    {
        // The camera shakes only while the level is playing. The offset is equal on all three
        // axes; for example, an amount of 0.1 at scale 2.0 gives (0.2, 0.2, 0.2) for
        // m_fCameraShakeDuration seconds.
        if (LevelManager.IsValid && LevelManager.State == LevelManager.ELevelState.k_ePlaying)
        {
            // camera shake
            float fCameraShakeAmount = m_fCameraShakeAmount * fScale;
            Vector3 vShakeOffset = Vector3.one;
            vShakeOffset *= fCameraShakeAmount;

            SimpleShakePosition oCameraShakePosition = LevelManager.GetCameraShakePosition();

            SimpleShakeRotation oCameraShakeRotation = LevelManager.GetCameraShakeRotation();

            if (oCameraShakePosition != null)
            {
                oCameraShakePosition.Shake(vShakeOffset, m_fCameraShakeDuration);
            }

            if (oCameraShakeRotation != null)
            {
                oCameraShakeRotation.Shake(vShakeOffset, m_fCameraShakeDuration);
            }
        }
    }

    public float ExplodeTimer
    {
        get
        {
            return m_fExplodeTimer;
        }
        set
        {
            // A positive value starts the countdown on the next Update, and
            // VehicleTriggerExplosion sets it this way.
            m_fExplodeTimer = value;
        }
    }

    public bool Exploded
    {
        get
        {
            return m_bExploded;
        }
    }

    public bool Moved
    {
        get
        {
            return m_bMoved;
        }
    }
}
