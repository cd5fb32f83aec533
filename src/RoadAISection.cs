/*
 * Models one straight road segment as a box. World positions map onto its lanes, its ends, and
 * lane fractions that run from 0 to 1. It also spawns traffic when something on layer 20 enters
 * its trigger, and chooses the next road or junction for traffic leaving an end. CalcDimensions
 * fills the width, length, normals and lane width that every geometry query reads, so it must run
 * before those queries; GenerateTraffic calls it itself. Sections link through the junction arrays
 * at their positive (forward) and negative ends. ChooseLeastBusyRoad compares linked sections
 * using the counts kept by AddTrafficVehicle and RemoveTrafficVehicle, while GetRouteNextJunction
 * picks the end junction with the lowest stored route distance.
 */
using UnityEngine;

public class RoadAISection : RoadAIObject
{
    /// <summary>
    /// Lower bound on the gap between generated cars, and the row step in the queue styles. For
    /// example, density 20 gives 100 / 20 = 5, which is raised to 10.
    /// </summary>
    private const float k_fMinCarSpacing = 10.0f;

    /// <summary>
    /// Splits the width into equal lanes indexed from 0 at the left edge (the negative right-normal
    /// side). In two-way sections, lanes at index m_nNumLanes / 2 and above drive the opposite way
    /// to the lower ones.
    /// </summary>
    public int m_nNumLanes = 4;
    public bool m_bOneWay = false;
    /// <summary>
    /// The positive end lies at +forward * length / 2. Element 0 of each end array is the one used
    /// by ExitJunction, LinkExit, UnlinkExit, GetOppositeJunction and the tile checks in routing.
    /// </summary>
    public RoadAIJunction[] m_positiveEndJunctions;
    public RoadAIJunction[] m_negativeEndJunctions;
    public int m_exitID = 0;

    // Traffic Generation...
    public GameObject[] m_oTrafficGenPrefabs;
    /// <summary>
    /// -1 defers to the manager's density. 0 removes this section from ChooseLeastBusyRoad and,
    /// outside race mode, makes GenerateTraffic spawn nothing.
    /// </summary>
    public int m_nTrafficGenDensity = -1;
    /// <summary>
    /// k_eDefault defers to the manager's style.
    /// </summary>
    public TrafficManager.ETrafficGenStyle m_eTrafficGenStyle = TrafficManager.ETrafficGenStyle.k_eDefault;

    /// <summary>
    /// Written only by CalcDimensions and zero until it runs.
    /// </summary>
    [HideInInspector] public float m_fRoadWidth;
    [HideInInspector] public float m_fRoadLength;
    [HideInInspector] public Vector3 m_vRightNormal;
    [HideInInspector] public Vector3 m_vForwardNormal;
    [HideInInspector] public float m_fLaneWidth;

    /// <summary>
    /// Set after a generation pass so OnTriggerStay does not repeat it; cleared on trigger exit so
    /// the next entry generates again.
    /// </summary>
    private bool m_bTrafficActive = false;
    /// <summary>
    /// Changed only through AddTrafficVehicle and RemoveTrafficVehicle. The disabled count is the
    /// subset added with bIsEnabled false.
    /// </summary>
    private int m_nTrafficCount = 0;
    private int m_nTrafficDisabledCount = 0;
    /// <summary>
    /// Selects which end's first junction ExitJunction returns: true gives positive, false gives
    /// negative.
    /// </summary>
    private bool m_bExitEnd;

    public TrackTile ConnectedTile { get; set; }
    public RoadAIJunction ExitJunction { get { return m_bExitEnd ? m_positiveEndJunctions[0] : m_negativeEndJunctions[0]; } }
    public bool ExitEnd { get { return m_bExitEnd; } set { m_bExitEnd = value; } }
    public int ExitID { get { return m_exitID; } }

    private GameObject[] m_tutorialProps;
    public GameObject[] TutorialProps { get { return m_tutorialProps; } set { m_tutorialProps = value; } }

    // Use this for initialization
    public void Awake()
    {
        // Disable the attaching cube
        Renderer blocker = GetComponent<Renderer>();
        // Only the renderer is switched off. The collider stays active because CalcDimensions, the
        // trigger callbacks and ChooseLeastBusyRoad all read it.
        blocker.enabled = false;

        gameObject.layer = 12;

        // While this stays null, OnTriggerEnter reports a tutorial approach. Once set,
        // OnTriggerExit reports the unapproach instead.
        m_tutorialProps = null;
    }

