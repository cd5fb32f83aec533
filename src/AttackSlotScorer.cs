/*
 * Picks which swipe attack slot one attacker should take, returning its index or -1. Create
 * allocates one reusable profile and one result per slot index up to the swipe count.
 * ChooseBestSlot then does nothing until SetAttackSlotManager has supplied a manager. Each call
 * runs two passes over those arrays. The first fills a profile per slot with usability, path
 * blocking, flat distance, a random decision roll and flags. The second turns each usable profile
 * into a weighted score and keeps the highest, leaving every profile and result readable through
 * the getters until the next call.
 */
using UnityEngine;

public class AttackSlotScorer
{
    /// <summary>
    /// The three weights add up to a best possible total of 100; a recently released slot loses 10
    /// from that, and totals are clamped at 0.
    /// </summary>
    private const float k_fDistanceScore      = 40.0f;
    private const float k_fDecisionScore      = 20.0f;
    private const float k_fPriorityScore      = 40.0f;
    /// <summary>
    /// Compared with Time.time minus the slot's last release time, so it is in seconds.
    /// </summary>
    private const float k_fJustReleasedThreshold  = 3.5f;
    private const float k_fJustReleasedDeduction  = 10.0f;
    private const float k_fPathBlockedCapsuleLength = 4.1f;
    private const float k_fPathBlockedCapsuleRadius = 1.2f;
    /// <summary>
    /// Sideways reach used by the path tests; the bounds test also uses it to widen and shift the
    /// attacker's box.
    /// </summary>
    private const float k_fPathBlockedCastDistance  = 4.5f;

    private AttackAI        m_oAttackAI;
    private Transform       m_transform;
    private Collider        m_collider;

    private ScoreProfile[]  m_oScoreProfiles;
    private ScoreResult[]   m_oScoreResults;

    private AttackSlotManager m_oAttackSlotManager;

    /// <summary>
    /// Percent thresholds checked against a roll in the range 1 to 100 by ShouldChooseSlot.
    /// </summary>
    private float k_fRamDecisionPercentage    = 15.0f;
    private float k_fSwipeDecisionPercentage  = 85.0f;

    /// <summary>
    /// Holds the result of the last ChooseBestSlot call; -1 means no slot was usable or no manager
    /// was set.
    /// </summary>
    private int m_nBestSlotIndex  = -1;
    
    /// <summary>
    /// Per-slot facts gathered in the first pass of ChooseBestSlot and reset at the start of each
    /// pass.
    /// </summary>
    public class ScoreProfile
    {
        /// <summary>
        /// Bits combine, so a slot can be both a priority slot and just released; Invalid and
        /// PathBlocked stop the other facts from being gathered.
        /// </summary>
        [System.FlagsAttribute]
        public enum EFlags
        {
            k_eNone             = 0,
            k_eInvalid          = 1 << 0,
            k_ePriority         = 1 << 1,
            k_ePathBlocked      = 1 << 2,
            k_eJustReleased     = 1 << 3,
        }

        private float m_fDistanceSqr;
        private bool  m_bDecision;
        private EFlags m_eFlags;

        public ScoreProfile()
        {

        }

        public void Reset()
        {
            m_fDistanceSqr  = 0.0f;
            m_bDecision     = false;
            m_eFlags        = EFlags.k_eNone;
        }

        public float DistanceSqr
        { 
            get { return m_fDistanceSqr; }
            set { m_fDistanceSqr = value; }
        }

        public bool Decision
        {
            get { return m_bDecision; }
            set { m_bDecision = value; }
        }

        public EFlags Flags
        {
            get { return m_eFlags; }
            set { m_eFlags = value; }
        }
    }

    /// <summary>
    /// Score breakdown for one slot, kept so the parts behind the last choice can be read
    /// afterwards; slots that were skipped keep all zeros.
    /// </summary>
    public class ScoreResult
    {
        private float m_fTotalScore;
        private float m_fDistanceScore;
        private float m_fDecisionScore;
        private float m_fPriorityScore;
        private float m_fJustReleasedDeduction;

        public ScoreResult()
        {

        }

        public void Reset()
        {
            m_fTotalScore = 0.0f;
            m_fDistanceScore = 0.0f;
            m_fDecisionScore = 0.0f;
            m_fPriorityScore = 0.0f;
            m_fJustReleasedDeduction = 0.0f;
        }

        public float TotalScore
        {
            get { return m_fTotalScore; }
            set { m_fTotalScore = value; }
        }

