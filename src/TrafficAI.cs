/*
 * Drives one pooled traffic vehicle along road sections with a small state machine: starting,
 * driving, stuck, resetting and dead. The class has no Update method, so outside code calls
 * UpdateAI. UpdateAI steers toward a look-ahead point in the vehicle's lane, moves the rigidbody
 * at a fixed drive height, and hands over to the next section at each section end. The vehicle's
 * place in the section's driving or non-driving lists and in the section's tile is kept in step
 * with its state, and Reset undoes all of it; the owning factory calls Reset when it hands a
 * vehicle out or takes it back. Collisions and triggers switch the state or call Crash, and
 * vehicles out of view are returned to the factory.
 */
using UnityEngine;
using System.Diagnostics;
using System.Linq;

public class TrafficAI : MonoBehaviour
{
    private const float k_fRigidBodyMass = 300f;
    private const float k_fRigidBodyDrag = 2f;
    private const float k_fRigidBodyAngularDrag = 0.5f;
    private const float k_fResetCamDistSqr = 50 * 50;

    /// <summary>
    /// Distance in world units that the steering target is pushed ahead along the section's forward
    /// normal, so the vehicle aims down its lane rather than at its own side.
    /// </summary>
    private const float k_fLookAhead = 4f;
    /// <summary>
    /// Seconds that each entry into the stuck state lasts before driving resumes.
    /// </summary>
    private const float k_fStuckTime = 3f;
    /// <summary>
    /// Seconds of stuck time before resetting. It is set only when entering stuck from another
    /// state, so repeated hits that renew the stuck timer keep running it down.
    /// </summary>
    private const float k_fResetTime = 10f;

    private const float k_fResetAvoidCollisionHeight = 100f;

    /// <summary>
    /// Passed as the second argument of ChooseLeastBusyRoad.
    /// </summary>
    private const int k_nMaxDisabledTraffic = 5;

    /// <summary>
    /// Relative speed that maps to impact strength 1: at 5 units per second the strength is 5/50 =
    /// 0.1, which equals the default crash sensitivity.
    /// </summary>
    private const float k_fMaxImpactStrengthVelocity = 50f;
    /// <summary>
    /// Fixed strengths for projectile and sonic boom hits. These call Crash without a threshold
    /// test and push harder than any computed strength, which is clamped to 1.
    /// </summary>
    private const float k_fProjectileImpactStrength = 2.5f;
    private const float k_fSonicBoomImpactStrength = 2f;
    private const float k_fCrashDrag = 1f;
    private const float k_fCrashAngularDrag = 0.5f;
    private const float k_fCrashStrengthForceScale = 15f;
    private const float k_fCrashExplosionRadius = 3f;
    private const float k_fCrashExplosionDepth = 1f;
    private const float k_fCrashStrengthTorqueScale = 10000f;

    public enum EAIState
    {
        k_eNone = 0,
        k_eStarting,
        k_eDriving,
        k_eStuck,
        k_eResetting,
        k_eDead
    }

    /// <summary>
    /// Cached in Awake, which is public because the factory calls it on each pooled object when it
    /// builds its store.
    /// </summary>
    private Transform m_transform;
    private Rigidbody m_rigidbody;
    private Renderer m_renderer;

    public float m_fAcceleration = 1f;
    public float m_fMaxSpeed = 10f;
    public float m_fTurnSpeed = 90f;
    /// <summary>
    /// Threshold on impact strength (0 to 1). At or above it, debris, powerup and heavier-body hits
    /// crash the vehicle; below it, some of these stop or disable it instead.
    /// </summary>
    public float m_fCrashSensitivity = 0.1f;

    private float m_fCurrentSpeed = 0f;

    private float m_fStuckTimer;
    private float m_fResetTimer;

    /// <summary>
    /// Start and Reset both set Starting, so a vehicle spends one UpdateAI in Starting before it
    /// counts as driving.
    /// </summary>
    private EAIState m_eAIState = EAIState.k_eDriving;

    /// <summary>
    /// Current is used while the vehicle is on a section; after ChooseNextRoadSection clears it,
    /// next is used while heading to the junction.
    /// </summary>
    private GameObject m_oCurrRoadSection;
    private GameObject m_oNextRoadSection;

