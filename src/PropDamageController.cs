/*
 * Turns a scene object into a breakable prop. On a qualifying trigger, collision or joint break,
 * ProcessHit swaps the intact child pieces for damaged ones and pushes the damaged pieces. It then
 * plays pooled particles and sound, and credits score and stats when the player is responsible.
 * Awake sorts the children into two lists by their PropDamageStateMaster or PropDamageStateDamaged
 * components, and RestoreState uses those lists and the rigidbody values captured by SaveState to
 * make the prop whole again. AdjustForPlayer makes props stronger than the player unbreakable, and
 * a PropWeakener trigger lifts that while the prop is inside it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// PropDamageController component
/// </summary>
///
/// This Component controls the state of the props
///
/// Prop Rules:
///
/// base conditions for damageable:
/// - has this component attached
///
/// optional conditions for damageable:
/// - has children with a PropDamageStateMaster component
/// - and/or has children with a PropDamageStateDamaged component
///
/// optional variables to set if complying with the above conditions:
/// - "Points value" which is a score bonus (default 25)
/// - "Fixed until broken" is a flag for whether or not the object will be fixed in position until it is broken.
///     Set the break strength with the "Break force" option on this component
/// - "Disable collider on break" when broken changes the state of the collider component.
///     Useful for leaving a large piece on the ground, but in a changed state, providing the desired gaplessness.
/// - "Hide renderer on break" when broken changes the state of the renderer component
/// - "Particle to play" this is a particle to play at the object's position when it is broken
/// - "Particle offset" this is an offset from the object's position that the prefab will be instantiated at
///
/// - props have option to fall over when hit, with "RotateOnCollision". Use Rotation Angles to set the rotation angles per axis. The object can also Look At the incoming force vector, at the same height as the object.
public class PropDamageController : RestoreBehaviour
{   //both in game and editor variables
    /// <summary>
    /// Score passed to LevelManager.UpdatePlayerScore when the player breaks the prop.
    /// </summary>
    public int m_nPointsValue = 25;
    /// <summary>
    /// Compared with the player's strength in AdjustForPlayer and with half the current vehicle's
    /// strength when choosing commentary.
    /// </summary>
    public int m_nStrength;
    public Vector3 m_vCenterOfMass = Vector3.zero;
    /// <summary>
    /// Used twice: as the fixed joint's break force (its break torque is double this) and as the
    /// minimum impulse along the contact normal that breaks the prop in OnCollisionEnter.
    /// </summary>
    public float m_fBreakForce = 1000f;
    /// <summary>
    /// When set, m_vCenterOfMass is applied in Awake and again at the start of every collision.
    /// </summary>
    public bool m_bOverrideCenterOfMass = false;
    /// <summary>
    /// When set, the break particles face the hit direction instead of taking the prop's own
    /// rotation.
    /// </summary>
    public bool m_bOrientToCollision = true;
    /// <summary>
    /// Fixed props are held by a FixedJoint and break only through OnJointBreak or a trigger hit,
    /// never through the impulse test in OnCollisionEnter.
    /// </summary>
    public bool m_bFixedUntilBroken = false;
    public bool m_bDisableColliderOnBreak = false;
    public bool m_bDisableRendererOnBreak = false;
    /// <summary>
    /// Start reads Length on this array, so it must be assigned; an empty array means no break
    /// particles.
    /// </summary>
    public GameObject[] m_pParticlesToPlay = null;
    public Vector3 m_vParticleOffset = Vector3.zero;
    /// <summary>
    /// Awake always sets this to true, whatever the inspector holds.
    /// </summary>
    public bool m_bDontDelete = false;
    /// <summary>
    /// The rotation options below are applied only on trigger hits, just before the prop breaks.
    /// </summary>
    public bool m_bRotateOnCollision = false;
    public bool m_bOrientObjectToCollision = false;
    public Vector3 m_vRotateAngles = Vector3.zero;
    /// <summary>
    /// Controls the push that SwapToDamagedObjects gives each revealed damaged piece that has a
    /// rigidbody.
    /// </summary>
    public bool m_bApplyForceToDamagedBits = true;
    public bool m_bApplyForceInAllDirections = false;
    public float m_fForceScale = 15f;
    /// <summary>
    /// Sonic and repulser trigger hits are ignored entirely when set.
    /// </summary>
    public bool m_bImmuneToSonicRepulser = false;
    /// <summary>
    /// k_eNone plays no break sound; k_eExplode also selects the "Exclamation" commentary.
    /// </summary>
    public AudioManager.SoundType m_eSoundType = AudioManager.SoundType.k_eNone;

    /// <summary>
    /// Reset to -1 by DetachFromCluster.
    /// </summary>
    public int m_nPropClusterIndex = -1;

    public const int k_nMaxStrengthLevel = 8;

    /// <summary>
    /// Height of the hit-me icon above the top of the collider bounds, or above the pivot when
    /// there is no collider.
    /// </summary>
    private float m_fHitMeIconYOffset = 3f;

    /// <summary>
    /// Children hidden on break; filled in Awake.
    /// </summary>
    private List<Transform> m_tMasterObjects;
    /// <summary>
    /// Children shown and pushed on break; filled in Awake.
    /// </summary>
    private List<Transform> m_tDamagedObjects;
    private bool m_bHaveParticles = false;
    /// <summary>
    /// Parallel to m_pParticlesToPlay and filled only when ParticleSystemCache was valid during
    /// Start.
    /// </summary>
    private int[] m_nParticlePoolHashCodes;
    private Transform m_transform;
    private Renderer m_renderer;
    private Rigidbody m_rigidbody;
    private Collider m_collider;

    private bool m_bBroken = false;
    private bool m_bLastHitByPlayer = false;
    private bool m_bMoved = false;
    private bool m_bVisible = false;
    /// <summary>
    /// Created by AddFixedJoint; AdjustForPlayer and the weakener triggers change its break limits.
    /// </summary>
    private FixedJoint m_fixedJoint = null;

    /// <summary>
    /// Set by AdjustForPlayer when the prop is stronger than the player.
    /// </summary>
    private bool m_bUnbreakable = false;
    /// <summary>
    /// True while an unbreakable prop is inside a PropWeakener trigger.
    /// </summary>
    private bool m_bTemporarilyWeakened = false;
    /// <summary>
    /// Records that AdjustForPlayer made a trigger collider solid, so the weakener can make it a
    /// trigger again.
    /// </summary>
    private bool m_bIsTrigger = false;
    /// <summary>
    /// The scaled mass saved on entering a weakener and put back on leaving it.
    /// </summary>
    private float m_fScaledMass = 0f;

    // Hit-me icon management
    private GameObject m_oHitMeIconInstance = null;
    /// <summary>
    /// Records which LevelManager pool the current icon came from, so it goes back to the same
    /// pool.
    /// </summary>
    private bool m_bBreakableIcon = false;

    /// <summary>
    /// When set, the cluster handles the icon and this prop requests none of its own.
    /// </summary>
    private PropCluster m_propClusterParent = null;

    public enum EPropCategory
    {
        k_eGeneric,
        k_eRoadDelineator,
        k_ePortaloo,
        k_ePicnicTable,
        k_eStopSign,
        k_eDumpster,
        k_eGasCylinder,
        k_eLogPile,
        k_eEndOfPierSpecial,
        k_eUtilityPole,
        k_eGiantDonut,
        k_eGiantGolfBall,
        k_eGiantAxeman,
        k_eGiantBurgerBoy,
        k_eRareBird,
        k_ePowerTransformer,
        k_eLargeGasTank,
        k_eBird,
        k_eSpecial
    }
    /// <summary>
    /// Its integer value indexes ms_brokenPropStatNameByCategory, so the enum and that array must
    /// keep the same order and length. The two bird categories play no break sound.
    /// </summary>
    public EPropCategory m_propCategory = EPropCategory.k_eGeneric;

    // Statistics info
    static string[] ms_brokenPropStatNameByCategory =
    {
        string.Empty, // k_eGeneric,
        "BrokenPropRoadDelineator", // k_eRoadDelineator
        "BrokenPropPortaloo", // k_ePortaloo
        "BrokenPropPicnicTable", // k_ePicnicTable
        "BrokenPropStopSign", // k_eStopSign
        "BrokenPropDumpster", // k_eDumpster
        "BrokenPropGasCylinder", // k_eGasCylinder
        "BrokenPropLogPile", //  k_eLogPile
        "BrokenPropEndOfPierSpecial", // k_eEndOfPierSpecial
        "BrokenPropUtilityPole", // k_eUtilityPole
        "BrokenPropGiantDonut", // k_eGiantDonut
        "BrokenPropGiantGolfBall", // k_eGiantGolfBall
        "BrokenPropGiantAxeman", // k_eGiantAxeman
        "BrokenPropGiantBurgerBoy", // k_eGiantBurgerBoy
        "BrokenPropRareBird", // k_eRareBird
        "BrokenPropPowerTransformer", // k_ePowerTransformer
        "BrokenPropLargeGasTank", // k_eLargeGasTank
        "BrokenPropBird", // k_eBird
        "BrokenPropSpecial" // k_eSpecial
    };

    /// <summary>
    /// The three fields below are written by SaveState and read by RestoreState; the weakener also
    /// uses the mass as the unscaled value.
    /// </summary>
    [SerializeField]
    private Vector3 m_initialRigidbodyCenterOfMass;
    [SerializeField]
    private float m_fInitialRigidbodyMass;
    [SerializeField]
    private bool m_bInitialRigidbodyIsKinematic;

    // Mass scale by strength difference: diff == index into this array
    public static float[] ms_fStrengthDiffMassScale = { 2f, 3f, 4f, 5f, 6f, 7f, 8f, 9f };

    public int Strength
    { get { return m_nStrength; } }

    /// <summary>
    /// True when the prop is not yet broken and is either breakable for this player or currently
    /// weakened. An unbreakable prop inside a weakener therefore reports true.
    /// </summary>
    public bool Breakable
    { get { return !m_bBroken && (!m_bUnbreakable || m_bTemporarilyWeakened); } }

    public bool Unbreakable
    { get { return m_bUnbreakable; } }

    public bool TemporarilyWeakend
    { get { return m_bTemporarilyWeakened; } }

    public bool Visible
    { get { return m_bVisible; } }

    /// <summary>
    /// Read by other props' collision handlers, so a prop knocked into this one by the player
    /// passes the player's credit on.
    /// </summary>
    public bool HitByPlayer
    { get { return m_bLastHitByPlayer; } }

    /// <summary>
    /// Uses the rigidbody property rather than m_rigidbody, so it also works when Awake has not yet
    /// cached the component.
    /// </summary>
    public override void SaveState()
    {
        if (rigidbody != null)
        {
            m_initialRigidbodyCenterOfMass = rigidbody.centerOfMass;
            m_fInitialRigidbodyMass = rigidbody.mass;
            m_bInitialRigidbodyIsKinematic = rigidbody.isKinematic;
        }
    }

    /// <summary>
    /// Undoes ProcessHit and the AdjustForPlayer changes, returning the prop to the intact,
    /// not-yet-adjusted state.
    /// </summary>
    public override void RestoreState()
    {
        /*
        Restore state variables
        */
        m_bBroken = false;
        m_bMoved = false;
        m_bVisible = false;
        m_bLastHitByPlayer = false;
        m_bUnbreakable = false;
        m_bTemporarilyWeakened = false;

        if (m_bFixedUntilBroken)
        {
            // AddFixedJoint skips this while a joint still exists, so a new joint is made only
            // after physics has destroyed the broken one.
            AddFixedJoint();
        }

        if (m_tMasterObjects != null)
        {
            for (int i = 0, count = m_tMasterObjects.Count; i < count; ++i)
            {
                Transform pTrans = m_tMasterObjects[i];
                if (pTrans != null)
                {
                    pTrans.gameObject.SetActive(true);
                }
            }
        }

        if (m_tDamagedObjects != null)
        {
            for (int i = 0, count = m_tDamagedObjects.Count; i < count; ++i)
            {
                Transform pTrans = m_tDamagedObjects[i];
                if (pTrans != null)
                {
                    pTrans.gameObject.SetActive(false);
                }
            }
        }

        if (m_rigidbody != null)
        {
            // Restoring mass and kinematic state also removes the scaling or freezing that
            // AdjustForPlayer applied.
            m_rigidbody.centerOfMass = m_initialRigidbodyCenterOfMass;
            m_rigidbody.mass = m_fInitialRigidbodyMass;
            m_rigidbody.isKinematic = m_bInitialRigidbodyIsKinematic;
        }

        // The collider is re-enabled only when a break would have disabled it.
        if (m_bDisableColliderOnBreak && m_collider != null)
        {
            m_collider.enabled = true;
        }

        if (m_bDisableRendererOnBreak && m_renderer)
        {
            m_renderer.enabled = true;
        }
    }

    /// <summary>
    /// Caches components and sorts the children into the master and damaged lists that
    /// SwapToDamagedObjects and RestoreState rely on.
    /// </summary>
    public void Awake()
    {
        // Returns early once m_transform is cached, so a second call does nothing.
        if (m_transform != null)
        {
            return;
        }

        m_bDontDelete = true;

        m_renderer = renderer;
        m_transform = transform;
        m_rigidbody = rigidbody;
        m_collider = collider;

        int nPlatformPowerIndex = GameManager.PlatformPowerIndex;
        // A platform power index of 0 counts as a low-power device.
        bool bPowerLow = (nPlatformPowerIndex == 0);

        // initialize control variables
        m_tMasterObjects = new List<Transform>();
        m_tDamagedObjects = new List<Transform>();

        /*
        parse the prop's children
        */
        for (int i = 0, count = m_transform.childCount; i < count; ++i)
        {
            Transform pTrans = m_transform.GetChild(i);
            PropDamageStateMaster pMaster = pTrans.GetComponent<PropDamageStateMaster>();
            if (pMaster != null)
            {
                // Every master child is switched on, but only those with HideWhenDamaged are
                // hidden on break.
                if (pMaster.HideWhenDamaged)
                {
                    m_tMasterObjects.Add(pTrans);
                }
                pTrans.gameObject.SetActive(true);
            }
            else
            {
                PropDamageStateDamaged pDamaged = pTrans.GetComponent<PropDamageStateDamaged>();
                if (pDamaged != null)
                {
                    if (pDamaged.UnhideWhenDamaged)
                    {
                        // Every damaged child starts hidden, but it is revealed on break only on
                        // devices that are not low-power, or when it opts in for low-power
                        // devices. For example, on index 0 a child without UnhideOnLowPowerDevices
                        // stays hidden for good.
                        if (!bPowerLow || pDamaged.UnhideOnLowPowerDevices)
                        {
                            m_tDamagedObjects.Add(pTrans);
                        }
                    }
                    pTrans.gameObject.SetActive(false);
                }
            }
        }

        if (m_bOverrideCenterOfMass&&m_rigidbody)
        {
            m_rigidbody.centerOfMass = m_vCenterOfMass;
        }
    }

    private void Start()
    {
        if (m_bFixedUntilBroken)
        {
            AddFixedJoint();
        }

        // cache break particles
        if (m_pParticlesToPlay.Length > 0)
        {
            m_bHaveParticles = true;
            // If the cache is not valid here, m_nParticlePoolHashCodes stays null; PlayParticles
            // checks IsValid again before using it.
            if (ParticleSystemCache.IsValid)
            {
                int nLength = m_pParticlesToPlay.Length;
                m_nParticlePoolHashCodes = new int[nLength];
                for (int i = 0; i < nLength; ++i)
                {
                    m_nParticlePoolHashCodes[i] = ParticleSystemCache.Get.GetPoolHashCode(m_pParticlesToPlay[i].name);
                }
            }
        }

        m_bMoved = false;
        m_bVisible = false;
    }

    private void OnDestroy()
    {
        ReturnHitMeIconInstance();
    }

    /// <summary>
    /// Adjust the strength value for a specific player.
    /// </summary>
    /// <param name="nPlayerStrength">Strength level</param>
    public void AdjustForPlayer(int nPlayerStrength)
    {
        // Example: prop strength 5 against player strength 3 gives nDiff 2, which makes the prop
        // unbreakable. A strength equal to or below the player's clears the flag.
        int nDiff = m_nStrength - nPlayerStrength;
        if (nDiff > 0)
        {
            m_bUnbreakable = true;

            if (m_bFixedUntilBroken)
            {
                // Fixed props keep their joint but can no longer snap it and are frozen. This
                // needs the joint made in Start or RestoreState, so it must run after them.
                m_fixedJoint.breakForce = float.PositiveInfinity;
                m_fixedJoint.breakTorque = float.PositiveInfinity;
                if (rigidbody != null)
                {
                    rigidbody.isKinematic = true;
                }
            }
            else if (rigidbody != null)
            {
                // Free-standing props become heavier instead. With nDiff 2 the scale is 4, so a 10
                // kg body becomes 40 kg.
                float fScale = ms_fStrengthDiffMassScale[nDiff];
                rigidbody.mass *= fScale;
            }
            else if (m_collider.isTrigger)
            {
                // Props without a rigidbody get their trigger collider made solid, so they no
                // longer raise OnTriggerEnter; m_bIsTrigger remembers this for the weakener.
                m_collider.isTrigger = false;
                m_bIsTrigger = true;
            }
        }
        else
        {
            m_bUnbreakable = false;
        }
    }

    /// <summary>
    /// The three engine callbacks forward to public methods, which PropDamageStateMaster children
    /// also call when the prop has no renderer of its own.
    /// </summary>
    void OnBecameVisible()
    {
        OnVisible();
    }

    void OnBecameInvisible()
    {
        OnInvisible();
    }

    void OnWillRenderObject()
    {
        OnRender();
    }

    /// <summary>
    /// Props in a cluster leave the icon to the cluster and only reposition an icon they may
    /// already hold.
    /// </summary>
    public void OnVisible()
    {
        m_bVisible = true;
        if (!UseClusterIcon)
        {
            GetHitMeIconInstance();
        }
        UpdateHitMeIcon();
    }

    /// <summary>
    /// Hands the icon back as soon as the prop leaves view, so the pooled icon can be reused.
    /// </summary>
    public void OnInvisible()
    {
        m_bVisible = false;
        ReturnHitMeIconInstance();
    }

    public void OnRender()
    { 
        // Due to the amount of overhead in the above 2 methods we need to check in here
        // to make sure we are not leaking prop hit icons
        if (!m_bBroken)
        {
            if (!UseClusterIcon && m_oHitMeIconInstance == null)
            {
                GetHitMeIconInstance();
            }
        
            UpdateHitMeIcon();
        }
    }
        
    private void OnDisable()
    {
        ReturnHitMeIconInstance();
    }

    /// <summary>
    /// Example: bounds centre y 2 and extents y 1 with the default offset of 3 put the icon at y 6.
    /// </summary>
    private void UpdateHitMeIcon()
    {
        if (m_oHitMeIconInstance != null)
        {
            Vector3 pos;
            if (m_collider)
            {
                pos = m_collider.bounds.center + Vector3.up * (m_fHitMeIconYOffset + m_collider.bounds.extents.y);
            }
            else
            {
                pos = m_transform.position + Vector3.up * m_fHitMeIconYOffset;
            }

            m_oHitMeIconInstance.transform.position = pos;
        }
    }

    /// <summary>
    /// A FixedJoint with no connected body pins the prop to the world until the force or torque
    /// limit is exceeded.
    /// </summary>
    private void AddFixedJoint()
    {
        if (m_fixedJoint != null)
        {
            return;
        }

        m_fixedJoint = gameObject.AddComponent<FixedJoint>();
        if (m_fixedJoint != null)
        {
            m_fixedJoint.breakForce = m_fBreakForce;
            // The default break force of 1000 gives a torque limit of 2000.
            m_fixedJoint.breakTorque = m_fBreakForce * 2;
        }
    }

    /// <summary>
    /// The engine calls this when the joint snaps. It breaks the prop along player 1's velocity,
    /// falling back to the prop's own velocity and then to forward, and credits the last hitter
    /// recorded by the collision handlers.
    /// </summary>
    private void OnJointBreak()
    {
        Vector3 vVel = Vector3.forward;

        GameObject pPlayer = LevelManager.GetPlayer1();
        if (pPlayer)
        {
            vVel = pPlayer.rigidbody.velocity;
        }
        else if (m_rigidbody != null)
        {
            vVel = m_rigidbody.velocity;
        }

        ProcessHit(vVel, vVel, m_bLastHitByPlayer);
    }

    /// <summary>
    /// Decides whether a trigger contact counts as a hit and who is credited, then breaks the prop
    /// if it is breakable.
    /// </summary>
    private void OnTriggerEnter(Collider coll)
    {
        if (m_bBroken)
        {
            return;
        }

        GameObject pCollGO = coll.gameObject;
        // Contacts on layer 8 are credited to the player.
        bool bHitByPlayer = (pCollGO.layer == 8);

        bool bSonicHit = false;
        bool bRepulserHit = false;
        // Trigger colliders are handled only on layer 22, or when they are on layer 8; every other
        // trigger is ignored.
        if (coll.isTrigger)
        {
            if (pCollGO.layer == 22)
            {
                if (coll.CompareTag("PropWeakener"))
                {
                    // A weakener makes an unbreakable prop breakable by undoing whichever change
                    // AdjustForPlayer made, in the same branch order.
                    if (m_bUnbreakable)
                    {
                        // Make it breakable only if the prop is FixedUntilBroken
                        m_bTemporarilyWeakened = true;
                        if (m_bFixedUntilBroken)
                        {
                            m_fixedJoint.breakForce = m_fBreakForce;
                            m_fixedJoint.breakTorque = m_fBreakForce * 2;
                            if (m_rigidbody != null)
                            {
                                m_rigidbody.isKinematic = false;
                            }
                        }
                        // Make it breakable by adjusting the mass
                        else if (m_rigidbody != null)
                        {
                            m_fScaledMass = m_rigidbody.mass;
                            m_rigidbody.mass = m_fInitialRigidbodyMass;
                        }
                        // Make it breakable by removing the trigger aspect of the Collider
                        else if (m_bIsTrigger)
                        {
                            m_collider.isTrigger = true;
                        }
                    }
                    // A weakener never breaks the prop itself.
                    return;
                }
                else
                {
                    // Any other layer-22 trigger counts as a player ability; the "Sonic Boom" tag
                    // marks a sonic hit and any other tag a repulser hit.
                    bHitByPlayer = true;

                    // sonic and repulsor triggers
                    if (coll.CompareTag("Sonic Boom"))
                    {
                        bSonicHit = true;
                    }
                    else
                    {
                        bRepulserHit = true;
                    }
                }
            }

            if (!bHitByPlayer)
            {
                return;
            }
        }

        // Solid contacts that are not from the player only count when they come through something
        // the player hit; layer 18 passes straight on but earns no credit.
        if (!bHitByPlayer && pCollGO.layer != 18)
        {
            // special case - if we are hit by something that was hit by the player (e.g. vehicle in the air)
            if (pCollGO.layer == 23)
            {
                PropDamageController pPropDC = pCollGO.GetComponent<PropDamageController>();
                if (pPropDC != null)
                {
                    if (pPropDC.HitByPlayer)
                    {
                        bHitByPlayer = true;
                    }
                }
                else
                {
                    VehicleDamageController pVehicleDC = pCollGO.GetComponent<VehicleDamageController>();
                    if (pVehicleDC != null && pVehicleDC.HitByPlayer)
                    {
                        bHitByPlayer = true;
                    }
                }
            }
            else if (pCollGO.layer == 13)
            {
                VehicleDamageController pVehicleDC = pCollGO.GetComponent<VehicleDamageController>();
                if (pVehicleDC != null && pVehicleDC.HitByPlayer)
                {
                    bHitByPlayer = true;
                }
            }

            if (!bHitByPlayer)
            {
                return;
            }
        }

        // Stored for OnJointBreak and for props this one hits later.
        m_bLastHitByPlayer = bHitByPlayer;

        if (Breakable)
        {    
            Vector3 vVel = Vector3.forward;
            
            if (bRepulserHit||bSonicHit)
            {
                if (m_bImmuneToSonicRepulser)
                {
                    return;
                }
                
                // Pointing from player 1 to the prop makes the prop fly away from the player.
                GameObject pPlayer = LevelManager.GetPlayer1();
                // we want the direction from the player so that the prop goes flying away from the player
                vVel = m_transform.position - pPlayer.transform.position;
            }
            else if (coll.rigidbody != null)
            {
                vVel = coll.rigidbody.velocity;
            }

            if (m_bRotateOnCollision)
            {
                if (m_bOrientObjectToCollision)
                {
                    // The look target is flattened to the prop's height. For example, velocity (3,
                    // 5, 4) makes the prop face the point 3 along x and 4 along z from itself.
                    Vector3 vLook = vVel;
                    vLook.y = 0f;
                    vLook = m_transform.position + vLook;

                    m_transform.LookAt(vLook);
                }

                if (m_vRotateAngles.sqrMagnitude >= 0f)
                {
                    // Adds the angles to the current local Euler angles. For example, (0, 0, 90)
                    // tips the prop onto its side.
                    m_transform.localRotation = Quaternion.Euler(m_transform.localEulerAngles + m_vRotateAngles);
                }
            }

            ProcessHit(vVel, vVel, m_bLastHitByPlayer);

            // Only repulser hits count toward "PropsRepulsed"; sonic hits do not.
            if (bRepulserHit)
            {
                ZalnoviaSingleton<StatsManager>.Get.IncrementInt("PropsRepulsed", 1);
            }
        }
    }

    /// <summary>
    /// On leaving a weakener, an unbroken prop gets back the unbreakable setup, mirroring the
    /// branches taken on entry. The weakened flag is cleared either way.
    /// </summary>
    private void OnTriggerExit(Collider coll)
    {
        if (m_bTemporarilyWeakened &&
            coll.gameObject.layer == 22 &&
            coll.CompareTag("PropWeakener"))
        {
            if (!m_bBroken)
            {
                // Restore breakability
                if (m_bFixedUntilBroken)
                {
                    m_fixedJoint.breakForce = float.PositiveInfinity;
                    m_fixedJoint.breakTorque = float.PositiveInfinity;
                    if (m_rigidbody != null)
                    {
                        m_rigidbody.isKinematic = true;
                    }
                }
                // Restore breakability by adjusting the mass
                else if (m_rigidbody != null)
                {
                    m_rigidbody.mass = m_fScaledMass;
                }
                // Restore breakability by removing the trigger aspect of the Collider
                else if (m_bIsTrigger)
                {
                    m_collider.isTrigger = false;
                }
            }

            // No longer weakened
            m_bTemporarilyWeakened = false;
        }
    }

    /// <summary>
    /// Records who hit the prop and whether it was pushed, then breaks free-standing props whose
    /// impact is strong enough.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        if (m_bOverrideCenterOfMass && m_rigidbody)
        {
            m_rigidbody.centerOfMass = m_vCenterOfMass;
        }

        GameObject pCollGO = collision.collider.gameObject;
        // Players are detected through LevelManager here, not by layer as in OnTriggerEnter.
        bool bHitByPlayer = LevelManager.Get.IsAPlayer(pCollGO);
        if (!bHitByPlayer)
        {
            // special case - if we are hit by something that was hit by the player (e.g. vehicle in the air)
            if (pCollGO.layer == 23)
            {
                PropDamageController pPropDC = pCollGO.GetComponent<PropDamageController>();
                if (pPropDC != null)
                {
                    if (pPropDC.HitByPlayer)
                    {
                        bHitByPlayer = true;
                    }
                }
                else
                {
                    VehicleDamageController pVehicleDC = pCollGO.GetComponent<VehicleDamageController>();
                    if (pVehicleDC != null && pVehicleDC.HitByPlayer)
                    {
                        bHitByPlayer = true;
                    }
                }
            }
            else if (pCollGO.layer == 13)
            {
                VehicleDamageController pVehicleDC = pCollGO.GetComponent<VehicleDamageController>();
                if (pVehicleDC != null && pVehicleDC.HitByPlayer)
                {
                    bHitByPlayer = true;
                }
            }

            // Contacts on layer 10 leave the last-hitter flag untouched, so credit from an earlier
            // player hit survives them.
            if (pCollGO.layer != 10)
            {
                m_bLastHitByPlayer = bHitByPlayer;
            }
        }
        else
        {
            m_bLastHitByPlayer = bHitByPlayer;
        }

        Rigidbody attRB = collision.collider.attachedRigidbody;
        // Marks the prop as moved when a body with a rigidbody strikes it while it is not
        // kinematic.
        if (attRB != null && m_rigidbody != null && !m_rigidbody.isKinematic)
        {
            m_bMoved = true;
        }

        // only break on collision if not fixed until broken
        if (!m_bFixedUntilBroken && !m_bBroken && attRB != null && Breakable)
        {
            // break object if the collision's velocity dictates
            float forceToBreak = Vector3.Dot(collision.contacts[0].normal, collision.relativeVelocity) * attRB.mass;
            if (forceToBreak > m_fBreakForce)
            {
                Vector3 vVel = Vector3.forward;
                if (m_rigidbody != null)
                {
                    vVel = m_rigidbody.velocity;
                }

                // Damaged pieces are pushed along the striking body's velocity, while the
                // particles follow the prop's own velocity.
                ProcessHit(collision.rigidbody.velocity, vVel, m_bLastHitByPlayer);
            }
        }
    }

    /// <summary>
    /// Breaks the prop: it reveals and pushes the damaged pieces, plays effects, drops the icon,
    /// marks the prop broken and awards score. All break paths end here.
    /// </summary>
    private void ProcessHit(Vector3 vForceDirection, Vector3 vParticleDirection, bool bHitByPlayer)
    {
        // show damaged objects
        SwapToDamagedObjects(vForceDirection);

        // play partices
        PlayParticles(vParticleDirection);

        // return the hit me icon instance
        ReturnHitMeIconInstance();

        // update state
        m_bBroken = true;

        // do any final state changes
        if (m_bDisableColliderOnBreak)
        {
            // Requires a collider whenever m_bDisableColliderOnBreak is set.
            m_collider.enabled = false;
            if (m_rigidbody != null)
            {
                m_rigidbody.isKinematic = true;
            }
        }

        // Disable the renderer
        if (m_bDisableRendererOnBreak && m_renderer)
        {
            m_renderer.enabled = false;
        }

        // Play sound
        if (m_propCategory != EPropCategory.k_eBird && m_propCategory != EPropCategory.k_eRareBird)
        {
            if (m_eSoundType != AudioManager.SoundType.k_eNone)
            {
                ZalnoviaSingleton<AudioManager>.Get.PlaySound3d(m_eSoundType, transform.position, 0f);
            }
        }

        // Update player score and stats; we only care about the hit by player state when breaking
        // race mode props via hitting them with missiles
        if (bHitByPlayer && !ZalnoviaSingleton<GameManager>.Get.IsInRaceMode())
        {
            LevelManager.Get.UpdatePlayerScore(LevelManager.EPointsSource.k_eDestroyedProp, m_transform, m_nPointsValue);
            if (LevelManager.IsInTutorial && !LevelManager.Get.CanScore() && LevelManager.Get.EnableHitIcons)
            {
                LevelManager.Get.GetIngameHUD().ShowScoreHUDText(m_nPointsValue, m_transform); 
            }
            
            // Stats management
            if (LevelManager.Get.CanScore() || LevelManager.IsInTutorial)
            {
                if (m_propCategory != EPropCategory.k_eGeneric)
                {
                    ZalnoviaSingleton<StatsManager>.Get.IncrementInt(ms_brokenPropStatNameByCategory[(int)m_propCategory], 1);
                }
                ZalnoviaSingleton<StatsManager>.Get.IncrementInt("BrokenPropTotal", 1);
            }

            // Commentary
            if (m_eSoundType == AudioManager.SoundType.k_eExplode)
            {
                ZalnoviaSingleton<AudioManager>.Get.TriggerCommentary("Exclamation", false);
            }
            else if (m_nStrength >= (ZalnoviaSingleton<GameManager>.Get.GetVehicleStrength(ZalnoviaSingleton<GameManager>.Get.CurrentVehicle) / 2))
            {
                ZalnoviaSingleton<AudioManager>.Get.TriggerCommentary("Smash", false);
            }
        }
    }

    private void PlayParticles(Vector3 vDirection)
    {
        if (m_bHaveParticles && ParticleSystemCache.IsValid)
        {
            Quaternion quat = m_transform.rotation;

            // Otherwise the particles take the prop's current rotation.
            if (m_bOrientToCollision)
            {
                quat = Quaternion.LookRotation(vDirection);
            }

            // cache fun
            int count = m_nParticlePoolHashCodes.Length;
            for (int i = 0; i < count; ++i)
            {
                // Plays one pooled system per configured prefab at the prop, shifted by
                // m_vParticleOffset.
                ParticleSystemCache.Get.Play(m_nParticlePoolHashCodes[i], m_transform, m_vParticleOffset, quat);
            }
        }
    }

    /// <summary>
    /// Hides the master pieces and reveals the damaged pieces, giving each one with a rigidbody a
    /// push scaled by its own mass.
    /// </summary>
    private void SwapToDamagedObjects(Vector3 vForceVector)
    {
        if (m_tMasterObjects != null)
        {
            for (int i = 0, count = m_tMasterObjects.Count; i < count; ++i)
            {
                Transform pTrans = m_tMasterObjects[i];
                if (pTrans != null)
                {
                    pTrans.gameObject.SetActive(false);
                }
            }
        }

        if (m_tDamagedObjects != null)
        {
            for (int i = 0, count = m_tDamagedObjects.Count; i < count; ++i)
            {
                Transform pTrans = m_tDamagedObjects[i];
                if (pTrans == null)
                {
                    continue;
                }
                // The piece is switched on before the force is added, because a rigidbody on an
                // inactive object is not simulated.
                pTrans.gameObject.SetActive(true);

                Rigidbody pRigidBody = pTrans.rigidbody;
                Vector3 vPos = pTrans.position;

                if (m_bApplyForceToDamagedBits && pRigidBody)
                {
                    if (!m_bApplyForceInAllDirections)
                    {
                        // The force is applied one unit above the piece so that it also tips. For
                        // example, velocity (10, 0, 0), mass 2 and scale 15 give (300, 0, 0).
                        pRigidBody.AddForceAtPosition(vForceVector * pRigidBody.mass * m_fForceScale, vPos + new Vector3(0f, 1f, 0f));
                    }
                    else
                    {
                        // The push points outward from the prop's centre and is applied one unit
                        // along the hit direction from the piece, scattering the pieces.
                        pRigidBody.AddForceAtPosition((vPos - m_transform.position) * pRigidBody.mass * m_fForceScale, vPos + vForceVector.normalized);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gets a 'hit-me' icon instance from LevelManager
    /// </summary>
    ///
    private void GetHitMeIconInstance()
    {
        if (m_bBroken)
        {
            return;
        }

        // When player 1 drives a tank, the icon always comes from the breakable pool.
        bool bBreakable = Breakable ||
                          LevelManager.GetPlayer1CarPhysics().VehicleType == CarPhysics.EVehicleType.k_eTank;
        // A change in breakability swaps the icon to the other pool.
        if (bBreakable != m_bBreakableIcon)
        {
            // Return the old icon and go from there
            ReturnHitMeIconInstance();
        }

        if (m_oHitMeIconInstance == null)
        {
            GameObject oInstance = bBreakable ? 
                LevelManager.Get.GetHitMeIconInstance() : LevelManager.Get.GetHitMeLaterIconInstance();
            if (oInstance != null)
            {
                m_oHitMeIconInstance = oInstance;
                m_oHitMeIconInstance.SetActive(true);
                m_bBreakableIcon = bBreakable;
            }
        }
    }

    /// <summary>
    /// Returns a 'hit-me' icon instance to LevelManager
    /// </summary>
    ///
    private void ReturnHitMeIconInstance()
    {
        // Returns the icon to the pool it came from. If LevelManager is not valid, the reference
        // is simply dropped.
        if (m_oHitMeIconInstance != null)
        {
            if (LevelManager.IsValid)
            {
                if (m_bBreakableIcon)
                {
                    LevelManager.Get.ReturnHitMeIconInstance(m_oHitMeIconInstance);
                }
                else
                {
                    LevelManager.Get.ReturnHitMeLaterIconInstance(m_oHitMeIconInstance);
                }
            }
            m_oHitMeIconInstance = null;
        }
    }

    /// <summary>
    /// Called to detach this prop from any parental prop cluster
    /// </summary>
    /// 
    public void DetachFromCluster()
    {
        // Resets the index; the cluster's DetachProp handles its own side.
        if (m_propClusterParent != null)
        {
            m_propClusterParent.DetachProp(this);
            m_nPropClusterIndex = -1;
        }
    }

    public PropCluster PropClusterParent
    {
        get { return m_propClusterParent; }
        set { m_propClusterParent = value; }
    }

    /// <summary>
    /// While true, OnVisible and OnRender do not request an icon for this prop.
    /// </summary>
    public bool UseClusterIcon
    {
        get { return (m_propClusterParent != null); }
    }

    public bool Broken
    {
        get { return m_bBroken; }
    }

    /// <summary>
    /// Set in OnCollisionEnter and cleared by Start and RestoreState.
    /// </summary>
    public bool Moved
    {
        get { return m_bMoved; }
    }
}