    public void CalcDimensions()
    {
        // Needs a BoxCollider. Its size is in local space, so it is scaled by localScale; for
        // example, size.x 1 with scale 16 gives width 16, and 4 lanes give a lane width of 4.
        BoxCollider bounds = collider as BoxCollider;
        m_fRoadWidth = bounds.size.x * transform.localScale.x;
        m_fRoadLength = bounds.size.z * transform.localScale.z;
        m_vRightNormal = transform.right.normalized;
        m_vForwardNormal = transform.forward.normalized;
        m_fLaneWidth = m_fRoadWidth / m_nNumLanes;
    }

    public int GetNumLanes()
    {
        return m_nNumLanes;
    }

    public void GetEndVector(bool bForward, out Vector3 vOutEndVector)
    {
        // Offset from the centre to the middle of one end. For length 40 this is +20 along forward
        // for the positive end and -20 for the negative end.
        vOutEndVector = m_vForwardNormal * m_fRoadLength * (bForward ? 0.5f : -0.5f);
    }

    public bool GetPosReachedEnd(Vector3 vInPos, bool bDriveDirection)
    {
        Vector3 vDelta = vInPos - transform.position;
        // Distance along the road from the centre, made positive in the drive direction. For
        // length 40, a point 25 ahead has reached the end when driving forward, but gives -25 (not
        // reached) when driving backward.
        float fCharLength = Vector3.Dot(m_vForwardNormal, vDelta);

        if (!bDriveDirection) fCharLength = -fCharLength;

        return fCharLength >= m_fRoadLength * 0.5f;
    }

    public float GetLengthFactor(Vector3 vInPos, bool bDriveDirection)
    {
        Vector3 vDelta = vInPos - transform.position;
        float fCharLength = Vector3.Dot(m_vForwardNormal, vDelta);

        if (!bDriveDirection) fCharLength = -fCharLength;

        // Gives -1 at the start end, 0 at the centre and 1 at the far end in the drive direction,
        // and values beyond that past either end. For example, 10 ahead on a road of length 40
        // gives 0.5.
        return fCharLength / (m_fRoadLength * 0.5f);
    }

    public void GetLaneVector(int nLane, out Vector3 vOutLaneVector)
    {
        // Lane n's centre sits at -width/2 + (n + 0.5) * laneWidth. With width 16 and 4 lanes,
        // lane 0 is at -6 and lane 3 at +6.
        float fLaneOffset = (nLane + 0.5f) * m_fLaneWidth;
        vOutLaneVector = m_vRightNormal * m_fRoadWidth * -0.5f;
        vOutLaneVector += m_vRightNormal * fLaneOffset;
    }

    public void GetEndLanePos(bool bForward, int nLane, out Vector3 vOutPos)
    {
        Vector3 vEndVector;
        GetEndVector(bForward, out vEndVector);

        Vector3 vLaneVector;
        GetLaneVector(nLane, out vLaneVector);

        vOutPos = transform.position + vEndVector + vLaneVector;
    }

    public void GetCorrectedLanePos(Vector3 vInPos, int nLane, out Vector3 vOutPos)
    {
        Vector3 vDelta = vInPos - transform.position;
        float fCharLength = Vector3.Dot(m_vForwardNormal, vDelta);

        // Project the position along the forward vector...
        vOutPos = transform.position + (m_vForwardNormal * fCharLength);

        // Offset the position to the correct road lane...
        Vector3 vLaneVector;
        GetLaneVector(nLane, out vLaneVector);
        vOutPos += vLaneVector;
    }

    public bool GetPosLane(Vector3 vInPos, out int nOutLane)
    {
        Vector3 vDelta = vInPos - transform.position;
        float fCharLength = Vector3.Dot(m_vRightNormal, vDelta);

        // Shifts the sideways distance so it runs from 0 at the left edge to the width at the
        // right. For example, +5 on a road of width 16 gives 13, and 13 / 4 = 3, so lane 3.
        fCharLength += m_fRoadWidth * 0.5f;
        if (fCharLength < 0 || fCharLength > m_fRoadWidth)
        {
            nOutLane = 0;
            return false;
        }

        nOutLane = (int)(fCharLength / m_fLaneWidth);
        return true;
    }