        public float DistanceScore
        {
            get { return m_fDistanceScore; }
            set { m_fDistanceScore = value; }
        }

        public float DecisionScore
        {
            get { return m_fDecisionScore; }
            set { m_fDecisionScore = value; }
        }

        public float PriorityScore
        {
            get { return m_fPriorityScore; }
            set { m_fPriorityScore = value; }
        }

        public float JustReleasedDeduction
        {
            get { return m_fJustReleasedDeduction; }
            set { m_fJustReleasedDeduction = value; }
        }
    }

    public AttackSlotScorer()
    {

    }

    /// <summary>
    /// Must run before Reset, SetAttackSlotManager or ChooseBestSlot, since those index into the
    /// arrays built here.
    /// </summary>
    public void Create(AttackAI oAttackAI)
    {
        m_oAttackAI = oAttackAI;

        m_transform = m_oAttackAI.transform;

        if (m_oAttackAI != null)
        {
            // The attacker's own collider, used later to ignore self hits and to spot slots
            // blocked only by this attacker.
            m_collider = m_oAttackAI.gameObject.collider;
        }

        // Both arrays cover slot indices 0 up to but not including this enum value, and the same
        // count bounds every loop below.
        int nMaxProfiles = (int)AttackSlotManager.ESlotType.k_eMaxNumSwipe;
        
        // Profiles.
        {
            m_oScoreProfiles = new ScoreProfile[nMaxProfiles];

            for (int nProfileIndex = 0; nProfileIndex < nMaxProfiles; ++nProfileIndex)
            {
                m_oScoreProfiles[nProfileIndex] = new ScoreProfile();
            }
        }

        // Results.
        {
            m_oScoreResults = new ScoreResult[nMaxProfiles];

            for (int nResultIndex = 0; nResultIndex < nMaxProfiles; ++nResultIndex)
            {
                m_oScoreResults[nResultIndex] = new ScoreResult();
            }
        }
    }

    public void Reset()
    {
        int nMaxProfiles = (int)AttackSlotManager.ESlotType.k_eMaxNumSwipe;
        
        for (int nProfileIndex = 0; nProfileIndex < nMaxProfiles; ++nProfileIndex)
        {
            m_oScoreProfiles[nProfileIndex].Reset();
        }

        for (int nResultIndex = 0; nResultIndex < nMaxProfiles; ++nResultIndex)
        {
            m_oScoreResults[nResultIndex].Reset();
        }

        // Clears the cached choice as well, so callers see -1 until the next ChooseBestSlot.
        m_nBestSlotIndex  = -1;
    }

    public void SetAttackSlotManager(AttackSlotManager oAttackSlotManager)
    {
        m_oAttackSlotManager = oAttackSlotManager;

        // Switching managers discards the data scored against the old one.
        Reset();
    }

