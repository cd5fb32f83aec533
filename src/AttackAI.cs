using UnityEngine;

//
// Behaviour the AI enemies use that allows them to attack a target vehicle. This just handles the
// attacking behaviour itself, pairing this with NavigateAI will disable the target steering code
// but the target acquisition code will remain.
//
[RequireComponent(typeof(NavigateAI))]
public class AttackAI : MonoBehaviour, IAttackAI
{
    public enum EAIState : int
    {
        k_eNone = 0,     // waiting to be spawned
        k_eWaitForTarget,     // waiting until player is close before going after
        k_eApproachTarget,     // approaching target position
        k_eHoverAroundTarget,     // hovering around near target
        k_eBackAwayFromTarget,     // backing away from attack slot and re-targetting
        k_eMoveToAttackPosition,     // moving to attack slot
        k_eAttackTarget,     // attacking
        k_eDirectAttack,     // attacking target from behind
        k_eBlockTarget,     // moving to block player path
        k_eTargetDead,     // target is dead their impact zone is surrounded by attackers
        k_eStunned,    // stunned after killing another attacker - this is so we don't lose them in the opening trade
    }
    private const float k_fDirectAttackReversingTolerance = 6f;
    private const float k_fTargetDeadPositionTolerance = 7.5f;
    private const float k_fReachedPositionTolerance = 1.5f;
    private const float k_fHoverDriftTolerance = 6.5f;
    // variations of the above that work on squared distances (sqrMagnitude)
    private const float k_fDirectAttackReversingToleranceSqr = k_fDirectAttackReversingTolerance * k_fDirectAttackReversingTolerance;
    private const float k_fTargetDeadPositionToleranceSqr = k_fTargetDeadPositionTolerance * k_fTargetDeadPositionTolerance;
    private const float k_fReachedPositionToleranceSqr = k_fReachedPositionTolerance * k_fReachedPositionTolerance;
    private const float k_fHoverDriftToleranceSqr = k_fHoverDriftTolerance * k_fHoverDriftTolerance;
    private const float k_fMinApproachThrottleScaler = 1.15f;
    private const float k_fSteeringTargetOffset = 6f;
    private const float k_fHoverExtendTime = 0.25f;
    private const float k_fAbandonAttackTimeOffscreen = 1.5f;
    private const float k_fAbandonAttackExtremeTurnDot = -0.6f;
    private const float k_fPathBlockedRayHeight = 1f;
    private const float k_fMinOilSlickSpinAngle = 35f;
    private const float k_fMaxOilSlickSpinAngle = 65f;
    private const float k_fOilSlickImpactOffset = 2.5f;
    private const float k_fSonicBoomImpactOffset = 1.5f;
    private const float k_fMinSwerveAngle = 55f;
    private const float k_fMaxSwerveAngle = 90f;
    private const float k_fAutoReviveTime = 3f;
    private const float k_fStunnedForce = 20f;
    private const float k_fDeadStopTime = 1.5f;
    private const int k_nRespawnMaxWaitingCount = 1;
    private const float k_fRespawnCriteriaTimeOffscreen = 3f;
    private const float k_fWaitingToEngageAIStateTime = 4.5f;
    private const float k_fWaitingToEngageTimeOffscreen = 3f;
    private const float k_fInactiveCriteriaTimeDead = 3f;
    private const float k_fInactiveCriteriaTimeOffscreen = 3f;

    public Transform m_tTarget;
    public float m_fStartEngineDelay = 1f;
    public float m_fTargetInRangeDistance = 65f;
    public float m_fMoveToRamAttackBoostTime = 1.5f;
    public float m_fMoveToSwipeAttackBoostTime = 0.8f;
    public float m_fAttackTargetRamStrength = 15f;
    public float m_fAttackTargetFailedTime = 2.5f;
    public float m_fBlockTargetStartSwerveTime = 0.5f;
    public float m_fBlockTargetFinishedTime = 4.5f;
    public float m_fStunnedFinishedTime = 2f;
    [Range(0f, 100f)] public float m_fMaintainSwipePercentage = 40f;
    [Range(0f, 100f)] public float m_fPerformBlockPercentage = 25f;
    [Range(0f, 100f)] public float m_fSwerveStopPercentage = 50f;
    [Range(0f, 100f)] public float m_fHoverAfterApproachPercentage = 25f;
    [Range(0f, 100f)] public float m_fHoverBeforeSwipePercentage = 20f;
    [Range(0f, 100f)] public float m_fHoverDefaultPercentage = 50f;
    public float m_fMinTimeTargetStationary = 1.5f;
    public float m_fMinHoverTime = 1.25f;
    public float m_fMaxHoverTime = 2f;
    public bool m_bSignalImminentAttack = true;
    public float m_fSignalImminentAttackTime = 1f;
    public bool m_bPriorityAttacker = false;
    public bool m_bHoverAfterApproach = false;
    public bool m_bSyncWithProgressionData = true;

    private Transform m_tTransform;
    private GameObject m_gameObject;
    private Rigidbody m_rigidbody;
    private CarPhysics m_carPhysics;
    private NavigateAI m_navigateAI;
    private DriveAI m_driveAI;
    private CarVFX m_carVFX;
    private Vector3 m_vStunnedHitPoint = Vector3.zero;
    private Vector3 m_vStunnedHitNormal = Vector3.zero;
    private int m_nAttackerNo = 0;
    private int m_nTargetAttackSlotIndex = -1;
    private int m_nTargetApproachSlotIndex = -1;
    private AttackSlotScorer m_attackSlotScorer;
    private EAIState m_eCurrAIState = EAIState.k_eNone;
    private EAIState m_ePrevAIState = EAIState.k_eNone;
    private float m_fAIStateTime = 0f;
    private float m_fAIStateEndTime = 0f;
    private Vector3 m_vToTargetXZ;
    private float m_fToTargetXZSqr;
    private Vector3 m_vTargetRelativePosition;
    private bool m_bChooseFrontApproachSlot = false;
    private Vector3 m_vHoverPosition;
    private bool m_bDeadStop = false;
    private float m_fDeadStopTime = 0f;
    private bool m_bDeadStopSwerve = false;
    private Vector3 m_vDeadStopSwerveDirection = Vector3.zero;
    private float m_fAutoReviveTime = 0f;
    private bool m_bBlockTargetRight = false;
    private Vector3 m_vBlockTargetDirection = Vector3.zero;
    private bool m_bReversingEnabled = true;
    private bool m_bStunnedRecoil = false;
    private bool m_bDirectAttackReverseFirst = false;
    private bool m_bDirectAttackHitRegistered = false;
    private float m_fTargetDeadStopDistanceSqr = 0f;
    private AttackSlotManager m_oTargetAttackSlotManager;
    private CarPhysics m_targetCarPhysics;
    private Collider m_targetCollider;
    private bool m_bCanExplodeFromSpin;
    private bool m_bSpunOnAnOilSlick;
    private bool m_bSpunOverSpikes;

    private void Awake()
    {
        m_tTransform = transform;
        m_gameObject = gameObject;
        m_rigidbody = rigidbody;
        m_carPhysics = GetComponent<CarPhysics>();
        m_navigateAI = GetComponent<NavigateAI>();
        m_driveAI = GetComponent<DriveAI>();
        m_carVFX = GetComponent<CarVFX>();

        if (m_navigateAI == null)
        {
            Debug.Log( "ERROR: " + name + " has no NavigateAI script so cannot navigate - please add it now." );
            enabled = false;
            return;
        }
        m_bReversingEnabled = m_driveAI.ReversingEnabled;
        m_attackSlotScorer = new AttackSlotScorer();
        if (m_attackSlotScorer != null)
        {
            m_attackSlotScorer.Create(this);
        }
    }
    private void Update()
    {
        if (Time.timeScale == 0f ||
            LevelManager.Get.IsCutsceneControlling( m_gameObject))
        {
            return;
        }
        //
        // check for updating the target and AI state - ignore dead AI
        //
        if (m_eCurrAIState != EAIState.k_eNone)
        {
            if (m_carPhysics.IsAlive && m_tTarget != null)
            {
                UpdateTargetVector();
                if (!m_targetCarPhysics.IsAlive)
                {
                    ChangeAIState(EAIState.k_eTargetDead);
                }
                else if (ShouldDirectAttackTarget())
                {
                    ChangeAIState(EAIState.k_eDirectAttack);
                }
                else if (ShouldAbandonAttack())
                {
                    ChangeAIState(EAIState.k_eApproachTarget);
                }
            }
            else
            {
                ChangeAIState(EAIState.k_eNone);
            }
        }
        OnAIStateUpdate();
    }
    private void UpdateTargetVector()
    {
        m_vTargetRelativePosition = m_tTarget.InverseTransformPoint(m_tTransform.position);

        m_vToTargetXZ = m_tTarget.position - m_tTransform.position;
        m_vToTargetXZ.y = 0f;
        m_fToTargetXZSqr = m_vToTargetXZ.sqrMagnitude;
    }
    #region Target Attack and Approach Slot Management

    private bool ChooseBestApproachSlot()
    {
        if (m_oTargetAttackSlotManager != null)
        {
            int nApproachSlotIndex = -1;

            int minIndex = 0;
            int maxIndex = 5;
            if (m_bChooseFrontApproachSlot)
            {
                m_bChooseFrontApproachSlot = false;

                minIndex = 3;
                maxIndex = minIndex + 2;
            }
            nApproachSlotIndex = m_oTargetAttackSlotManager.GetClosestFreeApproachSlot(m_tTransform.position, minIndex, maxIndex);
            if (nApproachSlotIndex == -1 && m_bPriorityAttacker)
            {
                // get closest approach slot we are occupying if we are a priority attacker
                nApproachSlotIndex = m_oTargetAttackSlotManager.GetClosestApproachSlot(m_tTransform.position, minIndex, maxIndex);
            }
            if (nApproachSlotIndex != -1)
            {
                if (m_bPriorityAttacker)
                {
                    GameObject oPreviousUser = m_oTargetAttackSlotManager.GetApproachSlotUser(nApproachSlotIndex);
                    AcquireApproachSlot(nApproachSlotIndex);

                    if (oPreviousUser != null)
                    {
                        AttackAI previousUserAttackAI = oPreviousUser.GetComponent<AttackAI>();
                        if (previousUserAttackAI != null)
                        {
                            previousUserAttackAI.OnApproachSlotInvalidated();
                        }
                    }
                }
                else
                {
                    AcquireApproachSlot(nApproachSlotIndex);
                }
                return true;
            }
        }
        return false;
    }