    public bool GetDriveLaneFactor(Vector3 vInPos, bool bDriveDirection, out float fOutLaneFactor)
    {
        // One-way sections allow only the forward direction.
        if (m_bOneWay && !bDriveDirection)
        {
            fOutLaneFactor = 0.0f;
            return false;
        }

        int nLane;
        if (GetPosLane(vInPos, out nLane))
        {
            if (!bDriveDirection)
                nLane = (m_nNumLanes - nLane - 1);

            // The lane centre as a fraction of the width, (n + 0.5) / N. Lane 1 of 4 gives 0.375.
            fOutLaneFactor = (float)nLane / (float) m_nNumLanes + 0.5f / m_nNumLanes;

            if (m_bOneWay)
            {
                // One-way factors are squeezed into half the range, the upper half for right-hand
                // drive. Lane 1 of 4 gives 0.375 * 0.5 + 0.5 = 0.6875.
                fOutLaneFactor *= 0.5f;
                if (TrafficManager.Get.m_eDriveSide == TrafficManager.EDriveSide.k_eRight)
                    fOutLaneFactor += 0.5f;
            }

            return true;
        }

        fOutLaneFactor = 0.0f;
        return false;
    }

    /// <summary>
    /// Inverse of GetDriveLaneFactor. Returns -1 for backward travel on a one-way road or for a
    /// factor outside 0..1 after unpacking. For example, 0.6875 one-way with right-hand drive gives
    /// (0.6875 - 0.5) * 2 = 0.375, which is lane 1.
    /// </summary>
    public int GetLaneFactorLane(float fLaneFactor, bool bDriveDirection)
    {
        if (m_bOneWay)
        {
            if (!bDriveDirection)
                return -1;

            if (TrafficManager.Get.m_eDriveSide == TrafficManager.EDriveSide.k_eRight)
                fLaneFactor -= 0.5f;

            fLaneFactor *= 2.0f;
        }

        if (fLaneFactor < 0.0f || fLaneFactor > 1.0f) return -1;

        int nLane = (int)(m_nNumLanes * fLaneFactor);
        if (!bDriveDirection)
            nLane = (m_nNumLanes - nLane - 1);

        return nLane;
    }

    public bool GetDriveDirection(Vector3 vInVector)
    {
        float fCharLength = Vector3.Dot(m_vForwardNormal, vInVector);
        // A perpendicular or backward vector counts as the negative direction.
        return (fCharLength > 0.0f);
    }

    public void GetLaneDirection(int nLane, out Vector3 direction)
    {
        // One-way lanes always face forward. With right-hand drive, the upper half faces forward
        // and the lower half backward; left-hand drive swaps them. For 3 lanes, 3 / 2 = 1, so
        // lanes 1 and 2 form the upper half.
        float driveSideDirection = TrafficManager.Get.m_eDriveSide == TrafficManager.EDriveSide.k_eRight ? 1.0f : -1.0f;
        direction = m_bOneWay ? transform.forward :
                    nLane >= m_nNumLanes/2 ? transform.forward * driveSideDirection
                                           : -transform.forward * driveSideDirection;
    }

    public void AddTrafficVehicle(GameObject oVehicle, bool bIsEnabled)
    {
        // Only counts are kept, not the vehicle. Removal must pass the same bIsEnabled as the add,
        // or the disabled count drifts.
        m_nTrafficCount++;
        if (!bIsEnabled)
        {
            m_nTrafficDisabledCount++;
        }
    }

    public void RemoveTrafficVehicle(GameObject oVehicle, bool bIsEnabled)
    {
        m_nTrafficCount--;
        if (!bIsEnabled)
        {
            m_nTrafficDisabledCount--;
        }
    }

    public int GetTrafficCount()
    {
        return m_nTrafficCount;
    }

    public int GetTrafficDisabledCount()
    {
        return m_nTrafficDisabledCount;
    }