    private RoadAISection m_currRoadAISection;
    private RoadAISection m_nextRoadAISection;

    /// <summary>
    /// Which way along the section the vehicle drives, as returned by GetDriveDirection; it also
    /// picks the lane and the sign of the look-ahead.
    /// </summary>
    private bool m_bDrivePositive = true;
    /// <summary>
    /// Set from the start position by GetDriveLaneFactor and turned into a lane index on each
    /// section with GetLaneFactorLane.
    /// </summary>
    private float m_fLaneFactor;

    private TrafficFactory m_trafficFactory;
    private int m_nPrefabIndex;

    /// <summary>
    /// Tile this vehicle is registered with; it is null after Reset until SetStartRoadSection sets
    /// it.
    /// </summary>
    private TrackTile m_tile;

    /// <summary>
    /// Calls to this method, including building the argument string, are dropped unless the
    /// TRAFFIC_LOG symbol is defined.
    /// </summary>
    [Conditional("TRAFFIC_LOG")]
    private void TrafficLog(string msg)
    {
        UnityEngine.Debug.Log("Traffic " + gameObject.name + ": " + msg);
    }

    /// <summary>
    /// True while any camera renders the vehicle; vehicles are recycled only when this is false.
    /// </summary>
    public bool IsVisible
    {
        get { return m_renderer.isVisible; }
    }

    public void SetFactory(TrafficFactory factory, int nPrefab)
    {
        m_trafficFactory = factory;
        m_nPrefabIndex = nPrefab;
    }

    /// <summary>
    /// The factory resets this vehicle and puts it back on its free list; SetFactory must have been
    /// called first.
    /// </summary>
    public void ReturnToFactory()
    {
        m_trafficFactory.Destroy(this.gameObject, m_nPrefabIndex);
    }

    public void Awake()
    {
        m_transform = transform;
        m_rigidbody = rigidbody;
        m_renderer = renderer;
    }

    /// <summary>
    /// Unregisters from the section and tile so their lists do not keep a destroyed vehicle.
    /// </summary>
    void OnDestroy()
    {
        Reset();
    }

    public void Reset()
    {
        if (m_currRoadAISection != null)
        {
            // The flag says which list the vehicle was counted in. It matches the add because
            // ChangeAIState moves the vehicle between the lists whenever it enters or leaves
            // driving.
            m_currRoadAISection.RemoveTrafficVehicle(gameObject, (m_eAIState == EAIState.k_eDriving));
        }

        m_eAIState = EAIState.k_eStarting;
        m_fCurrentSpeed = 0f;
        m_fStuckTimer = 0f;
        m_fResetTimer = 0f;

        if (m_rigidbody != null)
        {
            m_rigidbody.velocity = Vector3.zero;
            m_rigidbody.angularVelocity = Vector3.zero;
            m_rigidbody.useGravity = true;
            // Freezing Y keeps the vehicle at drive height; Crash and the dead state lift this so
            // the vehicle can tumble.
            m_rigidbody.constraints = RigidbodyConstraints.FreezePositionY;
        }

        m_oCurrRoadSection = null;
        m_oNextRoadSection = null;

        m_currRoadAISection = null;
        m_nextRoadAISection = null;

        if (m_tile != null)
        {
            m_tile.RemoveTraffic(this);
            m_tile = null;
        }
    }

    public void SetStartRoadSection(RoadAISection section)
    {
        // Direction comes from which way the vehicle faces and the lane factor from where it
        // stands, so the vehicle must be placed and rotated before this call.
        m_bDrivePositive = section.GetDriveDirection(m_transform.forward);

        section.GetDriveLaneFactor(m_transform.position, m_bDrivePositive, out m_fLaneFactor);

        m_oCurrRoadSection = section.gameObject;
        m_currRoadAISection = section;

        m_tile = m_currRoadAISection.Tile;
        m_tile.AddTraffic(this);

        m_oNextRoadSection = null;
        m_nextRoadAISection = null;

        // After Reset the state is Starting, so the vehicle is added as not driving; the first
        // UpdateAI then moves it to the driving list through ChangeAIState.
        m_currRoadAISection.AddTrafficVehicle(gameObject, (m_eAIState == EAIState.k_eDriving));
    }