    private void AcquireApproachSlot(int nApproachSlotIndex)
    {
        if (m_oTargetAttackSlotManager != null)
        {
            m_oTargetAttackSlotManager.AcquireApproachSlot(nApproachSlotIndex, m_gameObject);
        }
        m_nTargetApproachSlotIndex = nApproachSlotIndex;
    }
    private void ReleaseApproachSlot()
    {
        if (m_oTargetAttackSlotManager != null)
        {
            m_oTargetAttackSlotManager.ReleaseApproachSlot(m_nTargetApproachSlotIndex);
        }
        m_nTargetApproachSlotIndex = -1;
    }

    private bool ReacquireApproachSlot(int nApproachSlotIndex)
    {
        if (nApproachSlotIndex == -1)
        {
            return false;
        }
        if (m_nTargetApproachSlotIndex != -1)
        {
            ReleaseApproachSlot();
        }
        if (m_oTargetAttackSlotManager != null)
        {
            ReleaseTargetAttackSlotManager();
        }
        if (AcquireTargetAttackSlotManager() && m_oTargetAttackSlotManager.IsApproachSlotFree(nApproachSlotIndex))
        {
            AcquireApproachSlot(nApproachSlotIndex);
            return true;
        }
        return false;
    }


    private bool AcquireTargetAttackSlotManager()
    {
        m_oTargetAttackSlotManager = m_tTarget.GetComponent<AttackSlotManager>();
        if (m_oTargetAttackSlotManager != null)
        {
            if(m_attackSlotScorer != null) m_attackSlotScorer.SetAttackSlotManager(m_oTargetAttackSlotManager);
            return true;
        }
        return false;
    }
    private void ReleaseTargetAttackSlotManager()
    {
        if (m_attackSlotScorer != null) m_attackSlotScorer.SetAttackSlotManager(null);
        m_oTargetAttackSlotManager = null;
    }

    private bool ChooseBestAttackSlot()
    {
        int nAttackSlotIndex = -1;
        if (m_attackSlotScorer != null)
        {
            nAttackSlotIndex = m_attackSlotScorer.ChooseBestSlot(m_bPriorityAttacker);
            if (nAttackSlotIndex != -1)
            {
                if (m_bPriorityAttacker)
                {
                    GameObject oPreviousUser = m_oTargetAttackSlotManager.GetAttackSlotUser(nAttackSlotIndex);
                    AcquireAttackSlot(nAttackSlotIndex);

                    if (oPreviousUser != null)
                    {
                        AttackAI previousUserAttackAI = oPreviousUser.GetComponent<AttackAI>();
                        if (previousUserAttackAI != null)
                        {
                            previousUserAttackAI.OnAttackSlotInvalidated();
                        }
                    }
                }
                else
                {
                    AcquireAttackSlot(nAttackSlotIndex);
                }
                return true;
            }
        }
        return false;
    }
    private void AcquireAttackSlot(int nAttackSlotIndex)
    {
        if (m_oTargetAttackSlotManager != null)
        {
            m_oTargetAttackSlotManager.AcquireAttackSlot(nAttackSlotIndex, m_gameObject);
        }
        m_nTargetAttackSlotIndex = nAttackSlotIndex;
    }
    private void ReleaseAttackSlot()
    {
        if (m_oTargetAttackSlotManager != null)
        {
            m_oTargetAttackSlotManager.ReleaseAttackSlot(m_nTargetAttackSlotIndex);
        }
        m_nTargetAttackSlotIndex = -1;
    }
    private bool ReacquireAttackSlot(int nAttackSlotIndex)
    {
        if (nAttackSlotIndex == -1)
        {
            return false;
        }
        if (m_nTargetAttackSlotIndex != -1)
        {
            ReleaseAttackSlot();
        }
        if (m_oTargetAttackSlotManager != null)
        {
            ReleaseTargetAttackSlotManager();
        }
        if (AcquireTargetAttackSlotManager() && m_oTargetAttackSlotManager.IsAttackSlotFree(nAttackSlotIndex))
        {
            AcquireAttackSlot(nAttackSlotIndex);
            return true;
        }
        return false;
    }