    /// <summary>
    /// Returns this when the chosen end has no junction array. Returns null when this section waits
    /// at a junction with traffic lights whose light is not on it. Otherwise it returns the valid
    /// linked section with the fewest disabled vehicles, breaking ties by total count and then by a
    /// coin flip.
    /// </summary>
    public RoadAISection ChooseLeastBusyRoad(bool bPositiveEnd, int nMaxDisabledTraffic = 100)
    {
        RoadAISection oBestSection = null;
        RoadAIJunction[] oEndJunctions = bPositiveEnd ? m_positiveEndJunctions : m_negativeEndJunctions;

        // Look for what junction to check...

        if (oEndJunctions == null)
        {
            // Nothing to choose from...
            return this;
        }

        foreach (RoadAIJunction oJunction in oEndJunctions)
        {
            // Iterate linked road sections to see the traffic level on each
            if (oJunction != null && oJunction.m_linkedRoadSections != null)
            {
                // Index into the junction's linked sections, kept in step with m_bLinkedRoadEnds
                // and the light index. It increments for skipped entries too.
                int nEndIdx = 0;
                foreach (RoadAISection oSection in oJunction.m_linkedRoadSections)
                {
                    // A one-way section is skipped when its m_bLinkedRoadEnds flag at this index
                    // is set.
                    bool bIsValid = oSection != null && oSection.collider.enabled && oSection.gameObject.activeInHierarchy &&
                                    oSection.m_nTrafficGenDensity != 0 &&
                                    !(oSection.m_bOneWay && oJunction.m_bLinkedRoadEnds[nEndIdx]);
                    if (bIsValid)
                    {
                        // If this is the current section we're in, all we need to
                        // do is check whether or not we have a traffic light and if it's red.
                        if (oSection == this)
                        {
                            if (oJunction.m_bHasTrafficLights)
                            {
                                // The light in turn is floor(time / wait) mod linkCount. With a
                                // wait of 10, 3 linked sections and time 47, that gives 4 mod 3 =
                                // 1, so only index 1 has the light. A red light returns at once
                                // without checking the other junctions.
                                int nCurrentLight = (int) (Time.time / TrafficManager.Get.m_fTrafficLightWaitTime);
                                int nCurrentLightIdx = nCurrentLight % oJunction.m_linkedRoadSections.Length;
                                if (nCurrentLightIdx != nEndIdx)
                                {
                                    // We're at a red light
                                    return null;
                                }
                            }
                        }
                        else if (oBestSection == null)
                        {
                            // The first valid candidate is taken without checking
                            // nMaxDisabledTraffic; only later candidates must beat that limit.
                            oBestSection = oSection;
                        }
                        else if (oSection.GetTrafficDisabledCount() < nMaxDisabledTraffic)
                        {
                            // Currently no large concentration of disabled traffic objects
                            if (oSection.GetTrafficDisabledCount() < oBestSection.GetTrafficDisabledCount())
                            {
                                // Fewer disabled objects here, new best section...
                                oBestSection = oSection;
                            }
                            else if (oSection.GetTrafficDisabledCount() == oBestSection.GetTrafficDisabledCount())
                            {
                                // Equal disabled items, test total instead...
                                if (oSection.GetTrafficCount() < oBestSection.GetTrafficCount())
                                {
                                    // Fewer objects here, new best section...
                                    oBestSection = oSection;
                                }
                                else if (oSection.GetTrafficCount() == oBestSection.GetTrafficCount())
                                {
                                    // Equal total items, decide random...
                                    if (Random.value < 0.5f)
                                        oBestSection = oSection;
                                }
                            }
                        }
                    }

                    nEndIdx++;
                }
            }
        }

        // Two-way sections fall back to themselves, but a one-way section with no candidate
        // returns null.
        if (oBestSection == null && !m_bOneWay)
        {
            // return ourselves if we didn't find a viable alternative
            return this;
        }

        return oBestSection;
    }