    /// <summary>
    /// When bConsiderInUseSlots is true, slots already taken by another attacker can still be
    /// scored.
    /// </summary>
    public int ChooseBestSlot(bool bConsiderInUseSlots)
    {
        m_nBestSlotIndex = -1;

        if (m_oAttackSlotManager != null)
        {
            // Setup variables.
            float fLongestDistanceSqr = 0.0f;
            float fShortestDistanceSqr = float.MaxValue;
            int nMaxProfiles = (int)AttackSlotManager.ESlotType.k_eMaxNumSwipe;
            // Passed to CanUseAttackSlot; it does not change the result there.
            int nNumActiveAttackers = AttackAIManager.Get.NumAttackersAlive();
            int nApproachSlotIndex = m_oAttackAI.TargetApproachSlotIndex;

            // With no approach slot assigned, the nearest one in the approach range stands in as
            // the point the path test measures from.
            if (nApproachSlotIndex == -1)
            {
                nApproachSlotIndex = m_oAttackSlotManager.GetClosestApproachSlot(m_transform.position, (int)AttackSlotManager.ESlotType.k_eFirstApproachSlot, (int)AttackSlotManager.ESlotType.k_eMaxNumApproach);
            }

            // Collect some data for each attack slot.
            for (int nAttackSlotTypeIndex = 0; nAttackSlotTypeIndex < nMaxProfiles; ++nAttackSlotTypeIndex)
            {
                ScoreProfile    oProfile    = m_oScoreProfiles[(int)nAttackSlotTypeIndex];
                oProfile.Reset();

                AttackSlotManager.AttackSlot attackSlot = m_oAttackSlotManager.GetAttackSlot(nAttackSlotTypeIndex);

                // Make sure slot is valid to use.
                if (CanUseAttackSlot(attackSlot, nNumActiveAttackers, bConsiderInUseSlots))
                {
                    // A slot with the same index as the approach slot is never path tested. A
                    // blocked slot gets no distance, so it does not widen the shortest/longest
                    // window used for scoring.
                    if (nAttackSlotTypeIndex != (int)nApproachSlotIndex && IsPathToAttackSlotBlocked(nApproachSlotIndex, nAttackSlotTypeIndex))
                    {
                        oProfile.Flags |= ScoreProfile.EFlags.k_ePathBlocked;
                    }
                    else
                    {
                        Vector3 v3DistanceToSlot = attackSlot.Position - m_transform.position;
                        // Height is dropped so only ground-plane distance counts.
                        v3DistanceToSlot.y = 0.0f;

                        float fDistanceSqr = v3DistanceToSlot.sqrMagnitude;

                        oProfile.DistanceSqr = fDistanceSqr;

                        // Track smallest distance sqr.
                        if (fDistanceSqr < fShortestDistanceSqr)
                        {
                            fShortestDistanceSqr = fDistanceSqr;
                        }

                        // Track longest distance sqr.
                        if (fDistanceSqr > fLongestDistanceSqr)
                        {
                            fLongestDistanceSqr = fDistanceSqr;
                        }

                        // Chance to be considered directly by percentage.
                        if (ShouldChooseSlot(attackSlot))
                        {
                            oProfile.Decision = true;
                        }

                        // Check if it is a priority attack.
                        if (IsPrioritySlot(attackSlot))
                        {
                            oProfile.Flags |= ScoreProfile.EFlags.k_ePriority;
                        }

                        // Check if slot was just released.
                        float fTimeSinceRelease = Time.time - attackSlot.LastReleasedTime;

                        if (fTimeSinceRelease < k_fJustReleasedThreshold)
                        {
                            oProfile.Flags |= ScoreProfile.EFlags.k_eJustReleased;
                        }
                    }
                }
                else
                {
                    // Cant use the given slot at all.
                    oProfile.Flags |= ScoreProfile.EFlags.k_eInvalid;
                }
            }

            // Score each profile.
            float fBestSlotScore = -1.0f;
            // Only slots that reached the distance step fed these bounds. With no such slot the
            // window is negative, but no profile is scored then.
            float fDistanceWindow = fLongestDistanceSqr - fShortestDistanceSqr;

            for (int nAttackSlotIndex = 0; nAttackSlotIndex < nMaxProfiles; ++nAttackSlotIndex)
            {
                ScoreProfile profile = m_oScoreProfiles[nAttackSlotIndex];
                ScoreResult result = m_oScoreResults[nAttackSlotIndex];
                result.Reset();

                // Ignore invalid slots and slots whose path is blocked.
                if ((profile.Flags & ScoreProfile.EFlags.k_eInvalid) != ScoreProfile.EFlags.k_eInvalid && (profile.Flags & ScoreProfile.EFlags.k_ePathBlocked) != ScoreProfile.EFlags.k_ePathBlocked)
                {
                    // Distance score.
                    if (fDistanceWindow > 0.0f)
                    {
                        // Maps the nearest slot to 0 and the farthest to 1. Example: shortest 4,
                        // longest 20, window 16. A slot at 12 gives (12-4)/16 = 0.5, so it gets 40
                        // - 20 = 20 points.
                        float fInverseDistance = (profile.DistanceSqr - fShortestDistanceSqr) / fDistanceWindow;

                        result.DistanceScore = k_fDistanceScore - (k_fDistanceScore * fInverseDistance);
                    }
                    else
                    {
                        // A zero window means one usable slot or equal distances, so each gets the
                        // full 40.
                        result.DistanceScore = k_fDistanceScore;
                    }

                    // Decision score.
                    if (profile.Decision)
                    {
                        result.DecisionScore = k_fDecisionScore;
                    }

                    // Priority score.
                    if ((profile.Flags & ScoreProfile.EFlags.k_ePriority) == ScoreProfile.EFlags.k_ePriority)
                    {
                        result.PriorityScore = k_fPriorityScore;
                    }

                    // Just Released score.
                    if ((profile.Flags & ScoreProfile.EFlags.k_eJustReleased) == ScoreProfile.EFlags.k_eJustReleased)
                    {
                        result.JustReleasedDeduction = k_fJustReleasedDeduction;
                    }

                    // Add up total score.
                    result.TotalScore = Mathf.Max(result.DistanceScore + result.DecisionScore + result.PriorityScore - result.JustReleasedDeduction, 0.0f);

                    // Compare to best score.
                    if (result.TotalScore > fBestSlotScore)
                    {
                        fBestSlotScore      = result.TotalScore;
                        m_nBestSlotIndex    = nAttackSlotIndex;
                    }
                }
            }
        }

        return m_nBestSlotIndex;
    }

