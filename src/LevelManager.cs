/*
 * The running level, one per level scene, on the camera rig beside the level modes (EscapeMode,
 * RaceMode, AsyncRaceMode, Tutorial), the CameraScript and the IngameHUD. It holds player 1 (made
 * from the current vehicle's prefab when the scene places none) with its chosen controls, the
 * camera and its shakes, the heights that vehicles drive and fly at, real and play time, pause and
 * slow motion, scoring (the TV rating), checkpoints, and the pools of hit-me and powerup icons.
 * Its state machine waits until the player sets off (in a race, until the countdown ends), plays
 * until player 1 dies or the race finishes, shows the end for a few seconds, then leaves for the
 * front end. Most accessors are static so the many callers can reach them without a reference.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelManager : MonoBehaviour
{
	public enum ELevelState
	{
		k_eWaitToPlay,	// level loaded, waiting for the player to set off (or a race countdown to end)
		k_ePlaying,
		k_eGameOver,	// player 1 died or the race finished; the end shows for m_fGameOverTime
		k_eExit			// leaving the level; streaming and tile systems stop
	}

	public enum EPointsSource
	{
		k_eDestroyedProp,
		k_eHitTrafficCar,
		k_eKill,
		k_eTakedown,
		k_eRoadblock,
		k_eCheckpoint,
		k_eNotableEvent
	}

	/// <summary>
	/// One-off moments of a run; each scores k_eNotableEvent points the first time only.
	/// </summary>
	public enum ENotableEvents
	{
		k_eTank
	}

	const float k_fDefaultTimeScale = 1.0f;
	const float k_fDefaultFixedUpdate = 0.02f;
	const float k_fSlowMotionTimeScale = 0.2f;
	/// <summary>
	/// Real seconds slow motion takes to blend back to full speed.
	/// </summary>
	const float k_fSlowMotionBlendTime = 0.25f;
	/// <summary>
	/// Longest real-time step counted in one frame, so a stall does not jump timers.
	/// </summary>
	const float k_fMaxDeltaRealTime = 0.1f;
	const string k_sSmashBucks = "SmashBucks";
	const string k_sFrontEndLevel = "FrontEnd";

	// inspector: scene objects
	public GameObject m_player1;
	public GameObject m_player1Approach;		// sphere the tiles are approached by; made here when not set
	public Camera m_camera;					// defaults to the Camera under this object
	public Shader m_darkCarShader;
	public GameObject m_hitMeIconPrefab;
	public GameObject m_hitMeLaterIconPrefab;
	public GameObject m_powerupTargetReadyIconPrefab;
	public GameObject m_powerupTargetPickedIconPrefab;
	public GameObject m_powerupHitIconPrefab;

	// inspector: tuning
	public int m_nNumHitMeIcons = 10;
	public float m_fApproachRadius = 100f;
	public float m_fDriveHeight = 0f;
	public float m_fWaterDriveHeight = -1f;
	public float m_fWaterMeshHeight = -1f;
	public float m_fFlyHeight = 10f;
	public float m_fSlowMotionDuration = 1.5f;	// real seconds a timed slow motion lasts
	public float m_fGameOverTime = 5f;			// real seconds between the end of play and leaving
	public int m_nPointsPerSmashBuck = 10;
	/// <summary>
	/// Points for each EPointsSource, used when a caller passes no points of its own.
	/// </summary>
	public int[] m_nSourcePoints = new int[] { 10, 50, 250, 500, 300, 1000, 1000 };

	private static LevelManager g_instance;
	private static float ms_fRealTime;
	private static float ms_fDeltaRealTime;
	private static float ms_fPlayTime;
	private static int ms_nPlayerRaceFinishPosition;

	private ELevelState m_eState;
	private float m_fStateStartTime;		// RealTime the current state began
	private float m_fLastRealtimeSinceStartup;

	private CarPhysics m_player1CarPhysics;
	private Transform m_cameraTransform;
	private CameraScript m_cameraScript;
	private SimpleShakePosition m_cameraShakePosition;
	private SimpleShakeRotation m_cameraShakeRotation;
	private IngameHUD m_ingameHUD;
	private Tutorial m_tutorial;
	private RaceMode m_raceMode;
	private TileRandomiser m_tileRandomiser;
	private GameObject m_target;

	private bool m_bPaused;
	private bool m_bInSlowMotion;
	private float m_fSlowMotionEndTime;
	private float m_fTimeScale = k_fDefaultTimeScale;		// scale to run at when not paused
	private float m_fTargetTimeScale = k_fDefaultTimeScale;

	private int m_nTVRating;
	private int m_nNumCheckpointsHit;
	private bool[] m_bNotableEventsSeen;
	private bool m_bEnableHitIcons = true;
	private bool m_bUnloadAssets;

	private Stack<GameObject> m_hitMeIcons = new Stack<GameObject>();
	private Stack<GameObject> m_hitMeLaterIcons = new Stack<GameObject>();
	private GameObject[] m_powerupTargetReadyIcons = new GameObject[0];
	private GameObject[] m_powerupTargetPickedIcons = new GameObject[0];
	private GameObject[] m_powerupHitIcons = new GameObject[0];
	private int m_nNumPowerupTargetIcons;
	private int m_nNumPowerupHitIcons;

	// statics ================================================================
	public static LevelManager Get { get { return g_instance; } }
	public static bool IsValid { get { return g_instance != null; } }
	public static ELevelState State { get { return g_instance.m_eState; } }
	public static bool IsPaused { get { return g_instance != null && g_instance.m_bPaused; } }
	public static Tutorial Tutorial { get { return g_instance.m_tutorial; } }
	public static bool IsInTutorial { get { return g_instance != null && g_instance.m_tutorial != null && g_instance.m_tutorial.enabled; } }

	/// <summary>
	/// Seconds since the level loaded, counted whatever the time scale, so it runs on through
	/// pauses and slow motion.
	/// </summary>
	public static float RealTime { get { return ms_fRealTime; } }
	public static float DeltaRealTime { get { return ms_fDeltaRealTime; } }
	/// <summary>
	/// Scaled seconds spent in the playing state.
	/// </summary>
	public static float PlayTime { get { return ms_fPlayTime; } }

	/// <summary>
	/// 1-based place of player 1 at the end of the last race, 0 if it did not finish alive; kept
	/// after the level closes for the front end's reports.
	/// </summary>
	public static int PlayerRaceFinishPosition
	{
		get { return ms_nPlayerRaceFinishPosition; }
		set { ms_nPlayerRaceFinishPosition = value; }
	}

	public static GameObject GetPlayer1() { return g_instance.m_player1; }
	public static CarPhysics GetPlayer1CarPhysics() { return g_instance.m_player1CarPhysics; }
	public static Vector3 GetPlayer1Position() { return g_instance.m_player1.transform.position; }
	public static GameObject GetPlayer1Approach() { return g_instance.m_player1Approach; }
	public static bool IsPlayer1Alive() { return g_instance.m_player1CarPhysics != null && g_instance.m_player1CarPhysics.IsAlive; }

	public static Camera GetCamera() { return g_instance.m_camera; }
	public static Transform GetCameraTransform() { return g_instance.m_cameraTransform; }
	public static CameraScript GetCameraScript() { return g_instance.m_cameraScript; }
	public static SimpleShakePosition GetCameraShakePosition() { return g_instance.m_cameraShakePosition; }
	public static SimpleShakeRotation GetCameraShakeRotation() { return g_instance.m_cameraShakeRotation; }

	/// <summary>
	/// Height land vehicles drive at; water vehicles (bLandVehicle false) sit at the water drive
	/// height.
	/// </summary>
	public static float GetDriveHeight(bool bLandVehicle = true) { return bLandVehicle ? g_instance.m_fDriveHeight : g_instance.m_fWaterDriveHeight; }
	public static float GetFlyHeight() { return g_instance.m_fFlyHeight; }
	public static float GetWaterMeshHeight() { return g_instance.m_fWaterMeshHeight; }
	public static float GetDefaultTimeScale() { return k_fDefaultTimeScale; }
	public static float GetDefaultFixedUpdate() { return k_fDefaultFixedUpdate; }
	public static int GetTVRating() { return g_instance.m_nTVRating; }

	/// <summary>
	/// The object the player heads for (a checkpoint or the race's guide point); the track grows
	/// towards it.
	/// </summary>
	public static void SetTarget(GameObject target) { g_instance.m_target = target; }

	// properties =============================================================
	public bool IsInSlowMotion { get { return m_bInSlowMotion; } }
	public int NumCheckpointsHit { get { return m_nNumCheckpointsHit; } }
	public bool UnloadAssets { set { m_bUnloadAssets = value; } }

	/// <summary>
	/// While false, no hit-me icons are handed out, so props show none.
	/// </summary>
	public bool EnableHitIcons
	{
		get { return m_bEnableHitIcons; }
		set { m_bEnableHitIcons = value; }
	}

	public GameObject[] PowerupTargetReadyIcons { get { return m_powerupTargetReadyIcons; } }
	public GameObject[] PowerupTargetPickedIcons { get { return m_powerupTargetPickedIcons; } }
	public GameObject[] PowerupHitIcons { get { return m_powerupHitIcons; } }

	/// <summary>
	/// Setting a count makes sure that many ready and picked icons exist, made hidden from their
	/// prefabs.
	/// </summary>
	public int NumPowerupTargetIcons
	{
		get { return m_nNumPowerupTargetIcons; }
		set
		{
			m_nNumPowerupTargetIcons = value;
			m_powerupTargetReadyIcons = GrowIcons(m_powerupTargetReadyIcons, value, m_powerupTargetReadyIconPrefab, "PowerupTargetReadyIcon");
			m_powerupTargetPickedIcons = GrowIcons(m_powerupTargetPickedIcons, value, m_powerupTargetPickedIconPrefab, "PowerupTargetPickedIcon");
		}
	}

	public int NumPowerupHitIcons
	{
		get { return m_nNumPowerupHitIcons; }
		set
		{
			m_nNumPowerupHitIcons = value;
			m_powerupHitIcons = GrowIcons(m_powerupHitIcons, value, m_powerupHitIconPrefab, "PowerupHitIcon");
		}
	}

	// lifecycle ==============================================================
	void Awake()
	{
		g_instance = this;

		ms_fRealTime = 0f;
		ms_fDeltaRealTime = 0f;
		ms_fPlayTime = 0f;
		m_fLastRealtimeSinceStartup = Time.realtimeSinceStartup;

		if (m_camera == null)
			m_camera = GetComponentInChildren<Camera>();

		m_cameraTransform = m_camera.transform;
		m_cameraScript = GetComponent<CameraScript>();
		m_cameraShakePosition = m_camera.GetComponent<SimpleShakePosition>();
		m_cameraShakeRotation = m_camera.GetComponent<SimpleShakeRotation>();
		m_ingameHUD = GetComponent<IngameHUD>();
		m_tutorial = GetComponent<Tutorial>();
		m_raceMode = GetComponent<RaceMode>();

		// Without a car placed in the scene, player 1 is the current vehicle's prefab, upgraded.
		if (m_player1 == null)
		{
			GameManager gameManager = ZalnoviaSingleton<GameManager>.Get;
			m_player1 = Instantiate(Resources.Load(gameManager.GetCurrentVehicleGamePrefabName())) as GameObject;
			gameManager.ApplyStatsToPhysics(m_player1, gameManager.CurrentVehicle);
		}
		m_player1CarPhysics = m_player1.GetComponent<CarPhysics>();
		// Held where it stands while the track streams in under it (and through a race's countdown,
		// when its car physics is off); play lets it drive and fall.
		if (m_player1CarPhysics != null)
		{
			m_player1CarPhysics.GroundDetectionEnabled = false;
			m_player1.rigidbody.isKinematic = true;
		}

		// The approach sphere is what road sections and tile cells see coming (on its own layer, a
		// body so that their triggers fire); the track's tiles are approached by it.
		if (m_player1Approach == null)
		{
			m_player1Approach = new GameObject("Player1Approach");
			m_player1Approach.layer = CollisionLayers.k_nApproach;
			m_player1Approach.AddComponent<Rigidbody>().isKinematic = true;
			SphereCollider sphere = m_player1Approach.AddComponent<SphereCollider>();
			sphere.isTrigger = true;
			sphere.radius = m_fApproachRadius;
		}
		m_player1Approach.transform.position = m_player1.transform.position;

		m_bNotableEventsSeen = new bool[System.Enum.GetValues(typeof(ENotableEvents)).Length];

		for (int i = 0; i < m_nNumHitMeIcons; i++)
		{
			AddToPool(m_hitMeIcons, m_hitMeIconPrefab);
			AddToPool(m_hitMeLaterIcons, m_hitMeLaterIconPrefab);
		}

		ChangeState(ELevelState.k_eWaitToPlay);
	}

	void Start()
	{
		if (m_cameraScript != null)
			m_cameraScript.Target = m_player1.transform;

		// Player 1 steers with the control type chosen in the options.
		ControlManager controlManager = m_player1.GetComponent<ControlManager>();
		if (controlManager != null)
			controlManager.SelectControlType(ZalnoviaSingleton<GameManager>.Get.ControlType);
	}

	/// <summary>
	/// Time runs at full speed again once the level is gone, however it was left.
	/// </summary>
	void OnDestroy()
	{
		if (g_instance == this)
			g_instance = null;

		Time.timeScale = k_fDefaultTimeScale;
		Time.fixedDeltaTime = k_fDefaultFixedUpdate;
	}

	void Update()
	{
		float fNow = Time.realtimeSinceStartup;
		ms_fDeltaRealTime = Mathf.Clamp(fNow - m_fLastRealtimeSinceStartup, 0f, k_fMaxDeltaRealTime);
		m_fLastRealtimeSinceStartup = fNow;
		ms_fRealTime += ms_fDeltaRealTime;

		m_player1Approach.transform.position = m_player1.transform.position;

		if (m_target != null && m_tileRandomiser != null)
			m_tileRandomiser.TargetPoint = m_target.transform.position;

		if (m_bUnloadAssets)
		{
			m_bUnloadAssets = false;
			Resources.UnloadUnusedAssets();
		}

		UpdateSlowMotion();

		switch (m_eState)
		{
			case ELevelState.k_eWaitToPlay:
				if (IsReadyToPlay())
					ChangeState(ELevelState.k_ePlaying);
				break;

			case ELevelState.k_ePlaying:
				ms_fPlayTime += Time.deltaTime;

				// A race ends through RaceFinished, sent by RaceMode once it has seen the death.
				if (!IsPlayer1Alive() && !IsRacing())
				{
					// In the guided tutorial steps the car is put back and the step rerun.
					if (IsInTutorial && !m_tutorial.IsReadyToPlay)
					{
						if (!m_tutorial.IsRestarting)
							m_tutorial.RestartCurrent();
					}
					else
					{
						ChangeState(ELevelState.k_eGameOver);
					}
				}
				break;

			case ELevelState.k_eGameOver:
				if (RealTime >= m_fStateStartTime + m_fGameOverTime)
					ChangeState(ELevelState.k_eExit);
				break;
		}
	}

	/// <summary>
	/// A race waits for RaceMode's countdown; otherwise play starts once the track is up, no
	/// cutscene or popup holds the player, and the player touches the screen or applies throttle.
	/// </summary>
	private bool IsReadyToPlay()
	{
		if (IsRacing())
			return m_raceMode.IsReadyToStart;

		if ((m_tileRandomiser != null && !m_tileRandomiser.IsInitialised) || IsCutsceneControlling(m_player1) || ZalnoviaSingleton<GameManager>.Get.IsPopupVisible())
			return false;

		return Input.touchCount > 0 || Input.GetMouseButton(0) || m_player1CarPhysics.GetThrottle() > 0f;
	}

	private bool IsRacing()
	{
		return m_raceMode != null && m_raceMode.enabled;
	}

	private void ChangeState(ELevelState eState)
	{
		m_eState = eState;
		m_fStateStartTime = RealTime;

		if (eState == ELevelState.k_ePlaying)
		{
			if (m_player1CarPhysics != null)
			{
				m_player1CarPhysics.GroundDetectionEnabled = true;
				m_player1.rigidbody.isKinematic = false;
			}

			// A run starts: single-run objectives count afresh, and outside the tutorial (which
			// starts it at its own step) the attackers' progression runs.
			ZalnoviaSingleton<ObjectivesManager>.Get.ResetPerRunObjectives();
			if (!IsInTutorial && ProgressionData.IsValid)
				ProgressionData.Get.StartProgression();
		}
		else if (eState == ELevelState.k_eGameOver)
		{
			EndSlowMotion(false);
			EndRun();
		}
		else if (eState == ELevelState.k_eExit)
		{
			// The front end's Play starts an escape run; a race is started by its own screen.
			ZalnoviaSingleton<GameManager>.Get.CurrentLevelType = GameManager.ELevelType.k_eEscape;
			ZalnoviaSingleton<GameManager>.Get.LoadLevel(k_sFrontEndLevel);
		}
	}

	/// <summary>
	/// Sent by RaceMode to its own object when the race is over.
	/// </summary>
	void RaceFinished()
	{
		ChangeState(ELevelState.k_eGameOver);
	}

	/// <summary>
	/// Banks the run: smash runs pay the TV rating as smash bucks, count towards the run stats
	/// and raise the wanted level, a tutorial run marks the tutorial done (the run after it, its
	/// second run), and the objectives it completed are scored and give way to the next.
	/// </summary>
	private void EndRun()
	{
		StatsManager stats = ZalnoviaSingleton<StatsManager>.Get;
		stats.IncrementInt("TotalRuns", 1);

		if (IsInTutorial)
			m_tutorial.Finish();
		else if (Tutorial.CompletedRun1 && !ZalnoviaSingleton<GameManager>.Get.IsInRaceMode())
			Tutorial.CompletedRun2 = true;

		if (!ZalnoviaSingleton<GameManager>.Get.IsInRaceMode())
		{
			int nSmashBucks = m_nTVRating / m_nPointsPerSmashBuck;
			ZalnoviaSingleton<ZalnoviaStore>.Get.CurrencyAddToBalance(k_sSmashBucks, nSmashBucks, true);
			stats.IncrementInt("TotalSmashBucksEarned", nSmashBucks);
			stats.IncrementInt("SmashRunsCompletedSinceFirstTimeRaceWin", 1);
			ZalnoviaSocial.Get.ReportScore("TopTVRating", m_nTVRating);
			// A star more (to the maximum), worn off from now on.
			ZalnoviaSingleton<GameManager>.Get.WantedLevel++;
		}

		ObjectivesManager objectives = ZalnoviaSingleton<ObjectivesManager>.Get;
		objectives.ScoreCompletedObjectives();
		objectives.RefreshActiveObjectivesList();
		objectives.SaveProgress();
	}

	// player =================================================================
	public bool IsAPlayer(GameObject obj)
	{
		return obj != null && obj == m_player1;
	}

	/// <summary>
	/// Whether obj is still in play: a vehicle counts while its car is alive.
	/// </summary>
	public bool IsAlive(GameObject obj)
	{
		CarPhysics carPhysics = obj.GetComponent<CarPhysics>();
		return m_eState != ELevelState.k_eExit && (carPhysics == null || carPhysics.IsAlive);
	}

	/// <summary>
	/// Makes newPlayer player 1 at nHealth: it takes over the old car's velocity and powerups, the
	/// camera and the attackers follow it, and the old car is hidden.
	/// </summary>
	public void SwapPlayer(GameObject newPlayer, int nHealth)
	{
		GameObject oldPlayer = m_player1;
		if (newPlayer == oldPlayer)
			return;

		m_player1 = newPlayer;
		m_player1CarPhysics = newPlayer.GetComponent<CarPhysics>();

		if (oldPlayer.rigidbody != null && newPlayer.rigidbody != null)
			newPlayer.rigidbody.velocity = oldPlayer.rigidbody.velocity;

		TouchPowerupControl powerupControl = newPlayer.GetComponent<TouchPowerupControl>();
		if (powerupControl != null)
		{
			powerupControl.EnsurePowerupsExist();
			powerupControl.TransferFrom(oldPlayer);
		}

		if (m_player1CarPhysics != null)
			m_player1CarPhysics.Revive(nHealth);

		// The new vehicle steers with the chosen controls, as player 1 did from the start.
		ControlManager controlManager = newPlayer.GetComponent<ControlManager>();
		if (controlManager != null)
			controlManager.SelectControlType(ZalnoviaSingleton<GameManager>.Get.ControlType);

		oldPlayer.SetActive(false);

		if (m_cameraScript != null)
			m_cameraScript.Target = newPlayer.transform;

		if (AttackAIManager.IsValid)
			AttackAIManager.Get.OnPlayerVehicleSwap(newPlayer);
	}

	public void KillPlayer()
	{
		m_player1CarPhysics.Kill(CarPhysics.EDeathType.k_eNone);
	}

	/// <summary>
	/// Nearest live attacker within fRadius of vPos, or null.
	/// </summary>
	public GameObject GetClosestAttacker(Vector3 vPos, float fRadius)
	{
		if (!AttackAIManager.IsValid)
			return null;

		GameObject closest = null;
		float fClosestSq = fRadius * fRadius;
		AttackAIManager.AttackerInstance[][] attackerLists = { AttackAIManager.Get.CopAttackers, AttackAIManager.Get.SpecialAttackers };

		foreach (AttackAIManager.AttackerInstance[] attackers in attackerLists)
		{
			if (attackers == null)
				continue;

			foreach (AttackAIManager.AttackerInstance attacker in attackers)
			{
				if (attacker == null || attacker.CachedGameObject == null || !attacker.CachedGameObject.activeInHierarchy || !attacker.CachedCarPhysics.IsAlive)
					continue;

				float fDistSq = (attacker.CachedTransform.position - vPos).sqrMagnitude;
				if (fDistSq <= fClosestSq)
				{
					fClosestSq = fDistSq;
					closest = attacker.CachedGameObject;
				}
			}
		}

		return closest;
	}

	// track ==================================================================
	public void SetTileRandomiser(TileRandomiser randomiser)
	{
		m_tileRandomiser = randomiser;
	}

	public RoadAIJunction GetClosestJunction(Vector3 vPos, float fRadius)
	{
		if (m_tileRandomiser == null || m_tileRandomiser.RoadNetwork == null)
			return null;

		return m_tileRandomiser.RoadNetwork.GetClosestJunction(vPos, fRadius);
	}

	/// <summary>
	/// True while a playing cutscene (the track's intro or the tutorial's) animates obj.
	/// </summary>
	public bool IsCutsceneControlling(GameObject obj)
	{
		return IsControlledBy(m_tileRandomiser != null ? m_tileRandomiser.IntroCutscene : null, obj)
			|| IsControlledBy(m_tutorial != null ? m_tutorial.Cutscene : null, obj);
	}

	private static bool IsControlledBy(Cutscene cutscene, GameObject obj)
	{
		if (cutscene == null || !cutscene.IsPlaying() || cutscene.m_actors == null)
			return false;

		foreach (Cutscene.Actor actor in cutscene.m_actors)
		{
			if (actor.m_bPlaying && actor.m_oGameObject == obj)
				return true;
		}

		return false;
	}

	// HUD ====================================================================
	public IngameHUD GetIngameHUD()
	{
		return m_ingameHUD;
	}

	/// <summary>
	/// The in-play HUD (touch pads, trajectories) shows only while the level is on and no cutscene
	/// holds the camera.
	/// </summary>
	public bool IsHUDWanted()
	{
		return (m_eState == ELevelState.k_eWaitToPlay || m_eState == ELevelState.k_ePlaying) && !IsCutsceneControlling(m_camera.gameObject);
	}

	public bool IsGameOver()
	{
		return m_eState == ELevelState.k_eGameOver || m_eState == ELevelState.k_eExit;
	}

	// pause and slow motion ==================================================
	public void PauseGame()
	{
		m_bPaused = true;
		Time.timeScale = 0f;
	}

	public void UnPauseGame()
	{
		m_bPaused = false;
		SetTimeScale(m_fTimeScale);
	}

	/// <summary>
	/// Slows the game down. A timed slow motion ends by itself after m_fSlowMotionDuration real
	/// seconds; an untimed one lasts until EndSlowMotion. The slow down is at once when bImmediate,
	/// otherwise it blends in.
	/// </summary>
	public void DoSlowMotion(bool bTimed, bool bImmediate)
	{
		m_bInSlowMotion = true;
		m_fSlowMotionEndTime = bTimed ? RealTime + m_fSlowMotionDuration : float.PositiveInfinity;
		m_fTargetTimeScale = k_fSlowMotionTimeScale;

		if (bImmediate)
			SetTimeScale(k_fSlowMotionTimeScale);
	}

	/// <summary>
	/// Back to full speed, blended over k_fSlowMotionBlendTime when bBlend, otherwise at once.
	/// </summary>
	public void EndSlowMotion(bool bBlend)
	{
		m_bInSlowMotion = false;
		m_fTargetTimeScale = k_fDefaultTimeScale;

		if (!bBlend)
			SetTimeScale(k_fDefaultTimeScale);
	}

	private void UpdateSlowMotion()
	{
		if (m_bInSlowMotion && RealTime >= m_fSlowMotionEndTime)
			EndSlowMotion(true);

		if (m_fTimeScale != m_fTargetTimeScale)
		{
			float fStep = (k_fDefaultTimeScale - k_fSlowMotionTimeScale) * DeltaRealTime / k_fSlowMotionBlendTime;
			SetTimeScale(Mathf.MoveTowards(m_fTimeScale, m_fTargetTimeScale, fStep));
		}
	}

	/// <summary>
	/// The fixed step shrinks with the time scale, so physics stays smooth in slow motion. While
	/// paused the scale is only remembered.
	/// </summary>
	private void SetTimeScale(float fTimeScale)
	{
		m_fTimeScale = fTimeScale;

		if (!m_bPaused)
		{
			Time.timeScale = fTimeScale;
			Time.fixedDeltaTime = k_fDefaultFixedUpdate * fTimeScale;
		}
	}

	// scoring ================================================================
	/// <summary>
	/// Only a live player 1 in play scores, and in the tutorial only once its guided steps are
	/// over.
	/// </summary>
	public bool CanScore()
	{
		return m_eState == ELevelState.k_ePlaying && IsPlayer1Alive() && (!IsInTutorial || m_tutorial.IsReadyToPlay);
	}

	/// <summary>
	/// Adds nPoints (or the source's own points when 0) to the TV rating and shows them at tScoreAt
	/// when given.
	/// </summary>
	public void UpdatePlayerScore(EPointsSource eSource, Transform tScoreAt, int nPoints)
	{
		if (!CanScore())
			return;

		if (nPoints == 0)
			nPoints = m_nSourcePoints[(int)eSource];

		m_nTVRating += nPoints;

		if (tScoreAt != null && m_ingameHUD != null)
			m_ingameHUD.ShowScoreHUDText(nPoints, tScoreAt);
	}

	public void ScoreKill(GameObject victim, bool bShowScore)
	{
		UpdatePlayerScore(EPointsSource.k_eKill, bShowScore ? victim.transform : null, 0);
	}

	public void ScoreTakedown(GameObject victim)
	{
		UpdatePlayerScore(EPointsSource.k_eTakedown, victim.transform, 0);
	}

	public void RoadblockHit()
	{
		UpdatePlayerScore(EPointsSource.k_eRoadblock, null, 0);
	}

	/// <summary>
	/// Called by EscapeMode when player 1 reaches its checkpoint.
	/// </summary>
	public void CheckpointHit()
	{
		m_nNumCheckpointsHit++;
		UpdatePlayerScore(EPointsSource.k_eCheckpoint, m_player1.transform, 0);
	}

	public void SetNotableEvent(ENotableEvents eEvent)
	{
		if (!m_bNotableEventsSeen[(int)eEvent])
		{
			m_bNotableEventsSeen[(int)eEvent] = true;
			UpdatePlayerScore(EPointsSource.k_eNotableEvent, null, 0);
		}
	}

	// icons ==================================================================
	/// <summary>
	/// A hidden icon from the pool for a breakable prop, or null when the pool is empty or hit
	/// icons are off; hand it back with ReturnHitMeIconInstance.
	/// </summary>
	public GameObject GetHitMeIconInstance()
	{
		return (m_bEnableHitIcons && m_hitMeIcons.Count > 0) ? m_hitMeIcons.Pop() : null;
	}

	public GameObject GetHitMeLaterIconInstance()
	{
		return (m_bEnableHitIcons && m_hitMeLaterIcons.Count > 0) ? m_hitMeLaterIcons.Pop() : null;
	}

	public void ReturnHitMeIconInstance(GameObject icon)
	{
		icon.SetActive(false);
		m_hitMeIcons.Push(icon);
	}

	public void ReturnHitMeLaterIconInstance(GameObject icon)
	{
		icon.SetActive(false);
		m_hitMeLaterIcons.Push(icon);
	}

	private static void AddToPool(Stack<GameObject> pool, GameObject prefab)
	{
		if (prefab != null)
		{
			GameObject icon = Instantiate(prefab) as GameObject;
			icon.SetActive(false);
			pool.Push(icon);
		}
	}

	/// <summary>
	/// Returns icons with at least nCount entries, the new ones made hidden from prefab (or empty
	/// objects when there is none).
	/// </summary>
	private static GameObject[] GrowIcons(GameObject[] icons, int nCount, GameObject prefab, string sName)
	{
		if (icons.Length >= nCount)
			return icons;

		GameObject[] grown = new GameObject[nCount];
		System.Array.Copy(icons, grown, icons.Length);

		for (int i = icons.Length; i < nCount; i++)
		{
			grown[i] = (prefab != null) ? Instantiate(prefab) as GameObject : new GameObject(sName);
			grown[i].SetActive(false);
		}

		return grown;
	}
}