    private void ReleaseAllSlots()
    {
        if (m_nTargetAttackSlotIndex != -1)
        {
            ReleaseAttackSlot();
        }
        if (m_nTargetApproachSlotIndex != -1)
        {
            ReleaseApproachSlot();
        }
        if (m_oTargetAttackSlotManager != null)
        {
            ReleaseTargetAttackSlotManager();
        }
    }
    private bool ShouldDirectAttackTarget()
    {
        //
        // In slowmo no one stops attacking to do direct attacks
        //
        if (LevelManager.Get.IsInSlowMotion)
        {
            return false;
        }
        if (AttackAIManager.Get.IsRamTutorial)
        {
            // special case - attack was triggered from the front - they wont
            // fall prey to direct attacks :)
            return false;
        }
        //
        // In all but the pursuing states we check for nearby stationary targets
        //
        if (m_eCurrAIState != EAIState.k_eNone &&
            m_eCurrAIState != EAIState.k_eDirectAttack)
        {
            if (m_targetCarPhysics.IsStationary &&
                m_targetCarPhysics.TimeStationary > m_fMinTimeTargetStationary)
            {
                return true;
            }
        }
        return false;
    }
    private bool ShouldAbandonAttack()
    {
        if (m_eCurrAIState == EAIState.k_eMoveToAttackPosition ||
            m_eCurrAIState == EAIState.k_eHoverAroundTarget)
        {
            // stop trying to catch up with a target that outruns you to hard!
            if (m_carPhysics.IsOffScreen &&
                m_carPhysics.TimeOffScreen > k_fAbandonAttackTimeOffscreen)
            {
                return true;
            }
            // stop trying to catch up with a target that turns their back on you!
            if (Vector3.Dot(m_tTransform.forward, m_tTarget.forward) < k_fAbandonAttackExtremeTurnDot)
            {
                return true;
            }
            // stop waiting around for a side attack you've been put off by the current
            // target position we lost the slot to another car who has a better view of
            // the target - we are in a precarious position that I'm sure we can fix!!
            if (m_nTargetAttackSlotIndex != -1 &&
                m_eCurrAIState == EAIState.k_eHoverAroundTarget)
            {
                AttackSlotManager.AttackSlot oAttackSlot = m_oTargetAttackSlotManager.GetAttackSlot(m_nTargetAttackSlotIndex);
                if (oAttackSlot.Type == AttackSlotManager.ESlotType.k_eSwipeLeft ||
                    oAttackSlot.Type == AttackSlotManager.ESlotType.k_eSwipeRight)
                {
                    Vector3 toSlotPosition = oAttackSlot.LocalPosition;
                    float parentWidthDiv2 = m_oTargetAttackSlotManager.ParentWidth * 0.5f;

                    if ((toSlotPosition.x > 0f && (m_vTargetRelativePosition.x) < parentWidthDiv2) ||
                        (toSlotPosition.x < 0f && (m_vTargetRelativePosition.x) > parentWidthDiv2))
                    {
                        // the attack slot we have is in the opposite direction to that which we're currently paralleling

                        // we know we can't get to the opposite side - lets  see if the target has passed infront of us
                        float distToSwipeIntersect = 0f;
                        Vector3 attackSlotPosition = oAttackSlot.Position - m_tTransform.position;
                        attackSlotPosition.y = AttackAI.k_fPathBlockedRayHeight;

                        Vector3 vFrontPosition = m_tTransform.position;
                        vFrontPosition.y = AttackAI.k_fPathBlockedRayHeight;

                        Ray ray = new Ray(vFrontPosition, attackSlotPosition.normalized);

                        if (m_targetCollider.bounds.IntersectRay(ray, out distToSwipeIntersect))
                        {
                            float distToAttackSlot = parentWidthDiv2 + m_oTargetAttackSlotManager.m_fSwipeSlotCentreOffset + m_oTargetAttackSlotManager.m_fAttackSlotWidth * 0.5f;
                            if (distToSwipeIntersect < distToAttackSlot)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

        }
        return false;
    }

    #endregion
    #region Public Interface
    public GameObject GameObject
    {
        get { return m_gameObject; }
    }

    public Transform Target
    {
        get { return m_tTarget; }
        set
        {
            // Cache a reference to the target's CarPhysics component to save subsequent frames doing GetComponent<>s
            m_tTarget = value;
            if (m_tTarget != null)
            {
                m_targetCarPhysics = m_tTarget.GetComponent<CarPhysics>();
                m_targetCollider = m_tTarget.collider;
            }
            else
            {
                m_targetCarPhysics = null;
                m_targetCollider = null;
            }
        }
    }
    public EAIState CurrentAIState
    {
        get { return m_eCurrAIState; }
    }
    public EAIState PreviousAIState
    {
        get { return m_ePrevAIState; }
    }
    public float CurrentAIStateTime
    {
        get { return m_fAIStateTime; }
    }
    public float CurrentAIStateEndTime
    {
        get { return m_fAIStateEndTime; }
    }
    public Vector3 ToTargetXZ
    {
        get { return m_vToTargetXZ; }
    }
    public float ToTargetXZSqr
    {
        get { return m_fToTargetXZSqr; }
    }
    public int TargetApproachSlotIndex
    {
        get { return m_nTargetApproachSlotIndex; }
    }
    public int TargetAttackSlotIndex
    {
        get { return m_nTargetAttackSlotIndex; }
    }
    public CarPhysics TargetCarPhysics
    {
        get { return m_targetCarPhysics; }
    }
    public Collider TargetCollider
    {
        get { return m_targetCollider; }
    }
    public bool IsSignallingAttack
    {
        get
        {
            if (m_bSignalImminentAttack &&
                m_carVFX != null)
            {
                return m_carVFX.IsSuperCopActive;
            }
            return false;
        }
    }
    public float TimeSignallingAttack
    {
        get
        {
            if (m_bSignalImminentAttack &&
                m_carVFX != null)
            {
                return m_carVFX.TimeSuperCopActive;
            }
            return 0f;
        }
    }
    public bool DebugEnabled
    {
        get { return false; }
        set { }
    }
    #endregion
    #region Collision And Trigger Responders
    private void OnCollisionEnter(UnityEngine.Collision collision)
    {
        GameObject oCollisionGameObject = collision.gameObject;
        if (CollisionUtilities.IsProjectileCollision(oCollisionGameObject))
        {
            OnProjectileHit(oCollisionGameObject, collision.contacts[0].point);
            return;
        }
        if (m_tTarget != null)
        {
            switch (m_eCurrAIState)
            {
                case EAIState.k_eAttackTarget:
                    if (oCollisionGameObject == m_tTarget.gameObject)
                    {
                        FinishAttackTargetState();
                    }
                    else if (!m_carPhysics.LastRamDamageDealt)
                    {
                        CarPhysics.CollisionData oCollisionData = m_carPhysics.LastCollisionData;
                        if (oCollisionData.m_nDamageReceived > 0 &&
                            oCollisionData.m_oCollisionGameObject == oCollisionGameObject &&
                            oCollisionData.m_eCollisionSide == CarPhysics.ECollisionSide.k_eFront)
                        {
                            // We struck a barrier or something when trying to tag the player
                            m_carPhysics.ClearRam();
                            ChangeAIState(EAIState.k_eStunned);
                        }
                    }
                    break;

                case EAIState.k_eDirectAttack:
                    if (oCollisionGameObject == m_tTarget.gameObject)
                    {
                        m_bDirectAttackHitRegistered = true;
                    }
                    break;

                case EAIState.k_eBlockTarget:
                    if (m_carPhysics.IsAlive &&
                        m_fAIStateTime > m_fBlockTargetStartSwerveTime)
                    {
                        CarPhysics.CollisionData oCollisonData = m_carPhysics.LastCollisionData;
                        if (oCollisonData.m_eCollisionSide == CarPhysics.ECollisionSide.k_eLeftOrRight)
                        {
                            // we hit the player car - the player is unfortunate - send them into a spin
                            // we hit another priority attacker - they are unfortunate - send them into a spin
                            bool bCollisionMatches = false;
                            if (oCollisonData.m_eCollisionTarget == CarPhysics.ECollisionTarget.k_ePlayerCar)
                            {
                                if (oCollisonData.m_oCollisionGameObject == m_tTarget.gameObject)
                                {
                                    bCollisionMatches = true;
                                }
                            }
                            else if (oCollisonData.m_eCollisionTarget == CarPhysics.ECollisionTarget.k_eEnemyCar)
                            {
                                AttackAI oOtherAttackAI = oCollisonData.m_oCollisionGameObject.GetComponent<AttackAI>();
                                if (oOtherAttackAI != null && oOtherAttackAI.m_bPriorityAttacker)
                                {
                                    bCollisionMatches = true;
                                }
                            }
                            if (bCollisionMatches)
                            {
                                m_carPhysics.Kill(CarPhysics.EDeathType.k_eNone);
                                m_driveAI.SetDyingState(DriveAI.EDyingState.k_eCarSpin, m_driveAI.m_fCarSpinImpactStrength,
                                                        oCollisonData.m_oCollisionGameObject, oCollisonData.m_oCollision.contacts[0].point);
                                ChangeAIState(EAIState.k_eNone);
                            }
                        }
                    }
                    break;

                default:
                    CarPhysics.CollisionData oCollisonDataDefault = m_carPhysics.LastCollisionData;
                    if (m_bCanExplodeFromSpin)
                    {

                        if (oCollisonDataDefault.m_eCollisionTarget == CarPhysics.ECollisionTarget.k_eNone ||
                            oCollisonDataDefault.m_eCollisionTarget == CarPhysics.ECollisionTarget.k_eTrafficCar ||
                            oCollisonDataDefault.m_eCollisionTarget == CarPhysics.ECollisionTarget.k_eRoadBlockCar)
                        {
                            // explode due to spinning into an explosive
                            m_carPhysics.Kill(CarPhysics.EDeathType.k_eExplode);
                            LevelManager.Get.ScoreKill(m_gameObject, true);
                            m_bCanExplodeFromSpin = false;
                        }
                        else if (oCollisonDataDefault.m_eCollisionTarget == CarPhysics.ECollisionTarget.k_ePlayerCar)
                        {
                            // Check for electrified chassis
                            TouchPowerupControl tpc = oCollisonDataDefault.m_oCollisionGameObject.GetComponent<TouchPowerupControl>();
                            if (tpc != null)
                            {
                                CarPowerupPassive cpp;

                                cpp = tpc.GetPassivePowerupOfType(typeof(CarPowerupElectrifiedChassis));
                                if (cpp != null)
                                {
                                    if (((CarPowerupElectrifiedChassis)cpp).IsCharging)
                                    {
                                        m_carPhysics.Kill(CarPhysics.EDeathType.k_eExplode);
                                        LevelManager.Get.ScoreKill(m_gameObject, true);
                                    }
                                    m_bCanExplodeFromSpin = false; // don't allow one chance explosives
                                }
                            }
                        }
                    }
                    else if (m_carPhysics.IsAlive &&
                             m_carPhysics.IsOnScreen)
                    {
                        if (oCollisonDataDefault.m_eCollisionTarget == CarPhysics.ECollisionTarget.k_eEnemyCar)
                        {
                            if (oCollisonDataDefault.m_eOtherVehicleCollisionSide == CarPhysics.ECollisionSide.k_eFront)
                            {
                                AttackAI oOtherAttackAI = oCollisonDataDefault.m_oCollisionGameObject.GetComponent<AttackAI>();
                                if (oOtherAttackAI != null && oOtherAttackAI.m_bPriorityAttacker)
                                {
                                    if (m_eCurrAIState == EAIState.k_eHoverAroundTarget ||
                                       m_eCurrAIState == EAIState.k_eBackAwayFromTarget ||
                                       m_eCurrAIState == EAIState.k_eMoveToAttackPosition)
                                    {
                                        // our current attack is blocked!
                                        m_driveAI.SetDyingState(DriveAI.EDyingState.k_eCarSpin, m_driveAI.m_fCarSpinImpactStrength,
                                                                oCollisonDataDefault.m_oCollisionGameObject, oCollisonDataDefault.m_oCollision.contacts[0].point);
                                        m_navigateAI.ChangeNavState(NavigateAI.ENavState.k_eNone);
                                        m_fAutoReviveTime = Time.time + k_fAutoReviveTime;
                                        ChangeAIState(EAIState.k_eNone);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (m_eCurrAIState != EAIState.k_eStunned &&
                                oCollisonDataDefault.m_nDamageReceived > 0 &&
                                oCollisonDataDefault.m_oCollisionGameObject == oCollisionGameObject &&
                                oCollisonDataDefault.m_eCollisionSide == CarPhysics.ECollisionSide.k_eFront)
                            {
                                ChangeAIState(EAIState.k_eStunned);
                            }
                        }
                    }
                    break;
            }
        }
    }

    private void OnCollisionStay(UnityEngine.Collision collision)
    {
        GameObject oCollisionGameObject = collision.gameObject;
        if (CollisionUtilities.IsProjectileCollision(oCollisionGameObject))
        {
            OnProjectileHit(oCollisionGameObject, collision.contacts[0].point);
            return;
        }
        if (m_tTarget != null)
        {
            switch (m_eCurrAIState)
            {
                case EAIState.k_eAttackTarget:
                    if (oCollisionGameObject == m_tTarget.gameObject)
                    {
                        FinishAttackTargetState();
                    }
                    break;

                case EAIState.k_eDirectAttack:
                    if (oCollisionGameObject == m_tTarget.gameObject)
                    {
                        m_bDirectAttackHitRegistered = true;
                    }
                    break;
            }
        }
    }

    //
    // My workaround for brutish collision code
    //
    private void OnTriggerEnter(Collider trigger)
    {
        OnTriggerResponse(trigger);
    }

    private void OnTriggerStay(Collider trigger)
    {
        OnTriggerResponse(trigger);
    }

    private void OnTriggerResponse(Collider trigger)
    {
        GameObject oCollisionGameObject = trigger.gameObject;
        if (CollisionUtilities.IsProjectileCollision(trigger.gameObject))
        {
            Vector3 vContactPoint = collider.ClosestPointOnBounds(trigger.transform.position);
            OnProjectileHit(oCollisionGameObject, vContactPoint);
            return;
        }
        switch (oCollisionGameObject.layer)
        {
            case 28:
                //StopDeadTrigger
                CheckForStopDeadTrigger(trigger);
                break;

            case 31:
                //SpikeStrip
                if (m_carPhysics.TakenSpikeStripDamage &&
                    m_eCurrAIState != EAIState.k_eNone)
                {
                    ChangeAIState(EAIState.k_eBackAwayFromTarget);
                }
                // keep track of spiked cars for achievement
                if (m_driveAI.DyingState == DriveAI.EDyingState.k_eCarSpin)
                {
                    if (m_bSpunOnAnOilSlick)
                    {
                        if (!m_bSpunOverSpikes)
                        {
                            ZalnoviaSingleton<StatsManager>.Get.IncrementInt("CopCarsSpunOverSpikes", 1);
                            m_bSpunOverSpikes = true;
                        }
                    }
                }
                break;

            case 22:
                //Projectile
                if (oCollisionGameObject.CompareTag("Sonic Boom"))
                {
                    OnSonicBoomHit(oCollisionGameObject);
                }
                break;

            case 29:
                //SlowDownTrigger
                if (oCollisionGameObject.CompareTag("Oil Slick"))
                {
                    OnOilSlickHit(oCollisionGameObject);
                }
                break;
        }
    }

    private void OnProjectileHit(GameObject oProjectile, Vector3 vContactPoint)
    {
        m_carPhysics.Kill(CarPhysics.EDeathType.k_eExplode);
        m_driveAI.SetDyingState(DriveAI.EDyingState.k_eCarFlip, m_driveAI.m_fCarFlipImpactStrength, oProjectile, vContactPoint);
        m_navigateAI.ChangeNavState(NavigateAI.ENavState.k_eNone);
        ChangeAIState(EAIState.k_eNone);
    }

    private void OnSonicBoomHit(GameObject oSonicBoom)
    {
        if (m_carPhysics.IsAlive)
        {
            LevelManager.Get.ScoreKill(m_gameObject, true);
            m_carPhysics.Kill(CarPhysics.EDeathType.k_eNone);
            // manually direct it so it appears to flip out the side and onto its roof
            Vector3 vToRadius = m_tTransform.position - oSonicBoom.transform.position;
            vToRadius.y = 0f;
            vToRadius.Normalize();
            Vector3 vContactPoint = m_tTransform.position - vToRadius * k_fSonicBoomImpactOffset;
            m_driveAI.SetDyingState(DriveAI.EDyingState.k_ePowerupKill, m_driveAI.m_fPowerupKillImpactStrength, oSonicBoom, vContactPoint);
            m_navigateAI.ChangeNavState(NavigateAI.ENavState.k_eNone);
            ChangeAIState(EAIState.k_eNone);
        }
    }

    private void OnOilSlickHit(GameObject oOilSlick)
    {
        if (m_eCurrAIState != EAIState.k_eNone)
        {
            OilSlickController oOilSlickController = oOilSlick.GetComponent<OilSlickController>();
            if (oOilSlickController != null)
            {
                oOilSlickController.RegisterCopCarOilSlicked(m_gameObject);
            }
            // manually direct the impact so the car spins out
            float fSpinAngle = Random.Range(-k_fMaxOilSlickSpinAngle, k_fMaxOilSlickSpinAngle);
            if (Mathf.Abs(fSpinAngle) < k_fMinOilSlickSpinAngle)
            {
                fSpinAngle = k_fMinOilSlickSpinAngle * Mathf.Sign(fSpinAngle);
            }
            Vector3 vToRadius = Quaternion.Euler(0f, fSpinAngle, 0f) * m_tTransform.forward;
            Vector3 vContactPoint = m_tTransform.position - vToRadius * k_fOilSlickImpactOffset;
            m_driveAI.SetDyingState(DriveAI.EDyingState.k_eCarSpin, m_driveAI.m_fCarSpinImpactStrength, oOilSlick, vContactPoint);
            m_navigateAI.ChangeNavState(NavigateAI.ENavState.k_eNone);
            ChangeAIState(EAIState.k_eNone);
            m_bCanExplodeFromSpin = true;
            m_bSpunOnAnOilSlick = true;
        }
    }

    private void CheckForStopDeadTrigger(Collider trigger)
    {
        if (m_eCurrAIState != EAIState.k_eNone &&
            m_eCurrAIState != EAIState.k_eDirectAttack)
        {
            Vector3 vTargetPosition = m_tTarget.position;
            if (trigger.bounds.Contains(vTargetPosition))
            {
                ChangeAIState(EAIState.k_eNone);
                m_fAutoReviveTime = Time.time + k_fAutoReviveTime;
            }
        }
    }
    #endregion
    #region Respawn Interface
    public void OnSpawned(int nAttackerNo, Transform tTarget)
    {
        ChangeAIState(EAIState.k_eNone);

        m_nAttackerNo = nAttackerNo;

        if (tTarget != null)
        {
            Target = tTarget;
            UpdateTargetVector();
            m_carPhysics.Revive(100);
            ChangeAIState(EAIState.k_eWaitForTarget);
            if (Vector3.Dot(m_tTarget.forward, m_vToTargetXZ.normalized) > 0)
            {
                m_fAIStateEndTime = Time.time + m_fStartEngineDelay;
            }
        }
        else
        {
            Target = null;
        }
    }

    public void OnRespawned()
    {
        if (m_tTarget != null)
        {
            //
            // we spawn in reverse mode only if we are in front of our target
            // else we choose an approach or attack slot
            //
            UpdateTargetVector();
            if (Vector3.Dot(m_tTarget.forward, m_vToTargetXZ.normalized) < 0)
            {
                if (m_navigateAI.NavState != NavigateAI.ENavState.k_eNone)
                {
                    m_navigateAI.ChangeNavState(NavigateAI.ENavState.k_eNone);
                }
                ChangeAIState(EAIState.k_eWaitForTarget);
            }
            else
            {
                if (m_nTargetAttackSlotIndex != -1)
                {
                    ReleaseAttackSlot();
                }
                if (m_nTargetApproachSlotIndex != -1)
                {
                    ReleaseApproachSlot();
                }
                if (m_eCurrAIState == EAIState.k_eApproachTarget)
                {
                    ChooseBestApproachSlot();
                }
                else
                {
                    ChangeAIState(EAIState.k_eApproachTarget);
                }
            }
        }
        else
        {
            ChangeAIState(EAIState.k_eNone);
        }
    }
    public void OnPlayerVehicleSwap(GameObject oPlayer)
    {
        if (m_tTarget != null)
        {
            //
            // if the new car is a land vehicle then we resume our existing behaviour
            // else we do not - it will situationally update - it comes for us!!
            //
            bool bOldCarWasDead = false;
            CarPhysics oTargetCarPhysics =m_tTarget.GetComponent<CarPhysics>();
            if(oTargetCarPhysics != null)
            {
                bOldCarWasDead = !oTargetCarPhysics.IsAlive;
            }
            Target = oPlayer.transform;
            if (m_tTarget != null)
            {
                if (m_carPhysics.IsAlive &&
                    m_eCurrAIState != EAIState.k_eNone)
                {
                    if (m_targetCarPhysics.IsLandVehicle)
                    {
                        //
                        // 4 Scenario's
                        // 1. we were attacking before - attack the new car
                        // 2. we were attacking and the old vehicle was a cop
                        //    car - we still recognise the attack.
                        // 3. we were attacking and the old vehicle was dead
                        //    (explosion) - wait for the new target then attack
                        //    {NB there can be special cases in here due to we
                        //     attack after an explosion and we havent implemented
                        //     this in all states so there can be odd effects!}
                        // 4. we werent attacking before and became a Land Vehicle
                        //    - we could have been damaged by someone else. In this
                        //    case we just target the new vehicle when the attacker
                        //    is revived but there could possibly be an issue with
                        //    this and backtracking.
                        //

                        bool bOldCarWasCop = VehicleSwapManager.Get.VehicleType == VehicleSwapManager.EVehicleType.k_eCopCar;
                        if (bOldCarWasDead && bOldCarWasCop)
                        {
                            ChangeAIState(EAIState.k_eNone);
                        }
                        else
                        {
                            bool bDoWaitForTarget = true;
                            switch (m_eCurrAIState)
                            {
                                case EAIState.k_eApproachTarget:
                                    if (ReacquireApproachSlot(m_nTargetApproachSlotIndex))
                                    {
                                        bDoWaitForTarget = false;
                                    }
                                    break;

                                case EAIState.k_eHoverAroundTarget:
                                    if (m_nTargetAttackSlotIndex != -1 &&
                                        ReacquireAttackSlot(m_nTargetAttackSlotIndex))
                                    {
                                        bDoWaitForTarget = false;
                                    }
                                    if (m_nTargetApproachSlotIndex != -1 &&
                                        ReacquireApproachSlot(m_nTargetApproachSlotIndex))
                                    {
                                        bDoWaitForTarget = false;
                                    }
                                    break;

                                case EAIState.k_eBackAwayFromTarget:
                                case EAIState.k_eMoveToAttackPosition:
                                case EAIState.k_eAttackTarget:
                                    if (ReacquireAttackSlot(m_nTargetAttackSlotIndex))
                                    {
                                        bDoWaitForTarget = false;
                                    }
                                    break;
                            }
                            if (bDoWaitForTarget)
                            {
                                ChangeAIState(EAIState.k_eWaitForTarget);
                            }
                        }
                    }
                    else
                    {
                        ChangeAIState(EAIState.k_eNone);
                    }
                }
            }
            else
            {
                ChangeAIState(EAIState.k_eNone);
            }
        }
    }

    public void OnApproachSlotInvalidated()
    {
        if (m_nTargetApproachSlotIndex != -1)
        {
            AttackSlotManager.ApproachSlot oApproachSlot = m_oTargetAttackSlotManager.GetApproachSlot(m_nTargetApproachSlotIndex);
            m_nTargetApproachSlotIndex = -1;
            if (oApproachSlot.User != null &&
                m_oTargetAttackSlotManager.IsNearestFrontApproachSlotFree(m_tTransform.position))
            {
                // iam the only one that thinks it's right for the closest approach slot - get me into it!
                m_bChooseFrontApproachSlot = true;
            }
            if (m_eCurrAIState == EAIState.k_eApproachTarget)
            {
                ChooseBestApproachSlot();
            }
            else
            {
                ChangeAIState(EAIState.k_eApproachTarget);
            }
        }
    }

    public void OnAttackSlotInvalidated()
    {
        if (m_nTargetAttackSlotIndex != -1)
        {
            AttackSlotManager.AttackSlot oAttackSlot = m_oTargetAttackSlotManager.GetAttackSlot(m_nTargetAttackSlotIndex);
            m_nTargetAttackSlotIndex = -1;
            switch (m_eCurrAIState)
            {
                case EAIState.k_eAttackTarget:
                    //
                    // we're in the process of an attack on the slot we are about to lose -
                    // dont panic about the slot we just lost - we are currently doing some
                    // harm!
                    //
                    break;

                default:
                    if (oAttackSlot.User != null &&
                        m_oTargetAttackSlotManager.IsNearestFrontApproachSlotFree(m_tTransform.position))
                    {
                        // to prevent too many cars trying to attack repeatedly from the slower bottom half
                        // of the tracks join the top half to allow some breathing space between constant
                        // attacks which will let us use all the strategies available better
                        m_bChooseFrontApproachSlot = true;
                        ChangeAIState(EAIState.k_eApproachTarget);
                    }
                    else
                    {
                        // move back a bit and start looking for a slot - back away until i find a slot!
                        ChangeAIState(EAIState.k_eBackAwayFromTarget);
                    }
                    break;
            }
        }
    }
    #endregion
    #region ManagerInterface
    public bool IsWaitingToEngage(int nWaitingCount)
    {
        if (nWaitingCount < k_nRespawnMaxWaitingCount &&
            m_carPhysics.IsOffScreen &&
            m_carPhysics.TimeOffScreen > k_fWaitingToEngageTimeOffscreen &&
            m_eCurrAIState == EAIState.k_eWaitForTarget &&
            m_fAIStateTime > k_fWaitingToEngageAIStateTime)
        {
            return true;
        }
        return false;
    }
    public bool IsReadyForRespawning(int nWaitingCount)
    {
        if (m_gameObject.activeSelf)
        {
            bool bReadyForRespawning = false;
            if (m_carPhysics.IsAlive)
            {
                switch (m_eCurrAIState)
                {
                    case EAIState.k_eNone:   // must respawn due to destroy state being invalid!?
                    case EAIState.k_eTargetDead: // target's respawned the chase ai to a location
                        break;

                    case EAIState.k_eWaitForTarget:
                        if (nWaitingCount >= k_nRespawnMaxWaitingCount)
                        {
                            bReadyForRespawning = true;
                        }
                        break;

                    default:
                        bReadyForRespawning = true;
                        break;
                }
            }
            if (bReadyForRespawning &&
                m_carPhysics.IsOffScreen &&
                m_carPhysics.TimeOffScreen > k_fRespawnCriteriaTimeOffscreen)
            {
                if (m_carPhysics.TakenSpikeStripDamage)
                {
                    // spikestripped cars are out the game
                    return true;
                }
                if (m_navigateAI.NavState != NavigateAI.ENavState.k_eDriveToTarget)
                {
                    // respawn if I'm not being blocked!
                    return true;
                }
            }
        }
        return false;
    }
    public bool IsReadyToBeDeactivated()
    {
        if (m_gameObject.activeSelf)
        {
            bool bReadyToBeDeactivated = false;
            if (m_carPhysics.IsAlive)
            {
                if (m_eCurrAIState == EAIState.k_eNone)
                {
                    bReadyToBeDeactivated = true;
                }
            }
            else if ((Time.time - m_carPhysics.TimeOfDeath) > k_fInactiveCriteriaTimeDead)
            {
                bReadyToBeDeactivated = true;
            }
            if (bReadyToBeDeactivated &&
                m_carPhysics.IsOffScreen &&
                m_carPhysics.TimeOffScreen > k_fInactiveCriteriaTimeOffscreen)
            {
                return true;
            }
        }
        return false;
    }
    #endregion

    #region Target Position Calculation

    private Vector3 GetApproachTarget()
    {
        if (m_nTargetApproachSlotIndex != -1 && m_oTargetAttackSlotManager != null)
        {
            return m_oTargetAttackSlotManager.GetApproachSlot(m_nTargetApproachSlotIndex).CameraRelativePosition;
        }
        else
        {
            return m_tTarget.position;
        }
    }

    private Vector3 GetHoverTarget()
    {
        if (m_nTargetAttackSlotIndex != -1)
        {
            return GetAttackTarget();
        }
        if (m_nTargetApproachSlotIndex != -1)
        {
            return GetApproachTarget();
        }
        return m_tTarget.TransformPoint(m_vHoverPosition);
    }

    private Vector3 GetBackAwayTarget()
    {
        if (m_nTargetAttackSlotIndex != -1)
        {
            return GetAttackTarget();
        }
        if (m_nTargetApproachSlotIndex != -1)
        {
            return GetApproachTarget();
        }
        return m_tTarget.position;
    }

    private Vector3 GetAttackTarget()
    {
        if (m_nTargetAttackSlotIndex != -1)
        {
            return m_oTargetAttackSlotManager.GetAttackSlot(m_nTargetAttackSlotIndex).Position;
        }
        else
        {
            return m_tTarget.position;
        }
    }

    private Vector3 GetImpactTarget()
    {
        if (m_oTargetAttackSlotManager != null)
        {
            return m_tTarget.position + m_tTarget.forward * m_oTargetAttackSlotManager.ParentLength;
        }
        else
        {
            return m_tTarget.position;
        }
    }

    private Vector3 GetTargetDeadTarget()
    {
        if (m_targetCarPhysics.FellToDeath ||
            m_targetCarPhysics.FlippedAtDeath)
        {
            return m_targetCarPhysics.SafeDeathPosition;
        }
        else
        {
            return m_tTarget.position;
        }
    }
    #endregion
    #region AI State Updates
    private void UpdateTargetAndThrottle(EAIState eAIState)
    {
        float fThrottle = 0f;    // keep DriveAI in sync with ours
        if (m_driveAI != null && m_bReversingEnabled)
        {
            m_driveAI.ReversingEnabled = true;
            if (AttackAIManager.Get.IsRamTutorial)
            {
                // no reversing in the ram tutorial!!
                m_driveAI.ReversingEnabled = false;
            }
        }
        // preliminary steering target code
        if (m_carPhysics != null &&
            m_targetCarPhysics != null)
        {
            // get the target to accelerate you faster
            float fTargetSpeed = m_targetCarPhysics.m_fSpeed;
            // percentage of speed
            fThrottle = fTargetSpeed / m_carPhysics.m_fTopSpeed;
        }
        switch (eAIState)
        {
            case EAIState.k_eNone:
            case EAIState.k_eWaitForTarget:
                fThrottle = 0f;
                if (m_bDeadStop ||
                    m_bDeadStopSwerve)
                {
                    if (m_navigateAI.NavState != NavigateAI.ENavState.k_eNone)
                    {
                        // don't let NavigateAI interfere with our deliberate inactivity!
                        if (m_fAIStateTime > m_fDeadStopTime + AttackAI.k_fDeadStopTime)
                        {
                            m_navigateAI.ChangeNavState(NavigateAI.ENavState.k_eNone);
                        }
                        Vector3 vAlongTrackDirection = m_tTransform.forward;
                        if (!m_bDeadStop)
                        {
                            vAlongTrackDirection = m_vDeadStopSwerveDirection;
                        }
                        m_navigateAI.m_vTargetPoint = m_tTransform.position + vAlongTrackDirection * k_fSteeringTargetOffset;
                    }
                }
                break;

            case EAIState.k_eApproachTarget:
                Vector3 vApproachTarget = GetApproachTarget();
                m_navigateAI.m_vTargetPoint = CalculateSteeringTarget(vApproachTarget, true);
                if (m_carPhysics.IsOffScreen)
                {
                    fThrottle = m_driveAI.m_fFullThrottleThrottle;
                }
                else if (Vector3.Dot(m_tTransform.forward, m_tTarget.forward) > 0f)
                {
                    Vector3 toSlot = vApproachTarget - m_tTransform.position;
                    toSlot.y = 0f;
                    toSlot = Vector3.Normalize(toSlot);
                    if (Vector3.Dot(m_tTransform.forward, toSlot) < 0f)
                    {
                        fThrottle *= m_driveAI.m_fBackoffThrottle;
                    }
                    else
                    {
                        float fXZDistSqr = AIUtilities.GetXZDistanceSqrBetweenPoints(m_tTransform.position, vApproachTarget);
                        float fFullThrottleDistSqr = m_driveAI.m_fFullThrottleDistance * m_driveAI.m_fFullThrottleDistance;
                        float fDistanceScaler = Mathf.Min(fXZDistSqr / fFullThrottleDistSqr, 1f);
                        fThrottle *= k_fMinApproachThrottleScaler + fDistanceScaler * (m_driveAI.m_fFullThrottleThrottle - k_fMinApproachThrottleScaler);
                    }
                }
                break;

            case EAIState.k_eHoverAroundTarget:
                Vector3 vHoverTarget = GetHoverTarget();
                m_navigateAI.m_vTargetPoint = CalculateSteeringTarget(vHoverTarget, true);
                if (Vector3.Dot(m_tTransform.forward, m_tTarget.forward) > 0f)
                {
                    Vector3 toHover = vHoverTarget - m_tTransform.position;
                    toHover.y = 0f;
                    float fTowardDrift = Vector3.Dot(m_tTransform.forward, toHover);
                    float fTowardDriftSpeedScaler = Mathf.Min(Mathf.Abs(fTowardDrift), k_fHoverDriftTolerance);
                    float fTowardDriftThrottleScaler = Mathf.Sqrt(fTowardDriftSpeedScaler / k_fHoverDriftTolerance);
                    if (fTowardDrift > 0)
                    {
                        fThrottle *= 1f + (m_driveAI.m_fBoostThrottle - 1f) * fTowardDriftThrottleScaler;
                    }
                    else if (fTowardDrift < 0)
                    {
                        fThrottle *= 1f - (1f - m_driveAI.m_fBackoffThrottle) * fTowardDriftThrottleScaler;
                    }
                }
                break;

            case EAIState.k_eBackAwayFromTarget:
                m_navigateAI.m_vTargetPoint = CalculateSteeringTarget(GetBackAwayTarget());
                fThrottle *= m_driveAI.m_fBackoffThrottle;
                break;

            case EAIState.k_eMoveToAttackPosition:
                Vector3 vAttackTarget = GetAttackTarget();
                m_navigateAI.m_vTargetPoint = CalculateSteeringTarget(vAttackTarget);
                if (Vector3.Dot(m_tTransform.forward, m_tTarget.forward) > 0f)
                {
                    Vector3 toAttack = vAttackTarget - m_tTransform.position;
                    toAttack.y = 0f;
                    toAttack = Vector3.Normalize(toAttack);
                    if (Vector3.Dot(m_tTransform.forward, toAttack) < 0f)
                    {
                        fThrottle *= m_driveAI.m_fBackoffThrottle;
                    }
                    else
                    {
                        float fBoostTime = 0f;
                        if (m_nTargetAttackSlotIndex != -1)
                        {
                            AttackSlotManager.ESlotType eSlotType = m_oTargetAttackSlotManager.GetAttackSlot(m_nTargetAttackSlotIndex).Type;
                            switch (eSlotType)
                            {
                                case AttackSlotManager.ESlotType.k_eRam:
                                    fBoostTime = m_fMoveToRamAttackBoostTime;
                                    break;

                                case AttackSlotManager.ESlotType.k_eSwipeLeft:
                                case AttackSlotManager.ESlotType.k_eSwipeRight:
                                    fBoostTime = m_fMoveToSwipeAttackBoostTime;
                                    break;
                            }
                        }
                        if (m_fAIStateTime >= fBoostTime)
                        {
                            float t = m_fAIStateTime - fBoostTime;
                            fThrottle *= Mathf.Min(1f + t, m_driveAI.m_fBoostThrottle);
                        }
                    }
                }
                break;

            case EAIState.k_eAttackTarget:
                m_navigateAI.m_vTargetPoint = GetImpactTarget();
                fThrottle *= m_driveAI.m_fBoostThrottle;
                break;

            case EAIState.k_eDirectAttack:
                if (m_bDirectAttackReverseFirst ||
                    m_bDirectAttackHitRegistered)
                {
                    m_navigateAI.m_vTargetPoint = m_tTransform.position + m_tTransform.forward * k_fSteeringTargetOffset;
                    fThrottle = 0f;
                }
                else
                {
                    m_navigateAI.m_vTargetPoint = m_tTarget.position;
                    fThrottle = 1f;
                }
                break;

            case EAIState.k_eBlockTarget:
                if (m_fAIStateTime > m_fBlockTargetStartSwerveTime)
                {
                    fThrottle = 0f;
                    if (m_navigateAI.NavState != NavigateAI.ENavState.k_eNone)
                    {
                        // don't let NavigateAI interfere with our deliberate inactivity!
                        if (m_fAIStateTime > m_fBlockTargetStartSwerveTime + k_fDeadStopTime)
                        {
                            m_navigateAI.ChangeNavState(NavigateAI.ENavState.k_eNone);
                        }
                        m_navigateAI.m_vTargetPoint = m_tTransform.position + m_vBlockTargetDirection * k_fSteeringTargetOffset;
                    }
                }
                else
                {
                    Vector3 vBlockTarget = GetApproachTarget();
                    m_navigateAI.m_vTargetPoint = CalculateSteeringTarget(vBlockTarget);
                    if (m_bBlockTargetRight)
                    {
                        m_vBlockTargetDirection = m_tTarget.right;
                    }
                    else
                    {
                        m_vBlockTargetDirection = -m_tTarget.right;
                    }
                    fThrottle *= m_driveAI.m_fBoostThrottle;
                }
                break;

            case EAIState.k_eTargetDead:
                m_driveAI.ReversingEnabled = false;
                if (m_bDeadStop ||
                     m_bDeadStopSwerve)
                {
                    fThrottle = 0f;
                    if (m_navigateAI.NavState != NavigateAI.ENavState.k_eNone)
                    {
                        // don't let NavigateAI interfere with our deliberate inactivity!
                        if (m_fAIStateTime > m_fDeadStopTime + AttackAI.k_fDeadStopTime)
                        {
                            m_navigateAI.ChangeNavState(NavigateAI.ENavState.k_eNone);
                        }
                        Vector3 vAlongTrackDirection = m_tTransform.forward;
                        if (!m_bDeadStop)
                        {
                            vAlongTrackDirection = m_vDeadStopSwerveDirection;
                        }
                        m_navigateAI.m_vTargetPoint = m_tTransform.position + vAlongTrackDirection * k_fSteeringTargetOffset;
                    }
                }
                else
                {
                    Vector3 vDeadTarget = GetTargetDeadTarget();
                    m_navigateAI.m_vTargetPoint = CalculateSteeringTarget(vDeadTarget);

                    float fTargetSwerveDist = m_fTargetDeadStopDistanceSqr * 1.5f;
                    float fDistanceToDeadTargetSqr = AIUtilities.GetXZDistanceSqrBetweenPoints(m_tTransform.position, vDeadTarget);
                    fThrottle = Mathf.Min(Mathf.Max(fDistanceToDeadTargetSqr - m_fTargetDeadStopDistanceSqr, 0f) / fTargetSwerveDist, 1f);
                }
                break;

            case EAIState.k_eStunned:
                fThrottle = 0f;
                if (m_navigateAI.NavState != NavigateAI.ENavState.k_eNone)
                {
                    // don't let NavigateAI interfere with our deliberate inactivity!
                    if (m_fAIStateTime > k_fDeadStopTime)
                    {
                        m_navigateAI.ChangeNavState(NavigateAI.ENavState.k_eNone);
                    }
                    m_navigateAI.m_vTargetPoint = m_tTransform.position + m_tTransform.forward * k_fSteeringTargetOffset;
                }
                break;
        }
        //
        // don't go so fast that you may crash into the target you're attacking or miss the attack slot!!
        // I realise it might be slightly strange that as they approach their attack slot they slow down
        // but in the heat of battle you may forget to floor it!
        //
        if (fThrottle > 0.1f)
        {
            if (m_carPhysics.TakenSpikeStripDamage &&
                !m_targetCarPhysics.TakenSpikeStripDamage)
            {
                // maximum throttle when actively chasing the player and burning rubber
                fThrottle = Mathf.Min(fThrottle, 1f);
            }
            m_driveAI.m_fOverrideThrottle = fThrottle;
        }
        else
        {
            // allow stationary targets in go slow!
            m_driveAI.m_fOverrideThrottle = 0f;
        }
        // tell the system that drive ai is in the hands of attack ai
        m_driveAI.m_bOverrideThrottle = true;
    }

    private Vector3 CalculateSteeringTarget(Vector3 vTargetPosition, bool bCameraRelativeSteeringPosition = false)
    {
        Vector3 vSteerPosition;
        if (bCameraRelativeSteeringPosition)
        {
            Quaternion qCameraRelativeTargetRotation = AIUtilities.GetCameraRelativeTargetRotation(m_tTarget);
            vSteerPosition = vTargetPosition + qCameraRelativeTargetRotation * m_tTarget.forward * k_fSteeringTargetOffset;
        }
        else
        {
            vSteerPosition = vTargetPosition + m_tTarget.forward * k_fSteeringTargetOffset;
        }
        // check we havent gone too close
        Vector3 vSteerPositionLocal = m_tTarget.InverseTransformPoint(vSteerPosition);
        Vector3 vTargetPositionLocal = m_tTarget.InverseTransformPoint(vTargetPosition);
        if (vTargetPositionLocal.x > 0f)
        {
            if (vSteerPositionLocal.x < vTargetPositionLocal.x)
            {
                vSteerPositionLocal.x = vTargetPositionLocal.x;
            }
        }
        else if (vTargetPositionLocal.x < 0f)
        {
            if (vSteerPositionLocal.x > vTargetPositionLocal.x)
            {
                vSteerPositionLocal.x = vTargetPositionLocal.x;
            }
        }
        // check we havent gone too far behind!
        float frontD = Mathf.Abs(m_vTargetRelativePosition.z - vTargetPositionLocal.z);
        if (frontD < k_fSteeringTargetOffset)
        {
            vSteerPositionLocal.z += k_fSteeringTargetOffset - frontD;
        }
        // convert back to global space
        vSteerPosition = m_tTarget.TransformPoint(vSteerPositionLocal);
        return vSteerPosition;
    }

    private Vector3 CalculateSwerveDirection()
    {
        if (m_nTargetAttackSlotIndex != -1)
        {
            AttackSlotManager.ESlotType eSlotType = m_oTargetAttackSlotManager.GetAttackSlot(m_nTargetAttackSlotIndex).Type;
            if (eSlotType == AttackSlotManager.ESlotType.k_eRam)
            {
                // hard left turn
                return -m_tTransform.right;
            }
            else if (eSlotType == AttackSlotManager.ESlotType.k_eSwipeRight)
            {
                // right turn
                return m_tTransform.right;
            }
        }
        // slightly off to a random side
        float fSwerveAngle = Random.Range(-k_fMaxSwerveAngle, k_fMaxSwerveAngle);
        if (Mathf.Abs(fSwerveAngle) < k_fMinSwerveAngle)
        {
            fSwerveAngle = k_fMinSwerveAngle * Mathf.Sign(fSwerveAngle);
        }
        return Quaternion.Euler(0f, fSwerveAngle, 0f) * m_tTransform.forward;
    }

    private void ChangeAIState(EAIState newAIState)
    {
        if (newAIState != m_eCurrAIState)
        {
            OnAIStateExit(newAIState);

            m_fAIStateEndTime = 0f;
            m_fAIStateTime = 0f;
            OnAIStateEnter(newAIState);

            m_ePrevAIState = m_eCurrAIState;
            m_eCurrAIState = newAIState;
        }
    }

    private void OnAIStateEnter(EAIState newAIState)
    {
        switch (newAIState)
        {
            case EAIState.k_eNone:      // waiting to be spawned
            case EAIState.k_eWaitForTarget:      // move slowly towards target if slighly in front - stop when within range
                //
                // deactivate and return to pool later
                //
                if (m_navigateAI.NavState != NavigateAI.ENavState.k_eNone)
                {
                    //
                    // check that I'm really dead else I stop
                    //
                    if (m_carPhysics.IsAlive)
                    {
                        if (Random.Range(1f, 100f) <= m_fSwerveStopPercentage)
                        {
                            m_vDeadStopSwerveDirection = CalculateSwerveDirection();
                            m_bDeadStopSwerve = true;
                        }
                        else
                        {
                            m_bDeadStop = true;
                        }
                        m_fDeadStopTime = 0f;
                    }
                    else
                    {
                        m_navigateAI.ChangeNavState(NavigateAI.ENavState.k_eNone);
                    }
                }
                ReleaseAllSlots();
                break;

            case EAIState.k_eApproachTarget:     // looking for a good approach slot
                if (m_nTargetAttackSlotIndex != -1)
                {
                    ReleaseAttackSlot();
                }
                ChooseBestApproachSlot();
                if (m_navigateAI.NavState == NavigateAI.ENavState.k_eNone)
                {
                    m_navigateAI.ChangeNavState(NavigateAI.ENavState.k_eDriveToTarget);
                }
                break;

            case EAIState.k_eHoverAroundTarget:      // I'm hanging around near where I think the target is going to be
                float fHoverTotalTime = 0f;
                //
                // here we choose to hover at the current position relative
                // to the target - its not exactly where we approached in many cases
                //
                m_vHoverPosition = m_vTargetRelativePosition;

                if (m_bSyncWithProgressionData && ProgressionData.IsValid)
                {
                    switch (m_eCurrAIState)
                    {
                        case EAIState.k_eApproachTarget:
                        case EAIState.k_eBackAwayFromTarget:
                            fHoverTotalTime = GetProgressionDataApproachHoverTime();
                            break;

                        case EAIState.k_eMoveToAttackPosition:
                            fHoverTotalTime = GetProgressionDataAttackHoverTime();
                            if (m_bSignalImminentAttack)
                            {
                                fHoverTotalTime = Mathf.Max(fHoverTotalTime, GetProgressionDataAttackSignalTime());
                            }
                            break;
                    }
                }
                else
                {
                    float fHoverPercentage = m_fHoverDefaultPercentage;
                    switch (m_eCurrAIState)
                    {
                        case EAIState.k_eApproachTarget:
                            if (m_bHoverAfterApproach)
                            {
                                fHoverPercentage = m_fHoverAfterApproachPercentage;
                            }
                            else
                            {
                                fHoverPercentage = 0f;
                            }
                            break;

                        case EAIState.k_eMoveToAttackPosition:
                            if (m_bSignalImminentAttack)
                            {
                                fHoverPercentage = 100f;
                            }
                            else if (m_oTargetAttackSlotManager.IsSwipeAttackSlot(m_nTargetAttackSlotIndex))
                            {
                                fHoverPercentage = m_fHoverBeforeSwipePercentage;
                            }
                            break;
                    }
                    if (fHoverPercentage > 0f &&
                        Random.Range(1f, 100f) <= fHoverPercentage)
                    {
                        fHoverTotalTime = Random.Range(m_fMinHoverTime, m_fMaxHoverTime);
                    }
                }
                if (m_nTargetAttackSlotIndex != -1 &&
                    AttackAIBlackboard.FirstAttackerToAttack == -1)
                {
                    AttackAIBlackboard.FirstAttackerToAttack = m_nAttackerNo;
                }
                m_fAIStateEndTime = Time.time + fHoverTotalTime;
                break;

            case EAIState.k_eBackAwayFromTarget:     // I need to get out the way so I can re-evaluate my slot
                break;

            case EAIState.k_eMoveToAttackPosition:       // I'm going to any attack slot I've been given
                break;

            case EAIState.k_eAttackTarget:       // I'm going to do something mischevious!
                if (m_fAttackTargetRamStrength > 0f)
                {
                    m_carPhysics.DoRam(m_tTarget.gameObject, m_fAttackTargetRamStrength);
                }
                break;

            case EAIState.k_eDirectAttack:       // this is an uber attack aimed at the back bumper
                if (m_nTargetApproachSlotIndex != -1)
                {
                    ReleaseApproachSlot();
                }
                if (m_nTargetAttackSlotIndex != -1)
                {
                    ReleaseAttackSlot();
                }
                if (m_bSignalImminentAttack &&
                    m_carVFX != null && !m_carVFX.IsSuperCopActive)
                {
                    m_carVFX.SetSupercopActive(true);
                }
                if (m_fToTargetXZSqr < k_fDirectAttackReversingToleranceSqr * 2f)
                {
                    m_bDirectAttackReverseFirst = true;
                }
                if (m_navigateAI.NavState == NavigateAI.ENavState.k_eNone)
                {
                    m_navigateAI.ChangeNavState(NavigateAI.ENavState.k_eDriveToTarget);
                }
                break;

            case EAIState.k_eBlockTarget:       // try to block the players path to force them to spin out and be attacked!
                m_bBlockTargetRight = m_nTargetApproachSlotIndex == 3;
                break;

            case EAIState.k_eTargetDead: // i'm quite dead - stop swerve around or drive somewhere
                Vector3 vDeadTarget = GetTargetDeadTarget();
                Vector3 vDirectionToTargetDead = vDeadTarget - m_tTransform.position;
                vDirectionToTargetDead.y = 0f;
                Vector3 vDirectionToTargetDeadNormalized = Vector3.Normalize(vDirectionToTargetDead);
                if (Vector3.Dot(m_tTransform.forward, vDirectionToTargetDeadNormalized) < 0)
                {
                    m_bDeadStopSwerve = true;
                }
                else
                {
                    // set up a nearby target for once they are in the right position and vice versa
                    m_fTargetDeadStopDistanceSqr = Random.Range(AttackAI.k_fTargetDeadPositionToleranceSqr,
                                                                AttackAI.k_fTargetDeadPositionToleranceSqr * 2f);
                    if (vDirectionToTargetDead.sqrMagnitude > k_fTargetDeadPositionToleranceSqr)
                    {
                        if (m_navigateAI.NavState == NavigateAI.ENavState.k_eNone)
                        {
                            m_navigateAI.ChangeNavState(NavigateAI.ENavState.k_eDriveToTarget);
                        }
                    }
                    else if (Random.Range(1f, 100f) <= m_fSwerveStopPercentage)
                    {
                        m_bDeadStopSwerve = true;
                    }
                    else
                    {
                        m_bDeadStop = true;
                    }
                }
                if (m_bDeadStop ||
                    m_bDeadStopSwerve)
                {
                    //
                    // choose a direction to quickly vanish if I'm in that mode due to pathfinding!
                    //
                    if (m_bDeadStopSwerve)
                    {
                        m_vDeadStopSwerveDirection = CalculateSwerveDirection();
                    }
                    m_fDeadStopTime = 0f;
                }
                ReleaseAllSlots();
                break;

            case EAIState.k_eStunned:      // we can be stunned after stopping a player to kill them
                if (m_nTargetApproachSlotIndex != -1)
                {
                    ReleaseApproachSlot();
                }
                if (m_nTargetAttackSlotIndex != -1)
                {
                    ReleaseAttackSlot();
                }
                if (m_bStunnedRecoil)
                {
                    // bounce us backwards for the next opening hit
                    m_rigidbody.AddForceAtPosition(m_vStunnedHitNormal * k_fStunnedForce * rigidbody.mass,
                                                   m_vStunnedHitPoint, ForceMode.Impulse);
                }
                break;
        }
        UpdateTargetAndThrottle(newAIState);
    }

    private void OnAIStateUpdate()
    {
        EAIState ePreUpdateAIState = m_eCurrAIState;
        switch (m_eCurrAIState)
        {
            case EAIState.k_eNone:
                //
                // once dead check for autorevive which attacks the car even though im deactivating!!
                //
                if (m_fAutoReviveTime > 0)
                {
                    if (Time.time >= m_fAutoReviveTime)
                    {
                        if (ShouldAutoRevive())
                        {
                            ChangeAIState(AttackAI.EAIState.k_eApproachTarget);
                        }
                        else
                        {
                            m_fAutoReviveTime = 0f;
                        }
                    }
                }
                //
                // in the exploding from spin due to an explosive state - dont allow the user to stay alive
                // once the first reaction force has worn off!
                //
                if (m_bCanExplodeFromSpin)
                {
                    if (m_driveAI.DriveState != DriveAI.EDriveState.k_eDying)
                    {
                        m_carPhysics.Kill(CarPhysics.EDeathType.k_eNone);
                        m_bCanExplodeFromSpin = false;
                    }
                }
                break;

            case EAIState.k_eWaitForTarget:
                // don't attack until player taken some movement action however small!
                if (m_fAIStateEndTime > 0)
                {
                    if (Time.time > m_fAIStateEndTime)
                    {
                        ChangeAIState(AttackAI.EAIState.k_eApproachTarget);
                    }
                }
                else if (m_tTarget != null &&
                         m_fToTargetXZSqr < (m_fTargetInRangeDistance * m_fTargetInRangeDistance) &&
                         Vector3.Dot(m_tTransform.forward, m_vToTargetXZ.normalized) > 0)
                {
                    // the player moved - start the enemy engine
                    m_fAIStateEndTime = Time.time + m_fStartEngineDelay;
                }
                break;

            case EAIState.k_eApproachTarget:     // looking for a good approach slot
                //
                // check if we are up an alley, slot was taken by another attacker!
                //
                if (m_nTargetApproachSlotIndex == -1)
                {
                    ChooseBestApproachSlot();
                }
                if (AIUtilities.ArePointsWithinXZDistanceSqr(m_tTransform.position, GetApproachTarget(), k_fReachedPositionToleranceSqr))
                {
                    if (m_oTargetAttackSlotManager.IsFrontApproachSlotIndex(m_nTargetApproachSlotIndex))
                    {
                        // it our job to create a wall of cars blocking the target's path?
                        if (m_bPriorityAttacker)
                        {
                            // blocking is the priority but I can hang around in case a side opens up
                            ChangeAIState(EAIState.k_eBackAwayFromTarget);
                        }
                        else
                        {
                            //
                            // as more and more cars turn up the more likely one is to do the wall assist
                            // this could result in there being many cars clogging up the track and not
                            // doing anything when the best approach is for 3 or 4 to park in front
                            // block for a while then go round the back!
                            //
                            int nNumAlive = AttackAIManager.Get.NumAttackersAlive();
                            int nExtra = Mathf.Max(nNumAlive - 3, 0);
                            float fBlockPercentage = Mathf.Min(m_fPerformBlockPercentage * (nExtra + 1), 100f);
                            if (Random.Range(1f, 100f) <= fBlockPercentage)
                            {
                                ChangeAIState(EAIState.k_eBlockTarget);
                            }
                            else
                            {
                                ChangeAIState(EAIState.k_eBackAwayFromTarget);
                            }
                        }
                    }
                    else
                    {
                        ChangeAIState(EAIState.k_eHoverAroundTarget);
                    }
                }
                break;

            case EAIState.k_eHoverAroundTarget:      // I'm hanging around near where I think the target is going to be
                float fToHover = AIUtilities.GetXZDistanceSqrBetweenPoints(m_tTransform.position, GetHoverTarget());
                bool bHoverTimeElapsed = Time.time > m_fAIStateEndTime;
                if (m_nTargetAttackSlotIndex != -1)
                {
                    if (ShouldAttack())
                    {
                        if (bHoverTimeElapsed)
                        {
                            ChangeAIState(EAIState.k_eAttackTarget);
                        }
                        else
                        {
                            if (m_bSignalImminentAttack)
                            {
                                EnableSupercopSkin();
                            }
                            if (fToHover > k_fHoverDriftToleranceSqr)
                            {
                                ChangeAIState(EAIState.k_eMoveToAttackPosition);
                            }
                        }
                    }
                    else if (bHoverTimeElapsed &&
                             !AttackAIManager.Get.IsRamTutorial)
                    {
                        // in the ram tutorial we want to make one lone car hit the player head on
                        //  - quick wait then to the off - this is also gloriously easy for the
                        //  player to stop the cars hitting if they miss the ram!!!!
                        ChangeAIState(EAIState.k_eBackAwayFromTarget);
                    }
                    else if (fToHover > k_fHoverDriftToleranceSqr)
                    {
                        ChangeAIState(EAIState.k_eMoveToAttackPosition);
                    }
                    //
                    // else if i have waited too long do nothing in case a very close by front approach slot is actualy
                    // available - however small it is should quickly be negotiated and then this wont trigger!
                    //
                }
                else if (bHoverTimeElapsed)
                {
                    //
                    // try to latch on to an attack slot before you leave - if you get one do it - if not keep real close to
                    // to the target hovering around
                    //
                    if (ChooseBestAttackSlot())
                    {
                        ChangeAIState(EAIState.k_eMoveToAttackPosition);
                    }
                    else
                    {
                        //
                        // extend my time hovering around a bit until i really cant wait any more - not forever
                        // because dont want these cars acting like terminators when the player stops can't
                        // have a mother car following them from one city to the next!
                        //
                        m_fAIStateEndTime += k_fHoverExtendTime;
                    }
                }
                else if (fToHover > k_fHoverDriftToleranceSqr)
                {
                    ChangeAIState(EAIState.k_eApproachTarget);
                }
                break;

            case EAIState.k_eBackAwayFromTarget:     // I need to get out the way so I can re-evaluate my slot
                if (m_vTargetRelativePosition.z < 0f)
                {
                    // 
                    // if this a front or side slot as the target while be dragging you behind them with that if you
                    // have a formation of cars between you they wont move forward either.
                    //
                    // In this case they may be in the back half of the side slot which is the slots length
                    // plus a little bit to be behind you.  So I include the rear slot offset plus half the slot
                    // length. The front/side slots will be a little shorted length.
                    //
                    // the actual calculation goes like this
                    //
                    //    if I'm behind the target it doesnt matter if I was in a front or side slot or a back slot
                    //    whichever and wherever I am - this is always the maximum vertical distance behind the player
                    //    that makes me relevant to the attack.
                    //
                    float fTargetLengthByTwo = m_oTargetAttackSlotManager.ParentLength * 0.5f;
                    float fMaxLength = fTargetLengthByTwo +
                                       m_oTargetAttackSlotManager.m_fRamSlotCentreOffset +
                                       m_oTargetAttackSlotManager.m_fAttackSlotLength * 0.5f;
                    if (m_vTargetRelativePosition.z < -fMaxLength)
                    {
                        bool bGoForward = false;
                        if (m_carPhysics.TakenSpikeStripDamage && !m_targetCarPhysics.TakenSpikeStripDamage)
                        {
                            // don't let the target escape while they are burning rubber!!
                            bGoForward = true;
                        }
                        if (!bGoForward)
                        {
                            ChangeAIState(EAIState.k_eHoverAroundTarget);
                        }
                    }
                }
                break;

            case EAIState.k_eMoveToAttackPosition:       // I'm going to any attack slot I've been given
                Vector3 vPositionDiffXZ = GetAttackTarget() - m_tTransform.position;
                vPositionDiffXZ.y = 0f;
                if (vPositionDiffXZ.sqrMagnitude < k_fReachedPositionToleranceSqr &&
                    Vector3.Dot(m_tTransform.forward, vPositionDiffXZ.normalized) > 0)
                {
                    ChangeAIState(EAIState.k_eHoverAroundTarget);
                }
                break;

            case EAIState.k_eAttackTarget:       // I'm going to do something mischevious!
                if (m_fAIStateTime > m_fAttackTargetFailedTime)
                {
                    if (!m_carPhysics.LastRamDamageDealt)
                    {
                        m_carPhysics.ClearRam();
                    }
                    FinishAttackTargetState(true);
                }
                break;

            case EAIState.k_eDirectAttack:
                if (m_targetCarPhysics.IsStationary)
                {
                    if (m_bDirectAttackReverseFirst ||
                        m_bDirectAttackHitRegistered)
                    {
                        if (m_driveAI.DriveState == DriveAI.EDriveState.k_eReversing &&
                            m_fToTargetXZSqr > k_fDirectAttackReversingToleranceSqr)
                        {
                            // we anticipated getting too close too soon and went into reverse
                            m_bDirectAttackReverseFirst = false;
                            m_bDirectAttackHitRegistered = false;
                        }
                    }
                }
                else
                {
                    // whattever we are doing if the target moves offscreen and of the radar!
                    ChangeAIState(EAIState.k_eApproachTarget);
                }
                break;

            case EAIState.k_eBlockTarget:
                if (m_fAIStateTime > m_fBlockTargetFinishedTime)
                {
                    // we dont want to live in this state for ever - we havent spun the target out
                    // quit now - go back to being the low priority attacker!
                    ChangeAIState(EAIState.k_eApproachTarget);
                }
                break;

            case EAIState.k_eTargetDead: // i'm quite dead - stop swerve around or drive somewhere
                if (!m_bDeadStop &&
                    !m_bDeadStopSwerve)
                {
                    Vector3 vDeadTarget = GetTargetDeadTarget();
                    if (AIUtilities.ArePointsWithinXZDistanceSqr(m_tTransform.position, vDeadTarget, m_fTargetDeadStopDistanceSqr))
                    {
                        //
                        // once we get there swerve to a random position and stop
                        // if its already around us then just stop - trigger that random test again
                        //
                        if (Random.Range(1f, 100f) <= m_fSwerveStopPercentage)
                        {
                            m_vDeadStopSwerveDirection = CalculateSwerveDirection();
                            m_bDeadStopSwerve = true;
                        }
                        else
                        {
                            m_bDeadStop = true;
                        }
                        m_fDeadStopTime = m_fAIStateTime;
                    }
                }
                break;

            case EAIState.k_eStunned:      // we can be stunned after stopping a player to kill them
                if (m_fAIStateTime > m_fStunnedFinishedTime)
                {
                    ChangeAIState(EAIState.k_eApproachTarget);
                }
                break;
        }
        if (ePreUpdateAIState == m_eCurrAIState)
        {
            // might have changed state already!
            UpdateTargetAndThrottle(m_eCurrAIState);
        }
        m_fAIStateTime += Time.deltaTime;
    }

    private void OnAIStateExit(EAIState newAIState)
    {
        switch (m_eCurrAIState)
        {
            case EAIState.k_eNone:      // waiting to be spawned
            case EAIState.k_eWaitForTarget:      // move slowly towards target if slighly in front - stop when within range
                AcquireTargetAttackSlotManager();
                m_bDeadStop = false;
                m_fDeadStopTime = 0f;
                m_bDeadStopSwerve = false;
                m_vDeadStopSwerveDirection = Vector3.zero;
                m_bCanExplodeFromSpin = false;
                m_bSpunOnAnOilSlick = false;
                m_bSpunOverSpikes = false;
                m_fAutoReviveTime = 0f;
                break;

            case EAIState.k_eApproachTarget:     // looking for a good approach slot
                break;

            case EAIState.k_eHoverAroundTarget:      // I'm hanging around near where I think the target is going to be
                if (m_bSignalImminentAttack && newAIState != EAIState.k_eAttackTarget)
                {
                    if (m_carVFX != null && m_carVFX.IsSuperCopActive)
                    {
                        m_carVFX.SetSupercopActive(false);
                    }
                }
                if (m_nTargetApproachSlotIndex != -1)
                {
                    ReleaseApproachSlot();
                }
                m_vHoverPosition = Vector3.zero;
                break;

            case EAIState.k_eBackAwayFromTarget:     // I need to get out the way so I can re-evaluate my slot
                if (m_nTargetApproachSlotIndex != -1)
                {
                    ReleaseApproachSlot();
                }
                if (m_nTargetAttackSlotIndex != -1)
                {
                    ReleaseAttackSlot();
                }
                break;

            case EAIState.k_eMoveToAttackPosition:       // I'm going to any attack slot I've been given
                break;

            case EAIState.k_eAttackTarget:       // I'm going to do something mischevious!
                if (m_bSignalImminentAttack)
                {
                    if (m_carVFX != null && m_carVFX.IsSuperCopActive)
                    {
                        m_carVFX.SetSupercopActive(false);
                    }
                }
                break;

            case EAIState.k_eDirectAttack:       // this is an uber attack aimed at the back bumper
                m_bDirectAttackReverseFirst = false;
                m_bDirectAttackHitRegistered = false;
                if (m_bSignalImminentAttack)
                {
                    if (m_carVFX != null && m_carVFX.IsSuperCopActive)
                    {
                        m_carVFX.SetSupercopActive(false);
                    }
                }
                break;

            case EAIState.k_eBlockTarget:
                if (m_nTargetApproachSlotIndex != -1)
                {
                    ReleaseApproachSlot();
                }
                m_bBlockTargetRight = false;
                m_vBlockTargetDirection = Vector3.zero;
                break;

            case EAIState.k_eTargetDead:
                m_bDeadStop = false;
                m_fDeadStopTime = 0f;
                m_bDeadStopSwerve = false;
                m_vDeadStopSwerveDirection = Vector3.zero;
                m_fTargetDeadStopDistanceSqr = 0f;
                if (newAIState != EAIState.k_eNone &&
                    newAIState != EAIState.k_eWaitForTarget &&
                    m_oTargetAttackSlotManager == null)
                {
                    AcquireTargetAttackSlotManager();
                }
                break;

            case EAIState.k_eStunned:
                m_bStunnedRecoil = false;
                m_vStunnedHitPoint = Vector3.zero;
                m_vStunnedHitNormal = Vector3.zero;
                break;
        }
    }
    #endregion
    #region Targetted Attack State Helpers

    private void FinishAttackTargetState(bool bAttackFailed = false)
    {
        if (m_nTargetAttackSlotIndex != -1 && !bAttackFailed &&
            m_oTargetAttackSlotManager.IsSwipeAttackSlot(m_nTargetAttackSlotIndex))
        {
            if (ShouldMoveToBlockTarget())
            {
                // 3 or more cars about the game - move to the front half and close up the geometry in front of the target!
                m_bChooseFrontApproachSlot = true;
                ChangeAIState(EAIState.k_eApproachTarget);
            }
            else
            {
                // happens when player stops or has slowed to a crawl - keep attacking shortly while theres no danger
                if (m_oTargetAttackSlotManager.IsNearestRearApproachSlotFree(m_tTransform.position))
                {
                    if (UnityEngine.Random.Range(1f, 100f) <= m_fMaintainSwipePercentage)
                    {
                        // maintain the attack
                        ChangeAIState(EAIState.k_eMoveToAttackPosition);
                    }
                    else
                    {
                        ChangeAIState(EAIState.k_eBackAwayFromTarget);
                    }
                }
                else
                {
                    // the rear is taken by another attacker - keep up the swipe attack
                    ChangeAIState(EAIState.k_eMoveToAttackPosition);
                }
            }
        }
        else
        {
            // on on, ramming too close or hit something along the way!!
            ChangeAIState(EAIState.k_eBackAwayFromTarget);
        }
    }

    private float GetProgressionDataAttackHoverTime()
    {
        if (AttackAIManager.Get.IsSWATAttacker(m_gameObject))
        {
            ProgressionData.SWATAttackerEntry oSWATAttackerEntry = ProgressionData.Get.SWATAttackerTimelineEntry;
            if (oSWATAttackerEntry != null)
            {
                return oSWATAttackerEntry.m_attackHoverTime;
            }
        }
        else
        {
            ProgressionData.AttackerEntry oAttackerEntry = ProgressionData.Get.AttackerTimelineEntry;
            if (oAttackerEntry != null)
            {
                return oAttackerEntry.m_attackHoverTime;
            }
        }
        return 0f;
    }

    private float GetProgressionDataAttackSignalTime()
    {
        if (AttackAIManager.Get.IsSWATAttacker(m_gameObject))
        {
            ProgressionData.SWATAttackerEntry oSWATAttackerEntry = ProgressionData.Get.SWATAttackerTimelineEntry;
            if (oSWATAttackerEntry != null)
            {
                return oSWATAttackerEntry.m_attackSignalTime;
            }
        }
        else
        {
            ProgressionData.AttackerEntry oAttackerEntry = ProgressionData.Get.AttackerTimelineEntry;
            if (oAttackerEntry != null)
            {
                return oAttackerEntry.m_attackSignalTime;
            }
        }
        return 0f;
    }

    private float GetProgressionDataApproachHoverTime()
    {
        if (AttackAIManager.Get.IsSWATAttacker(m_gameObject))
        {
            ProgressionData.SWATAttackerEntry oSWATAttackerEntry = ProgressionData.Get.SWATAttackerTimelineEntry;
            if (oSWATAttackerEntry != null)
            {
                return oSWATAttackerEntry.m_approachHoverTime;
            }
        }
        else
        {
            ProgressionData.AttackerEntry oAttackerEntry = ProgressionData.Get.AttackerTimelineEntry;
            if (oAttackerEntry != null)
            {
                return oAttackerEntry.m_approachHoverTime;
            }
        }
        return 0f;
    }

    private void EnableSupercopSkin()
    {
        float fSupercopSkinTime = m_fSignalImminentAttackTime;
        if (m_bSyncWithProgressionData && ProgressionData.IsValid)
        {
            fSupercopSkinTime = GetProgressionDataAttackSignalTime();
        }
        if (m_fAIStateEndTime - Time.time <= fSupercopSkinTime)
        {
            if (m_carVFX != null &&
                !m_carVFX.IsSuperCopActive)
            {
                m_carVFX.SetSupercopActive(true);
            }
        }
    }

    private bool ShouldMoveToBlockTarget()
    {
        if (!m_bPriorityAttacker)
        {
            int nNumAttackersAlive = AttackAIManager.Get.NumAttackersAlive();
            if (nNumAttackersAlive > 2)
            {
                if (m_oTargetAttackSlotManager.IsNearestFrontApproachSlotFree(m_tTransform.position))
                {
                    return true;
                }
            }
        }
        return false;
    }

    private bool ShouldAttack()
    {
        if (!m_bPriorityAttacker)
        {
            if (AttackAIManager.Get.IsFirstTutorialRun)
            {
                if (m_nAttackerNo == AttackAIBlackboard.FirstAttackerToAttack &&
                    AttackAIManager.Get.CalculateNumAttackersPerWave() == 1)
                {
                    return false;
                }
            }
            else if (AttackAIManager.Get.IsRamTutorial)
            {
                return false;
            }
        }
        return true;
    }
    private bool ShouldAutoRevive()
    {
        if (m_carPhysics.IsAlive && m_targetCarPhysics.IsAlive)
        {
            // might have swapped to an air vehicle
            if (m_carPhysics.IsLandVehicle == m_targetCarPhysics.IsLandVehicle)
            {
                return true;
            }
        }
        return false;
    }
    #endregion
}