    /// <summary>
    /// Returns data from the last ChooseBestSlot call. Indices outside 0 to the swipe count throw.
    /// </summary>
    public ScoreProfile GetScoreProfile(int nScoreProfileIndex)
    {
        return m_oScoreProfiles[nScoreProfileIndex];
    }

    public ScoreResult GetScoreResult(int nScoreResultIndex)
    {
        return m_oScoreResults[nScoreResultIndex];
    }

    private bool CanUseAttackSlot(AttackSlotManager.AttackSlot attackSlot, int nNumActiveAttackers, bool bConsiderInUseSlots)
    {
        // Ram slots are always rejected here, whatever their status.
        if (attackSlot.Type == AttackSlotManager.ESlotType.k_eRam)
        {
            return false;
        }

        switch (attackSlot.Status)
        {
            case AttackSlotManager.ESlotStatus.k_eFree:
                {
                    return true;
                }
            case AttackSlotManager.ESlotStatus.k_eInUse:
                {
                    if (bConsiderInUseSlots)
                    {
                        return true;
                    }

                    break;
                }
            // A slot marked invalid is still allowed when its ground is drivable and the single
            // obstruction is this attacker's own collider, that is, the attacker itself is what
            // makes it invalid.
            case AttackSlotManager.ESlotStatus.k_eInvalid:
                {
                    AttackSlotListener  listener            = attackSlot.Listener;
                    bool                bOnDrivableSurface  = listener.OnDrivableSurface;

                    if (bOnDrivableSurface && listener.NumObstructions == 1 && listener.FirstObstruction == m_collider)
                    {
                        return true;
                    }

                    break;
                }
        }

        // Reached for in-use slots when those are not considered, for invalid slots with other
        // obstructions, and for any other status.
        return false;
    }

    private bool IsPathToAttackSlotBlocked(int nApproachSlotIndex, int nAttackSlotIndex)
    {
        return TestPathToAttackSlotWithBoundsIntersection(nApproachSlotIndex, nAttackSlotIndex);
    }
    
