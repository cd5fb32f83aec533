/*
 * Pools police attacker vehicles and releases them to the player in timed waves, reusing instances
 * by switching them on and off. Start builds one pool per attacker prefab plus one instance per
 * special attacker. Update first waits until every instance is inactive. After that, each frame it
 * moves cops between the waiting, spawned and finished lists and places them at off-screen tile
 * spawn points. About once a second it also lays up to three spawn points on roads at the nearest
 * junction, used to bring lagging cops and special attackers back near the player. Tile events add
 * and remove spawn points, cull attackers on passed tiles and raise special spawn requests.
 */
using UnityEngine;
using System.Collections.Generic;

public class AttackAIManager : MonoBehaviour
{
	/// <summary>
	/// Upper bound on attacker instances in play at once: the per-wave cap plus one per special
	/// attacker entry, so 4 plus 2 entries gives 6. It reads m_nMaxAttackersPerWave as it currently
	/// stands. Before Start that is the inspector value; afterwards it may be the largest wave size
	/// taken from progression data.
	/// </summary>
	public int MaxNumAttackers
	{
		get
		{
			int result = m_nMaxAttackersPerWave;
			if (m_specialAttackers != null)
			{
				result += m_specialAttackers.Length;
			}
			return result;
		}
	}

    /// <summary>
    /// The Conditional attribute makes the compiler drop every call to these three helpers,
    /// argument building included, unless the ATTACKAIMANAGER_LOG symbol is defined.
    /// </summary>
    [System.Diagnostics.Conditional("ATTACKAIMANAGER_LOG")]
    void AttackAIManagerLog(string msg)
    {
        UnityEngine.Debug.Log("AttackAIManager: " + msg);
    }

    [System.Diagnostics.Conditional("ATTACKAIMANAGER_LOG")]
    void AttackAIManagerLogWarning(string msg)
    {
        UnityEngine.Debug.LogWarning("AttackAIManager: " + msg);
    }

    [System.Diagnostics.Conditional("ATTACKAIMANAGER_LOG")]
    void AttackAIManagerLogError(string msg)
    {
        UnityEngine.Debug.LogError("AttackAIManager: " + msg);
    }
        /// <summary>
        /// Registers the singleton and allocates the lists and the fixed dynamic spawn point array.
        /// A second instance, or race mode, disables the component before anything is allocated, so
        /// a disabled manager keeps null lists. Unity does not call Start on a disabled component,
        /// so no pools are built either. The public entry points that would touch these check
        /// base.enabled or null first.
        /// </summary>
        private void Awake()
        {
            if (!AttackAIManager.g_instance)
            {
                AttackAIManager.g_instance = this;
            }
            else
            {
                // Logged directly rather than through the conditional helpers, so this error shows
                // whether or not the logging symbol is defined.
                UnityEngine.Debug.LogError("ERROR: More than one AttackAIManager instance is not allowed.");
                base.enabled = false;
            }
            // Race mode disables even the instance that was just registered, so Get still returns
            // it and callers see a disabled manager.
            if (ZalnoviaSingleton<GameManager>.Get.IsInRaceMode())
            {
                base.enabled = false;
            }
            if (!base.enabled)
            {
                return;
            }
            // CreateAttacker parents every attacker instance under this root, so it must exist
            // before Start runs CreateAttackerPools.
            this.m_oAttackersRoot = new UnityEngine.GameObject("Attackers");
            this.m_oAttackersRoot.transform.position = UnityEngine.Vector3.zero;
            this.m_oAttackersRoot.transform.rotation = UnityEngine.Quaternion.identity;
            this.m_oSpawnPoints = new System.Collections.Generic.List<AttackAISpawnPoint>();
            this.m_oAttackersWaiting = new System.Collections.Generic.List<AttackAIManager.AttackerInstance>();
            this.m_oAttackersSpawned = new System.Collections.Generic.List<AttackAIManager.AttackerInstance>();
            this.m_oAttackersFinished = new System.Collections.Generic.List<AttackAIManager.AttackerInstance>();
            // Sized here from the inspector wave cap. CreateAttackerPools rebuilds it when
            // progression data supplies its own cap.
            this.CreateValidSpawnPoints();
            // Fixed capacity of three. PlaceDynamicSpawnPoints overwrites these same objects on
            // every rebuild instead of allocating new ones.
            this.m_oDynamicSpawnPoints = new AttackAIManager.DynamicSpawnPoint[AttackAIManager.k_nMaxNumDynamicSpawnPoints];
            for (int index = 0; index < AttackAIManager.k_nMaxNumDynamicSpawnPoints; index++)
            {
                this.m_oDynamicSpawnPoints[index] = new AttackAIManager.DynamicSpawnPoint();
            }
            // Captured once, so IsAgencyAttacker keeps answering from the wanted level at Awake
            // even if it changes later.
            this.m_bIsMaxWantedLevel = ZalnoviaSingleton<GameManager>.Get.IsMaxWantedLevel;
        }

        private void Start()
        {
            // The handler resets special-attacker tile counters. It is subscribed only when the
            // manager follows progression data and that data exists at Start.
            if (this.m_bSyncWithProgressionData && ProgressionData.IsValid)
            {
                ProgressionData.Get.ProgressionTimeChanged += this.OnProgressionTimeChanged;
            }
            this.CreateAttackerPools();
        }

        private void Update()
        {
            // Nothing spawns until WaitForInitialAttackerDeactivation has seen every pooled
            // instance inactive.
            if (this.m_bAttackersReadyForSpawning)
            {
                if (this.m_bSpawnAttackers)
                {
                    if (this.m_oCopAttackers != null)
                    {
                        // A zero wave size (disabled, not playing, or no timeline entry) skips the
                        // wave logic this frame, but the dynamic respawning below still runs.
                        int num = this.CalculateNumAttackersPerWave();
                        if (num > 0)
                        {
                            this.CheckForAttackersToSpawn(num);
                        }
                    }
                    // True only on the roughly once-a-second frames when the dynamic points were
                    // rebuilt and at least one was placed.
                    if (this.PlaceDynamicSpawnPoints())
                    {
                        int num2 = 0;
                        if (this.m_oSpecialAttackers != null)
                        {
                            // Specials claim dynamic points first. Cops get a turn only while the
                            // count of points the specials used is below the count set up.
                            num2 = this.CheckForSpecialAttackersToRespawn();
                        }
                        if (this.m_oCopAttackers != null && num2 < this.m_nDynamicSpawnPointsSetup)
                        {
                            this.CheckForLaggingAttackersToRespawn();
                        }
                    }
                }
            }
            else
            {
                this.WaitForInitialAttackerDeactivation();
            }
        }