    public void GenerateTraffic()
    {
        // Double-check the manager is available...
        TrafficManager oTrafficMgr = TrafficManager.Get;

        // Check we have a traffic factory...
        TileSet tileSet = Tile.TileSet;
        TrafficFactory trafficFactory =  tileSet != null ? tileSet.TrafficFactory : null;

        // Find the section traffic density, or use the global density if -1 (unset)
        int nTrafficGenDensity = m_nTrafficGenDensity < 0 ? oTrafficMgr.m_nTrafficGenDensity : m_nTrafficGenDensity;
        // In race mode the track's density replaces both the section and manager values.
        if (ZalnoviaSingleton<GameManager>.Get.IsInRaceMode())
        {
            nTrafficGenDensity = ZalnoviaSingleton<GameManager>.Get.RaceTrack.m_nTrafficDensity;
        }
        if (GameManager.PlatformPowerIndex == 0 && nTrafficGenDensity > 0)
        {
            // On power index 0 a positive density is halved with integer division but kept at
            // least 1: 5 becomes 2, and 1 stays 1.
            nTrafficGenDensity = Mathf.Max(nTrafficGenDensity / 2, 1);
        }

        TrafficManager.ETrafficGenStyle eTrafficGenStyle = m_eTrafficGenStyle == TrafficManager.ETrafficGenStyle.k_eDefault
            ? oTrafficMgr.m_eTrafficGenStyle
            : m_eTrafficGenStyle;

        // Nothing spawns without a factory, without prefabs, or with a density of 0 or less.
        if (trafficFactory == null || trafficFactory.NumPrefabs == 0 || nTrafficGenDensity <= 0) return;

        CalcDimensions();

        // Get the number of traffic objects...
        float fCarSpacing = Mathf.Max(100.0f / nTrafficGenDensity, k_fMinCarSpacing);
        // For example, density 5 gives spacing 20, and a road of length 50 gives 2 cars.
        int nNumTrafficGen = (int)(m_fRoadLength / fCarSpacing);
        // A road shorter than one spacing still gets one car with probability length / spacing;
        // length 15 with spacing 20 gives a 75% chance.
        if (nNumTrafficGen == 0 && Random.value <= (m_fRoadLength / fCarSpacing))
        {
            nNumTrafficGen = 1;
        }
        // Vehicles already counted on this section are subtracted, so a repeat pass only tops up
        // to the target.
        nNumTrafficGen -= m_nTrafficCount;
        if (nNumTrafficGen <= 0) return;

        // +1 for right-hand drive, -1 for left, used by GenerateVehicle to orient vehicles.
        float fDriveSide = oTrafficMgr.m_eDriveSide == TrafficManager.EDriveSide.k_eRight ? 1.0f : -1.0f;

        Vector3 startVec;
        GetEndVector(true, out startVec);
        startVec += transform.position;

        Vector3 endVec;
        GetEndVector(false, out endVec);
        // Spawn distances are measured from this negative end along forward, so 0 is the negative
        // end and m_fRoadLength the positive end.
        endVec += transform.position;

        if (eTrafficGenStyle == TrafficManager.ETrafficGenStyle.k_eEven)
        {
            float fCurrentLength = 0.0f;
            int nLastLane = -1;
            bool vLastLaneChanged = false;

            for (int nTraffic = 0; nTraffic < nNumTrafficGen; ++nTraffic)
            {
                // Choose a lane...
                int nLane = Random.Range(0, m_nNumLanes);

                // Choose a prefab...
                int nPrefab = Random.Range(0, trafficFactory.NumPrefabs);

                // Attempt to check that in the case of multiple vehicle types,
                // that there aren't two bigger vehicles driving past each other
                // which can block other traffic...
                bool bLaneChanged = false;
                // A roll above 0.66 moves this vehicle back one spacing, level with the previous
                // one. That happens only when the lane differs from the previous vehicle's and the
                // previous vehicle was not moved back, so two pulled-back vehicles never come in a
                // row. A roll below 0.33 adds an extra gap. With spacing 20, the positions 0 and
                // 20 followed by a roll of 0.2 put the third vehicle at 60.
                float fNextLength = Random.value;
                if (fNextLength > 0.66f)
                {
                    if (nLane != nLastLane && nLastLane != -1 && !vLastLaneChanged)
                    {
                        // If this is a bigger vehicle, have it go behind the last one...
                        fCurrentLength -= fCarSpacing;
                        bLaneChanged = true;
                    }
                }
                else if (fNextLength < 0.33f)
                {
                    // ... or slightly ahead here...
                    fCurrentLength += fCarSpacing;
                }

                // Don't go too far...
                if (fCurrentLength > m_fRoadLength) break;

                // Clamp the position for spawning...
                fCurrentLength = Mathf.Clamp(fCurrentLength, 0.0f, m_fRoadLength);

                // Get the starting position...
                Vector3 vPos = endVec + (transform.forward * fCurrentLength);

                // Test no traffic zone...
                if (!Tile.InNoTrafficZone(vPos))
                {
                    // Each loop advances the distance whether or not the vehicle spawns, and
                    // GenerateVehicle may still refuse an occupied spot.
                    GenerateVehicle(trafficFactory, nPrefab, vPos, nLane, fDriveSide);
                }

                // Move next vehicle along...
                fCurrentLength += fCarSpacing;

                // Store the last lane chosen...
                nLastLane = nLane;
                vLastLaneChanged = bLaneChanged;
            }
        }
        else if (eTrafficGenStyle == TrafficManager.ETrafficGenStyle.k_ePositiveQueue)
        {
            // Starts at the positive end and fills the forward-facing lanes side by side, stepping
            // 10 back after each full row. For 4 two-way lanes with right-hand drive, lanes 2 and
            // 3 fill at length L, then again at L - 10.
            float fCurrentLength = m_fRoadLength;
            // These are the lanes GetLaneDirection points forward: the upper half for right-hand
            // drive, the lower half for left, or every lane when one-way.
            int nStartingLane = m_bOneWay ? 0 : (oTrafficMgr.m_eDriveSide == TrafficManager.EDriveSide.k_eRight ? m_nNumLanes / 2 : 0);
            int nLaneCount = m_bOneWay ? m_nNumLanes : m_nNumLanes / 2;
            int nCurrentLane = 0;
            for (int nTraffic = 0; nTraffic < nNumTrafficGen; ++nTraffic)
            {
                // Choose a prefab...
                int nPrefab = Random.Range(0, trafficFactory.NumPrefabs);

                // Get the starting position...
                Vector3 vPos = endVec + (transform.forward * fCurrentLength);

                // Test no traffic zone...
                if (!Tile.InNoTrafficZone(vPos))
                {
                    GenerateVehicle(trafficFactory, nPrefab, vPos, nStartingLane + nCurrentLane, fDriveSide);
                }

                nCurrentLane++;
                if (nCurrentLane >= nLaneCount)
                {
                    nCurrentLane = 0;
                    fCurrentLength -= k_fMinCarSpacing;
                }
            }
        }
        else if (eTrafficGenStyle == TrafficManager.ETrafficGenStyle.k_eNegativeQueue)
        {
            // One-way roads have no backward-facing lanes to queue in.
            if (m_bOneWay) return;

            float fCurrentLength = 0.0f;
            // The backward-facing half of the lanes, queued from the negative end and stepping 10
            // toward the positive end per full row.
            int nStartingLane = oTrafficMgr.m_eDriveSide == TrafficManager.EDriveSide.k_eRight ? 0 : m_nNumLanes / 2;
            int nLaneCount = m_nNumLanes / 2;
            int nCurrentLane = 0;
            for (int nTraffic = 0; nTraffic < nNumTrafficGen; ++nTraffic)
            {
                // Choose a prefab...
                int nPrefab = Random.Range(0, trafficFactory.NumPrefabs);

                // Get the starting position...
                Vector3 vPos = endVec + (transform.forward * fCurrentLength);

                // Test no traffic zone...
                if (!Tile.InNoTrafficZone(vPos))
                {
                    GenerateVehicle(trafficFactory, nPrefab, vPos, nStartingLane + nCurrentLane, fDriveSide);
                }

                nCurrentLane++;
                if (nCurrentLane >= nLaneCount)
                {
                    nCurrentLane = 0;
                    fCurrentLength += k_fMinCarSpacing;
                }
            }
        }
    }