    private bool TestPathToAttackSlotWithCapsuleCast(int nApproachSlotIndex, int nAttackSlotIndex)
    {
        const int   kCollisionMask                  = 1 << 18;
        const float kPathBlockedCapsuleHalfLength   = k_fPathBlockedCapsuleLength / 2.0f;
        
        Vector3 v3Dir                   = (nAttackSlotIndex > nApproachSlotIndex) ? m_transform.right : -m_transform.right;
        Vector3 v3StartPos              = m_transform.position + m_transform.forward * kPathBlockedCapsuleHalfLength;
        Vector3 v3EndPos                = m_transform.position - m_transform.forward * kPathBlockedCapsuleHalfLength;
        RaycastHit[] oHits              = Physics.CapsuleCastAll(v3StartPos, v3EndPos, k_fPathBlockedCapsuleRadius, v3Dir, k_fPathBlockedCastDistance, kCollisionMask);

        if (oHits != null)
        {
            for (int nIndex = 0, length = oHits.Length; nIndex < length; ++nIndex)
            {
                RaycastHit hit = oHits[nIndex];

                if (hit.collider != m_collider)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private bool TestPathToAttackSlotWithIndexComparison(int nApproachSlotIndex, int nAttackSlotIndex)
    {
        if (nApproachSlotIndex != nAttackSlotIndex)
        {
            if (nApproachSlotIndex < nAttackSlotIndex)
            {
                int nMaxSlot = Mathf.Min(nAttackSlotIndex, ((int)AttackSlotManager.ESlotType.k_eMaxNumApproach)); 

                for (int nSlotIndex = (nApproachSlotIndex + 1); nSlotIndex <= nMaxSlot; ++nSlotIndex)
                {
                    AttackSlotManager.ApproachSlot approachSlot = m_oAttackSlotManager.GetApproachSlot(nSlotIndex);

                    if (approachSlot.User != null)
                    {
                        return true;
                    }
                }
            }
            else
            {
                for (int nSlotIndex = (nApproachSlotIndex - 1); nSlotIndex >= nAttackSlotIndex; --nSlotIndex)
                {
                    AttackSlotManager.ApproachSlot approachSlot = m_oAttackSlotManager.GetApproachSlot(nSlotIndex);

                    if (approachSlot.User != null)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Reports the path blocked when a widened box beside this attacker overlaps the target's
    /// collider bounds or those of another live, active attacker.
    /// </summary>
    private bool TestPathToAttackSlotWithBoundsIntersection(int nApproachSlotIndex, int nAttackSlotIndex)
    {
        const float kCastDistanceExtendamount   = 2.4f;

        Bounds oAABB = m_collider.bounds;

        // Expand grows the box's size, so the world x width increases by 4.5, or 2.25 on each
        // side; a 2-unit-wide box becomes 6.5 wide.
        oAABB.Expand(new Vector3(k_fPathBlockedCastDistance, 0.0f, 0.0f));

        Vector3 v3HalfExtent = oAABB.center;
        v3HalfExtent = m_transform.worldToLocalMatrix.MultiplyVector(v3HalfExtent);

        // A higher attack slot index than approach index pushes the box along the attacker's local
        // +x, otherwise along -x. Each way it moves 4.5 / 2 + 2.4 = 4.65 units.
        if (nAttackSlotIndex > nApproachSlotIndex)
        {
            v3HalfExtent.x += k_fPathBlockedCastDistance / 2.0f + kCastDistanceExtendamount;
        }
        else
        {
            v3HalfExtent.x -= k_fPathBlockedCastDistance / 2.0f + kCastDistanceExtendamount;
        }

        v3HalfExtent = m_transform.localToWorldMatrix.MultiplyVector(v3HalfExtent);

        oAABB.center = v3HalfExtent;
        
        // The target's bounds are checked first, so touching the target alone is enough to block.
        Bounds oAABB2 = m_oAttackAI.TargetCollider.bounds;
        
        // Test against player.
        {
            if (oAABB2.Intersects(oAABB))
            {
                return true;
            }
        }

        // Test against other cops.
        {
            AttackAIManager.AttackerInstance[] attackers = AttackAIManager.Get.CopAttackers;

            if (attackers != null)
            { 
                for (int nIndex = 0, length = attackers.Length; nIndex < length; ++nIndex)
                {
                    AttackAIManager.AttackerInstance attacker = attackers[nIndex];

                    // Skips this attacker and any attacker that is inactive or whose car physics
                    // reports it dead. Such cars never block a path.
                    if (attacker.CachedGameObject == m_oAttackAI.gameObject ||
                        !attacker.CachedGameObject.activeSelf ||
                        !attacker.CachedCarPhysics.IsAlive)
                    {
                        continue;
                    }

                    if (attacker.CachedCollider.bounds.Intersects(oAABB))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    private bool ShouldChooseSlot(AttackSlotManager.AttackSlot attackSlot)
    {
        bool bShouldChoose  = false;
        // Drawn once per slot on each ChooseBestSlot call, so the same slot can win or lose its
        // decision bonus from one call to the next.
        float fDeterminant  = Random.Range(1.0f, 100.0f);

        switch (attackSlot.Type)
        {
            case AttackSlotManager.ESlotType.k_eSwipeLeft:
                {
                    // A float in 1 to 100 passes at 85 or below, about 84 of the 99-unit range.
                    bShouldChoose = fDeterminant <= k_fSwipeDecisionPercentage;
                    break;
                }
            case AttackSlotManager.ESlotType.k_eRam:
                {
                    bShouldChoose = fDeterminant <= k_fRamDecisionPercentage;
                    break;
                }
            case AttackSlotManager.ESlotType.k_eSwipeRight:
                {
                    bShouldChoose = fDeterminant <= k_fSwipeDecisionPercentage;
                    break;
                }
        }

        // Slot types not listed here keep false and never get the decision bonus.
        return bShouldChoose;
    }

    /// <summary>
    /// Both swipe sides get the priority bonus; any other type does not.
    /// </summary>
    private bool IsPrioritySlot(AttackSlotManager.AttackSlot attackSlot)
    {
        return attackSlot.Type == AttackSlotManager.ESlotType.k_eSwipeLeft || attackSlot.Type == AttackSlotManager.ESlotType.k_eSwipeRight;
    }
}