    public void Start()
    {
        // Snaps the vehicle to drive height. Unity runs Start only once per component, so a reused
        // pooled vehicle relies on Reset and on UpdateAI setting Y each move.
        m_transform.position = new Vector3(m_transform.position.x, LevelManager.GetDriveHeight(true), m_transform.position.z);

        m_rigidbody.interpolation = RigidbodyInterpolation.None;
        m_rigidbody.constraints = RigidbodyConstraints.FreezePositionY;

        // Interpolation is enabled only on the high platform power tier.
        if (GameManager.PlatformPowerIndex == PlatformupPowerIndices.High)
        {
            m_rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
        }

        m_eAIState = EAIState.k_eStarting;
    }

    public void UpdateAI(bool bCheapUpdate = false)
    {
        float fTimeStep = Time.deltaTime;

        // A cheap update makes the rigidbody kinematic, so physics stops simulating it while
        // MovePosition and MoveRotation still place it.
        m_rigidbody.isKinematic = bCheapUpdate;

        switch (m_eAIState)
        {
            case EAIState.k_eStarting:
                ChangeAIState(EAIState.k_eDriving);
                break;

            case EAIState.k_eDriving:
            {
                    // Despawns when the active player is 150 units or more away (22500 is 150
                    // squared) and the vehicle is out of view.
                    GameObject oPlayer1 = LevelManager.GetPlayer1();
                    if (oPlayer1.activeSelf && oPlayer1.collider.enabled)
                    {
                        float fDistSqr = (m_transform.position - oPlayer1.transform.position).sqrMagnitude;
                        if (fDistSqr >= 22500f && !IsVisible)
                        {
                            ReturnToFactory();
                            return;
                        }
                    }

                    // Fallback target one unit straight ahead; both section branches overwrite it.
                    Vector3 vLookAtPos = m_transform.position + m_transform.forward;
                    if (m_oCurrRoadSection && m_currRoadAISection)
                    {
                        // Takes the lane position nearest the vehicle, then moves it k_fLookAhead
                        // along the section, negated when driving the negative way.
                        int nDriveLane = m_currRoadAISection.GetLaneFactorLane(m_fLaneFactor, m_bDrivePositive);
                        m_currRoadAISection.GetCorrectedLanePos(m_transform.position, nDriveLane, out vLookAtPos);
                        vLookAtPos += (m_currRoadAISection.GetForwardNormal() * (m_bDrivePositive ? k_fLookAhead : -k_fLookAhead));

                        if (m_currRoadAISection.GetPosReachedEnd(m_transform.position, m_bDrivePositive))
                        {
                            ChooseNextRoadSection();

                            // With no next section the vehicle stops on its current one and tries
                            // again next frame. This branch is also taken after a dead end
                            // returned the vehicle to the factory, because Reset cleared the next
                            // section.
                            if (m_nextRoadAISection == null)
                            {
                                m_fCurrentSpeed = 0f;
                                return;
                            }
                            else if (m_nextRoadAISection == m_currRoadAISection)
                            {
                                // Dead end: ChooseNextRoadSection kept the current section, so the
                                // next one is cleared and the vehicle stops.
                                m_nextRoadAISection = null;
                                m_fCurrentSpeed = 0f;
                                return;
                            }
                        }
                    }
                    else if (m_oNextRoadSection && m_nextRoadAISection)
                    {
                        // Heading to a junction: the target is an end point of the next section's
                        // lane, picked with the inverted drive direction.
                        int nDriveLane = m_nextRoadAISection.GetLaneFactorLane(m_fLaneFactor, m_bDrivePositive);
                        m_nextRoadAISection.GetEndLanePos(!m_bDrivePositive, nDriveLane, out vLookAtPos);
                        Vector3 vToJunction = (vLookAtPos - m_transform.position);
                        // A negative dot product means the point is now behind the vehicle, so it
                        // has reached the next section and switches to it.
                        if (Vector3.Dot(vToJunction, m_transform.forward) < 0f)
                        {
                            EnterRoadSection(m_nextRoadAISection);
                            return;
                        }
                    }
                    else
                    {
                        // With neither section set, the vehicle does not move.
                        return;
                    }

                    vLookAtPos.y = LevelManager.GetDriveHeight(true);

                    Vector3 vDirToLookAtPos = vLookAtPos - m_transform.position;

                    Quaternion qFromRot = m_transform.rotation;
                    Quaternion qToRot = Quaternion.LookRotation(vDirToLookAtPos, Vector3.up);
                    float fAngle = Quaternion.Angle(m_transform.rotation, qToRot);

                    // Turn rate is limited: fT is turnSpeed times dt divided by the angle, capped
                    // at 1. For example, 90 degrees per second at dt 0.02 allows 1.8 degrees, so a
                    // 30 degree error turns 0.06 of the way; at a 0 degree error the division
                    // gives infinity and the cap makes fT 1.
                    float fAng = m_fTurnSpeed * fTimeStep;
                    float fT = Mathf.Min(fAng / fAngle, 1.0f);

                    Quaternion qArcRot = Quaternion.Slerp(qFromRot, qToRot, fT);
                    m_rigidbody.MoveRotation(qArcRot);

                    // Speed ramps up linearly; with acceleration 1 and max speed 10, it reaches
                    // full speed after 10 seconds of driving.
                    m_fCurrentSpeed += m_fAcceleration * fTimeStep;
                    if (m_fCurrentSpeed > m_fMaxSpeed)
                    {
                        m_fCurrentSpeed = m_fMaxSpeed;
                    }

                    float fMoveDist = m_fCurrentSpeed * fTimeStep;

                    // Moves along the current facing rather than straight at the target, so the
                    // path bends only as fast as the turn limit allows.
                    Vector3 vNewPos = m_transform.position + (m_transform.forward * fMoveDist);
                    vNewPos.y = LevelManager.GetDriveHeight(true);

                    m_rigidbody.MovePosition(vNewPos);

                    // An up vector with y below 0.5 means the vehicle is tilted more than 60
                    // degrees from upright.
                    if (m_transform.up.y < 0.5f)
                    {
                        ChangeAIState(EAIState.k_eStuck);
                    }
                }
                break;

            case EAIState.k_eStuck:
                {
                    // The stuck timer runs down from 3 and the reset timer from 10. The reset
                    // timer falls only while stuck time remains, so one stuck spell takes about 3
                    // off it before driving resumes; hits that renew the stuck state keep it
                    // falling until it reaches Resetting.
                    m_fStuckTimer -= fTimeStep;

                    if (m_fStuckTimer > 0f)
                    {
                        m_fResetTimer -= fTimeStep;
                        if (m_fResetTimer <= 0f)
                        {
                            ChangeAIState(EAIState.k_eResetting);
                        }
                    }
                    else
                    {
                        ChangeAIState(EAIState.k_eDriving);
                    }
                }
                break;

            case EAIState.k_eResetting:
                {
                    // Waits until the vehicle is out of view before returning it to the factory.
                    if (!IsVisible)
                    {
                        ReturnToFactory();
                    }
                }
                break;

            // Dead vehicles stay as they are; the factory can reclaim one through Alloc once it is
            // out of view.
            case EAIState.k_eDead:
                break;
        }
    }