    public GameObject GenerateVehicle(TrafficFactory trafficFactory, int nPrefab, Vector3 vPos, int nLane, float fDriveSide)
    {
        // The prefab index picks which factory prefab is created. A null result spawns nothing and
        // is returned as null.
        GameObject oSpawnObject = trafficFactory.Create(nPrefab);
        if (oSpawnObject != null)
        {
            Vector3 vVehiclePos;
            GetCorrectedLanePos(vPos, nLane, out vVehiclePos);

            // Ensure spawning location is clear
            const int LAYER_MASK = (1 << 25);
            // If anything on layer 25 lies within 5 units of the lane spot, the spawn is abandoned
            // and null returned.
            if (Physics.CheckSphere(vVehiclePos, 5.0f, LAYER_MASK))
            {
                return null;
            }

            // Same lane-to-direction rule as GetLaneDirection, using the drive-side sign passed
            // in.
            Vector3 driveDirection = m_bOneWay ? transform.forward :
                       nLane >= m_nNumLanes / 2 ? transform.forward * fDriveSide
                                              : -transform.forward * fDriveSide;

            // Position vehicle in correct lane and correct drive direction
            Quaternion vVehicleDir = Quaternion.LookRotation(driveDirection, Vector3.up);
            oSpawnObject.transform.position = vVehiclePos;
            oSpawnObject.transform.rotation = vVehicleDir;
            // Positioned and rotated before activation, so the vehicle first appears already
            // placed in its lane.
            oSpawnObject.SetActive(true);

            // Setup traffic object's properties
            TrafficAI trafficAI = oSpawnObject.GetComponent<TrafficAI>();
            if (trafficAI)
            {
                trafficAI.m_fAcceleration = 2.0f;
                trafficAI.SetFactory(trafficFactory, nPrefab);
                trafficAI.SetStartRoadSection(this);
                // Start is called directly after the factory, prefab index and start section are
                // set, instead of waiting for the engine to call it.
                trafficAI.Start();
            }
        }

        return oSpawnObject;
    }