        /// <summary>
        /// Counts every pooled cop and special instance and switches off each active one once its
        /// CarPhysics reports ValidSettingsBackup. Active instances without it are left for a later
        /// frame. An instance counts as done only when it is already inactive, so one switched off
        /// in this call is counted on the next call. The ready flag is set once the inactive count
        /// equals the total.
        /// </summary>
        private void WaitForInitialAttackerDeactivation()
        {
            int num = 0;
            int num2 = 0;
            if (this.m_oCopAttackerPools != null)
            {
                for (int i = 0; i < this.m_oCopAttackerPools.Length; i++)
                {
                    int num3 = this.m_oCopAttackerPools[i].Length;
                    for (int j = 0; j < num3; j++)
                    {
                        AttackAIManager.AttackerInstance attackerInstance = this.m_oCopAttackerPools[i][j];
                        if (attackerInstance.CachedGameObject.activeSelf)
                        {
                            if (attackerInstance.CachedCarPhysics.ValidSettingsBackup)
                            {
                                attackerInstance.CachedGameObject.SetActive(false);
                            }
                        }
                        else
                        {
                            num2++;
                        }
                    }
                    num += num3;
                }
            }
            if (this.m_oSpecialAttackers != null)
            {
                for (int k = 0; k < this.m_oSpecialAttackers.Length; k++)
                {
                    AttackAIManager.AttackerInstance attackerInstance2 = this.m_oSpecialAttackers[k];
                    if (attackerInstance2.CachedGameObject.activeSelf)
                    {
                        if (attackerInstance2.CachedCarPhysics.ValidSettingsBackup)
                        {
                            attackerInstance2.CachedGameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        num2++;
                    }
                    num++;
                }
            }
            if (num == num2)
            {
                this.m_bAttackersReadyForSpawning = true;
            }
        }

        /// <summary>
        /// flag allows topping the waiting list up to the wave size. flag2 decides whether a
        /// placement this frame may start a wave by fixing m_nCurrentWaveSize. Example, with a wave
        /// of 3 and no pause pending: the first call queues pool entries 0 to 2, places one and
        /// sets the wave size to 3. The next calls place the other two, one per call. Once all 3
        /// are placed and all 3 have reached the finished list, SetSpawnDelay starts the pause
        /// before the next wave.
        /// </summary>
        private void CheckForAttackersToSpawn(int nNumAttackersPerWave)
        {
            bool flag = true;
            bool flag2 = true;
            // With no tile spawn points nothing is updated at all, including the spawned list.
            if (this.m_oSpawnPoints.Count == 0)
            {
                return;
            }
            // A dead player blocks both queueing and new waves. OnPlayerVehicleSwap reads
            // m_bHasPlayerDied later to reset the lists when the player comes back in a cop car.
            if (!LevelManager.IsPlayer1Alive())
            {
                flag = false;
                flag2 = false;
                this.m_bHasPlayerDied = true;
            }
            else if (this.m_fSpawnTime > 0f)
            {
                // The pause ends only when its time has passed and no attacker is spawned or
                // waiting, so stragglers from the last wave hold back the next one.
                bool flag3 = Time.time >= this.m_fSpawnTime;
                if (flag3 && this.m_oAttackersSpawned.Count + this.m_oAttackersWaiting.Count > 0)
                {
                    flag3 = false;
                }
                if (flag3)
                {
                    this.m_fSpawnTime = 0f;
                    // Finished attackers are requeued here, before CheckForWaveIncrease below tops
                    // the waiting list up to the new size.
                    this.SetupForNextWave(nNumAttackersPerWave);
                }
                else
                {
                    flag = false;
                    flag2 = false;
                }
            }
            else if (this.m_nCurrentWaveSize > 0 && this.m_nCurrentSpawnCount == this.m_nCurrentWaveSize)
            {
                // The wave is fully placed, so a placement this frame cannot restart the wave
                // count.
                flag2 = false;
            }
            if (flag)
            {
                this.CheckForWaveIncrease(nNumAttackersPerWave);
            }
            // Runs even while spawning is blocked, so attackers still move to the waiting or
            // finished lists while the player is dead or a pause is pending.
            this.UpdateSpawnedList(nNumAttackersPerWave);
            // A wave ends when every attacker in it has been placed and has come back as finished.
            // SetSpawnDelay then zeroes both counters.
            if (this.m_nCurrentWaveSize > 0 && this.m_nCurrentSpawnCount == this.m_nCurrentWaveSize && this.m_oAttackersFinished.Count == this.m_nCurrentWaveSize)
            {
                this.SetSpawnDelay();
            }
            // Waiting attackers are placed whichever branch runs. flag2 only decides whether a
            // successful first placement sets the wave size.
            if (this.m_oAttackersWaiting.Count > 0)
            {
                if (flag2)
                {
                    int nCurrentSpawnCount = this.m_nCurrentSpawnCount;
                    this.SpawnAttackersOnSpawnPoints(nNumAttackersPerWave);
                    // The wave size is fixed on the first successful placement, not when attackers
                    // are queued. A frame where no off-screen spawn point was found therefore
                    // leaves the wave unstarted.
                    if (this.m_nCurrentSpawnCount > nCurrentSpawnCount && this.m_nCurrentWaveSize == 0)
                    {
                        this.m_nCurrentWaveSize = nNumAttackersPerWave;
                    }
                }
                else
                {
                    this.SpawnAttackersOnSpawnPoints(this.m_nCurrentWaveSize);
                }
            }
        }

        /// <summary>
        /// Asks the current prefab timeline entry which prefab suits the player's rank and vehicle.
        /// If that differs from the active pool's prefab, it switches m_oCopAttackers to that
        /// prefab's pool. A name missing from m_sCopAttackerPrefabs selects pool 0. Returns true
        /// only when a switch happened, and SetupForNextWave then drops the old pool's finished
        /// attackers instead of requeuing them.
        /// </summary>
        private bool CheckForAttackerPoolChange()
        {
            if (this.m_bSyncWithProgressionData && ProgressionData.IsValid)
            {
                ProgressionData.AttackerPrefabEntry attackerPrefabTimelineEntry = ProgressionData.Get.AttackerPrefabTimelineEntry;
                if (attackerPrefabTimelineEntry != null)
                {
                    int playerRank = ZalnoviaSingleton<GameManager>.Get.PlayerRank;
                    string currentVehicleGamePrefabName = ZalnoviaSingleton<GameManager>.Get.GetCurrentVehicleGamePrefabName();
                    string prefabName = attackerPrefabTimelineEntry.GetPrefabName(playerRank, currentVehicleGamePrefabName);
                    if (prefabName != null && this.m_sCopAttackerPrefabs[this.m_nCopAttackerPoolIndex] != prefabName)
                    {
                        int num = 0;
                        int num2 = this.m_sCopAttackerPrefabs.Length;
                        for (int i = 0; i < num2; i++)
                        {
                            if (this.m_sCopAttackerPrefabs[i] == prefabName)
                            {
                                num = i;
                                break;
                            }
                        }
                        this.m_oCopAttackers = this.m_oCopAttackerPools[num];
                        this.m_nCopAttackerPoolIndex = num;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Compares how many attackers the three lists already hold with the requested wave size
        /// and queues the missing pool entries by index. Example: 1 waiting, 1 spawned, 0 finished
        /// and a wave of 4 queue m_oCopAttackers[2] and [3]. A shrinking wave removes nothing here;
        /// IsAttackerRequiredForThisWave trims the wave between waves.
        /// </summary>
        private void CheckForWaveIncrease(int nNumAttackersPerWave)
        {
            int num = this.m_oAttackersWaiting.Count + this.m_oAttackersSpawned.Count + this.m_oAttackersFinished.Count;
            if (num < nNumAttackersPerWave)
            {
                for (int i = num; i < nNumAttackersPerWave; i++)
                {
                    this.m_oAttackersWaiting.Add(this.m_oCopAttackers[i]);
                }
                // Only a wave already under way grows its size here. An unstarted wave gets its
                // size from its first placement.
                if (this.m_nCurrentWaveSize > 0)
                {
                    this.m_nCurrentWaveSize = nNumAttackersPerWave;
                }
            }
        }

        /// <summary>
        /// Moves finished attackers back to waiting and resets WaitingCount and IsReady on each.
        /// num is the number in use before the move. Example: the wave shrinks from 4 to 2 with 4
        /// finished, so num is 4, pool entries 2 and 3 are left out and only 0 and 1 return. After
        /// a pool switch none return, and CheckForWaveIncrease fills from the new pool.
        /// </summary>
        private void SetupForNextWave(int nNumAttackersPerWave)
        {
            int count = this.m_oAttackersFinished.Count;
            if (count > 0)
            {
                int num = this.m_oAttackersWaiting.Count + this.m_oAttackersSpawned.Count + count;
                // Checked here once per new wave, and otherwise only on a return to land, so
                // prefab changes on the timeline apply between waves.
                bool flag = this.CheckForAttackerPoolChange();
                for (int i = 0; i < count; i++)
                {
                    AttackAIManager.AttackerInstance attackerInstance = this.m_oAttackersFinished[i];
                    if (!flag && this.IsAttackerRequiredForThisWave(attackerInstance, num, nNumAttackersPerWave))
                    {
                        this.m_oAttackersWaiting.Add(attackerInstance);
                    }
                    // Dropped attackers are reset too, so they are ready if a later, larger wave
                    // queues them again by index.
                    attackerInstance.WaitingCount = 0;
                    attackerInstance.IsReady = true;
                }
                this.m_oAttackersFinished.Clear();
            }
        }

        /// <summary>
        /// Walks the spawned list from the end and makes at most one change per call before
        /// stopping, which keeps the RemoveAt index valid. A ready, active, living attacker whose
        /// AI reports it waiting to engage goes back to waiting. A ready but dead one is marked not
        /// ready. A not-ready one goes to the finished list once its AI says it can be deactivated.
        /// A ready but inactive attacker is left as it is.
        /// </summary>
        private void UpdateSpawnedList(int nNumAttackersPerWave)
        {
            int count = this.m_oAttackersSpawned.Count;
            if (count > 0)
            {
                for (int i = count - 1; i >= 0; i--)
                {
                    AttackAIManager.AttackerInstance attackerInstance = this.m_oAttackersSpawned[i];
                    if (attackerInstance.IsReady)
                    {
                        if (attackerInstance.CachedGameObject.activeSelf)
                        {
                            if (attackerInstance.CachedCarPhysics.IsAlive)
                            {
                                if (attackerInstance.CachedAttackAI.IsWaitingToEngage(attackerInstance.WaitingCount))
                                {
                                    this.DeactivateAttacker(attackerInstance, AttackAIManager.EDeactivateDestination.k_eWaitingList);
                                    this.m_oAttackersSpawned.RemoveAt(i);
                                    break;
                                }
                            }
                            else
                            {
                                // Marking it not ready sends it to the finished list on a later
                                // call instead of back to waiting.
                                attackerInstance.IsReady = false;
                            }
                        }
                    }
                    else if (attackerInstance.CachedAttackAI.IsReadyToBeDeactivated())
                    {
                        this.DeactivateAttacker(attackerInstance, AttackAIManager.EDeactivateDestination.k_eFinishedList);
                        this.m_oAttackersSpawned.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Schedules the next wave at a random time between the minimum and maximum delay and
        /// resets the wave counters. When synced, the current timeline entry overrides the
        /// inspector delays. With the defaults 2.5 and 4.5, a call at Time.time 100 sets
        /// m_fSpawnTime somewhere between 102.5 and 104.5.
        /// </summary>
        private void SetSpawnDelay()
        {
            float num = this.m_fMinSpawnDelay;
            float num2 = this.m_fMaxSpawnDelay;
            if (this.m_bSyncWithProgressionData && ProgressionData.IsValid)
            {
                ProgressionData.AttackerEntry attackerTimelineEntry = ProgressionData.Get.AttackerTimelineEntry;
                if (attackerTimelineEntry != null)
                {
                    num = attackerTimelineEntry.m_minSpawnDelay;
                    num2 = attackerTimelineEntry.m_maxSpawnDelay;
                }
            }
            this.m_fSpawnTime = Time.time + UnityEngine.Random.Range(num, num2);
            this.m_nCurrentSpawnCount = 0;
            this.m_nCurrentWaveSize = 0;
        }

        /// <summary>
        /// Rebuilds the dynamic spawn points from the current tile's junction nearest the player.
        /// At most one goes on the linked road that most opposes the player's heading. Side-road
        /// points go on the other roads that run with the road best matching the heading, up to
        /// three points in all. m_fRespawnTime throttles this: one frame arms a one-second timer,
        /// the first frame after it expires rebuilds and clears it, and the next frame arms it
        /// again. Returns true only on a rebuild that placed at least one point.
        /// </summary>
        private bool PlaceDynamicSpawnPoints()
        {
            TileRandomiser tileRandomiser = TileRandomiser.Get;
            if (tileRandomiser == null)
            {
                return false;
            }
            TrackTile currentTile = tileRandomiser.CurrentTile;
            if (currentTile == null || currentTile.NumRoadSections == 0)
            {
                return false;
            }
            bool flag = false;
            if (LevelManager.IsPlayer1Alive())
            {
                if (this.m_fRespawnTime > 0f)
                {
                    if (Time.time >= this.m_fRespawnTime)
                    {
                        flag = true;
                        this.m_fRespawnTime = 0f;
                    }
                }
                else
                {
                    // Arms the throttle; only a living player moves it forward, so a dead player
                    // leaves the old points in place.
                    this.m_fRespawnTime = Time.time + 1f;
                }
            }
            if (flag)
            {
                GameObject player = LevelManager.GetPlayer1();
                Transform transform = player.transform;
                float num = float.PositiveInfinity;
                // Reset before the junction search, so a rebuild that finds no junction leaves
                // zero usable points.
                this.m_nDynamicSpawnPointsSetup = 0;
                RoadAIJunction closestJunction = currentTile.GetClosestJunction(transform.position, ref num);
                if (closestJunction != null)
                {
                    int num2 = -1;
                    int num3 = -1;
                    bool flag2 = false;
                    bool flag3 = false;
                    RoadAISection roadAISection = null;
                    RoadAISection roadAISection2 = null;
                    // Both best scores start at the -0.05 tolerance, so a road qualifies only if
                    // it points at most slightly against the direction tested. Ties go to the
                    // later road because the test is >=.
                    float num4 = AttackAIManager.k_fRespawnRoadDotTolerance;
                    float num5 = AttackAIManager.k_fRespawnRoadDotTolerance;
                    this.m_vDynamicSpawnPlayerPosition = transform.position;
                    this.m_vDynamicSpawnJunctionPosition = closestJunction.transform.position;
                    int num6 = closestJunction.m_linkedRoadSections.Length;
                    for (int i = 0; i < num6; i++)
                    {
                        RoadAISection roadAISection3 = closestJunction.m_linkedRoadSections[i];
                        if (roadAISection3 != null)
                        {
                            // num7 scores how well the road points along the player's heading and
                            // num8 how well it points against it. Both flip when m_bLinkedRoadEnds
                            // is set for the link. Example: player and road forward aligned (dot
                            // 1) at an unflipped link give num7 = 1 and num8 = -1; at a flipped
                            // link they give -1 and 1.
                            float num7 = Vector3.Dot(transform.forward, roadAISection3.transform.forward);
                            float num8 = -num7;
                            if (closestJunction.m_bLinkedRoadEnds[i])
                            {
                                num7 = -num7;
                                num8 = -num8;
                            }
                            if (num7 >= num4)
                            {
                                num2 = i;
                                num4 = num7;
                            }
                            if (num8 >= num5)
                            {
                                num3 = i;
                                num5 = num8;
                            }
                        }
                    }
                    if (num2 != -1)
                    {
                        roadAISection = closestJunction.m_linkedRoadSections[num2];
                        // flag2 and flag3 are the direction along each section passed to
                        // GetEndVector and to placement: true when the link is not flagged as a
                        // road end.
                        flag2 = !closestJunction.m_bLinkedRoadEnds[num2];
                    }
                    if (num3 != -1)
                    {
                        roadAISection2 = closestJunction.m_linkedRoadSections[num3];
                        flag3 = !closestJunction.m_bLinkedRoadEnds[num3];
                        // The opposing road is tried first and as a normal, non-side-road point,
                        // so when placed it takes slot 0.
                        this.AttemptDynamicSpawnPointPlacementOnRoadSection(roadAISection2, transform.position, flag3, false);
                    }
                    // Side roads are looked for only at junctions with more than two linked
                    // sections.
                    if (roadAISection != null && num6 > 2)
                    {
                        Vector3 vector;
                        roadAISection.GetEndVector(flag2, out vector);
                        Vector3 normalized = vector.normalized;
                        for (int j = 0; j < num6; j++)
                        {
                            RoadAISection roadAISection4 = closestJunction.m_linkedRoadSections[j];
                            if (roadAISection4 != null && roadAISection4 != roadAISection2)
                            {
                                // Keeps roads whose forward, flipped for flagged links, runs with
                                // the best-matching road's end vector within the same -0.05
                                // tolerance. The opposing road is excluded.
                                float num9 = Vector3.Dot(normalized, roadAISection4.transform.forward);
                                bool flag4 = closestJunction.m_bLinkedRoadEnds[j];
                                if (flag4)
                                {
                                    num9 = -num9;
                                }
                                if (num9 >= AttackAIManager.k_fRespawnRoadDotTolerance)
                                {
                                    this.AttemptDynamicSpawnPointPlacementOnRoadSection(roadAISection4, transform.position, !flag4, true);
                                    // Stops at the array capacity. The opposing road adds at most
                                    // one point before this loop, so placement never writes past
                                    // index 2.
                                    if (this.m_nDynamicSpawnPointsSetup == AttackAIManager.k_nMaxNumDynamicSpawnPoints)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                return this.m_nDynamicSpawnPointsSetup > 0;
            }
            return false;
        }

        /// <summary>
        /// Handles each special attacker once per rebuild. An inactive one with a pending spawn
        /// request is activated: a land one on the first free dynamic point, an air one at a
        /// computed spot beside or behind the player. An active one its AI reports ready for
        /// respawning is moved instead, a land one preferring a side-road point. A land one with
        /// spike strip damage is switched off instead. The result counts only dynamic points that
        /// land specials took.
        /// </summary>
        private int CheckForSpecialAttackersToRespawn()
        {
            GameObject player = LevelManager.GetPlayer1();
            Transform transform = player.transform;
            int num = 0;
            int num2 = this.m_oSpecialAttackers.Length;
            for (int i = 0; i < num2; i++)
            {
                bool flag = false;
                bool flag2 = false;
                AttackAIManager.AttackerInstance attackerInstance = this.m_oSpecialAttackers[i];
                if (attackerInstance.CachedGameObject.activeSelf)
                {
                    if (attackerInstance.CachedAttackAI.IsReadyForRespawning(attackerInstance.WaitingCount))
                    {
                        if (attackerInstance.CachedCarPhysics.IsLandVehicle)
                        {
                            if (attackerInstance.CachedCarPhysics.TakenSpikeStripDamage)
                            {
                                attackerInstance.CachedGameObject.SetActive(false);
                            }
                            else
                            {
                                flag2 = true;
                            }
                        }
                        else
                        {
                            flag2 = true;
                        }
                    }
                }
                else
                {
                    flag = this.m_bSpecialAttackerSpawnRequests[i];
                }
                if (flag)
                {
                    // The request is cleared before placement, so a land attacker that finds no
                    // free point stays inactive until a new request is raised.
                    this.m_bSpecialAttackerSpawnRequests[i] = false;
                    if (attackerInstance.CachedCarPhysics.IsLandVehicle)
                    {
                        AttackAIManager.DynamicSpawnPoint firstFreeDynamicSpawnPoint = this.GetFirstFreeDynamicSpawnPoint(0);
                        if (firstFreeDynamicSpawnPoint != null)
                        {
                            this.SpawnAttackerOnDynamicSpawnPoint(attackerInstance, firstFreeDynamicSpawnPoint, transform);
                            firstFreeDynamicSpawnPoint.Used = true;
                            num++;
                        }
                    }
                    else if (attackerInstance.CachedCarPhysics.IsAirVehicle)
                    {
                        Vector3 zero = Vector3.zero;
                        Quaternion identity = Quaternion.identity;
                        // The air attacker is posed before ActivateAttacker runs, so it is
                        // switched on already in place.
                        this.CalculateAirAttackerSpawnPosition(transform, out zero, out identity);
                        attackerInstance.CachedTransform.position = zero;
                        attackerInstance.CachedTransform.rotation = identity;
                        this.ActivateAttacker(attackerInstance, transform);
                    }
                }
                else if (flag2)
                {
                    if (attackerInstance.CachedCarPhysics.IsLandVehicle)
                    {
                        AttackAIManager.DynamicSpawnPoint firstFreeDynamicSideRoadSpawnPoint = this.GetFirstFreeDynamicSideRoadSpawnPoint(0);
                        if (firstFreeDynamicSideRoadSpawnPoint != null)
                        {
                            attackerInstance.CachedTransform.position = firstFreeDynamicSideRoadSpawnPoint.Position;
                            attackerInstance.CachedTransform.rotation = firstFreeDynamicSideRoadSpawnPoint.Rotation;
                            // The attacker is already active, so OnRespawned is called instead of
                            // ActivateAttacker and the activation counter does not advance.
                            attackerInstance.CachedAttackAI.OnRespawned();
                            firstFreeDynamicSideRoadSpawnPoint.Used = true;
                            num++;
                        }
                    }
                    else if (attackerInstance.CachedCarPhysics.IsAirVehicle)
                    {
                        Vector3 zero2 = Vector3.zero;
                        Quaternion identity2 = Quaternion.identity;
                        this.CalculateAirAttackerSpawnPosition(transform, out zero2, out identity2);
                        attackerInstance.CachedTransform.position = zero2;
                        attackerInstance.CachedTransform.rotation = identity2;
                        attackerInstance.CachedAttackAI.OnRespawned();
                    }
                }
            }
            return num;
        }

        /// <summary>
        /// Moves spawned cops that their AI reports ready for respawning onto free dynamic points,
        /// scanning from the end of the list. Spike-damaged ones are retired to the finished list
        /// instead. The first cop that finds no free point ends the scan, because every later cop
        /// would search the same exhausted points. Returns how many were moved.
        /// </summary>
        private int CheckForLaggingAttackersToRespawn()
        {
            GameObject player = LevelManager.GetPlayer1();
            Transform transform = player.transform;
            int num = 0;
            int count = this.m_oAttackersSpawned.Count;
            for (int i = count - 1; i >= 0; i--)
            {
                AttackAIManager.AttackerInstance attackerInstance = this.m_oAttackersSpawned[i];
                if (attackerInstance.CachedAttackAI.IsReadyForRespawning(attackerInstance.WaitingCount))
                {
                    if (attackerInstance.CachedCarPhysics.TakenSpikeStripDamage)
                    {
                        this.DeactivateAttacker(attackerInstance, AttackAIManager.EDeactivateDestination.k_eFinishedList);
                        this.m_oAttackersSpawned.RemoveAt(i);
                        // Marked not ready only after DeactivateAttacker, matching the state of
                        // other finished attackers until SetupForNextWave resets it.
                        attackerInstance.IsReady = false;
                    }
                    else if (this.PlaceCopAttackerOnDynamicSpawnPoint(attackerInstance, transform))
                    {
                        num++;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return num;
        }

        /// <summary>
        /// Computes one spawn point on a road section and stores it in the next free slot, but only
        /// if it is off screen. d is half the section length scaled by GetLengthFactor for the
        /// player's position; 21.5 is added and the result is clamped to the section. Example:
        /// length 100 and factor 0.2 give 10 + 21.5 = 31.5, inside ±50, while factor 0.9 gives 45 +
        /// 21.5 = 66.5, clamped to 50. Inactive sections, and one-way sections taken against their
        /// direction, are skipped.
        /// </summary>
        private void AttemptDynamicSpawnPointPlacementOnRoadSection(RoadAISection roadSection, Vector3 vPlayerPosition, bool bForward, bool bIsSideRoad)
        {
            if (!roadSection.gameObject.activeInHierarchy)
            {
                return;
            }
            if (roadSection.m_bOneWay && !bForward)
            {
                return;
            }
            Vector3 v;
            roadSection.GetEndVector(bForward, out v);
            Vector3 vector = v.normalized;
            float num = roadSection.GetWidth() * 0.5f;
            float num2 = roadSection.GetLength() * 0.5f;
            float lengthFactor = roadSection.GetLengthFactor(vPlayerPosition, bForward);
            float d = num2 * lengthFactor;
            float a = d + AttackAIManager.k_fRespawnMinDistanceFromPlayer;
            float d2 = Mathf.Clamp(a, -num2, num2);
            Vector3 a2 = roadSection.transform.position + vector * d2;
            if (bIsSideRoad)
            {
                Vector3 rightNormal = roadSection.GetRightNormal();
                int numLanes = roadSection.GetNumLanes();
                // Side-road points pick a random lane from the half of the lane indices matching
                // the direction: the upper half when forward, the lower half otherwise. The point
                // moves from the centre line to the edge (minus half the width along the right
                // normal), then to the lane centre. Example: 4 lanes, width 16, lane width 4,
                // forward picks lane 2 or 3, because the integer Range excludes its upper bound.
                // Lane 2 lands at -8 + 2.5 * 4 = +2 along the right normal.
                int num3 = numLanes / 2;
                int num4 = 0;
                if (bForward)
                {
                    num4 = UnityEngine.Random.Range(num3, numLanes);
                }
                else
                {
                    num4 = UnityEngine.Random.Range(0, num3);
                }
                float d3 = ((float)num4 + 0.5f) * roadSection.m_fLaneWidth;
                a2 -= rightNormal * num;
                a2 += rightNormal * d3;
            }
            // An on-screen candidate is dropped without retrying, so a rebuild can end with fewer
            // than three points.
            if (!AIUtilities.IsPointOnScreen(a2))
            {
                AttackAIManager.DynamicSpawnPoint dynamicSpawnPoint = this.m_oDynamicSpawnPoints[this.m_nDynamicSpawnPointsSetup];
                dynamicSpawnPoint.Position = a2;
                // The vehicle faces against the direction the point was offset along the section.
                dynamicSpawnPoint.Rotation = Quaternion.LookRotation(-vector);
                dynamicSpawnPoint.IsSideRoad = bIsSideRoad;
                dynamicSpawnPoint.Used = false;
                this.m_nDynamicSpawnPointsSetup++;
            }
        }

        /// <summary>
        /// Scans the points set up in the latest rebuild in circular order from the start index and
        /// returns the first unused one, or null. Example with 3 points and start 2: it checks 2,
        /// 0, then 1. With zero points set up the loop never runs, so the modulo never divides by
        /// zero.
        /// </summary>
        private AttackAIManager.DynamicSpawnPoint GetFirstFreeDynamicSpawnPoint(int nDynamicSpawnPointStartIndex = 0)
        {
            for (int i = 0; i < this.m_nDynamicSpawnPointsSetup; i++)
            {
                int num = (nDynamicSpawnPointStartIndex + i) % this.m_nDynamicSpawnPointsSetup;
                AttackAIManager.DynamicSpawnPoint dynamicSpawnPoint = this.m_oDynamicSpawnPoints[num];
                if (!dynamicSpawnPoint.Used)
                {
                    return dynamicSpawnPoint;
                }
            }
            return null;
        }

        /// <summary>
        /// Same circular scan, but prefers an unused side-road point and falls back to the first
        /// unused non-side point met along the way.
        /// </summary>
        private AttackAIManager.DynamicSpawnPoint GetFirstFreeDynamicSideRoadSpawnPoint(int nDynamicSpawnPointStartIndex = 0)
        {
            AttackAIManager.DynamicSpawnPoint result = null;
            for (int i = 0; i < this.m_nDynamicSpawnPointsSetup; i++)
            {
                int num = (nDynamicSpawnPointStartIndex + i) % this.m_nDynamicSpawnPointsSetup;
                AttackAIManager.DynamicSpawnPoint dynamicSpawnPoint = this.m_oDynamicSpawnPoints[num];
                if (!dynamicSpawnPoint.Used)
                {
                    if (dynamicSpawnPoint.IsSideRoad)
                    {
                        return dynamicSpawnPoint;
                    }
                    if (result == null)
                    {
                        result = dynamicSpawnPoint;
                    }
                }
            }
            return result;
        }

        private bool PlaceCopAttackerOnDynamicSpawnPoint(AttackAIManager.AttackerInstance oAttacker, Transform tTarget)
        {
            // A random start spreads cops across the points. Callers reach here only after
            // PlaceDynamicSpawnPoints returned true, so the integer range is at least 0 to 1.
            int nDynamicSpawnPointStartIndex = UnityEngine.Random.Range(0, this.m_nDynamicSpawnPointsSetup);
            AttackAIManager.DynamicSpawnPoint firstFreeDynamicSpawnPoint = this.GetFirstFreeDynamicSpawnPoint(nDynamicSpawnPointStartIndex);
            if (firstFreeDynamicSpawnPoint != null)
            {
                oAttacker.CachedTransform.position = firstFreeDynamicSpawnPoint.Position;
                oAttacker.CachedTransform.rotation = firstFreeDynamicSpawnPoint.Rotation;
                oAttacker.CachedAttackAI.OnRespawned();
                firstFreeDynamicSpawnPoint.Used = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Picks a random yaw within ±175 degrees of the player's heading and pushes anything
        /// inside ±90 out to ±90, so the point lies level with or behind the player. Example: 30
        /// becomes 90 and -120 stays -120; 0 becomes +90 because Mathf.Sign(0) returns 1. The point
        /// sits 35 units out at the level's fly height, facing back along the offset toward the
        /// player.
        /// </summary>
        private void CalculateAirAttackerSpawnPosition(Transform tPlayer, out Vector3 vSpawnPosition, out Quaternion qSpawnRotation)
        {
            float num = UnityEngine.Random.Range(-AttackAIManager.k_fMaxAirAttackerSpawnAngle, AttackAIManager.k_fMaxAirAttackerSpawnAngle);
            if (Mathf.Abs(num) < AttackAIManager.k_fMinAirAttackerSpawnAngle)
            {
                num = AttackAIManager.k_fMinAirAttackerSpawnAngle * Mathf.Sign(num);
            }
            Vector3 forward = Quaternion.Euler(0f, num, 0f) * tPlayer.forward;
            forward = forward.normalized;
            vSpawnPosition = tPlayer.position + forward * AttackAIManager.k_fAirAttackerSpawnDistance;
            vSpawnPosition.y = LevelManager.GetFlyHeight();
            qSpawnRotation = Quaternion.LookRotation(-forward);
        }

        /// <summary>
        /// The post-increment gives OnSpawned a running number that grows by one with every
        /// activation, starting at 0.
        /// </summary>
        private void ActivateAttacker(AttackAIManager.AttackerInstance oAttacker, Transform tTarget)
        {
            oAttacker.CachedGameObject.SetActive(true);
            oAttacker.CachedAttackAI.OnSpawned(this.m_nAttackerCount++, tTarget);
        }

        /// <summary>
        /// The waiting route adds one to WaitingCount, which the AI receives in IsWaitingToEngage
        /// and IsReadyForRespawning. It also returns the slot to the wave by decrementing
        /// m_nCurrentSpawnCount, so the attacker can be placed again without exceeding the wave
        /// size. The finished route leaves the counters alone, because finished attackers still
        /// count toward ending the wave.
        /// </summary>
        private void DeactivateAttacker(AttackAIManager.AttackerInstance oAttacker, AttackAIManager.EDeactivateDestination eDestination)
        {
            oAttacker.CachedGameObject.SetActive(false);
            switch (eDestination)
            {
                case AttackAIManager.EDeactivateDestination.k_eWaitingList:
                    this.m_oAttackersWaiting.Add(oAttacker);
                    oAttacker.WaitingCount++;
                    this.m_nCurrentSpawnCount--;
                    break;
                case AttackAIManager.EDeactivateDestination.k_eFinishedList:
                    this.m_oAttackersFinished.Add(oAttacker);
                    break;
            }
        }

        // One entry a wave's attacker, so sized by the wave.
        private void CreateValidSpawnPoints()
        {
            // Runs from Awake and again from CreateAttackerPools once the progression wave size is
            // known, so the array always matches the final m_nMaxAttackersPerWave.
            this.m_oValidSpawnPoints = new AttackAIManager.ValidSpawnPoint[this.m_nMaxAttackersPerWave];
            for (int index = 0; index < this.m_nMaxAttackersPerWave; index++)
            {
                this.m_oValidSpawnPoints[index] = new AttackAIManager.ValidSpawnPoint();
            }
        }

        /// <summary>
        /// Clears the singleton only if this instance holds it, so destroying a rejected duplicate
        /// leaves the registered manager in place.
        /// </summary>
        private void OnDestroy()
        {
            if (AttackAIManager.g_instance == this)
            {
                AttackAIManager.g_instance = null;
            }
        }

        /// <summary>
        /// Instantiates one attacker parked away from play, 25 units along X per index, so index 3
        /// starts at (75, 0, 525). The AI reference is the AttackAI component if present, otherwise
        /// ChopperAI. Top speed is overridden to match player 1's vehicle when one exists. Returns
        /// null only if instantiation does not yield a GameObject.
        /// </summary>
        private AttackAIManager.AttackerInstance CreateAttacker(GameObject oAttackerPrefab, int nAttackerIndex)
        {
            AttackAIManager.AttackerInstance attackerInstance = new AttackAIManager.AttackerInstance();
            if (attackerInstance != null)
            {
                Vector3 vector = new Vector3((float)AttackAIManager.k_fAttackerInstantiateOffsetX * (float)nAttackerIndex, 0f, AttackAIManager.k_fAttackerInstantiateOffsetZ);
                attackerInstance.CachedGameObject = UnityEngine.Object.Instantiate(oAttackerPrefab, vector, Quaternion.identity) as GameObject;
                if (attackerInstance.CachedGameObject != null)
                {
                    AttackAI component = attackerInstance.CachedGameObject.GetComponent<AttackAI>();
                    if (component != null)
                    {
                        attackerInstance.CachedAttackAI = component;
                    }
                    else
                    {
                        ChopperAI component2 = attackerInstance.CachedGameObject.GetComponent<ChopperAI>();
                        if (component2 != null)
                        {
                            attackerInstance.CachedAttackAI = component2;
                        }
                    }
                    attackerInstance.CachedNavigateAI = attackerInstance.CachedGameObject.GetComponent<NavigateAI>();
                    attackerInstance.CachedCarPhysics = attackerInstance.CachedGameObject.GetComponent<CarPhysics>();
                    CarPhysics player1CarPhysics = LevelManager.GetPlayer1CarPhysics();
                    if (player1CarPhysics != null)
                    {
                        attackerInstance.CachedCarPhysics.OverrideTopSpeedMPH(player1CarPhysics.TopSpeedMPH);
                    }
                    attackerInstance.CachedTransform = attackerInstance.CachedGameObject.transform;
                    attackerInstance.CachedCollider = attackerInstance.CachedGameObject.collider;
                    attackerInstance.CachedTransform.parent = this.m_oAttackersRoot.transform;
                    return attackerInstance;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds every attacker instance, once, at Start. With progression data, the largest wave
        /// size in the timeline becomes m_nMaxAttackersPerWave, and every distinct prefab for the
        /// player's rank and vehicle gets a pool of that size, with pool 0 active. A largest size
        /// of zero builds no cop pools. Without progression data, one pool of the inspector size
        /// comes from m_sCopAttackerPrefabName. Each special entry gets one instance, and the last
        /// SWAT and last chopper entries set the indices used elsewhere.
        /// </summary>
        private void CreateAttackerPools()
        {
            if (this.m_bSyncWithProgressionData && ProgressionData.IsValid)
            {
                int progressionDataMaxAttackerWaveSize = this.GetProgressionDataMaxAttackerWaveSize();
                if (progressionDataMaxAttackerWaveSize > 0)
                {
                    this.m_nMaxAttackersPerWave = progressionDataMaxAttackerWaveSize;
                    this.CreateValidSpawnPoints();
                    this.m_sCopAttackerPrefabs = this.GetProgressionDataAttackerPrefabs();
                    if (this.m_sCopAttackerPrefabs != null)
                    {
                        int num = this.m_sCopAttackerPrefabs.Length;
                        if (num > 0)
                        {
                            this.m_oCopAttackerPools = new AttackAIManager.AttackerInstance[num][];
                            if (this.m_oCopAttackerPools != null)
                            {
                                for (int i = 0; i < num; i++)
                                {
                                    // A prefab that fails to load leaves its pool slot null.
                                    GameObject gameObject = (GameObject)Resources.Load(this.m_sCopAttackerPrefabs[i], typeof(GameObject));
                                    if (gameObject != null)
                                    {
                                        this.m_oCopAttackerPools[i] = new AttackAIManager.AttackerInstance[this.m_nMaxAttackersPerWave];
                                        if (this.m_oCopAttackerPools[i] != null)
                                        {
                                            for (int j = 0; j < this.m_nMaxAttackersPerWave; j++)
                                            {
                                                AttackAIManager.AttackerInstance attackerInstance = this.CreateAttacker(gameObject, j);
                                                if (attackerInstance != null)
                                                {
                                                    this.m_oCopAttackerPools[i][j] = attackerInstance;
                                                }
                                            }
                                        }
                                    }
                                }
                                // Pool 0 matches the default m_nCopAttackerPoolIndex of 0, so the
                                // index and the active pool agree until CheckForAttackerPoolChange
                                // moves both.
                                this.m_oCopAttackers = this.m_oCopAttackerPools[0];
                            }
                        }
                    }
                }
            }
            else if (this.m_nMaxAttackersPerWave > 0 && !string.IsNullOrEmpty(this.m_sCopAttackerPrefabName))
            {
                GameObject gameObject2 = (GameObject)Resources.Load(this.m_sCopAttackerPrefabName, typeof(GameObject));
                if (gameObject2 != null)
                {
                    this.m_oCopAttackerPools = new AttackAIManager.AttackerInstance[1][];
                    if (this.m_oCopAttackerPools != null)
                    {
                        this.m_oCopAttackerPools[0] = new AttackAIManager.AttackerInstance[this.m_nMaxAttackersPerWave];
                        if (this.m_oCopAttackerPools[0] != null)
                        {
                            for (int k = 0; k < this.m_nMaxAttackersPerWave; k++)
                            {
                                AttackAIManager.AttackerInstance attackerInstance2 = this.CreateAttacker(gameObject2, k);
                                if (attackerInstance2 != null)
                                {
                                    this.m_oCopAttackerPools[0][k] = attackerInstance2;
                                }
                            }
                            this.m_oCopAttackers = this.m_oCopAttackerPools[0];
                        }
                    }
                }
            }
            if (this.m_specialAttackers != null)
            {
                int num2 = this.m_specialAttackers.Length;
                if (num2 > 0)
                {
                    this.m_oSpecialAttackers = new AttackAIManager.AttackerInstance[num2];
                    if (this.m_oSpecialAttackers != null)
                    {
                        for (int l = 0; l < num2; l++)
                        {
                            string sPrefabName = this.m_specialAttackers[l].m_sPrefabName;
                            if (!string.IsNullOrEmpty(sPrefabName))
                            {
                                GameObject gameObject3 = (GameObject)Resources.Load(sPrefabName, typeof(GameObject));
                                if (gameObject3 != null)
                                {
                                    // Every special uses index 0, so all of them start at the same
                                    // parked position.
                                    AttackAIManager.AttackerInstance attackerInstance3 = this.CreateAttacker(gameObject3, 0);
                                    if (attackerInstance3 != null)
                                    {
                                        this.m_oSpecialAttackers[l] = attackerInstance3;
                                        if (this.m_specialAttackers[l].m_eAttackerType == AttackAIManager.EAttackerType.k_eSWATAttacker)
                                        {
                                            this.m_nSWATAttackerIndex = l;
                                        }
                                        else if (this.m_specialAttackers[l].m_eAttackerType == AttackAIManager.EAttackerType.k_eChopperAttacker)
                                        {
                                            this.m_nChopperAttackerIndex = l;
                                        }
                                    }
                                }
                            }
                        }
                        // -1 marks a counter that has never run.
                        // GetUpdatedSpecialAttackerTileCounter jumps it straight to 1, so the
                        // first eligible tile raises a request.
                        this.m_fSpecialAttackerTileCounters = new float[num2];
                        this.m_bSpecialAttackerSpawnRequests = new bool[num2];
                        for (int m = 0; m < num2; m++)
                        {
                            this.m_fSpecialAttackerTileCounters[m] = -1f;
                            this.m_bSpecialAttackerSpawnRequests[m] = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Largest m_waveSize anywhere in the timeline, or 0 for a missing or empty timeline. Pools
        /// are sized by it, so any entry's wave fits in a pool.
        /// </summary>
        private int GetProgressionDataMaxAttackerWaveSize()
        {
            int result = 0;
            ProgressionData.AttackerEntry[] attackerTimeline = ProgressionData.Get.AttackerTimeline;
            if (attackerTimeline != null)
            {
                int num = attackerTimeline.Length;
                if (num > 0)
                {
                    for (int i = 0; i < num; i++)
                    {
                        if (attackerTimeline[i].m_waveSize > result)
                        {
                            result = attackerTimeline[i].m_waveSize;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Distinct prefab names from the timeline for the current rank and vehicle, in timeline
        /// order, skipping entries that resolve to null. A name's position in this array is its
        /// pool index, which CheckForAttackerPoolChange uses when switching.
        /// </summary>
        private string[] GetProgressionDataAttackerPrefabs()
        {
            List<string> list = new List<string>();
            if (list != null)
            {
                ProgressionData.AttackerPrefabEntry[] attackerPrefabTimeline = ProgressionData.Get.AttackerPrefabTimeline;
                if (attackerPrefabTimeline != null)
                {
                    int num = attackerPrefabTimeline.Length;
                    if (num > 0)
                    {
                        int playerRank = ZalnoviaSingleton<GameManager>.Get.PlayerRank;
                        string currentVehicleGamePrefabName = ZalnoviaSingleton<GameManager>.Get.GetCurrentVehicleGamePrefabName();
                        for (int i = 0; i < num; i++)
                        {
                            string prefabName = attackerPrefabTimeline[i].GetPrefabName(playerRank, currentVehicleGamePrefabName);
                            if (prefabName != null && !list.Contains(prefabName))
                            {
                                list.Add(prefabName);
                            }
                        }
                    }
                }
                return list.ToArray();
            }
            return null;
        }

        /// <summary>
        /// The first pass looks at spawn points whose pick cooldown has expired, that are off
        /// screen, and, in the ram tutorial, behind the player. It keeps the nearest by XZ
        /// distance, up to as many as there are waiting attackers. num tracks the largest kept
        /// distance so a nearer candidate can replace the farthest kept one. The second pass places
        /// one attacker: the head of the waiting list goes to the point in slot 0, that point gets
        /// a 4.5 second cooldown, and the attacker moves to the spawned list.
        /// </summary>
        private void SpawnAttackersOnSpawnPoints(int nNumAttackersPerWave)
        {
            float num = 0f;
            int count = this.m_oSpawnPoints.Count;
            int count2 = this.m_oAttackersWaiting.Count;
            int num2 = 0;
            Transform transform = LevelManager.GetPlayer1().transform;
            bool bChoosePositionsBehindThePlayer = this.IsRamTutorial;
            int i;
            for (i = 0; i < count; i++)
            {
                AttackAISpawnPoint attackAISpawnPoint = this.m_oSpawnPoints[i];
                if (Time.time > attackAISpawnPoint.NextPickTime)
                {
                    Vector3 position = attackAISpawnPoint.transform.position;
                    float xZDistanceSqrBetweenPoints = AIUtilities.GetXZDistanceSqrBetweenPoints(position, transform.position);
                    if (num2 < count2)
                    {
                        if (this.IsValidSpawnPointPosition(position, transform, bChoosePositionsBehindThePlayer))
                        {
                            if (xZDistanceSqrBetweenPoints > num)
                            {
                                num = xZDistanceSqrBetweenPoints;
                            }
                            this.m_oValidSpawnPoints[num2].Index = i;
                            this.m_oValidSpawnPoints[num2].PlayerDistanceSqr = xZDistanceSqrBetweenPoints;
                            num2++;
                        }
                    }
                    else if (xZDistanceSqrBetweenPoints < num && this.IsValidSpawnPointPosition(position, transform, bChoosePositionsBehindThePlayer))
                    {
                        // Finds the farthest kept slot (num3) and the second-largest distance
                        // (num5) in one pass. After the swap the largest kept distance is the
                        // larger of the candidate and num5. Example: kept 10, 40 and 25 with a
                        // candidate at 15 replace the slot holding 40, and num becomes 25.
                        int num3 = -1;
                        float num4 = 0f;
                        float num5 = 0f;
                        for (int j = 0; j < count2; j++)
                        {
                            float playerDistanceSqr = this.m_oValidSpawnPoints[j].PlayerDistanceSqr;
                            if (playerDistanceSqr > num4)
                            {
                                if (num4 > num5)
                                {
                                    num5 = num4;
                                }
                                num4 = playerDistanceSqr;
                                num3 = j;
                            }
                            else if (playerDistanceSqr > num5)
                            {
                                num5 = playerDistanceSqr;
                            }
                        }
                        if (count2 > 1)
                        {
                            if (xZDistanceSqrBetweenPoints > num5)
                            {
                                num = xZDistanceSqrBetweenPoints;
                            }
                            else
                            {
                                num = num5;
                            }
                        }
                        else
                        {
                            // With a single slot, the candidate is the only entry left, so its
                            // distance is the new largest.
                            num = xZDistanceSqrBetweenPoints;
                        }
                        this.m_oValidSpawnPoints[num3].Index = i;
                        this.m_oValidSpawnPoints[num3].PlayerDistanceSqr = xZDistanceSqrBetweenPoints;
                    }
                }
            }
            int num6 = num2;
            if (num6 > 0)
            {
                for (i = 0; i < num6; i++)
                {
                    AttackAISpawnPoint attackAISpawnPoint2 = this.m_oSpawnPoints[this.m_oValidSpawnPoints[i].Index];
                    AttackAIManager.AttackerInstance attackerInstance = this.m_oAttackersWaiting[i];
                    attackAISpawnPoint2.NextPickTime = Time.time + AttackAIManager.k_fSpawnPointPickTime;
                    this.SpawnAttackerOnSpawnPoint(attackerInstance, attackAISpawnPoint2, transform);
                    this.m_oAttackersSpawned.Add(attackerInstance);
                    this.m_nCurrentSpawnCount++;
                    // Exits after the first placement, so each call places at most one attacker,
                    // from slot 0 and the head of the waiting list.
                    if (i == 0)
                    {
                        break;
                    }
                }
                // Removes the attacker just placed, which was at index 0 of the waiting list.
                this.m_oAttackersWaiting.RemoveAt(0);
            }
        }

        /// <summary>
        /// In the ram tutorial, a point ahead of the player (a positive dot product with the
        /// heading on the XZ plane) is rejected. In every case the point must also be off screen.
        /// </summary>
        private bool IsValidSpawnPointPosition(Vector3 vSpawnPointPosition, Transform tPlayerTransform, bool bChoosePositionsBehindThePlayer)
        {
            if (bChoosePositionsBehindThePlayer)
            {
                Vector3 rhs = vSpawnPointPosition - tPlayerTransform.position;
                rhs.y = 0f;
                float num = Vector3.Dot(tPlayerTransform.forward, rhs.normalized);
                if (num > 0f)
                {
                    return false;
                }
            }
            return !AIUtilities.IsPointOnScreen(vSpawnPointPosition);
        }

        private void SpawnAttackerOnSpawnPoint(AttackAIManager.AttackerInstance oAttacker, AttackAISpawnPoint oSpawnPoint, Transform tTarget)
        {
            Transform transform = oSpawnPoint.transform;
            // Height comes from LevelManager's drive height, not the spawn point's own y; the
            // rotation is the spawn point's.
            oAttacker.CachedTransform.position = new Vector3(transform.position.x, LevelManager.GetDriveHeight(true), transform.position.z);
            oAttacker.CachedTransform.rotation = transform.rotation;
            this.ActivateAttacker(oAttacker, tTarget);
        }

        private void SpawnAttackerOnDynamicSpawnPoint(AttackAIManager.AttackerInstance oAttacker, AttackAIManager.DynamicSpawnPoint oSpawnPoint, Transform tTarget)
        {
            oAttacker.CachedTransform.position = new Vector3(oSpawnPoint.Position.x, LevelManager.GetDriveHeight(true), oSpawnPoint.Position.z);
            oAttacker.CachedTransform.rotation = oSpawnPoint.Rotation;
            this.ActivateAttacker(oAttacker, tTarget);
        }

        /// <summary>
        /// Returns how many cops the current wave should have. While playing, that is the current
        /// timeline entry's wave size capped at the pool size (an entry of 6 with a cap of 4 gives
        /// 4), 0 with no entry, or the inspector cap when not synced. Update and OnTileUnapproached
        /// treat 0 as skipping wave handling.
        /// </summary>
        public int CalculateNumAttackersPerWave()
        {
            if (!base.enabled)
            {
                return 0;
            }
            if (LevelManager.IsValid && LevelManager.State == LevelManager.ELevelState.k_ePlaying)
            {
                if (this.m_bSyncWithProgressionData && ProgressionData.IsValid)
                {
                    ProgressionData.AttackerEntry attackerTimelineEntry = ProgressionData.Get.AttackerTimelineEntry;
                    if (attackerTimelineEntry != null)
                    {
                        int num = attackerTimelineEntry.m_waveSize;
                        if (num > this.m_nMaxAttackersPerWave)
                        {
                            num = this.m_nMaxAttackersPerWave;
                        }
                        return num;
                    }
                    return 0;
                }
                return this.m_nMaxAttackersPerWave;
            }
            // Outside the playing state, the ram tutorial still asks for a single attacker once
            // the player's car is moving.
            if (this.IsRamTutorial && !LevelManager.GetPlayer1CarPhysics().IsStationary)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Decides whether a finished attacker returns to waiting for the next wave. Only when more
        /// attackers are in use than the new wave needs are those at pool index equal to the wave
        /// size or above dropped. Example: 4 in use with a wave of 2 returns pool entries 0 and 1
        /// and drops 2 and 3. An attacker not found in the current pool is kept.
        /// </summary>
        private bool IsAttackerRequiredForThisWave(AttackAIManager.AttackerInstance oAttacker, int nNumAttackersInUse, int nNumAttackersPerWave)
        {
            if (nNumAttackersInUse > nNumAttackersPerWave)
            {
                int num = this.m_oCopAttackers.Length;
                for (int i = 0; i < num; i++)
                {
                    if (this.m_oCopAttackers[i] == oAttacker)
                    {
                        if (i > nNumAttackersPerWave - 1)
                        {
                            return false;
                        }
                        break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Resets counters to 0 rather than -1, so after a timeline change each special builds up
        /// by its frequency instead of getting an immediate request.
        /// </summary>
        private void OnProgressionTimeChanged(object sender, ProgressionData.ProgressionDataEventArgs args)
        {
            if (this.m_oSpecialAttackers != null)
            {
                int num = this.m_oSpecialAttackers.Length;
                for (int i = 0; i < num; i++)
                {
                    this.m_fSpecialAttackerTileCounters[i] = 0f;
                    this.m_bSpecialAttackerSpawnRequests[i] = false;
                }
            }
        }

        /// <summary>
        /// Must be called for spawn points to be collected, since the tile events it subscribes to
        /// are the only source of m_oSpawnPoints. It does nothing while the manager is disabled.
        /// </summary>
        public void SetTileRandomiser(TileRandomiser randomiser)
        {
            if (!base.enabled)
            {
                return;
            }
            randomiser.TileApproached += this.OnTileApproached;
            randomiser.TileUnapproached += this.OnTileUnapproached;
            randomiser.TileEntered += this.OnTileEntered;
        }

        /// <summary>
        /// Appends the tile's spawn points as one contiguous block. OnTileUnapproached relies on
        /// that when it removes them as a range.
        /// </summary>
        private void OnTileApproached(object sender, TileRandomiser.TileEventArgs args)
        {
            TrackTile tile = args.Tile;
            int numAttackAISpawnPoints = tile.NumAttackAISpawnPoints;
            if (numAttackAISpawnPoints > 0)
            {
                for (int i = 0; i < numAttackAISpawnPoints; i++)
                {
                    this.m_oSpawnPoints.Add(tile.AttackAISpawnPoints[i]);
                }
            }
        }

        /// <summary>
        /// Removes the tile's spawn-point block, located by the index of its first point; if that
        /// point is not found, nothing is removed. It then culls attackers positioned inside the
        /// tile. Cops go back to waiting if spawning is on and they are ready, alive and free of
        /// spike damage; otherwise they go to finished, marked not ready. Land specials inside are
        /// switched off, and a spawn request is raised for those still fit. The cull is skipped
        /// when the wave size is 0.
        /// </summary>
        private void OnTileUnapproached(object sender, TileRandomiser.TileEventArgs args)
        {
            TrackTile tile = args.Tile;
            int numAttackAISpawnPoints = tile.NumAttackAISpawnPoints;
            if (numAttackAISpawnPoints > 0)
            {
                int num = this.m_oSpawnPoints.IndexOf(tile.AttackAISpawnPoints[0]);
                if (num != -1)
                {
                    this.m_oSpawnPoints.RemoveRange(num, numAttackAISpawnPoints);
                }
            }
            int num2 = this.CalculateNumAttackersPerWave();
            if (num2 > 0)
            {
                // The test uses the collider's axis-aligned bounds, so positions inside the box
                // but outside the collider's shape also count as on the tile.
                Bounds bounds = tile.TileCollider.bounds;
                int count = this.m_oAttackersSpawned.Count;
                // Runs backwards so RemoveAt does not shift entries not yet visited.
                for (int i = count - 1; i >= 0; i--)
                {
                    AttackAIManager.AttackerInstance attackerInstance = this.m_oAttackersSpawned[i];
                    if (attackerInstance.CachedGameObject.activeSelf && bounds.Contains(attackerInstance.CachedTransform.position))
                    {
                        AttackAIManager.EDeactivateDestination eDestination = AttackAIManager.EDeactivateDestination.k_eFinishedList;
                        if (this.m_bSpawnAttackers)
                        {
                            if (attackerInstance.IsReady && attackerInstance.CachedCarPhysics.IsAlive && !attackerInstance.CachedCarPhysics.TakenSpikeStripDamage)
                            {
                                eDestination = AttackAIManager.EDeactivateDestination.k_eWaitingList;
                            }
                            else
                            {
                                attackerInstance.IsReady = false;
                            }
                        }
                        else
                        {
                            attackerInstance.IsReady = false;
                        }
                        this.DeactivateAttacker(attackerInstance, eDestination);
                        this.m_oAttackersSpawned.RemoveAt(i);
                    }
                }
                if (this.m_oSpecialAttackers != null)
                {
                    int num3 = this.m_oSpecialAttackers.Length;
                    for (int j = 0; j < num3; j++)
                    {
                        AttackAIManager.AttackerInstance attackerInstance2 = this.m_oSpecialAttackers[j];
                        if (attackerInstance2.CachedGameObject.activeSelf && attackerInstance2.CachedCarPhysics.IsLandVehicle && bounds.Contains(attackerInstance2.CachedTransform.position))
                        {
                            // The request lets CheckForSpecialAttackersToRespawn bring the special
                            // back on a dynamic point near the player.
                            if (this.m_bSpawnAttackers && attackerInstance2.CachedCarPhysics.IsAlive && !attackerInstance2.CachedCarPhysics.TakenSpikeStripDamage)
                            {
                                this.m_bSpecialAttackerSpawnRequests[j] = true;
                            }
                            attackerInstance2.CachedGameObject.SetActive(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Special spawn requests are reconsidered only when a tile is entered while the level is
        /// playing.
        /// </summary>
        private void OnTileEntered(object sender, TileRandomiser.TileEventArgs args)
        {
            if (LevelManager.State == LevelManager.ELevelState.k_ePlaying)
            {
                this.UpdateSpecialAttackerSpawnStates(args.Tile);
            }
        }

        /// <summary>
        /// For each special, while spawning is on and the ram tutorial is not running, it first
        /// switches off one whose AI says it can go. Then, for any inactive one, it decides whether
        /// to raise a spawn request. With progression data the tile counter must reach 1; without
        /// it every tile entry qualifies. Air specials are held back while the camera has an offset
        /// marker or the tile is a water transition. In the other case, requests and counters are
        /// cleared.
        /// </summary>
        private void UpdateSpecialAttackerSpawnStates(TrackTile tile)
        {
            if (this.m_oSpecialAttackers != null)
            {
                int num = this.m_oSpecialAttackers.Length;
                for (int i = 0; i < num; i++)
                {
                    if (this.m_bSpawnAttackers && !IsRamTutorial)
                    {
                        AttackAIManager.AttackerInstance attackerInstance = this.m_oSpecialAttackers[i];
                        if (attackerInstance.CachedGameObject.activeSelf && attackerInstance.CachedAttackAI.IsReadyToBeDeactivated())
                        {
                            attackerInstance.CachedGameObject.SetActive(false);
                        }
                        if (!attackerInstance.CachedGameObject.activeSelf)
                        {
                            bool flag = false;
                            if (this.m_bSyncWithProgressionData && ProgressionData.IsValid)
                            {
                                // The counter advances only for inactive specials, so tiles passed
                                // while a special is out do not count toward its next appearance.
                                if (this.GetUpdatedSpecialAttackerTileCounter(i) >= 1f)
                                {
                                    flag = true;
                                }
                            }
                            else
                            {
                                flag = true;
                            }
                            if (flag)
                            {
                                bool flag2 = true;
                                if (attackerInstance.CachedCarPhysics.IsAirVehicle)
                                {
                                    if (LevelManager.IsValid)
                                    {
                                        CameraScript cameraScript = LevelManager.GetCameraScript();
                                        if (cameraScript != null && cameraScript.OffsetMarker != null)
                                        {
                                            flag2 = false;
                                        }
                                    }
                                    if (tile != null && tile.IsTransition && tile.Type == TrackTile.ETileType.k_eWater)
                                    {
                                        // A blocked air special keeps its counter at 1 or above,
                                        // so the next qualifying tile tries again.
                                        flag2 = false;
                                    }
                                }
                                if (flag2)
                                {
                                    this.SetSpecialAttackerSpawnRequest(i, true);
                                }
                            }
                        }
                    }
                    else
                    {
                        this.SetSpecialAttackerSpawnRequest(i, false);
                    }
                }
            }
        }

        /// <summary>
        /// Advances and returns a special's tile counter when its timeline entry exists and the
        /// player qualifies by car tier or rank; for the chopper, tier 0 cars also qualify. The
        /// first qualifying call sets the counter to 1, which raises a request at once; later calls
        /// add m_frequency. Example: with frequency 0.5 after a reset to 0, the counter goes 0.5
        /// then 1.0, so every second tile raises a request. Any other index is returned unchanged.
        /// </summary>
        private float GetUpdatedSpecialAttackerTileCounter(int nSpecialAttackerIndex)
        {
            if (nSpecialAttackerIndex == this.m_nSWATAttackerIndex)
            {
                ProgressionData.SWATAttackerEntry sWATAttackerTimelineEntry = ProgressionData.Get.SWATAttackerTimelineEntry;
                if (sWATAttackerTimelineEntry != null && (ZalnoviaSingleton<GameManager>.Get.GetCurrentVehicleDef().m_nTier >= sWATAttackerTimelineEntry.m_requiredCarTier || ZalnoviaSingleton<GameManager>.Get.PlayerRank >= sWATAttackerTimelineEntry.m_requiredPlayerLevel))
                {
                    if (this.m_fSpecialAttackerTileCounters[nSpecialAttackerIndex] < 0f)
                    {
                        this.m_fSpecialAttackerTileCounters[nSpecialAttackerIndex] = 1f;
                    }
                    else
                    {
                        this.m_fSpecialAttackerTileCounters[nSpecialAttackerIndex] += sWATAttackerTimelineEntry.m_frequency;
                    }
                }
            }
            else if (nSpecialAttackerIndex == this.m_nChopperAttackerIndex)
            {
                ProgressionData.ChopperAttackerEntry chopperAttackerTimelineEntry = ProgressionData.Get.ChopperAttackerTimelineEntry;
                if (chopperAttackerTimelineEntry != null && (ZalnoviaSingleton<GameManager>.Get.GetCurrentVehicleDef().m_nTier >= chopperAttackerTimelineEntry.m_requiredCarTier || ZalnoviaSingleton<GameManager>.Get.GetCurrentVehicleDef().m_nTier == 0 || ZalnoviaSingleton<GameManager>.Get.PlayerRank >= chopperAttackerTimelineEntry.m_requiredPlayerLevel))
                {
                    if (this.m_fSpecialAttackerTileCounters[nSpecialAttackerIndex] < 0f)
                    {
                        this.m_fSpecialAttackerTileCounters[nSpecialAttackerIndex] = 1f;
                    }
                    else
                    {
                        this.m_fSpecialAttackerTileCounters[nSpecialAttackerIndex] += chopperAttackerTimelineEntry.m_frequency;
                    }
                }
            }
            return this.m_fSpecialAttackerTileCounters[nSpecialAttackerIndex];
        }

        /// <summary>
        /// The counter restarts from 0 on both paths, so the next request needs 1 / m_frequency
        /// more qualifying tiles; a frequency of 0.25 takes four.
        /// </summary>
        private void SetSpecialAttackerSpawnRequest(int nSpecialAttackerIndex, bool bSpawnSpecialAttacker)
        {
            this.m_fSpecialAttackerTileCounters[nSpecialAttackerIndex] = 0f;
            this.m_bSpecialAttackerSpawnRequests[nSpecialAttackerIndex] = bSpawnSpecialAttacker;
        }

        /// <summary>
        /// Runs when the player switches between land and non-land vehicles. Back on land, it
        /// switches off the SWAT special and every cop in the current pool, resets their reuse
        /// state, may switch pool, and empties the three lists. Leaving land, it marks spawned cops
        /// not ready and moves waiting ones to finished. Both paths clear the wave counters and
        /// both timers, so no pause is pending afterwards.
        /// </summary>
        private void ResetForLandChange(bool isLandVehicle)
        {
            this.m_bSpawnAttackers = isLandVehicle;
            if (this.m_bSpawnAttackers)
            {
                if (this.m_nSWATAttackerIndex != -1)
                {
                    AttackAIManager.AttackerInstance attackerInstance = this.m_oSpecialAttackers[this.m_nSWATAttackerIndex];
                    if (attackerInstance.CachedGameObject.activeSelf)
                    {
                        attackerInstance.CachedGameObject.SetActive(false);
                    }
                }
                if (this.m_oCopAttackers != null)
                {
                    int num = this.m_oCopAttackers.Length;
                    for (int i = 0; i < num; i++)
                    {
                        AttackAIManager.AttackerInstance attackerInstance2 = this.m_oCopAttackers[i];
                        if (attackerInstance2.CachedGameObject.activeSelf)
                        {
                            attackerInstance2.CachedGameObject.SetActive(false);
                        }
                        attackerInstance2.WaitingCount = 0;
                        attackerInstance2.IsReady = true;
                    }
                }
                // Any pool switch happens after the old pool's cops were switched off above, and
                // the lists are emptied next, so the new pool starts from an empty wave.
                this.CheckForAttackerPoolChange();
                this.m_oAttackersSpawned.Clear();
                this.m_oAttackersWaiting.Clear();
                this.m_oAttackersFinished.Clear();
            }
            else
            {
                // Spawned cops stay active but are marked not ready, and waiting ones move to
                // finished, so none are put back on the waiting list.
                int count = this.m_oAttackersSpawned.Count;
                for (int j = 0; j < count; j++)
                {
                    this.m_oAttackersSpawned[j].IsReady = false;
                }
                int count2 = this.m_oAttackersWaiting.Count;
                for (int k = 0; k < count2; k++)
                {
                    AttackAIManager.AttackerInstance attackerInstance3 = this.m_oAttackersWaiting[k];
                    this.m_oAttackersFinished.Add(attackerInstance3);
                    attackerInstance3.IsReady = false;
                }
                this.m_oAttackersWaiting.Clear();
            }
            this.m_nCurrentSpawnCount = 0;
            this.m_nCurrentWaveSize = 0;
            this.m_fRespawnTime = 0f;
            this.m_fSpawnTime = 0f;
        }

        /// <summary>
        /// Used after a death when the player returns in a cop car without a land change. It drains
        /// waiting cops to finished, marks spawned ones not ready, clears the death flag and starts
        /// a fresh pause before the next wave.
        /// </summary>
        private void ResetForCopCar()
        {
            int count = this.m_oAttackersSpawned.Count;
            for (int i = 0; i < count; i++)
            {
                this.m_oAttackersSpawned[i].IsReady = false;
            }
            int count2 = this.m_oAttackersWaiting.Count;
            for (int j = 0; j < count2; j++)
            {
                AttackAIManager.AttackerInstance attackerInstance = this.m_oAttackersWaiting[j];
                this.m_oAttackersFinished.Add(attackerInstance);
                attackerInstance.IsReady = false;
            }
            this.m_oAttackersWaiting.Clear();
            this.m_bHasPlayerDied = false;
            this.m_fRespawnTime = 0f;
            this.SetSpawnDelay();
        }

        /// <summary>
        /// Passes the new player object to every attacker AI. If CarPhysics shows a change between
        /// land and non-land, it resets through ResetForLandChange. Otherwise, a player who had
        /// died and returns in a cop car gets ResetForCopCar. Objects without CarPhysics are
        /// ignored entirely.
        /// </summary>
        public void OnPlayerVehicleSwap(GameObject oNewPlayer)
        {
            if (!base.enabled)
            {
                return;
            }
            CarPhysics component = oNewPlayer.GetComponent<CarPhysics>();
            if (component != null)
            {
                if (this.m_oCopAttackers != null)
                {
                    int num = this.m_oCopAttackers.Length;
                    for (int i = 0; i < num; i++)
                    {
                        this.m_oCopAttackers[i].CachedAttackAI.OnPlayerVehicleSwap(oNewPlayer);
                    }
                }
                if (this.m_oSpecialAttackers != null)
                {
                    int num2 = this.m_oSpecialAttackers.Length;
                    for (int j = 0; j < num2; j++)
                    {
                        this.m_oSpecialAttackers[j].CachedAttackAI.OnPlayerVehicleSwap(oNewPlayer);
                    }
                }
                if (this.m_bSpawnAttackers != component.IsLandVehicle)
                {
                    this.ResetForLandChange(component.IsLandVehicle);
                }
                else
                {
                    VehicleSwapManager.EVehicleType vehicleType = VehicleSwapManager.Get.VehicleType;
                    if (this.m_bHasPlayerDied && vehicleType == VehicleSwapManager.EVehicleType.k_eCopCar)
                    {
                        this.ResetForCopCar();
                    }
                }
            }
        }

        /// <summary>
        /// Caps every cop in the current pool, and every special, at player 1's top speed.
        /// Instances in other pools keep the speed set when they were created.
        /// </summary>
        public void EqualiseAttackerTopSpeeds()
        {
            if (!base.enabled)
            {
                return;
            }
            CarPhysics player1CarPhysics = LevelManager.GetPlayer1CarPhysics();
            if (this.m_oCopAttackers != null)
            {
                int num = this.m_oCopAttackers.Length;
                for (int i = 0; i < num; i++)
                {
                    this.m_oCopAttackers[i].CachedCarPhysics.OverrideTopSpeedMPH(player1CarPhysics.TopSpeedMPH);
                }
            }
            if (this.m_oSpecialAttackers != null)
            {
                int num2 = this.m_oSpecialAttackers.Length;
                for (int j = 0; j < num2; j++)
                {
                    this.m_oSpecialAttackers[j].CachedCarPhysics.OverrideTopSpeedMPH(player1CarPhysics.TopSpeedMPH);
                }
            }
        }

        /// <summary>
        /// Counts active, living cops in the spawned list plus the SWAT special. The chopper and
        /// waiting cops are not counted.
        /// </summary>
        public int NumAttackersAlive()
        {
            int num = 0;
            if (this.m_oAttackersSpawned != null)
            {
                int count = this.m_oAttackersSpawned.Count;
                for (int i = 0; i < count; i++)
                {
                    AttackAIManager.AttackerInstance attackerInstance = this.m_oAttackersSpawned[i];
                    if (attackerInstance.CachedGameObject.activeSelf && attackerInstance.CachedCarPhysics.IsAlive)
                    {
                        num++;
                    }
                }
            }
            if (this.m_nSWATAttackerIndex != -1)
            {
                AttackAIManager.AttackerInstance attackerInstance2 = this.m_oSpecialAttackers[this.m_nSWATAttackerIndex];
                if (attackerInstance2.CachedGameObject.activeSelf && attackerInstance2.CachedCarPhysics.IsAlive)
                {
                    num++;
                }
            }
            return num;
        }

        /// <summary>
        /// Compares against the one SWAT instance only; a cop built from a SWAT-like prefab is not
        /// matched.
        /// </summary>
        public bool IsSWATAttacker(GameObject oGameObject)
        {
            if (this.m_nSWATAttackerIndex != -1)
            {
                AttackAIManager.AttackerInstance attackerInstance = this.m_oSpecialAttackers[this.m_nSWATAttackerIndex];
                if (attackerInstance.CachedGameObject == oGameObject)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only when the wanted level was at maximum at Awake and the object belongs to the
        /// current cop pool.
        /// </summary>
        public bool IsAgencyAttacker(GameObject oGameObject)
        {
            if (this.m_bIsMaxWantedLevel && this.m_oCopAttackers != null)
            {
                int num = this.m_oCopAttackers.Length;
                for (int i = 0; i < num; i++)
                {
                    if (this.m_oCopAttackers[i].CachedGameObject == oGameObject)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Setting this alone does not touch the lists. OnPlayerVehicleSwap changes the underlying
        /// flag through ResetForLandChange, which also resets them.
        /// </summary>
        public bool SpawnAttackers
        {
            get
            {
                return this.m_bSpawnAttackers;
            }
            set
            {
                this.m_bSpawnAttackers = value;
            }
        }

        public AttackAIManager.AttackerInstance[] CopAttackers
        {
            get
            {
                return this.m_oCopAttackers;
            }
        }

        public AttackAIManager.AttackerInstance[] SpecialAttackers
        {
            get
            {
                return this.m_oSpecialAttackers;
            }
        }

        /// <summary>
        /// Null when no SWAT entry was created, so callers must check before use.
        /// </summary>
        public AttackAIManager.AttackerInstance SWATAttacker
        {
            get
            {
                return (this.m_nSWATAttackerIndex == -1) ? null : this.m_oSpecialAttackers[this.m_nSWATAttackerIndex];
            }
        }

        public AttackAIManager.AttackerInstance ChopperAttacker
        {
            get
            {
                return (this.m_nChopperAttackerIndex == -1) ? null : this.m_oSpecialAttackers[this.m_nChopperAttackerIndex];
            }
        }

        /// <summary>
        /// True while in the tutorial, playing, and run 1 not yet completed.
        /// </summary>
        public bool IsFirstTutorialRun
        {
            get
            {
                return LevelManager.IsInTutorial && LevelManager.State == LevelManager.ELevelState.k_ePlaying && !Tutorial.CompletedRun1;
            }
        }

        /// <summary>
        /// Set from outside. It moves spawn-point choice to behind the player, allows one attacker
        /// outside the playing state once the car moves, and stops special spawn requests.
        /// </summary>
        public bool IsRamTutorial { get; set; }
     
		 /// <summary>
		 /// Null before Awake and after the registered instance is destroyed; IsValid checks for
		 /// that.
		 /// </summary>
		 public static AttackAIManager Get
        {
            get { return AttackAIManager.g_instance; }
        }

        public static bool IsValid
        {
            get { return AttackAIManager.g_instance != null; }
        }

        private static AttackAIManager g_instance = null;

        /// <summary>
        /// Overwritten at Start by the timeline's largest wave size when synced with progression
        /// data.
        /// </summary>
        public int m_nMaxAttackersPerWave = 4;

        /// <summary>
        /// Inspector delays, used only when progression data is off or has no current entry.
        /// </summary>
        public float m_fMinSpawnDelay = 2.5f;

        public float m_fMaxSpawnDelay = 4.5f;

        public string m_sCopAttackerPrefabName;

        public AttackAIManager.SpecialAttackerPrefabData[] m_specialAttackers;

        public bool m_bSyncWithProgressionData = true;

        /// <summary>
        /// Seconds a spawn point must rest after being used before SpawnAttackersOnSpawnPoints
        /// considers it again.
        /// </summary>
        private const float k_fSpawnPointPickTime = 4.5f;

        private const int k_nMaxNumDynamicSpawnPoints = 3;

        private const float k_fRespawnFrequency = 1f;

        /// <summary>
        /// Dot-product threshold for road direction matching; slightly negative so
        /// near-perpendicular roads still count.
        /// </summary>
        private const float k_fRespawnRoadDotTolerance = -0.05f;

        /// <summary>
        /// Distance added along a road beyond the player's offset before clamping to the section.
        /// </summary>
        private const float k_fRespawnMinDistanceFromPlayer = 21.5f;

        /// <summary>
        /// Parking position for fresh instances along Z; X is spaced per pool index by the next
        /// constant.
        /// </summary>
        private const float k_fAttackerInstantiateOffsetZ = 525f;

        private const float k_fAttackerInstantiateOffsetX = 25f;

        private const float k_fAirAttackerSpawnDistance = 35f;

        /// <summary>
        /// Air specials spawn at a yaw of 90 to 175 degrees either side of the player's heading.
        /// </summary>
        private const float k_fMinAirAttackerSpawnAngle = 90f;

        private const float k_fMaxAirAttackerSpawnAngle = 175f;

        private GameObject m_oAttackersRoot;

        private string[] m_sCopAttackerPrefabs;

        /// <summary>
        /// One array per prefab name, indexed like m_sCopAttackerPrefabs; m_oCopAttackers points at
        /// one of them.
        /// </summary>
        private AttackAIManager.AttackerInstance[][] m_oCopAttackerPools;

        private int m_nCopAttackerPoolIndex;

        private AttackAIManager.AttackerInstance[] m_oCopAttackers;

        private AttackAIManager.AttackerInstance[] m_oSpecialAttackers;

        /// <summary>
        /// -1 means the counter has never run; otherwise it accumulates m_frequency per qualifying
        /// tile toward the next request at 1.
        /// </summary>
        private float[] m_fSpecialAttackerTileCounters;

        private bool[] m_bSpecialAttackerSpawnRequests;

        /// <summary>
        /// -1 when no special of that type was created; otherwise the slot in m_oSpecialAttackers.
        /// </summary>
        private int m_nSWATAttackerIndex = -1;

        private int m_nChopperAttackerIndex = -1;

        private bool m_bSpawnAttackers = true;

        private int m_nAttackerCount;

        /// <summary>
        /// Cops move between these three lists: waiting to be placed, placed in play, and done for
        /// the current wave.
        /// </summary>
        private List<AttackAIManager.AttackerInstance> m_oAttackersWaiting;

        private List<AttackAIManager.AttackerInstance> m_oAttackersSpawned;

        private List<AttackAIManager.AttackerInstance> m_oAttackersFinished;

        private List<AttackAISpawnPoint> m_oSpawnPoints;

        /// <summary>
        /// Scratch array for SpawnAttackersOnSpawnPoints, one slot per waiting attacker it may
        /// match.
        /// </summary>
        private AttackAIManager.ValidSpawnPoint[] m_oValidSpawnPoints;

        private bool m_bAttackersReadyForSpawning;

        private bool m_bIsMaxWantedLevel;

        private bool m_bHasPlayerDied;

        private AttackAIManager.DynamicSpawnPoint[] m_oDynamicSpawnPoints;

        /// <summary>
        /// Number of valid entries at the front of m_oDynamicSpawnPoints for the latest rebuild,
        /// from 0 to 3.
        /// </summary>
        private int m_nDynamicSpawnPointsSetup;

        private Vector3 m_vDynamicSpawnPlayerPosition;

        private Vector3 m_vDynamicSpawnJunctionPosition;

        /// <summary>
        /// 0 means no wave is under way; set by the first placement of a wave.
        /// </summary>
        private int m_nCurrentWaveSize;

        /// <summary>
        /// Attackers currently placed in this wave; it drops when one is sent back to waiting.
        /// </summary>
        private int m_nCurrentSpawnCount;

        /// <summary>
        /// Time the pause between waves ends; 0 means no pause is pending.
        /// </summary>
        private float m_fSpawnTime;

        /// <summary>
        /// Time the next dynamic spawn point rebuild is due; 0 means the timer is not armed.
        /// </summary>
        private float m_fRespawnTime;

        /// <summary>
        /// Per-instance cache of the components the manager uses, plus reuse state. IsReady starts
        /// true; false marks an attacker headed for the finished list instead of waiting.
        /// WaitingCount counts trips back to waiting and is reset when a new wave starts.
        /// </summary>
        public class AttackerInstance
        {
            public bool IsReady
            {
                get
                {
                    return this.m_bIsReady;
                }
                set
                {
                    this.m_bIsReady = value;
                }
            }

            public GameObject CachedGameObject
            {
                get
                {
                    return this.m_oGameObject;
                }
                set
                {
                    this.m_oGameObject = value;
                }
            }

            public Transform CachedTransform
            {
                get
                {
                    return this.m_oTransform;
                }
                set
                {
                    this.m_oTransform = value;
                }
            }

            public Collider CachedCollider
            {
                get
                {
                    return this.m_oCollider;
                }
                set
                {
                    this.m_oCollider = value;
                }
            }

            public IAttackAI CachedAttackAI
            {
                get
                {
                    return this.m_oAttackAI;
                }
                set
                {
                    this.m_oAttackAI = value;
                }
            }

            public NavigateAI CachedNavigateAI
            {
                get
                {
                    return this.m_oNavigateAI;
                }
                set
                {
                    this.m_oNavigateAI = value;
                }
            }

            public CarPhysics CachedCarPhysics
            {
                get
                {
                    return this.m_oCarPhysics;
                }
                set
                {
                    this.m_oCarPhysics = value;
                }
            }

            public int WaitingCount
            {
                get
                {
                    return this.m_nWaitingCount;
                }
                set
                {
                    this.m_nWaitingCount = value;
                }
            }

            private GameObject m_oGameObject;

            private Transform m_oTransform;

            private Collider m_oCollider;

            private IAttackAI m_oAttackAI;

            private NavigateAI m_oNavigateAI;

            private CarPhysics m_oCarPhysics;

            private int m_nWaitingCount;

            private bool m_bIsReady = true;
        }

        /// <summary>
        /// Scratch slot pairing an index into m_oSpawnPoints with that point's squared XZ distance
        /// to the player.
        /// </summary>
        public class ValidSpawnPoint
        {
            public int Index
            {
                get
                {
                    return this.m_nIndex;
                }
                set
                {
                    this.m_nIndex = value;
                }
            }

            public float PlayerDistanceSqr
            {
                get
                {
                    return this.m_fPlayerDistanceSqr;
                }
                set
                {
                    this.m_fPlayerDistanceSqr = value;
                }
            }

            private int m_nIndex = -1;

            private float m_fPlayerDistanceSqr = float.MaxValue;
        }

        /// <summary>
        /// One runtime spawn pose on a road near the player. Used is cleared whenever the point is
        /// rewritten and set when an attacker takes it.
        /// </summary>
        public class DynamicSpawnPoint
        {
            public Vector3 Position
            {
                get
                {
                    return this.m_vPosition;
                }
                set
                {
                    this.m_vPosition = value;
                }
            }

            public Quaternion Rotation
            {
                get
                {
                    return this.m_fRotation;
                }
                set
                {
                    this.m_fRotation = value;
                }
            }

            public bool IsSideRoad
            {
                get
                {
                    return this.m_bIsSideRoad;
                }
                set
                {
                    this.m_bIsSideRoad = value;
                }
            }

            public bool Used
            {
                get
                {
                    return this.m_bUsed;
                }
                set
                {
                    this.m_bUsed = value;
                }
            }

            private Vector3 m_vPosition;

            private Quaternion m_fRotation;

            private bool m_bIsSideRoad;

            private bool m_bUsed;
        }

        /// <summary>
        /// Inspector entry for a special attacker: a Resources path and its type.
        /// </summary>
        [System.Serializable]
        public class SpecialAttackerPrefabData
        {
            public string m_sPrefabName;

            public AttackAIManager.EAttackerType m_eAttackerType;
        }

        /// <summary>
        /// No index is recorded for k_eCopAttacker; CreateAttackerPools records indices only for
        /// the SWAT and chopper types.
        /// </summary>
        public enum EAttackerType
        {
            k_eCopAttacker,
            k_eSWATAttacker,
            k_eChopperAttacker
        }

        private enum EDeactivateDestination
        {
            k_eWaitingList,
            k_eFinishedList
        }
    }