    /// <summary>
    /// Turns the vehicle around on a two-way section: flips the direction, recomputes the lane from
    /// the same lane factor, and snaps position and rotation onto that lane.
    /// </summary>
    private void SwapDirection()
    {
        if (m_currRoadAISection != null)
        {
            if (m_currRoadAISection.m_bOneWay == false)
            {
                m_bDrivePositive = !m_bDrivePositive;

                int nDriveLane = m_currRoadAISection.GetLaneFactorLane(m_fLaneFactor, m_bDrivePositive);

                Vector3 vNewPos = new Vector3();
                m_currRoadAISection.GetCorrectedLanePos(m_transform.position, nDriveLane, out vNewPos);

                m_transform.position = vNewPos;

                Vector3 vLaneDir;
                m_currRoadAISection.GetLaneDirection(nDriveLane, out vLaneDir);

                Quaternion qLaneRot = Quaternion.LookRotation(vLaneDir, Vector3.up);
                m_transform.rotation = qLaneRot;
            }
        }

    }

    /// <summary>
    /// Asks the current section for the least busy follow-on road. On success it records that road
    /// as next, sets the direction from the vector toward it, then unregisters from and clears the
    /// current section so UpdateAI steers for the junction.
    /// </summary>
    private void ChooseNextRoadSection()
    {
        if (m_oCurrRoadSection && m_currRoadAISection)
        {
            RoadAISection chosenddNextRoadAISection = m_currRoadAISection.ChooseLeastBusyRoad(m_bDrivePositive, k_nMaxDisabledTraffic);
            if (chosenddNextRoadAISection == null)
            {
                // No candidate: everything stays as it is, and the caller stops the vehicle.
                return;
            }

            m_nextRoadAISection = chosenddNextRoadAISection;
            if (m_nextRoadAISection)
            {
                // If road section is dead end then we are probably stuck
                if (m_nextRoadAISection == m_currRoadAISection)
                {
                    // A dead end seen while visible keeps the vehicle registered on its section;
                    // out of view, the vehicle goes back to the factory.
                    if (!IsVisible)
                    {
                        ReturnToFactory();
                    }
                    return;
                }

                m_oNextRoadSection = chosenddNextRoadAISection.gameObject;

                Vector3 vDirToNewRoadSection = m_oNextRoadSection.transform.position - m_transform.position;
                // Direction on the next section comes from the vector to its transform position,
                // not from the vehicle's facing.
                m_bDrivePositive = m_nextRoadAISection.GetDriveDirection(vDirToNewRoadSection);
            }

            m_currRoadAISection.RemoveTrafficVehicle(gameObject, (m_eAIState == EAIState.k_eDriving));

            m_oCurrRoadSection = null;
            m_currRoadAISection = null;
        }
    }