    /// <summary>
    /// Checks the positive end and then the negative end, each optional. A null first junction at
    /// an end returns null. If that junction is on another tile and is an exit, it is returned at
    /// once. On the target's tile, a dynamic first junction returns the far-end junction of its
    /// first linked section. Otherwise each junction at that end is scored by its stored route
    /// distance to the target's index. minCost is shared by both ends, so the overall cheapest
    /// wins. The result is null when no end is checked or both arrays are empty.
    /// </summary>
    public RoadAIJunction GetRouteNextJunction(RoadAIJunction targetJunction, bool bCheckPositiveEnd = true, bool bCheckNegativeEnd = true)
    {
        RoadAIJunction nextJunction = null;
        float minCost = float.PositiveInfinity;

        RoadAIJunction routingJunction = targetJunction;

        if (bCheckPositiveEnd && m_positiveEndJunctions != null && m_positiveEndJunctions.Length > 0)
        {
            RoadAIJunction junctionEnd = m_positiveEndJunctions[0];
            if (junctionEnd == null) return null;

            // Test to see if a tile reroute is requried...
            if (junctionEnd.Tile != targetJunction.Tile)
            {
                if (junctionEnd.IsExit)
                {
                    // Return the junction
                    return junctionEnd;
                }

                // Check for connected tiles...
                if (targetJunction.ConnectedTile != junctionEnd.Tile)
                {
                    // Calculate a reroute junction...
                    routingJunction = junctionEnd.Tile.FindRoutingTarget(junctionEnd, targetJunction);
                }
            }
            else if (junctionEnd.IsDynamic)
            {
                // Dynamic road section...
                if (junctionEnd.m_bLinkedRoadEnds[0]) return junctionEnd.m_linkedRoadSections[0].m_negativeEndJunctions[0];
                return junctionEnd.m_linkedRoadSections[0].m_positiveEndJunctions[0];
            }

            // Same tile uses the junction's own index; another tile uses its connected-tile index
            // into the route table.
            int targetIndex = routingJunction.Tile == junctionEnd.Tile ? routingJunction.m_nIndex : routingJunction.ConnectedTileIndex;

            foreach (RoadAIJunction junction in m_positiveEndJunctions)
            {
                float cost = junction.m_fJunctionRouteDistances[targetIndex];
                if (cost < minCost)
                {
                    nextJunction = junction;
                    minCost = cost;
                }
            }
        }

        if (bCheckNegativeEnd && m_negativeEndJunctions != null && m_negativeEndJunctions.Length > 0)
        {
            RoadAIJunction junctionEnd = m_negativeEndJunctions[0];
            if (junctionEnd == null) return null;

            // Test to see if a tile reroute is requried...
            if (junctionEnd.Tile != targetJunction.Tile)
            {
                if (junctionEnd.IsExit)
                {
                    // Return the junction
                    return junctionEnd;
                }

                // Check for connected tiles...
                if (targetJunction.ConnectedTile != junctionEnd.Tile)
                {
                    // Calculate a reroute junction...
                    routingJunction = junctionEnd.Tile.FindRoutingTarget(junctionEnd, targetJunction);
                }
            }
            else if (junctionEnd.IsDynamic)
            {
                // Dynamic road section...
                if (junctionEnd.m_bLinkedRoadEnds[0]) return junctionEnd.m_linkedRoadSections[0].m_negativeEndJunctions[0];
                return junctionEnd.m_linkedRoadSections[0].m_positiveEndJunctions[0];
            }

            int targetIndex = routingJunction.Tile == junctionEnd.Tile ? routingJunction.m_nIndex : routingJunction.ConnectedTileIndex;

            foreach (RoadAIJunction junction in m_negativeEndJunctions)
            {
                float cost = junction.m_fJunctionRouteDistances[targetIndex];
                if (cost < minCost)
                {
                    nextJunction = junction;
                    minCost = cost;
                }
            }
        }

        return nextJunction;
    }

