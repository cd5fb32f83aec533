/*
 * Runs one race from start to finish. Start spawns the NPC rivals, the start and finish lines and
 * a pool of roadblocks, and builds lookup tables over the track path. Track events then move a
 * small state machine through loading, waiting for a tap, a light countdown, racing and finishing.
 * While racing, Update each frame releases delayed NPCs, swaps NPCs between land and water bodies,
 * re-sorts all unfinished racers by progress, gives one catch-up boost at a time to an NPC behind
 * the player, moves the guide target and redraws placings. Finish-line events record the order,
 * and FinishRace halts everyone and writes stats, rewards and analytics.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Needs GameManager to report race mode and supply a RaceTrack before Start runs. Every per-racer
/// array here is indexed the same way: NPC i at slot i, and the player as -1 in placings or at the
/// HUD's last racer slot.
/// </summary>
public class RaceMode : MonoBehaviour
{
    // constants ==============================================================
    const float                     k_fFinishDist = 5f;
    /// <summary>
    /// Each NPC starts with this many catch-up boosts; SetupNPCs copies it into m_boostsRemaining
    /// and Update spends them one at a time.
    /// </summary>
    const int                       k_nNumNPCBoosts = 1;
    /// <summary>
    /// Fixed number of roadblock objects shared by all approached tiles; once they are all in use,
    /// further blockers on a tile are simply not shown.
    /// </summary>
    const int                       k_nBlockerPoolSize = 50;
    /// <summary>
    /// Seconds after the racing state begins before UpdateRaceHUD swaps the start lights for the
    /// live race display.
    /// </summary>
    const float                     k_fShowRaceDisplayDelay = 1f;

    // public members =========================================================
    public float                    m_fPlayerBoostDuration = 5f;            // how long the player's boost lasts
    public float                    m_fPlayerBoostTopSpeedScale = 1.4f;     // how much our player's boost speed factor should be (ignored if an active Powerup with specified boost factor is present)
    public float                    m_fPlayerBoostAccelTimeScale = 0.7f;    // how much our player's boost acceleration should be (ignored if an active Powerup with specified boost factor is present)
    public float                    m_fNPCBoostDuration = 7f;               // how long the NPC booster lasts
    public float                    m_fNPCBoostTopSpeedScale = 1.5f;        // how much the NPCs speed will be scaled by when boosting
    /// <summary>
    /// Multiplies the NPC's own top-speed acceleration time, so a value below 1 shortens the time
    /// it takes to reach boost speed.
    /// </summary>
    public float                    m_fNPCBoostAccelTimeScale = 0.7f;       // how much the NPCs handling will be scaled by when boosting
    /// <summary>
    /// Compared as a squared distance in Update (50 gives 2500) to avoid a square root per NPC per
    /// frame.
    /// </summary>
    public float                    m_fNPCBoostDistanceThreshold = 50f;     // how far from the player an NPC has to be to apply NPC boost
    /// <summary>
    /// Written as 0–255 channel values divided by 255, because Unity's Color takes channels in the
    /// 0–1 range.
    /// </summary>
    public Color                    m_playerBlipColour = new Color(72 / 255f, 152 / 255f, 214 / 255f);
    public float                    m_fNPCMinStartDelay = 0.01f;            // minimum amount of time an NPC is delayed at the start line, to prevent them all lining up on the first try
    public float                    m_fNPCMaxStartDelay = 0.2f;             // maximum amount of time an NPC is delayed at the start line

    public string                   m_npcPrefabName;
    public GameObject               m_startLinePrefab;
    public GameObject               m_finishLinePrefab;

    public AudioClip                m_sfxReady;
    public AudioClip                m_sfxGo;

    // properties =============================================================
    public bool                     IsReadyToStart { get { return m_eState == State.k_eReadyToStart; } }

    // private members ========================================================
    private State                   m_eState;

    // player members
    private GameObject              m_player;
    /// <summary>
    /// Cached at Start; the countdown disables it and re-enables it at GO, and FinishRace blocks
    /// its driving and steering.
    /// </summary>
    private CarPhysics              m_playerCarPhysics;

    // track members
    private PremadeTrack            m_track;
    /// <summary>
    /// Central racing line shared by all racers, used for placings, the guide target and blip
    /// distances; NPCs steer along their own paths.
    /// </summary>
    private PointPathData           m_trackPath;
    /// <summary>
    /// Running total of path length at each track point: element i is the summed segment lengths
    /// from point 0 to point i, so the last element is the full track length.
    /// </summary>
    private float[]                 m_trackDist;

    // npc members
    private NPC[]                   m_NPCs;
    /// <summary>
    /// Recomputed each racing frame; while any NPC is boosting, no other NPC is given a new boost,
    /// so at most one catch-up boost starts at a time.
    /// </summary>
    private bool                    m_bNPCBoosting;

    // state members
    private float                   m_fStartTime;
    /// <summary>
    /// Per-state timer: the countdown's remaining seconds while starting, 5 on entering finishing
    /// and 0 for every other state.
    /// </summary>
    private float                   m_fStateTime;

    // race position members
    private class RacePosition : IComparable<RacePosition>
    {
        /// <summary>
        /// RacePosition is a class, so the same object is held by an NPC entry and by m_allRacePos;
        /// UpdateRacePos writes through that shared reference.
        /// </summary>
        public int m_nRacer;                  // index of racer, or -1 for the player
        /// <summary>
        /// Index into m_trackPath's points of the segment start the racer is on, after the
        /// step-back correction in UpdateRacePos.
        /// </summary>
        public int m_nNearestTrackPoint;
        /// <summary>
        /// Fraction 0–1 along the segment from m_nNearestTrackPoint to the next point; it stays 1
        /// on the last point.
        /// </summary>
        public float m_fProportionToNext;

        public RacePosition()
        {
        }

        /// <summary>
        /// Sorts racers furthest along first, which makes Array.Sort produce race order directly. A
        /// racer at point 7 sorts ahead of one at point 5; at the same point, 0.8 along sorts ahead
        /// of 0.3. Equal values compare as 0, so tied racers keep no guaranteed order.
        /// </summary>
        public int CompareTo(RacePosition rp)
        {
            // our positions are further forwards if our track point index is lower
            if (m_nNearestTrackPoint > rp.m_nNearestTrackPoint)
                return -1;
            else if (m_nNearestTrackPoint < rp.m_nNearestTrackPoint)
                return 1;

            // if a racer is on the same track segment, use the proportion to next
            return rp.m_fProportionToNext.CompareTo(m_fProportionToNext);
        }
    }

    /// <summary>
    /// Player's current 1-based place, which is also the index in m_placings of the first racer
    /// behind the player. The boost search starts there, and a mid-race quit reports it.
    /// </summary>
    int                             m_nCurrPlacing;
    /// <summary>
    /// Index of the track point the guide target sits on; UpdateTarget only ever moves it forwards.
    /// </summary>
    int                             m_nCurrTarget;
    /// <summary>
    /// Hidden object created in TrackStarted and handed to LevelManager; ChangeState needs it to
    /// exist before the countdown starts.
    /// </summary>
    GameObject                      m_target;
    /// <summary>
    /// Destination the target eases towards each racing frame through SmoothDamp, with m_targetVel
    /// carrying the damping velocity between frames.
    /// </summary>
    Vector3                         m_targetPos;
    Vector3                         m_targetVel;

    RacePosition                    m_racePos;
    /// <summary>
    /// Scratch array with room for every racer; UpdatePlacings fills only its front with unfinished
    /// racers and sorts that range.
    /// </summary>
    RacePosition[]                  m_allRacePos;

    bool                            m_bPlayerFinished;
    bool                            m_bPlayerWon;
    /// <summary>
    /// Race order by slot: -1 is the player, other values are NPC indices. The first m_nNumFinished
    /// slots are fixed by RacerFinished, and UpdatePlacings rewrites the rest each frame. Slots
    /// start at -99, which matches neither the player nor any NPC.
    /// </summary>
    int[]                           m_placings;

    /// <summary>
    /// Count of racers past the finish line and the next free fixed slot in m_placings.
    /// </summary>
    int                             m_nNumFinished;

    /// <summary>
    /// Used as a stack: the first m_nFreeBlockers entries are free. AllocBlocker pops from the top
    /// and FreeBlocker pushes back.
    /// </summary>
    GameObject[]                    m_blockerPool;
    int                             m_nFreeBlockers;

    // object members
    GameObject                      m_startLineObj;
    /// <summary>
    /// The finish line's FinishLine component raises VehicleFinished, which feeds RacerFinished.
    /// </summary>
    GameObject                      m_finishLineObj;
    FinishLine                      m_finishLine;

    // misc members
    AudioSource                     m_raceAudio;
    /// <summary>
    /// Built once over the track path points so UpdateRacePos can find the nearest point without
    /// scanning the whole path.
    /// </summary>
    KDTree                          m_kdTree;

    // level manager lifecycle methods ========================================
    void Awake()
    {
        // Outside race mode the component disables itself here, so Unity never calls its Start or
        // Update and nothing below is set up.
        bool bEnabled = (ZalnoviaSingleton<GameManager>.Get.IsInRaceMode());
        enabled = bEnabled;
    }

    private IngameHUD               m_ingameHUD;
    /// <summary>
    /// Localised once at Start and shown every waiting frame until the tap that starts the
    /// countdown.
    /// </summary>
    private string                  m_raceReadyPrompt;
    /// <summary>
    /// Set when any touch is seen while waiting, so the countdown starts only when that touch is
    /// later released.
    /// </summary>
    private bool                    m_bTap;

    /// <summary>
    /// Ordering matters here. The track path and distance table must exist before SetupNPCs and the
    /// HUD setup, and the tile and streamer handlers are hooked last. TrackLoaded and TrackStarted
    /// then advance the state machine.
    /// </summary>
    void Start()
    {
        ChangeState(State.k_eLoading);

        m_player = LevelManager.GetPlayer1();
        m_playerCarPhysics = LevelManager.GetPlayer1CarPhysics();

        m_ingameHUD = LevelManager.Get.GetIngameHUD();
        m_ingameHUD.EnableScoringDisplays(false);

        m_raceReadyPrompt = ZalnoviaCore.Localise("RACE_READY_PROMPT", "Messages");

        m_track = ZalnoviaSingleton<GameManager>.Get.RaceTrack;
        m_trackPath = m_track.m_trackPath;

        m_racePos = new RacePosition();

        m_kdTree = new KDTree();
        m_kdTree.Build(m_trackPath.m_vPathPoints);

        // instantiate the start/finish lines
        m_startLineObj = Instantiate(m_startLinePrefab) as GameObject;
        m_finishLineObj = Instantiate(m_finishLinePrefab) as GameObject;
        m_finishLine = m_finishLineObj.GetComponent<FinishLine>();
        // Every vehicle collider crossing the line comes through VehicleFinished, which filters
        // out unknown objects and repeat crossings.
        m_finishLine.VehicleFinished += VehicleFinished;
        m_raceAudio = gameObject.AddComponent<AudioSource>();

        // Cumulative distances are built from the path points. With segments of 10, 15 and 15
        // units the table reads 0, 10, 25, 40.
        m_trackDist = new float[m_trackPath.m_vPathPoints.Length];
        m_trackDist[0] = 0f;
        for (int i = 1; i < m_trackDist.Length; i++)
            m_trackDist[i] = m_trackDist[i - 1] + Vector3.Distance(m_trackPath.m_vPathPoints[i], m_trackPath.m_vPathPoints[i - 1]);

        // set up the player car position
        if (m_trackPath != null)
        {
            m_player.transform.position = m_trackPath.m_vPathPoints[0];
            // The player sits on the first path point, facing the track's start yaw; only the Y
            // rotation is set, so the car starts level.
            m_player.transform.eulerAngles = new Vector3(0f, m_track.m_fStartRotY, 0f);

            // position the start/finish lines            
            Vector3 vFinishPos = m_track.m_startPos;
            m_startLineObj.transform.position = vFinishPos;
            m_startLineObj.transform.eulerAngles = new Vector3(0f, m_track.m_fStartRotY, 0f);

            vFinishPos = m_track.m_finishPos;
            // Raising the finish line by a tiny amount keeps it just above the ground it sits on.
            vFinishPos.y += 0.01f;
            m_finishLineObj.transform.position = vFinishPos;
            m_finishLineObj.transform.eulerAngles = new Vector3(0f, m_track.m_fFinishRotY, 0f);

            BoxCollider collider = m_finishLineObj.collider as BoxCollider;
            // Only the X size of the box trigger is widened to the track's finish width; its
            // height and depth come from the prefab.
            collider.size = new Vector3(m_track.m_fFinishWidth, collider.size.y, collider.size.z);
        }

        // set up the npcs
        SetupNPCs();

        // set up the HUD tracking for the player
        int nPlayerIndex = m_ingameHUD.GetNumRacerPositions() - 1;
        m_ingameHUD.SetRacerPositionTransform(nPlayerIndex, m_player.transform);

        // One extra slot in each array holds the player alongside all NPCs.
        m_allRacePos = new RacePosition[m_NPCs.Length + 1];
        m_placings = new int[m_NPCs.Length + 1];

        for (int i = 0; i < m_placings.Length; i++)
            m_placings[i] = -99;

        m_nNumFinished = 0;
        m_bPlayerFinished = false;

        m_racePos.m_nRacer = -1;
        // The player's RacePosition carries racer id -1, which placings and the HUD code use to
        // tell the player apart from NPC indices.
        m_allRacePos[m_NPCs.Length] = m_racePos;

        // create the road blockers
        GameObject blockerPrefab = Resources.Load("RoadBlockersMultiplayer") as GameObject;
        m_blockerPool = new GameObject[k_nBlockerPoolSize];
        for (int i = 0; i < k_nBlockerPoolSize; i++)
        {
            GameObject blocker = Instantiate(blockerPrefab) as GameObject;
            // Pooled blockers stay inactive and unparented until TileApproached places one on a
            // tile.
            blocker.SetActive(false);
            m_blockerPool[i] = blocker;
        }

        m_nFreeBlockers = k_nBlockerPoolSize;

        // set up the tile randomiser and set the event handlers
        TileRandomiser randomiser = TileRandomiser.Get;
        // The randomiser serves the fixed tiles of this track instead of random ones, with
        // transitions off.
        randomiser.Mode = TileRandomiser.EMode.k_ePremade;
        randomiser.Track = m_track;
        randomiser.EnableTransitions = false;

        randomiser.TrackStarted += TrackStarted;
        randomiser.TileApproached += TileApproached;
        randomiser.TileUnapproached += TileUnapproached;

        TileSetStreamer streamer = TileSetStreamer.Get;
        streamer.TrackLoaded += TrackLoaded;

        // Attackers are switched off so only the race rivals share the road.
        AttackAIManager.Get.SpawnAttackers = false;

        m_bTap = false;
    }

    /// <summary>
    /// Runs when the track begins. It measures the player's start position, creates the hidden
    /// guide target and resets the target index. It then writes this mode's boost settings into the
    /// player's active boost powerup, which must be a CarPowerupBoost.
    /// </summary>
    void TrackStarted(object sender, TileRandomiser.TileEventArgs e)
    {
        if (m_trackPath != null)
        {
            UpdateRacePos(m_player.transform.position, m_racePos);

            m_target = new GameObject("RaceTarget");
            m_target.SetActive(false);
            LevelManager.SetTarget(m_target);

            m_nCurrTarget = 0;

            TouchPowerupControl component = m_player.GetComponent<TouchPowerupControl>();
            CarPowerupBoost boost = component.ActiveCarPowerup as CarPowerupBoost;

            // by default, apply our race boost factors
            boost.Duration = m_fPlayerBoostDuration;
            boost.TopSpeedScale = m_fPlayerBoostTopSpeedScale;
            boost.AccelTimeScale = m_fPlayerBoostAccelTimeScale;
        }
    }

    void TrackLoaded(object sender, EventArgs e)
    {
        // Loading ends only when the streamer reports the track loaded; Update then starts showing
        // the tap prompt.
        ChangeState(State.k_eWaiting);
    }

    /// <summary>
    /// When a tile comes into range, one pooled blocker is placed for each entry in that track
    /// tile's blocker list. Each Vector4 carries the local position in xyz and the yaw in w. Tiles
    /// not from this track have index -1 and get none.
    /// </summary>
    void TileApproached(object sender, TileRandomiser.TileEventArgs e)
    {
        TrackTile tile = e.Tile;

        int nTrackIndex = tile.TrackIndex;
        if (nTrackIndex == -1) return;

        Vector4[] blockers = m_track.m_tiles[nTrackIndex].m_blockers;
        if (blockers.Length == 0) return;

        GameObject[] blockerObjs = new GameObject[blockers.Length];

        for (int i = 0; i < blockers.Length; i++)
        {
            GameObject blocker = AllocBlocker();

            if (blocker != null)
            {
                // Parenting to the tile keeps the blocker at its tile-local offset wherever the
                // tile sits.
                blocker.transform.parent = tile.transform;
                blocker.transform.localPosition = blockers[i];
                blocker.transform.localEulerAngles = new Vector3(0f, blockers[i].w, 0f);
                blocker.SetActive(true);
            }

            // The slot is filled even when the pool returned null, so the array length always
            // matches the tile's blocker list.
            blockerObjs[i] = blocker;
        }

        tile.CustomBlockers = blockerObjs;
    }

    /// <summary>
    /// Returns a tile's blockers to the pool when it goes out of range and clears the tile's list,
    /// so a later approach assigns fresh ones.
    /// </summary>
    void TileUnapproached(object sender, TileRandomiser.TileEventArgs e)
    {
        TrackTile tile = e.Tile;
        if (tile.CustomBlockers != null)
        {
            GameObject[] blockers = tile.CustomBlockers;
            for (int i = 0; i < blockers.Length; i++)
                if (blockers[i] != null)
                    FreeBlocker(blockers[i]);

            tile.CustomBlockers = null;
        }
    }

    /// <summary>
    /// Maps the crossing collider's object to a racer. An NPC is matched by the object it currently
    /// drives, land or water body. Objects that match no racer are ignored, and racers already
    /// marked finished are not recorded twice.
    /// </summary>
    void VehicleFinished(object sender, FinishLine.FinishEventArgs e)
    {
        UnityEngine.Collider collider = e.Collider;
        GameObject obj = collider.gameObject;

        if (obj == m_player)
        {
            if (!m_bPlayerFinished)
                RacerFinished(-1);
        }
        else
        {
            int nNPC = 0;
            for (nNPC = 0; nNPC < m_NPCs.Length; nNPC++)
                if (obj == m_NPCs[nNPC].m_object)
                    break;

            if (nNPC == m_NPCs.Length)
                return;

            if (!m_NPCs[nNPC].m_finished)
                RacerFinished(nNPC);
        }
    }

    // =========================================================================
    void Update()
    {
        // disable all logic if the game is paused or stopped
        if (Time.timeScale == 0f) return;

        if (m_eState == State.k_eWaiting)
        {
            m_ingameHUD.SetWarningText(m_raceReadyPrompt);

            if (Input.touches.Length != 0)
                m_bTap = true;

            // Either a lifted touch that was earlier pressed or a mouse button release starts the
            // countdown, but only when no popup is open.
            if ((m_bTap && (Input.touches.Length == 0)) || Input.GetMouseButtonUp(0))
            {
                if (!ZalnoviaSingleton<GameManager>.Get.IsPopupVisible())
                {
                    ChangeState(State.k_eStarting);
                }
            }
        }
        else if (m_eState == State.k_eStarting)
        {
            int nNumStartLights = m_ingameHUD.GetNumRaceStartLights();

            // 3
            // 2
            // 1
            // GO!
            int nLight = (int)m_fStateTime;
            m_fStateTime -= Time.deltaTime;
            if (m_fStateTime > 0f)
            {
                int nNewLight = (int)m_fStateTime;
                // Light changes only on the frame the integer part drops, and never for the first
                // second, whose value equals the light count.
                if (nNewLight != nLight && nNewLight < nNumStartLights)
                {
                    if (nNewLight > 0)
                    {
                        if (m_sfxReady != null)
                        {
                            m_raceAudio.PlayOneShot(m_sfxReady, AudioListener.volume);
                        }
                    }
                    else
                    {
                        if (m_sfxGo != null)
                        {
                            m_raceAudio.PlayOneShot(m_sfxGo, AudioListener.volume);
                        }
                    
                        ChangeState(State.k_eReadyToStart);
                    
                        // start player's car
                        m_playerCarPhysics.enabled = true;

                        // Holding near-full throttle at the instant the car is enabled counts as
                        // driving off the line early.
                        if (m_playerCarPhysics.GetThrottle() >= 0.9f)
                        {
                            // apply a penalty for driving off the line
                            m_playerCarPhysics.ApplyTractionPenalty(1f, 0.3f);
                        }
                    }
                    
                    m_ingameHUD.EnableRaceStartLight(nNumStartLights - 1 - nNewLight);
                }
            }
        }

		// ReadyToStart moves to racing only once LevelManager reports it is playing;
		// IsReadyToStart exposes that waiting moment.
		if (LevelManager.State == LevelManager.ELevelState.k_ePlaying)
		{
			if (m_eState == State.k_eReadyToStart)
			{
				// Race start time is recorded here; UpdateRaceHUD measures its display delay from
				// it.
				m_fStartTime = Time.timeSinceLevelLoad;
				ChangeState(State.k_eRacing);
				
				ZalnoviaSingleton<ZalnoviaAnalytics>.Get.LogScreen("RaceStart", ZalnoviaAnalytics.EAnalyticsProvider.k_eAll);

				// 30% chance of applying traction penalty to an NPC to make the race more dynamic
				float rand = UnityEngine.Random.value;
				if (rand <= 0.3f)
				{
					int npcIndex = UnityEngine.Random.Range(0, m_NPCs.Length);
					m_NPCs[npcIndex].m_carPhysics.ApplyTractionPenalty(1f, 0.5f);
					// The penalised NPC skips its random start delay and begins following its path
					// at once.
					m_NPCs[npcIndex].m_startDelay = 0f;
					m_NPCs[npcIndex].m_followPathAI.enabled = true;
				}
			}
			else if (m_eState == State.k_eRacing)
			{
				// Each NPC's random start delay counts down here, and its path following switches
				// on the frame the delay runs out.
				for (int i = 0; i < m_NPCs.Length; i++)
				{
					if (m_NPCs[i].m_startDelay > 0f)
					{
						m_NPCs[i].m_startDelay -= Time.deltaTime;
						if (m_NPCs[i].m_startDelay <= 0f)
							m_NPCs[i].m_followPathAI.enabled = true;
					}
				}
				
				// look for water swaps
				for (int i = 0; i < m_NPCs.Length; i++)
				{
					// A water swap triggers when the point just before the NPC's next path point
					// carries the swap flag. NPCs without metadata, or still heading to point 0,
					// are skipped.
					int nextIndex = m_NPCs[i].m_followPathAI.NextPathPointIndex;
				
					if (!m_NPCs[i].m_path.m_bHasMetaData || nextIndex == 0)
						continue;
				
					bool bSwap = m_NPCs[i].m_path.m_pathPointMetaData[nextIndex - 1].m_bWaterSwap;
				
					if (bSwap)
						DoWaterSwap(i);
				}

	            // Placings are refreshed before the boost search, because the search reads
	            // m_nCurrPlacing and the slots behind it.
	            UpdatePlacings();

	            // check if any of them are currently boosting
	            m_bNPCBoosting = false;
	            for (int i = 0; i < m_NPCs.Length; i++)
	                m_bNPCBoosting = m_bNPCBoosting || m_NPCs[i].m_carPhysics.IsBoosting;

	            // boost the first car with boosts remaining
	            // that is at least a certain distance BEHIND the player
	            if (!m_bPlayerFinished && !m_bNPCBoosting)
	            {
	                for (int i = m_nCurrPlacing; i < m_placings.Length; i++)
	                {
	                    int nRacerIndex = m_placings[i];
	                    if (m_NPCs[nRacerIndex].m_onWater == true)
	                        continue;

	                    if (m_NPCs[nRacerIndex].m_boostsRemaining == 0)
	                        continue;
	                    if (m_NPCs[nRacerIndex].m_carPhysics.IsBoosting)
	                        continue;

	                    float fDist = (m_player.transform.position - m_NPCs[nRacerIndex].m_object.transform.position).sqrMagnitude;
	                    if (fDist >= (m_fNPCBoostDistanceThreshold * m_fNPCBoostDistanceThreshold))
	                    {
	                        m_NPCs[nRacerIndex].m_carPhysics.EnableBoost(m_fNPCBoostDuration);
	                        m_NPCs[nRacerIndex].m_boostsRemaining--;
	                        break;
	                    }
	                }
	            }

				// UpdateTarget may pick a new target point; the target object then eases towards
				// it over about 0.2 seconds.
				UpdateTarget();

				if (m_target != null)
					m_target.transform.position = Vector3.SmoothDamp(m_target.transform.position, m_targetPos, ref m_targetVel, 0.2f);

				// The race ends when the player crosses the line or is no longer alive; FinishRace
				// leaves the racing state, so this runs once.
				if (m_bPlayerFinished)
				{
					FinishRace();
				}
				else if (!LevelManager.IsPlayer1Alive())
				{
					FinishRace();
				}

				// Runs after FinishRace too. Because the state is then finishing, UpdateRaceHUD
				// hides the race display.
				UpdateRaceHUD();
			}
		}		
    }

    public void DebugCheatWin()
    {
        // Marks the player as winner without recording a finish, then runs the normal end-of-race
        // flow.
        m_bPlayerWon = true;
        FinishRace();
    }

    // =========================================================================
    void DoWaterSwap(int index)
    {
        int nextIndex = m_NPCs[index].m_followPathAI.NextPathPointIndex;

        if (m_NPCs[index].m_onWater)
        {
            m_NPCs[index].m_landObject.SetActive(true);
            m_NPCs[index].m_waterObject.SetActive(false);
            m_NPCs[index].m_object = m_NPCs[index].m_landObject;
            m_NPCs[index].m_onWater = false;
        }
        else
        {
            m_NPCs[index].m_landObject.SetActive(false);
            m_NPCs[index].m_waterObject.SetActive(true);
            m_NPCs[index].m_object = m_NPCs[index].m_waterObject;
            m_NPCs[index].m_onWater = true;
        }

        // The post-increment reads the point to place the NPC at, then leaves nextIndex on the
        // point it should face and head for.
        Vector3 pos = m_NPCs[index].m_path.m_vPathPoints[nextIndex++];
        pos.y = m_NPCs[index].m_onWater ? LevelManager.GetWaterMeshHeight() : LevelManager.GetDriveHeight(true);

        m_NPCs[index].m_object.transform.position = pos;
        m_NPCs[index].m_object.transform.rotation = Quaternion.LookRotation(m_NPCs[index].m_path.m_vPathPoints[nextIndex] - pos);
        // Only the yaw is kept, so a height difference between path points does not tilt the
        // vehicle.
        m_NPCs[index].m_object.transform.eulerAngles = new Vector3(0f, m_NPCs[index].m_object.transform.eulerAngles.y, 0f);

        m_NPCs[index].m_followPathAI = m_NPCs[index].m_object.GetComponent<FollowPathAI>();
        m_NPCs[index].m_followPathAI.enabled = true;
        m_NPCs[index].m_followPathAI.NextPathPointIndex = nextIndex;

        m_NPCs[index].m_carPhysics = m_NPCs[index].m_object.GetComponent<CarPhysics>();

        m_ingameHUD.SetRacerPositionTransform(index, m_NPCs[index].m_object.transform);
    }

    /// <summary>
    /// Ends the race. Unfinished NPCs are halted, the player's car can no longer drive, the finish
    /// position is recorded and other components get a RaceFinished message. A win updates streak
    /// stats and, for the current race, first-completion rewards and analytics; a loss updates loss
    /// stats. Every ending also logs RaceComplete.
    /// </summary>
    void FinishRace()
    {
        // stop all NPCs that are still moving
        for (int i = 0; i < m_NPCs.Length; i++)
            if (!m_NPCs[i].m_finished)
                StopNPC(i, false);

        // stop the player car
        m_playerCarPhysics.CanDrive = false;
        m_playerCarPhysics.CanSteer = false;
        // With steering and drive off, the drag of 1 lets the player's car coast to a stop.
        m_playerCarPhysics.rigidbody.drag = 1f;
        ChangeState(State.k_eFinishing);

        // The player's place is found among the finished slots. If the player is not alive,
        // nPosition stays -1 and the stored position becomes 0. If the player is alive but not
        // among the finishers, the result is one past the finisher count.
        int nPosition = -1;
		if (LevelManager.IsPlayer1Alive())
		{
			for (nPosition = 0; nPosition < m_nNumFinished; nPosition++)
				if (m_placings[nPosition] == -1)
					break;
		}

		LevelManager.PlayerRaceFinishPosition = nPosition + 1;

        // message other scripts to indicate the race has finished
        SendMessage("RaceFinished");

        if (m_bPlayerWon)
        {
            ZalnoviaSingleton<StatsManager>.Get.IncrementInt("NumRacesWon", 1);
            ZalnoviaSingleton<StatsManager>.Get.IncrementInt("NumRacesWonInARow", 1);
            ZalnoviaSingleton<StatsManager>.Get.SetInt("NumRacesLostInARow", 0);
            ZalnoviaSingleton<StatsManager>.Get.SetInt("ContiguousFailedOrAbortedRaceAttempts", 0);

            GameManager.RaceDetails raceDetails = ZalnoviaSingleton<GameManager>.Get.GetCurrentRaceDetails();

            if (raceDetails != null)
            {
                GameManager.VehicleDef carDef = ZalnoviaSingleton<GameManager>.Get.GetCurrentVehicleDef();

                string raceIdAnalytics = string.Format("{0}-T{1}.{2}", carDef.m_sName, ZalnoviaSingleton<GameManager>.Get.CurrentRaceTier, ZalnoviaSingleton<GameManager>.Get.CurrentRaceIndex + 1);

                // Both completion flags are read before being set below, so the first-time checks
                // see the state from before this win.
                bool bWasCompleted = raceDetails.isCompleted;
                bool bCarCompletedBefore = carDef.IsRaceComplete(raceDetails.m_nRaceIndex);

                //race details
                raceDetails.isCompleted = true;

                //car details
                carDef.SetRaceComplete(raceDetails.m_nRaceIndex, true);

                // Runs only the first time this particular car wins this race. Completing the
                // car's last race switches it to the gold skin. The first-time-win analytics then
                // report counts and currency since the previous such win.
                if (!bCarCompletedBefore)
                {
                    if (carDef.AreAllRacesComplete())
                    {
                        carDef.currentSkinID = GameManager.VehicleDef.ESkin.k_eGold;
                        ZalnoviaSingleton<StatsManager>.Get.IncrementInt("GoldSkinsEarned", 1);
                    }

                    //log the first time race win
                    string upgrades = string.Format("sp{0}-st{1}-ha{2}", carDef.m_speedStat.currentValue, carDef.m_strengthStat.currentValue, carDef.m_handlingStat.currentValue);

                    int smashBucksEarnedAtLastFirstTimeRaceWin = ZalnoviaSingleton<StatsManager>.Get.GetInt("SmashBucksEarnedAtLastFirstTimeRaceWin", 0);
                    int totalSmashBucksEarned = ZalnoviaSingleton<StatsManager>.Get.GetInt("TotalSmashBucksEarned", 0);

                    int sinceTotal = totalSmashBucksEarned - smashBucksEarnedAtLastFirstTimeRaceWin;
                    // Rounding to the nearest 500 bands the figure. A difference of 1300 gives
                    // 2.6, rounds to 3 and reports 1500.
                    int rounded = Mathf.RoundToInt((float)sinceTotal / 500.0f) * 500;

                    int smashBucksSpentAtLastFirstTimeRaceWin = ZalnoviaSingleton<StatsManager>.Get.GetInt("SmashBucksSpentAtLastFirstTimeRaceWin", 0);
                    int totalSmashBucksSpent = ZalnoviaSingleton<StatsManager>.Get.GetInt("TotalSmashBucksSpent", 0);

                    int sinceTotalSpent = totalSmashBucksSpent - smashBucksSpentAtLastFirstTimeRaceWin;
                    int roundedSpent = Mathf.RoundToInt((float)sinceTotalSpent / 500.0f) * 500;

                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    dict.Add("Vehicle", carDef.m_sName);
                    dict.Add("Tier", ZalnoviaSingleton<GameManager>.Get.CurrentRaceTier.ToString());
                    dict.Add("Race", (ZalnoviaSingleton<GameManager>.Get.CurrentRaceIndex + 1).ToString());
                    dict.Add("SmashRunsCompletedSinceFirstTimeRaceWin", ZalnoviaSingleton<StatsManager>.Get.GetInt("SmashRunsCompletedSinceFirstTimeRaceWin", 0).ToString());
                    dict.Add("RacesStartedSinceFirstTimeRaceWin", ZalnoviaSingleton<StatsManager>.Get.GetInt("RacesStartedSinceFirstTimeRaceWin", 0).ToString());
                    dict.Add("Upgrades", upgrades);
                    dict.Add("SmashBucksEarnedSinceLastFTW", rounded.ToString());
                    dict.Add("SmashBucksSpentSinceLastFTW", roundedSpent.ToString());
                    dict.Add("SmashBucks", ZalnoviaSingleton<ZalnoviaStore>.Get.GetBalance("SmashBucks").ToString());
                    dict.Add("BanditChips", ZalnoviaSingleton<ZalnoviaStore>.Get.GetBalance("BanditChips").ToString());
                    ZalnoviaAnalytics.Log("FirstTimeRaceWin", dict, ZalnoviaAnalytics.EAnalyticsProvider.k_eAll);

                    // These counters and snapshots restart here, so the next first-time win
                    // reports only what happened after this one.
                    ZalnoviaSingleton<StatsManager>.Get.SetInt("SmashRunsCompletedSinceFirstTimeRaceWin", 0); // reset the smash runs counter
                    ZalnoviaSingleton<StatsManager>.Get.SetInt("RacesStartedSinceFirstTimeRaceWin", 0); // reset the counter
                    ZalnoviaSingleton<StatsManager>.Get.SetInt("SmashBucksEarnedAtLastFirstTimeRaceWin", totalSmashBucksEarned); // update the at last ftw to the current total
                    ZalnoviaSingleton<StatsManager>.Get.SetInt("SmashBucksSpentAtLastFirstTimeRaceWin", totalSmashBucksSpent); // update the at last ftw to the current total
                }

                // Runs only the first time this race is completed by any car; the race's reward is
                // paid and counted only then.
                if (!bWasCompleted)
                {
                    //add money
                    ZalnoviaSingleton<ZalnoviaStore>.Get.CurrencyAddToBalance(raceDetails.m_reward.GetStoreCurrencyString(), raceDetails.m_reward.m_nAmount, true);

                    ZalnoviaSingleton<StatsManager>.Get.IncrementInt("TotalSmashBucksEarned", raceDetails.m_reward.m_nAmount);

                    GameManager.RaceModeTier tier = ZalnoviaSingleton<GameManager>.Get.CurrentRaceTier;

                    // A tier whose races are now all complete raises a first-completion flag on
                    // GameManager.
                    if (tier.AreAllRacesComplete())
                    {
                        ZalnoviaSingleton<GameManager>.Get.CompletedTierForFirstTime = true;
                    }

                    ZalnoviaSingleton<StatsManager>.Get.IncrementInt("UniqueRacesWon", 1);

                    //check for gifts etc
                    ZalnoviaSingleton<GameManager>.Get.RaceFinishedForFirstTime();
                }

                SendAnalyticsEvent("RaceWin");
                // Stores the same vehicle, tier and race id that SendAnalyticsEvent builds.
                ZalnoviaSingleton<StatsManager>.Get.SetString("LastRaceWon", raceIdAnalytics);
            }
        }
        else
        {
            ZalnoviaSingleton<StatsManager>.Get.IncrementInt("NumRacesLost", 1);
            ZalnoviaSingleton<StatsManager>.Get.IncrementInt("NumRacesLostInARow", 1);
            ZalnoviaSingleton<StatsManager>.Get.SetInt("NumRacesWonInARow", 0);
            SendAnalyticsEvent("RaceLose");
        }

        SendAnalyticsEvent("RaceComplete");
    }

    /// <summary>
    /// Halts an NPC's car and path following. bFinished is stored as given, so NPCs stopped by
    /// FinishRace stay unfinished.
    /// </summary>
    void StopNPC(int index, bool bFinished)
    {
        // stop the NPC's car
        m_NPCs[index].m_carPhysics.Halt();
        // Physics is disabled after Halt, so the car stays where it stopped.
        m_NPCs[index].m_carPhysics.enabled = false;

        // stop the NPC's path following
        m_NPCs[index].m_followPathAI.enabled = false;

        m_NPCs[index].m_finished = bFinished;
    }

    /// <summary>
    /// Builds one NPC per track racer. Each gets a land car from the racer's prefab, or
    /// m_npcPrefabName when none is named, and an optional water car, each with its own
    /// FollowPathAI on the racer's path. Stats are applied, the car is placed on the path's first
    /// point, and boost values, colour, start delay and HUD tracking are set up.
    /// </summary>
    void SetupNPCs()
    {
        m_NPCs = new NPC[m_track.m_racers.Length];

        for (int i = 0; i < m_NPCs.Length; i++)
        {
            PointPathData path = m_track.m_racers[i].m_path;
            m_NPCs[i].m_path = path;

			string mPrefab = m_track.m_racers[i].m_prefab;
			
			GameObject prefab = Resources.Load(!string.IsNullOrEmpty(mPrefab) ? mPrefab : m_npcPrefabName) as GameObject;
			
            GameObject obj = Instantiate(prefab) as GameObject;
            FollowPathAI followPathAI = obj.AddComponent<FollowPathAI>();
            followPathAI.Path = path;
            // Path following stays off until the NPC's start delay runs out in Update.
            followPathAI.enabled = false;

            m_NPCs[i].m_landObject = obj;
            m_NPCs[i].m_followPathAI = followPathAI;

            // instance water car
            mPrefab = m_track.m_racers[i].m_waterPrefab;

            if (!string.IsNullOrEmpty(mPrefab))
            {
                prefab = Resources.Load(mPrefab) as GameObject;

                GameObject waterObj = Instantiate(prefab) as GameObject;

                m_NPCs[i].m_waterObject = waterObj;

                followPathAI = waterObj.AddComponent<FollowPathAI>();
                followPathAI.Path = path;

                CarPhysics carPhysics = waterObj.GetComponent<CarPhysics>();
                // Stats of 0 in the track data leave the water prefab's own values unchanged. The
                // water car gets only the track's water stats; no race overrides or boost values
                // are applied to it.
                carPhysics.GroundDetectionEnabled = false;

                if (m_track.m_racers[i].m_waterStats.m_fTopSpeedMPH != 0)
                    carPhysics.TopSpeedMPH = m_track.m_racers[i].m_waterStats.m_fTopSpeedMPH;

                if (m_track.m_racers[i].m_waterStats.m_fTopSpeedAccelTime != 0)
                    carPhysics.TopSpeedAccelTime = m_track.m_racers[i].m_waterStats.m_fTopSpeedAccelTime;

                if (m_track.m_racers[i].m_waterStats.m_fFrictionMultiplier != 0)
                    carPhysics.m_vFrictionMultiplier.x = m_track.m_racers[i].m_waterStats.m_fFrictionMultiplier;

                if (m_track.m_racers[i].m_waterStats.m_fSteeringScale != 0)
                    carPhysics.ProportionalSteeringScale = m_track.m_racers[i].m_waterStats.m_fSteeringScale;

                // The water body stays inactive until DoWaterSwap switches to it.
                waterObj.SetActive(false);
            }

            // object is on land by default
            m_NPCs[i].m_object = m_NPCs[i].m_landObject;
            m_NPCs[i].m_onWater = false;

            CarPhysics carPhysics2 = obj.GetComponent<CarPhysics>();
            carPhysics2.GroundDetectionEnabled = false;
            carPhysics2.NudgeGroundDetection = true;

            // Land stats are layered in order. Prefab defaults come first, then the track racer's
            // stats, then the current race's override for racer index i. Any stat that is 0 keeps
            // the earlier value, and the override array must have an entry for every racer.
            if (m_track.m_racers[i].m_stats.m_fTopSpeedMPH != 0)
                carPhysics2.TopSpeedMPH = m_track.m_racers[i].m_stats.m_fTopSpeedMPH;

            if (m_track.m_racers[i].m_stats.m_fTopSpeedAccelTime != 0)
                carPhysics2.TopSpeedAccelTime = m_track.m_racers[i].m_stats.m_fTopSpeedAccelTime;

            if (m_track.m_racers[i].m_stats.m_fFrictionMultiplier != 0)
                carPhysics2.m_vFrictionMultiplier.x = m_track.m_racers[i].m_stats.m_fFrictionMultiplier;

            if (m_track.m_racers[i].m_stats.m_fSteeringScale != 0)
                carPhysics2.ProportionalSteeringScale = m_track.m_racers[i].m_stats.m_fSteeringScale;

            GameManager.RaceDetails raceDetails = ZalnoviaSingleton<GameManager>.Get.GetCurrentRaceDetails();

            if (raceDetails.m_overrideStats[i].m_fTopSpeedMPH != 0)
                carPhysics2.TopSpeedMPH = raceDetails.m_overrideStats[i].m_fTopSpeedMPH;

            if (raceDetails.m_overrideStats[i].m_fTopSpeedAccelTime != 0)
                carPhysics2.TopSpeedAccelTime = raceDetails.m_overrideStats[i].m_fTopSpeedAccelTime;

            if (raceDetails.m_overrideStats[i].m_fFrictionMultiplier != 0)
                carPhysics2.m_vFrictionMultiplier.x = raceDetails.m_overrideStats[i].m_fFrictionMultiplier;

            if (raceDetails.m_overrideStats[i].m_fSteeringScale != 0)
                carPhysics2.ProportionalSteeringScale = raceDetails.m_overrideStats[i].m_fSteeringScale;

            m_NPCs[i].m_carPhysics = carPhysics2;
            m_NPCs[i].m_racePos = new RacePosition();
            m_NPCs[i].m_finished = false;

            obj.transform.position = path.m_vPathPoints[0];
            obj.transform.eulerAngles = new Vector3(0f, m_track.m_racers[i].m_fStartRotY, 0f);

            m_NPCs[i].m_racePos.m_nRacer = i;

            // Boost targets scale the physics top speed and acceleration time read after all stat
            // overrides. A top speed of 40 with scale 1.5 gives a boost top speed of 60.
            m_NPCs[i].m_carPhysics.m_fBoostTopSpeed = carPhysics2.m_fTopSpeed * m_fNPCBoostTopSpeedScale;
            m_NPCs[i].m_carPhysics.m_fBoostTopSpeedAccelTime = carPhysics2.m_fTopSpeedAccelTime * m_fNPCBoostAccelTimeScale;

            m_NPCs[i].m_boostsRemaining = k_nNumNPCBoosts;

            CarVFX carVFX = obj.GetComponent<CarVFX>();
            m_NPCs[i].m_colour = carVFX.m_colour;

            // A random delay in the min–max range keeps NPCs from all leaving the line on the same
            // frame.
            m_NPCs[i].m_startDelay = UnityEngine.Random.Range(m_fNPCMinStartDelay, m_fNPCMaxStartDelay);

            // set up the HUD tracking for this NPC
            Transform transform = m_NPCs[i].m_object.transform;
            m_ingameHUD.SetRacerPositionTransform(i, transform);
        }
    }

    /// <summary>
    /// Records the next finisher into the next fixed slot of m_placings. The player wins only by
    /// being the first entry; an NPC is only flagged finished and is not halted here.
    /// </summary>
    void RacerFinished(int nIndex)
    {
        m_placings[m_nNumFinished++] = nIndex;

        if (nIndex == -1)
        {
            m_bPlayerFinished = true;
            m_bPlayerWon = (m_nNumFinished == 1);
        }
        else
        {
            m_NPCs[nIndex].m_finished = true;
        }
    }

    // using vector dot product = |a| * |b| * cos0
    // d = |a| * |b| * sin0
    // d^2 = |a|^2 * |b|^2 * (1 - cos^2) / |b|^2
    // d^2 = |a|^2 - (|b| * cos^2)
    // t = cos^2 / |b|
    static float PointToLineDistSq(Vector3 p1, Vector3 p2, Vector3 pos, out float t)
    {
        Vector3 p1p2 = p2 - p1;
        float fLen = p1p2.magnitude;
        float fDot = Vector3.Dot(pos - p1, p1p2) / fLen;
        t = fDot / fLen;
        return fLen * fLen - fDot * fDot;
    }

    // find the point on the line
    void UpdateRacePos(Vector3 pos, RacePosition racePos)
    {
        if (m_trackPath == null)
            return;

        float fNearestDSq = float.PositiveInfinity;
        int nClosestTrackPoint = m_kdTree.NearestPointTo(pos, ref fNearestDSq);
        
        float fProportionToNext = 1f;

        // On the last path point there is no next segment, so the proportion stays at 1.
        if (nClosestTrackPoint != m_trackPath.m_vPathPoints.Length - 1)
        {
            Vector3 vNextPoint = m_trackPath.m_vPathPoints[nClosestTrackPoint + 1];
            Vector3 vNext = (vNextPoint - m_trackPath.m_vPathPoints[nClosestTrackPoint]);
            vNext.Normalize();

            // The comparison is of positions along the segment direction: a racer short of the
            // nearest point is still on the previous segment. Point 0 has no previous segment, so
            // it never steps back.
            if (Vector3.Dot(pos, vNext) < Vector3.Dot(m_trackPath.m_vPathPoints[nClosestTrackPoint], vNext) && nClosestTrackPoint != 0)
                nClosestTrackPoint--;
            
            PointToLineDistSq(m_trackPath.m_vPathPoints[nClosestTrackPoint], m_trackPath.m_vPathPoints[nClosestTrackPoint + 1], pos, out fProportionToNext);
            fProportionToNext = Mathf.Clamp01(fProportionToNext);
        }

        racePos.m_nNearestTrackPoint = nClosestTrackPoint;
        racePos.m_fProportionToNext = fProportionToNext;
    }

    // update m_placings for each racer still racing
    void UpdatePlacings()
    {
        int nCount = 0;

        if (!m_bPlayerFinished)
        {
            UpdateRacePos(LevelManager.GetPlayer1Position(), m_racePos);
            m_allRacePos[nCount++] = m_racePos;
        }

        for (int i = 0; i < m_NPCs.Length; i++)
        {
            if (!m_NPCs[i].m_finished)
            {
                UpdateRacePos(m_NPCs[i].m_object.transform.position, m_NPCs[i].m_racePos);
                m_allRacePos[nCount++] = m_NPCs[i].m_racePos;
            }
        }

        // sort them by finish position: major key = track point index, minor key = proportion to next
        Array.Sort(m_allRacePos, 0, nCount);
        for (int i = 0; i < nCount; i++)
        {
            // Sorted active racers fill the slots after the finishers, so the array lists every
            // racer once per frame.
            m_placings[m_nNumFinished + i] = m_allRacePos[i].m_nRacer;
            if (m_placings[m_nNumFinished + i] == -1)
                m_nCurrPlacing = m_nNumFinished + i + 1;
        }
    }

    // update current target
    void UpdateTarget()
    {
        if (m_trackPath == null || m_nCurrTarget == m_trackPath.m_nNumPoints - 1)
            return;

        Vector3 vPlayerPos = LevelManager.GetPlayer1Position();

        if (m_nCurrTarget < m_racePos.m_nNearestTrackPoint)
            m_nCurrTarget = m_racePos.m_nNearestTrackPoint;

        int nTarget;
        for (nTarget = m_nCurrTarget; nTarget + 1 < m_trackPath.m_nNumPoints; nTarget++)
        {
            // The linecast tests only physics layer 10, from the player to the following path
            // point.
            if (Physics.Linecast(vPlayerPos, m_trackPath.m_vPathPoints[nTarget + 1], 1 << 10))
            {
                float fDistSq = (m_trackPath.m_vPathPoints[nTarget + 1] - vPlayerPos).sqrMagnitude;
                // Blocked points within 100 units (10000 squared) are always passed. Further ones
                // stop the search only if the current point is off the camera's viewport or behind
                // it.
                if (fDistSq >= 10000f)
                {
                    // allow target behind us
                    Vector3 vDiff = Camera.main.WorldToViewportPoint(m_trackPath.m_vPathPoints[nTarget]);
                    if (vDiff.z < 0f || vDiff.x < 0f || vDiff.x > 1f || vDiff.y < 0f || vDiff.y > 1f)
                        break;
                }
            }
            else
            {
                float fDistSq = (m_trackPath.m_vPathPoints[nTarget + 1] - vPlayerPos).sqrMagnitude;
                // With a clear line, the search passes points up to 200 units away (40000
                // squared).
                if (fDistSq >= 40000f)
                    break;
            }
        }

        if (nTarget != m_nCurrTarget)
        {
            m_targetPos = m_trackPath.m_vPathPoints[nTarget];
            m_nCurrTarget = nTarget;
        }
    }

    // =========================================================================
    void ChangeState(State state)
    {
        m_eState = state;

        if (m_eState == State.k_eFinishing)
        {
            m_fStateTime = 5f;
        }
        else if (m_eState == State.k_eStarting)
        {
            ZalnoviaSingleton<GameManager>.Get.HideBannerAdIfRequired();
            m_ingameHUD.SetWarningText(null);
            UpdateTarget();

            m_targetPos = m_trackPath.m_vPathPoints[m_nCurrTarget];
            m_target.transform.position = m_targetPos;
            m_target.SetActive(true);
            m_fStateTime = m_ingameHUD.GetNumRaceStartLights() + 1f;
            m_ingameHUD.EnableRaceStart(true);
            SendAnalyticsEvent("RaceStart");

            ZalnoviaSingleton<ZalnoviaAnalytics>.Get.StartMission();
            ZalnoviaSingleton<StatsManager>.Get.IncrementInt("NumRacesStarted", 1);
            ZalnoviaSingleton<StatsManager>.Get.IncrementInt("RacesStartedSinceFirstTimeRaceWin", 1);
            // This attempts counter goes up on every start and is cleared only by a win or by
            // RecordQuitEvent, so it counts attempts since the last win or quit.
            ZalnoviaSingleton<StatsManager>.Get.IncrementInt("ContiguousFailedOrAbortedRaceAttempts", 1);

            ControlManager manager = m_player.GetComponent<ControlManager>();

            if (manager) manager.CurrentControlType.enabled = true;

            // Controls stay enabled, but with its physics disabled the car cannot move until the
            // countdown reaches GO.
            m_playerCarPhysics.enabled = false;
        }
        else
        {
            m_fStateTime = 0f;
        }
    }

    // blocker allocation
    GameObject AllocBlocker()
    {
        if (m_nFreeBlockers == 0)
            return null;

        return m_blockerPool[--m_nFreeBlockers];
    }

    /// <summary>
    /// Hides and unparents the blocker, then pushes it back on top of the pool stack for the next
    /// AllocBlocker.
    /// </summary>
    void FreeBlocker(GameObject blocker)
    {
        blocker.SetActive(false);
        blocker.transform.parent = null;
        m_blockerPool[m_nFreeBlockers++] = blocker;
    }

    /// <summary>
    /// Logs the named event with one field, vehicle name followed by tier and 1-based race number.
    /// Race index 0 of tier 2 on a vehicle named V gives V-T2.1, with the tier as string.Format
    /// renders it.
    /// </summary>
    public void SendAnalyticsEvent(string eventName)
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();

        string raceIdAnalytics = string.Format("{0}-T{1}.{2}", ZalnoviaSingleton<GameManager>.Get.GetCurrentVehicleDef().m_sName, ZalnoviaSingleton<GameManager>.Get.CurrentRaceTier, ZalnoviaSingleton<GameManager>.Get.CurrentRaceIndex + 1);
        dict.Add("CarTierRace", raceIdAnalytics);
        ZalnoviaAnalytics.Log(eventName, dict, ZalnoviaAnalytics.EAnalyticsProvider.k_eAll);
    }

    /// <summary>
    /// Logs a quit with the current vehicle, race, position, context, attempt count and upgrade
    /// levels, then stops the analytics mission and clears the attempts counter. After the race the
    /// position is the recorded finish; mid-race it is the live place plus 100, so 3rd place logs
    /// 103.
    /// </summary>
    public void RecordQuitEvent(bool bHadRaceEnded)
    {

        GameManager.VehicleDef carDef = ZalnoviaSingleton<GameManager>.Get.GetCurrentVehicleDef();
        int location = 0;

        if (bHadRaceEnded)
        {
            location = LevelManager.PlayerRaceFinishPosition;
        }
        else
        {
            location = m_nCurrPlacing + 100;
        }

        string upgrades = string.Format("sp{0}-st{1}-ha{2}", carDef.m_speedStat.currentValue, carDef.m_strengthStat.currentValue, carDef.m_handlingStat.currentValue);

        //car
        //tier
        //race
        //race position 
        //context (mid/end)
        //attempts
        //upgrades

        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("Vehicle", carDef.m_sName);
        dict.Add("Tier", ZalnoviaSingleton<GameManager>.Get.CurrentRaceTier.ToString());
        dict.Add("Race", (ZalnoviaSingleton<GameManager>.Get.CurrentRaceIndex + 1).ToString());
        dict.Add("RacePosition", location.ToString());
        dict.Add("Context", bHadRaceEnded ? "EndRace" : "MidRace");
        dict.Add("Attempts", ZalnoviaSingleton<StatsManager>.Get.GetInt("ContiguousFailedOrAbortedRaceAttempts", 0).ToString());
        dict.Add("Upgrades", upgrades);
        ZalnoviaAnalytics.Log("RaceQuit", dict, ZalnoviaAnalytics.EAnalyticsProvider.k_eAll);

        ZalnoviaSingleton<ZalnoviaAnalytics>.Get.StopMission();

        ZalnoviaSingleton<StatsManager>.Get.SetInt("ContiguousFailedOrAbortedRaceAttempts", 0);
    }

    /// <summary>
    /// Waits out the display delay once racing, then walks all placings in order. The player's blip
    /// and 1-based place are set. Off-screen NPCs get screen arrows from the player's screen point;
    /// on-screen NPCs get a place label. Leftover arrows are disabled, and outside racing the
    /// display is hidden.
    /// </summary>
    void UpdateRaceHUD()
    {
        if (m_eState == State.k_eRacing && m_trackPath != null)
        {
            if (Time.timeSinceLevelLoad > m_fStartTime + k_fShowRaceDisplayDelay)
            {
                int nBlipCount = 0;
                int nArrowCount = 0;
                
                int nNumRacers = m_NPCs.Length;
                int nRacersRemaining = m_placings.Length;

                // turn off start lights and show race display
                m_ingameHUD.EnableRaceStart(false);
                m_ingameHUD.EnableRaceDisplay(true);
                
                GameObject player = LevelManager.GetPlayer1();
                Vector2 vPlayerScreenPos = Camera.main.WorldToScreenPoint(player.transform.position);
                for (int i = 0; i < nRacersRemaining; i++)
                {
                    int nRacerIndex = m_placings[i];
                    if (nRacerIndex == -1) // player
                    {
                        // set blip
                        m_ingameHUD.SetRacerBlip(-1, CalculateNormalisedRaceDistance(m_racePos), m_playerBlipColour);

                        // record player position on HUD
                        int nPlayerIndex = m_ingameHUD.GetNumRacerPositions() - 1;
                        m_ingameHUD.SetRacerPosition(nPlayerIndex, i + 1);
                        m_ingameHUD.SetPlayerRacePosition(i + 1);
                    }
                    else
                    {
                        Transform transform = m_NPCs[nRacerIndex].m_object.transform;
                        Color colour = m_NPCs[nRacerIndex].m_colour;

                        // if offscreen: set arrow, otherwise set position
                        if (m_NPCs[nRacerIndex].m_carPhysics.IsOffScreen)
                        {
                            Vector3 vPos = transform.position;

                            // project vPos onto camera.forwards, if positive then we can't draw a behind arrow
                            // convert +vis to -vis and back
                            float proj = Vector3.Dot(Camera.main.transform.position - vPos, Camera.main.transform.forward);
                            // A non-negative projection means the NPC is at or behind the camera's
                            // plane. It is pushed just in front of the camera along the view
                            // direction, so its screen point lies on the correct side for the
                            // arrow.
                            if (proj >= 0f)
                                vPos = vPos + Camera.main.transform.forward * (proj + 0.1f);

                            Vector2 vWorldPos = Camera.main.WorldToScreenPoint(vPos);

                            m_ingameHUD.SetRacerArrow(nArrowCount++, vWorldPos, vPlayerScreenPos, colour);
                        }
                        else
                        {
                            // On-screen place labels use the NPC's own HUD slot, set up in
                            // SetupNPCs, not the placing order.
                            m_ingameHUD.SetRacerPosition(nRacerIndex, i + 1);
                        }
                        
                        // set blip
                        m_ingameHUD.SetRacerBlip(nBlipCount++, CalculateNormalisedRaceDistance(m_NPCs[nRacerIndex].m_racePos), colour);
                    }
                }

                // disable any unused arrows
                for (int i = nArrowCount; i < nNumRacers; i++)
                    m_ingameHUD.DisableRacerArrow(i);
            }
        }
        else
        {
            m_ingameHUD.EnableRaceDisplay(false);
        }
    }

    /// <summary>
    /// Converts a track position to a 0–1 share of the total path length for the HUD progress
    /// blips. With distances 0, 10, 25, 40, point 1 at proportion 0.5 gives 10 + 0.5 × 15 = 17.5,
    /// and 17.5 / 40 = 0.4375.
    /// </summary>
    float CalculateNormalisedRaceDistance(RacePosition racePos)
    {
        int nTrackPoint = racePos.m_nNearestTrackPoint;
        float fDist = m_trackDist[nTrackPoint];
        if (nTrackPoint < m_trackDist.Length - 1)
            fDist += racePos.m_fProportionToNext * (m_trackDist[nTrackPoint + 1] - m_trackDist[nTrackPoint]);

        return fDist / m_trackDist[m_trackDist.Length - 1];
    }

    // types ==================================================================
    enum State
    {
        k_eNone,
        k_eLoading,
        k_eWaiting,
        k_eStarting,
        k_eReadyToStart,
        k_eRacing,
        k_eFinishing
    }

    /// <summary>
    /// A value type: code must change entries through m_NPCs[i], since a local copy would leave the
    /// array unchanged.
    /// </summary>
    struct NPC
    {
        /// <summary>
        /// Whichever of the land or water object is currently active; finish detection, placings
        /// and the HUD read positions from it.
        /// </summary>
        public GameObject       m_object;
		public GameObject 		m_landObject;
		public GameObject 		m_waterObject;
        /// <summary>
        /// Set by DoWaterSwap; NPCs on water are skipped when choosing who gets a catch-up boost.
        /// </summary>
        public bool             m_onWater;
        /// <summary>
        /// Always the physics of the current body, refreshed by DoWaterSwap.
        /// </summary>
        public CarPhysics       m_carPhysics;
        public FollowPathAI     m_followPathAI;              // the follow path AI attached to the current racer object
        /// <summary>
        /// The NPC's own route; its point metadata, when present, carries the water-swap flags read
        /// in Update.
        /// </summary>
        public PointPathData    m_path;
        public RacePosition     m_racePos;
        public bool             m_finished;
        /// <summary>
        /// Starts at k_nNumNPCBoosts and drops by one each time Update grants a boost.
        /// </summary>
        public int              m_boostsRemaining;
        public Color            m_colour;
        /// <summary>
        /// Seconds left before path following is enabled; zero or less means the NPC is already
        /// driving.
        /// </summary>
        public float            m_startDelay;
    }
}