    /// <summary>
    /// Runs exit steps for the old state, then entry steps for the new one, then stores it. Dead
    /// cannot be left: leaving it rewrites the request to Dead.
    /// </summary>
    public void ChangeAIState(EAIState eNewAIState)
    {
        switch (m_eAIState)
        {
            case EAIState.k_eDriving:
                {
                    if (m_currRoadAISection)
                    {
                        // Leaving driving moves the vehicle from the section's driving count to
                        // its non-driving one, and entering driving below does the reverse, so
                        // Driving to Driving ends where it started.
                        m_currRoadAISection.RemoveTrafficVehicle(gameObject, true);
                        m_currRoadAISection.AddTrafficVehicle(gameObject, false);
                    }
                    break;
                }

            case EAIState.k_eStuck:
                {
                    m_fStuckTimer = 0f;
                    break;
                }

            case EAIState.k_eResetting:
                {
                    break;
                }

            case EAIState.k_eDead:
                {
                    eNewAIState = EAIState.k_eDead;
                    break;
                }

            default:
                break;
        }

        switch (eNewAIState)
        {
            case EAIState.k_eDriving:
                {
                    m_rigidbody.constraints = RigidbodyConstraints.FreezePositionY;

                    if (m_currRoadAISection)
                    {
                        m_currRoadAISection.RemoveTrafficVehicle(gameObject, false);
                        m_currRoadAISection.AddTrafficVehicle(gameObject, true);
                    }

                    break;
                }

            case EAIState.k_eStuck:
                {
                    // Exiting Stuck above zeroed the stuck timer, so every Stuck request refills
                    // it to 3.
                    m_fStuckTimer = k_fStuckTime;
                    if (m_eAIState != EAIState.k_eStuck)
                    {
                        m_fResetTimer = k_fResetTime;
                    }
                    m_fCurrentSpeed = 0f;
                    break;
                }

            case EAIState.k_eResetting:
                break;

            case EAIState.k_eDead:
                {
                    // Dead frees all constraints and enables gravity so the body can fall and
                    // roll.
                    m_rigidbody.useGravity = true;
                    m_rigidbody.constraints = RigidbodyConstraints.None;

                    break;
                }

            default:
                break;
        }

        m_eAIState = eNewAIState;
    }

    /// <summary>
    /// Dead and resetting vehicles ignore collisions. Impact strength is the relative speed divided
    /// by 50 and clamped to 0 to 1; for example, 20 units per second gives 0.4.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        if (m_eAIState == EAIState.k_eDead)
        {
            return;
        }

        var oCollObj = collision.gameObject;