    public float GetLength()
    {
        return m_fRoadLength;
    }

    public float GetWidth()
    {
        return m_fRoadWidth;
    }

    public Vector3 GetRightNormal()
    {
        return m_vRightNormal;
    }

    public Vector3 GetForwardNormal()
    {
        return m_vForwardNormal;
    }

    public RoadAIJunction GetOppositeJunction(RoadAIJunction junction)
    {
        // Any junction other than the positive one, including an unrelated one, gets the positive
        // junction back.
        return m_positiveEndJunctions[0] == junction ? m_negativeEndJunctions[0] : m_positiveEndJunctions[0];
    }

    public bool LinkExit(RoadAIJunction junction)
    {
        bool bPositiveEnd;

        // Fills the positive slot when empty, otherwise overwrites the negative slot. The return
        // value tells which end was used.
        if (m_positiveEndJunctions[0] == null)
        {
            m_positiveEndJunctions[0] = junction;
            bPositiveEnd = true;
        }
        else
        {
            m_negativeEndJunctions[0] = junction;
            bPositiveEnd = false;
        }

        return bPositiveEnd;
    }

    public void UnlinkExit(RoadAIJunction junction)
    {
        // Clears only the slot holding this exact junction; an unmatched junction changes nothing.
        if (m_positiveEndJunctions[0] == junction)
        {
            m_positiveEndJunctions[0] = null;
        }
        else if (m_negativeEndJunctions[0] == junction)
        {
            m_negativeEndJunctions[0] = null;
        }
    }

    public void OnTriggerEnter(Collider coll)
    {
        GameObject oTrigger = coll.gameObject;
        // Only colliders on layer 20 drive generation and tutorial callbacks.
        if (oTrigger.layer == 20)
        {
            TrafficManager oTrafficMgr = TrafficManager.Get;
            // Generation needs both the manager and this object's tile to allow traffic. If either
            // does not, m_bTrafficActive stays false and OnTriggerStay keeps retrying.
            if (oTrafficMgr.enabled && m_tile.TrafficEnabled)
            {
                GenerateTraffic();

                m_bTrafficActive = true;
            }

            // Approach is reported only while the tutorial props are unset; nothing here sets
            // them, so the exit call depends on them being set between the two callbacks.
            if (LevelManager.IsInTutorial && m_tutorialProps == null)
            {
                Tutorial currentTutorial = LevelManager.Tutorial;
                if (currentTutorial != null)
                {
                    currentTutorial.RoadSectionApproach(this);
                }
            }
        }
    }

    public void OnTriggerStay(Collider coll)
    {
        if (!m_bTrafficActive)
        {
            // Repeats the whole enter logic each physics step until traffic activates, including
            // the tutorial check.
            OnTriggerEnter(coll);
        }
    }

    public void OnTriggerExit(Collider coll)
    {
        GameObject oTrigger = coll.gameObject;
        if (oTrigger.layer == 20)
        {
            TrafficManager oTrafficMgr = TrafficManager.Get;
            if (oTrafficMgr != null && oTrafficMgr.enabled)
            {
                // Allows a later entry to generate again; the existing count keeps that from
                // doubling traffic.
                m_bTrafficActive = false;
            }

            if (LevelManager.IsInTutorial && m_tutorialProps != null)
            {
                Tutorial currentTutorial = LevelManager.Tutorial;
                if (currentTutorial != null)
                {
                    currentTutorial.RoadSectionUnapproach(this);
                }
            }
        }
    }
}