        if(m_eAIState != EAIState.k_eResetting)
        {
            float fImpactStrength = Mathf.Clamp01(collision.relativeVelocity.magnitude / k_fMaxImpactStrengthVelocity);

            // Collision with another vehicle
            if (oCollObj.layer == (int)PLAYING_LAYERS.TRAFFIC && fImpactStrength < m_fCrashSensitivity)
            {
                // A gentle traffic hit stops the vehicle only if the contact is ahead of it or the
                // other body is heavier. A traffic hit at or above the sensitivity skips this
                // branch and is tested by the branches below.
                if (collision.contacts.Length > 0)
                {
                    Vector3 vToCollision = collision.contacts[0].point - m_transform.position;
                    float fDot = Vector3.Dot(m_transform.forward, vToCollision);
                    if (fDot > 0f || collision.gameObject.rigidbody.mass > m_rigidbody.mass)
                    {
                        ChangeAIState(EAIState.k_eStuck);
                    }
                }
            }

            // Collision with debris
            else if (oCollObj.layer == (int)PLAYING_LAYERS.DEBRIS)
            {
                // Strong debris hits crash the vehicle; weak ones straight ahead kill it without
                // any push.
                if (fImpactStrength >= m_fCrashSensitivity)
                {
                    Crash(collision.gameObject, fImpactStrength, collision.contacts[0].point);
                }
                else
                {
                    if (collision.contacts.Length > 0)
                    {
                        Vector3 vToCollision = collision.contacts[0].point - m_transform.position;
                        float fDot = Vector3.Dot(m_transform.forward, vToCollision);
                        if (fDot > 0f)
                        {
                            ChangeAIState(EAIState.k_eDead);
                        }
                    }
                }
            }

            else if (CollisionUtilities.IsProjectileCollision(oCollObj))
            {
                // Projectiles crash the vehicle with a fixed strength, whatever their speed.
                Crash(collision.gameObject, k_fProjectileImpactStrength, collision.contacts[0].point);
            }

            // Collision with player
            else if (collision.gameObject.rigidbody && collision.gameObject.rigidbody.mass > m_rigidbody.mass)
            {
                // Any other heavier rigidbody crashes the vehicle on a strong hit. On a weak hit,
                // the vehicle's constraints are freed so it can be knocked over, and it stops.
                if (fImpactStrength >= m_fCrashSensitivity)
                {
                    Crash(collision.gameObject, fImpactStrength, collision.contacts[0].point);
                }
                else
                {
                    m_rigidbody.useGravity = true;
                    m_rigidbody.constraints = RigidbodyConstraints.None;
                    ChangeAIState(EAIState.k_eStuck);
                }
            }
        }
    }

    void OnCollisionStay(Collision collision)
    {
        if (m_eAIState == EAIState.k_eDead)
        {
            return;
        }
    }

    /// <summary>
    /// Pushes the vehicle sideways and rolls it, then marks it Dead. The push axis is horizontal
    /// and perpendicular to the direction from the vehicle to the contact, flipped so it has no
    /// negative component along the vector from the contact to the other object's centre.
    /// </summary>
    private void Crash(GameObject collObj, float fImpactStrength, Vector3 contactPoint)
    {        
        m_rigidbody.useGravity = true;
        m_rigidbody.constraints = RigidbodyConstraints.None;

        Vector3 vForceDir = (contactPoint - m_transform.position).normalized;

        // Tip upsidedown
        Vector3 vRight = Vector3.Cross(vForceDir, Vector3.up);
        Vector3 vUp = Vector3.up;
        Vector3 vToHit = collObj.transform.position - contactPoint;
        float fDot = Vector3.Dot(vRight, vToHit);
        if (fDot < 0f)
        {
            vRight = -vRight;
            vUp = -vUp;
        }

        // Force and torque both scale with mass: strength 0.4 on a body of mass 300 gives an
        // impulse of 0.4 × 15 × 300 = 1800 along the axis. A contact at the vehicle's own position
        // gives a zero axis and no push.
        m_rigidbody.AddForce(vRight * fImpactStrength * k_fCrashStrengthForceScale * m_rigidbody.mass, ForceMode.Impulse);
        m_rigidbody.AddTorque(vRight * fImpactStrength * k_fCrashStrengthTorqueScale * (1 + m_rigidbody.angularDrag) * m_rigidbody.mass, ForceMode.Impulse);

        ChangeAIState(EAIState.k_eDead);

        // Commentary plays on every crash, including the fixed-strength projectile and sonic boom
        // hits.
        ZalnoviaSingleton<AudioManager>.Get.TriggerCommentary("Smash", false);
    }

    /// <summary>
    /// A police road blocker recycles or kills the vehicle, and the remaining checks in this method
    /// still run afterwards.
    /// </summary>
    void OnTriggerEnter(Collider coll)
    {
        if (m_eAIState == EAIState.k_eDead)
        {
            return;
        }

        if (coll.gameObject.layer == (int)PLAYING_LAYERS.POLICE_ROAD_BQ)
        {
            if (!IsVisible)
            {
                ReturnToFactory();
            }
            else
            {
                ChangeAIState(EAIState.k_eDead);
            }
        }

        var oCollObj = coll.gameObject;

        // The hit point is the point on this vehicle's bounds nearest the other object's position,
        // and it is used as the contact for Crash.
        Vector3 vHitVector = collider.ClosestPointOnBounds(oCollObj.transform.position);

        // Collision with powerup
        if (oCollObj.layer == (int)PLAYING_LAYERS.POWERUPS)
        {
            // A powerup with a repulser crashes the vehicle only when its relative speed makes the
            // strength reach the sensitivity; one tagged Sonic Boom always crashes it.
            CarPowerupRepulser oRepulser = oCollObj.GetComponent<CarPowerupRepulser>();
            if(oRepulser != null)
            {
                Vector3 vRelVel = oRepulser.Velocity - m_rigidbody.velocity;
                float fImpactStrength = Mathf.Clamp01(vRelVel.magnitude / k_fMaxImpactStrengthVelocity);
                
                if (fImpactStrength >= m_fCrashSensitivity)
                {
                    Crash(oCollObj, fImpactStrength, vHitVector);
                }            
            }
            else if(oCollObj.CompareTag("Sonic Boom"))
            {
                Crash(oCollObj, k_fSonicBoomImpactStrength, vHitVector);
            }
        }

        // Collision with road section
        if (oCollObj.layer == (int)PLAYING_LAYERS.ROAD)
        {
            RoadAISection roadAISection = oCollObj.GetComponent<RoadAISection>();
            if (roadAISection)
            {
                // Ignore if we are still starting up i.e. we're processing the trigger for the RoadSection we've been created on
                if (m_eAIState == EAIState.k_eStarting)
                {
                    return;
                }

                EnterRoadSection(roadAISection);
            }
        }

        // Hit by projectile
        if (CollisionUtilities.IsProjectileCollision(oCollObj))
        {
            Crash(oCollObj, k_fProjectileImpactStrength, vHitVector);
        }        
    }

    /// <summary>
    /// Repeats the blocker test every physics step while the vehicle overlaps it. There is no Dead
    /// check here, but ChangeAIState keeps a dead vehicle dead.
    /// </summary>
    void OnTriggerStay(Collider coll)
    {
        var oCollObj = coll.gameObject;
        if (oCollObj.layer == (int)PLAYING_LAYERS.POLICE_ROAD_BQ)
        {
            if (!IsVisible)
            {
                ReturnToFactory();
            }
            else
            {
                ChangeAIState(EAIState.k_eDead);
            }
        }                
    }

    /// <summary>
    /// Moves the vehicle's registration to the entered section. It unregisters from the old section
    /// with the current driving flag, takes its direction from the facing, moves tile membership
    /// when the tile differs, and registers on the new section.
    /// </summary>
    private void EnterRoadSection(RoadAISection roadAISection)
    {
        var tile = roadAISection.Tile;
        if (m_currRoadAISection)
        {
            m_currRoadAISection.RemoveTrafficVehicle(gameObject, (m_eAIState == EAIState.k_eDriving));
        }

        m_bDrivePositive = roadAISection.GetDriveDirection(m_transform.forward);

        m_oCurrRoadSection = roadAISection.gameObject;
        m_currRoadAISection = roadAISection;

        if (tile != m_tile)
        {
            // m_tile must already be set, which SetStartRoadSection does; after Reset it is null.
            m_tile.RemoveTraffic(this);

            m_tile = tile;
            m_tile.AddTraffic(this);
        }

        m_oNextRoadSection = null;
        m_nextRoadAISection = null;

        m_currRoadAISection.AddTrafficVehicle(gameObject, (m_eAIState == EAIState.k_eDriving));
    }
}
