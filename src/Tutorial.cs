/*
 * Runs a first-run tutorial as one long coroutine and records in player prefs which tutorials are
 * done. Start builds a pool of hidden props, captures the player's reset position and starts
 * TutorialCoroutine. That coroutine moves through six timed or goal-based steps and calls
 * ResetBetweenTasks between them, which shows a message, repositions the car and rebuilds the
 * track. Other objects call RestartCurrent, which sets a flag the step loops check every frame.
 * They also call RoadSectionApproach and RoadSectionUnapproach to place props on road sections and
 * take them back into the pool. The static completion flags are shared across instances and must
 * be loaded through Init before Awake reads them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Tutorial : MonoBehaviour {
	/// <summary>
	/// Single combined progress key; DoBackwardsCompatibilityStuff reads it and maps it onto the
	/// four separate flags below.
	/// </summary>
	private const string k_sTutorialCompletePrefsKey = "TutorialComplete";
	private const string k_sTutorialRun1CompletePrefsKey = "DoneTutorialRun1";
	private const string k_sTutorialRun2CompletePrefsKey = "DoneTutorialRun2";
	private const string k_sCompletedPowersTutorialPrefsKey = "CompletedPowersTutorial";
	private const string k_sCompletedCarUpgradeTutorialPrefsKey = "CompletedCarUpgradeTutorial";
	private const string k_sSheetTitle = "Messages";
	private const string k_sInterstitialMessagesSheetTitle = "FrontEnd";
	/// <summary>
	/// Initial size of the prop pool built in Start; RoadSectionApproach can instantiate more when
	/// the pool runs dry.
	/// </summary>
	private const int k_nMaxNoobProps = 20;
	private delegate IEnumerator TutorialStep();
	/// <summary>
	/// Only tells ResetBetweenTasks whether to turn on prop spawning; it is set to k_eStepSmash
	/// just before the reset that leads into the smash step.
	/// </summary>
	private enum ERun1Stage {
		k_eStepUnknown = 0,
		k_eStepSmash = 1,
	};
	public float m_fDriveStraightTime = 5.0f;
	public float m_fDriveSteeringTime = 8.0f;
	public int m_nPropsToSmash = 10;
	public float m_fTutorialPropSpacing = 10.0f;
	public float m_fFadeTime = 0.5f;
	public float m_fFadeWaitTime = 0.5f;
	public string m_introCutscenePrefab = string.Empty;
	public GameObject[] m_tutorialProps;
	public string m_successUIPrefabName;
	public AudioClip m_successSound;
	public string[] m_successStrings;
	public string[] m_failureStrings;
	private GameObject m_player;
	private IngameHUD m_hud;
	private TouchFollowControl m_touchControl;
	private CarPhysics m_carPhysics;
	private CarSound m_carSound;
	/// <summary>
	/// Countdown shared by the drive-straight and steering steps; it only drops on frames with
	/// throttle held.
	/// </summary>
	private float m_fTimer;
	private string m_controlPrompt;
	private bool m_bReadyToPlay;
	/// <summary>
	/// Set by RestartCurrent and polled by the step loops; ResetBetweenTasks reads it to choose a
	/// failure message over a success message and to keep the props. RestartCoroutine clears it
	/// only after that reset has finished.
	/// </summary>
	private bool m_bRestartCurrent;
	/// <summary>
	/// While true, RoadSectionApproach places props on sections as they are approached.
	/// </summary>
	private bool m_bSpawnProps;
	/// <summary>
	/// Pool of inactive props ready to place; props move to m_usedNoobProps when placed and come
	/// back when their section is unapproached.
	/// </summary>
	private LinkedList<GameObject> m_freeNoobProps;
	private LinkedList<GameObject> m_usedNoobProps;
	private Dictionary<GameObject, RoadAISection> m_noobPropSections = new Dictionary<GameObject, RoadAISection> ();
	private AudioSource m_audioSource;
	private GameObject m_successUI;
	private UILabel m_successLabel;
	private Cutscene m_introCutscene;
	/// <summary>
	/// Static cache of the persisted flags; it stays false until DoBackwardsCompatibilityStuff
	/// loads it, so Init has to run first.
	/// </summary>
	private static bool m_bCompletedTutorialRun1;
	private static bool m_bCompletedTutorialRun2;
	private static bool m_bCompletedPowersTutorial;
	private static bool m_bCompletedCarUpgradeTutorial;
	private ERun1Stage m_eRun1Stage = ERun1Stage.k_eStepUnknown;
	/// <summary>
	/// Position captured in Start; every reset that moves the player sends it back here with
	/// identity rotation.
	/// </summary>
	private Vector3 m_playerResetPos;
	public bool IsReadyToPlay { get { return this.m_bReadyToPlay; } }
	
	public bool IsRestarting { get { return this.m_bRestartCurrent; } }
	
	public bool CutsceneActive { get { return this.m_introCutscene != null && this.m_introCutscene.IsPlaying(); } }
	
	public Cutscene Cutscene { get { return this.m_introCutscene; } }
	
	public static bool CompletedRun1 {
		get { return Tutorial.m_bCompletedTutorialRun1; }
		
		// Writes to prefs only when the value actually changes, so repeated assignments of the
		// same value cost nothing.
		set {
			if (Tutorial.m_bCompletedTutorialRun1 != value) {
				Tutorial.m_bCompletedTutorialRun1 = value;
				ZalnoviaPlayerPrefs.SetInt (Tutorial.k_sTutorialRun1CompletePrefsKey, (value) ? 1 : 0);
			}
		}
	}
	
	public static bool CompletedRun2 {
		get { return Tutorial.m_bCompletedTutorialRun2; }
		
		set {
			if (Tutorial.m_bCompletedTutorialRun2 != value) {
				Tutorial.m_bCompletedTutorialRun2 = value;
				ZalnoviaPlayerPrefs.SetInt (Tutorial.k_sTutorialRun2CompletePrefsKey, (value) ? 1 : 0);
			}
		}
	}
	
	public static bool CompletedPowersTutorial {
		get { return Tutorial.m_bCompletedPowersTutorial; }
		
		set {
			if (Tutorial.m_bCompletedPowersTutorial != value) {
				Tutorial.m_bCompletedPowersTutorial = value;
				ZalnoviaPlayerPrefs.SetInt (Tutorial.k_sCompletedPowersTutorialPrefsKey, (value) ? 1 : 0);
			}
		}
	}
	
	public static bool CompletedCarUpgradeTutorial {
		get { return Tutorial.m_bCompletedCarUpgradeTutorial; }
		
		set {
			if (Tutorial.m_bCompletedCarUpgradeTutorial != value) {
				Tutorial.m_bCompletedCarUpgradeTutorial = value;
				ZalnoviaPlayerPrefs.SetInt (Tutorial.k_sCompletedCarUpgradeTutorialPrefsKey, (value) ? 1 : 0);
			}
		}
	}
	
	public static bool CompletedAllTutorialRuns { get { return Tutorial.CompletedRun1 && Tutorial.CompletedRun2; } }
	
	/// <summary>
	/// Loads the persisted flags; call this before any Tutorial Awake, or CompletedRun1 reads false
	/// and the tutorial starts.
	/// </summary>
	public static void Init () {
		DoBackwardsCompatibilityStuff ();
	}
	
	private void Awake () {
		// The component turns itself on when run 1 is unfinished or a start is forced; EscapeMode
		// stays off until the checkpoint step turns it on.
		bool bStartTutorial = !Tutorial.CompletedRun1;
		
		if (bStartTutorial || ZalnoviaSingleton<GameManager>.Get.ForceTutorialStart) {
			this.enabled = true;
		}
		
		this.m_bReadyToPlay = false;
		this.m_bRestartCurrent = false;
		this.m_bSpawnProps = false;
		
		if (this.enabled) {
			EscapeMode escape = GetComponent<EscapeMode> ();
			
			escape.Enable (false);
		}
	}
	
	private void Start () {
		this.m_player = LevelManager.GetPlayer1 ();
		this.m_hud = LevelManager.Get.GetIngameHUD ();
		this.m_touchControl = this.m_player.GetComponent<TouchFollowControl> ();
		this.m_carPhysics = this.m_player.GetComponent<CarPhysics> ();
		this.m_carSound = this.m_player.GetComponent<CarSound> ();
		
		// Players who have finished run 1 get no sound, success UI or prop pool; only the main
		// tutorial path uses them.
		if (!Tutorial.CompletedRun1) {
			if (this.m_successSound != null) {
				this.m_audioSource = gameObject.AddComponent<AudioSource> ();
				this.m_audioSource.playOnAwake = false;
				this.m_audioSource.clip = this.m_successSound;
				this.m_audioSource.loop = false;
			}
			
			if (!string.IsNullOrEmpty (this.m_successUIPrefabName)) {
				// If the prefab name is set but the load fails, a warning is logged and
				// m_successUI stays null; ResetBetweenTasks then skips every message step.
				GameObject successUIPrefab = (GameObject) Resources.Load (this.m_successUIPrefabName, typeof (GameObject) );
				
				if (successUIPrefab != null) {
					this.m_successUI = GameObject.Instantiate (successUIPrefab, Vector3.zero, Quaternion.identity) as GameObject;
					
					if (this.m_successUI != null) {
						this.m_successLabel = this.m_successUI.GetComponentInChildren<UILabel> ();
					}
					
					this.m_successUI.SetActive (false);
				} else {
					Debug.LogWarning ("Unable to create or tutorial success prefab");
				}
			}
			
			this.m_freeNoobProps = new LinkedList<GameObject> ();
			this.m_usedNoobProps = new LinkedList<GameObject> ();
			
			for (int nCurProp = 0; nCurProp < Tutorial.k_nMaxNoobProps; ++nCurProp) {
				// Each pooled prop is a random pick from m_tutorialProps, so the array needs at
				// least one prefab.
				GameObject curPropPrefab = this.m_tutorialProps[Random.Range (0, this.m_tutorialProps.Length)];
				GameObject curProp = GameObject.Instantiate (curPropPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				
				// Saves the prop's state so that RestoreObjectState can later reset it to a new
				// position and rotation when it is reused.
				GameObjectRestoreBehaviour.SaveObjectState (curProp);
				curProp.SetActive (false);
				this.m_freeNoobProps.AddLast (curProp);
			}
			
			this.m_playerResetPos = this.m_player.transform.position;
			StartCoroutine (TutorialCoroutine () );
		} else {
			StartCoroutine (PowersTutorialCoroutine ());
		}
	}
	
	private void Update () {
	}
	
	/// <summary>
	/// Loads the four flags, then applies the combined key. A value of 0 changes nothing and 1
	/// marks run 1 done. A value of 2 also marks the powers tutorial, and any other nonzero value
	/// marks all four. Assignments go through the setters, so the separate keys are written too.
	/// </summary>
	public static void DoBackwardsCompatibilityStuff () {
		Tutorial.m_bCompletedTutorialRun1 = (ZalnoviaPlayerPrefs.GetInt (k_sTutorialRun1CompletePrefsKey, 0) == 1);
		Tutorial.m_bCompletedTutorialRun2 = (ZalnoviaPlayerPrefs.GetInt (k_sTutorialRun2CompletePrefsKey, 0) == 1);
		Tutorial.m_bCompletedPowersTutorial = (ZalnoviaPlayerPrefs.GetInt (k_sCompletedPowersTutorialPrefsKey, 0) == 1);
		Tutorial.m_bCompletedCarUpgradeTutorial = (ZalnoviaPlayerPrefs.GetInt (k_sCompletedCarUpgradeTutorialPrefsKey, 0) == 1);
		
		int nOldTutorialComplete = ZalnoviaPlayerPrefs.GetInt (k_sTutorialCompletePrefsKey, 0);
		switch (nOldTutorialComplete) {
			case 0:
				break;
			case 1:
				Tutorial.CompletedRun1 = true;
				break;
			case 2:
				Tutorial.CompletedRun1 = true;
				Tutorial.CompletedPowersTutorial = true;
				break;
			default:
				Tutorial.CompletedRun1 = true;
				Tutorial.CompletedCarUpgradeTutorial = true;
				Tutorial.CompletedPowersTutorial = true;
				Tutorial.CompletedRun2 = true;
				break;
		}
	}
	
	/// <summary>
	/// Goes through the setters, so each flag that was true is also written back to prefs as 0.
	/// </summary>
	public static void ResetProgress () {
		CompletedRun1 = false;
		CompletedRun2 = false;
		CompletedCarUpgradeTutorial = false;
		CompletedPowersTutorial = false;
		ZalnoviaPlayerPrefs.SetInt (k_sTutorialCompletePrefsKey, 0);
	}
	
	/// <summary>
	/// Only raises a flag; the running step loop picks it up on its next frame and runs
	/// RestartCoroutine.
	/// </summary>
	public void RestartCurrent () {
		this.m_bRestartCurrent = true;
	}
	
	private IEnumerator RestartCoroutine () {
		ClearPrompt ();
		// The flag has to stay set during this reset so that ResetBetweenTasks shows a failure
		// message and leaves spawned props in place.
		yield return StartCoroutine (ResetBetweenTasks ());
		this.m_bRestartCurrent = false;
	}
	
	private IEnumerator TutorialCoroutine () {
		LevelManager levelManager = LevelManager.Get;
		TileRandomiser randomiser = TileRandomiser.Get;
		StatsManager statsManager = ZalnoviaSingleton<StatsManager>.Get;
		GameManager gameManager = ZalnoviaSingleton<GameManager>.Get;
		
		ZalnoviaAnalytics.Log ("Tutorial2.Start", ZalnoviaAnalytics.EAnalyticsProvider.k_eAll);
		
		this.m_eRun1Stage = ERun1Stage.k_eStepUnknown;
		
		// The car is invincible and traffic is off through the guided steps; both are undone at
		// the start of the evade step.
		this.m_carPhysics.Invincible = true;
		TrafficManager.Get.enabled = false;
		Time.timeScale = LevelManager.GetDefaultTimeScale ();
		Time.fixedDeltaTime = LevelManager.GetDefaultFixedUpdate ();
		
		randomiser.EnableTransitions = false;
		randomiser.Mode = TileRandomiser.EMode.k_eTutorial;
		// Each step's reset callback swaps in a new tile sequence; the true/false argument differs
		// between steps and is passed unchanged.
		randomiser.SetTutorialTiles (new int[] { 1, 0, 8, 11 }, false);
		
		this.m_hud.EnableScoringDisplays (false);
		this.m_hud.EnableDamageBar (false);
		this.m_hud.SetPowerDisplayActive (false);
		levelManager.EnableHitIcons = false;
		
		// CurrentTile is read only after the randomiser reports it is initialised and one more
		// frame has passed.
		while (!randomiser.IsInitialised) {
			yield return null;
		}
		
		yield return null;
		
		TrackTile currTile = randomiser.CurrentTile;
		
		if (this.m_introCutscenePrefab.Length != 0) {
			GameObject cutscene = Resources.Load (this.m_introCutscenePrefab) as GameObject;
			
			if (cutscene != null) {
				this.m_introCutscene = (GameObject.Instantiate (cutscene) as GameObject).GetComponent<Cutscene> ();
			}
		}
		
		if (this.m_introCutscene != null) {
			// The cutscene is parented to the first tile at its origin, so it plays where that
			// tile sits.
			this.m_introCutscene.transform.parent = currTile.transform;
			this.m_introCutscene.transform.localPosition = Vector3.zero;
			this.m_introCutscene.Play ();
			
			while (this.m_introCutscene.IsPlaying ()) {
				yield return null;
			}
		}
		
		this.m_touchControl.enabled = false;
		// The second popup opens from the first popup's close callback; touch control stays off
		// until the popups are no longer visible.
		gameManager.ShowPopup ("FIRST_15_1", delegate () {
				ZalnoviaSingleton<GameManager>.Get.ShowPopup ("FIRST_15_2");
			} );
		
		while (gameManager.IsPopupVisible ()) {
			yield return null;
		}
		
		ZalnoviaAnalytics.Log ("Tutorial2.Step1StartDriveStraight", ZalnoviaAnalytics.EAnalyticsProvider.k_eAll);
		
		string stepMessage = ZalnoviaCore.Localise ("TUTORIAL_DRIVE_STRAIGHT", k_sSheetTitle);
		string stepPrompt = string.Empty;
		
		this.m_hud.SetSteeringHintState (IngameHUD.SteeringHintState.k_eStatic);
		this.m_carPhysics.CanSteer = false;
		this.m_touchControl.enabled = true;
		this.m_fTimer = this.m_fDriveStraightTime;
		
		// The timer drops by deltaTime only on frames with throttle above zero. For example, 5
		// seconds at 60 frames per second needs about 300 throttled frames, and the loop ends once
		// the timer goes below zero. KeepPlayerOnRoad holds the car straight meanwhile, because
		// steering is off.
		while (this.m_fTimer >= 0.0f) {
			this.KeepPlayerOnRoad (currTile);
			
			// The localised message takes the remaining seconds as format argument 0.
			stepPrompt = string.Format (stepMessage, this.m_fTimer);
			ShowPrompt (stepPrompt);
			yield return null;
			
			if (m_carPhysics.GetThrottle () > 0.0f) {
				this.m_fTimer -= Time.deltaTime;
			}
		}
		
		ClearPrompt ();
		// The callback runs while the car is halted and disabled, after it has been moved back, so
		// the tile swap happens out of the player's control.
		yield return StartCoroutine (
			ResetBetweenTasks (
				delegate () {
					randomiser.SetTutorialTiles (new int[] { 0, 8, 11, 0 }, false);
				}
			)
		);
		
		ZalnoviaAnalytics.Log ("Tutorial2.Step2StartDriveTurning", ZalnoviaAnalytics.EAnalyticsProvider.k_eAll);
		
		stepMessage = ZalnoviaCore.Localise ("TUTORIAL_DRIVE_STEER", k_sSheetTitle);
		this.m_carPhysics.CanSteer = true;
		this.m_hud.SetSteeringHintState (IngameHUD.SteeringHintState.k_eAnimated);
		this.m_fTimer = this.m_fDriveSteeringTime;
		
		while (this.m_fTimer >= 0.0f) {
			stepPrompt = string.Format (stepMessage, this.m_fTimer);
			ShowPrompt (stepPrompt);
			yield return null;
			
			// A restart refills the whole steering time instead of keeping the time already
			// driven.
			if (m_bRestartCurrent) {
				yield return StartCoroutine (RestartCoroutine ());
				this.m_fTimer = this.m_fDriveSteeringTime;
			}
			
			if (m_carPhysics.GetThrottle () > 0.0f) {
				this.m_fTimer -= Time.deltaTime;
			}
		}
		
		ClearPrompt ();
		// Must be set before this reset so that ResetBetweenTasks turns on prop spawning for the
		// smash step.
		this.m_eRun1Stage = ERun1Stage.k_eStepSmash;
		
		yield return StartCoroutine (
			ResetBetweenTasks (
				delegate () {
					randomiser.SetTutorialTiles (new int[] { 1, 0, 8, 11 }, true);
				}
			)
		);
		
		ZalnoviaAnalytics.Log ("Tutorial2.Step3StartSmash", ZalnoviaAnalytics.EAnalyticsProvider.k_eAll);
		
		levelManager.EnableHitIcons = true;
		stepMessage = ZalnoviaCore.Localise ("TUTORIAL_SMASH", k_sSheetTitle);
		this.m_hud.SetSteeringHintState (IngameHUD.SteeringHintState.k_eTutorial);
		
		// Progress is the rise in a global stat since the step began. For example, if the start
		// value is 37 and the total is now 44, seven props are smashed and the prompt shows 10 − 7
		// = 3 left.
		int nStartPropsSmashed = statsManager.GetInt ("BrokenPropTotal", 0);
		int nNumPropsSmashed = 0;
		
		while (nNumPropsSmashed < this.m_nPropsToSmash) {
			nNumPropsSmashed = statsManager.GetInt ("BrokenPropTotal", 0) - nStartPropsSmashed;
			stepPrompt = string.Format (stepMessage, this.m_nPropsToSmash - nNumPropsSmashed);
			ShowPrompt (stepPrompt);
			yield return null;
			
			if (m_bRestartCurrent) {
				yield return StartCoroutine (RestartCoroutine ());
				// A restart sets the baseline to the current total, so smashes made before it no
				// longer count.
				nStartPropsSmashed = statsManager.GetInt ("BrokenPropTotal", 0);
			}
		}
		
		ClearPrompt ();
		// Clearing the stage before the next reset lets that reset destroy the prop pool, since
		// m_bSpawnProps is still true and this reset is not a restart.
		this.m_eRun1Stage = ERun1Stage.k_eStepUnknown;
		
		yield return StartCoroutine (
			ResetBetweenTasks (
				delegate () {
					randomiser.SetTutorialTiles (new int[] { 0, 8, 11, 0 }, false);
				}
			)
		);
		
		ZalnoviaAnalytics.Log ("Tutorial2.Step4StartCheckpoint", ZalnoviaAnalytics.EAnalyticsProvider.k_eAll);
		
		stepMessage = ZalnoviaCore.Localise ("TUTORIAL_CHECKPOINT", k_sSheetTitle);
		EscapeMode escapeMode = GetComponent<EscapeMode> ();
		currTile = randomiser.CurrentTile;
		// The checkpoint is forced to the east anchor of the tile that is current after the reset.
		// The loop waits for LevelManager to count a hit.
		Vector3 destPos = currTile.GetAnchorTransform (TrackTile.EAnchorType.k_eEast).position;
		escapeMode.ForceCheckpoint (destPos);
		escapeMode.Enable (true);
		ShowPrompt (stepMessage);
		
		while (levelManager.NumCheckpointsHit == 0) {
			yield return null;
			
			if (m_bRestartCurrent) {
				yield return StartCoroutine (RestartCoroutine ());
				ShowPrompt (stepMessage);
			}
		}
		
		ClearPrompt ();
		yield return StartCoroutine (
			ResetBetweenTasks (
				delegate () {
					randomiser.SetTutorialTiles (new int[] { 1, 0 }, true);
					// Steering stays off for the whole ram step; KeepPlayerOnRoad steers the car
					// through the spring, and steering comes back on once the step completes.
					this.m_carPhysics.CanSteer = false;
				}
			)
		);
		
		ZalnoviaAnalytics.Log ("Tutorial2.Step5StartRam", ZalnoviaAnalytics.EAnalyticsProvider.k_eAll);
		
		stepMessage = ZalnoviaCore.Localise ("TUTORIAL_RAM_DRIVE", k_sSheetTitle);
		ShowPrompt (stepMessage);
		
		string waitMessage = ZalnoviaCore.Localise ("TUTORIAL_RAM_WAIT", k_sSheetTitle);
		string liftMessage = ZalnoviaCore.Localise ("TUTORIAL_RAM_LIFT", k_sSheetTitle);
		string tapMessage = ZalnoviaCore.Localise ("TUTORIAL_RAM_TAP", k_sSheetTitle);
		string goMessage = ZalnoviaCore.Localise ("TUTORIAL_RAM_GO", k_sSheetTitle);
		
		AttackAIManager.Get.IsRamTutorial = true;
		escapeMode.Enable (false);
		this.m_hud.SetPowerDisplayActive (true);
		
		TouchPowerupControl powerupControl = this.m_player.GetComponent<TouchPowerupControl> ();
		CarPowerupActive powerup = powerupControl.ActiveCarPowerup;
		
		bool bHasGrabbedWhip = false;
		bool bPickedRamTarget = false;
		// This spring eases the car toward the road line instead of snapping it there;
		// KeepPlayerOnRoad resets its Value to the car's position every frame.
		DampedSpringVec3 onRoadSpring = new DampedSpringVec3 (this.m_player.rigidbody.position, Vector3.zero, 10.0f, Vector3.zero, float.PositiveInfinity, 1.0f);
		bool bComplete = false;
		
		while (!bComplete) {
			currTile = randomiser.CurrentTile;
			this.KeepPlayerOnRoad (currTile, onRoadSpring);
			
			// Prompt state machine. With no target picked and the whip not held, it shows tap when
			// valid targets exist, and otherwise drive, or wait once the whip has been grabbed
			// before. With the whip held, it shows lift when targets are valid and drive
			// otherwise. Once a target is picked, it shows go. The step completes when the whip is
			// grabbed again or the picked target count falls back to zero.
			if (!bPickedRamTarget) {
				if (!this.m_touchControl.WhipGrabbed) {
					if (powerup.NumPickedTargets != 0) {
						bPickedRamTarget = true;
					} else if (powerup.NumValidTargets != 0) {
						ShowPrompt (tapMessage);
					} else if (!bHasGrabbedWhip) {
						ShowPrompt (stepMessage);
					} else {
						ShowPrompt (waitMessage);
					}
				} else {
					bHasGrabbedWhip = true;
					
					if (powerup.NumValidTargets != 0) {
						ShowPrompt (liftMessage);
					} else {
						ShowPrompt (stepMessage);
					}
				}
			} else {
				ShowPrompt (goMessage);
				
				if (this.m_touchControl.WhipGrabbed || powerup.NumPickedTargets == 0) {
					bComplete = true;
				}
			}
			
			// On the completing frame the loop exits at once, without yielding another frame.
			if (!bComplete)
				yield return null;
		}
		
		this.m_carPhysics.CanSteer = true;
		
		yield return new WaitForSeconds (0.5f);
		ClearPrompt ();
		yield return StartCoroutine (
			ResetBetweenTasks (
				delegate () {
					// bResetPlayer is false, so the car stays where it is; only the tile mode
					// changes before the open evade run.
					randomiser.Mode = TileRandomiser.EMode.k_eTargeting;
				}, false
			)
		);
		
		ZalnoviaAnalytics.Log ("Tutorial2.Step6StartEvade", ZalnoviaAnalytics.EAnalyticsProvider.k_eAll);
		
		stepMessage = ZalnoviaCore.Localise ("TUTORIAL_EVADE", k_sSheetTitle);
		escapeMode.ForceNewDestination ();
		escapeMode.Enable (true);
		AttackAIManager.Get.IsRamTutorial = false;
		// From here IsReadyToPlay reports true, and the normal game systems (scoring, damage,
		// traffic, transitions, progression) are switched back on.
		this.m_bReadyToPlay = true;
		this.m_hud.EnableScoringDisplays (true);
		this.m_hud.EnableDamageBar (true);
		TrafficManager.Get.enabled = true;
		// Traffic is enabled globally but kept off on the tile the player is on now.
		randomiser.CurrentTile.TrafficEnabled = false;
		this.m_carPhysics.Invincible = false;
		this.m_carPhysics.CanSteer = true;
		randomiser.EnableTransitions = true;
		ProgressionData.Get.StartProgression ();
		ShowPrompt (stepMessage);
		
		// Runs until the car dies; grabbing the whip removes the evade prompt, and nothing here
		// shows it again.
		while (this.m_carPhysics.IsAlive) {
			if (this.m_touchControl.WhipGrabbed) {
				ClearPrompt ();
			}
			
			yield return null;
		}
		
		ClearPrompt ();
		
		AsyncOperation op = Resources.UnloadUnusedAssets ();
		yield return op;
		
		if (this.m_audioSource != null) {
			Destroy (this.m_audioSource);
		}
	}
	
	/// <summary>
	/// Rotates the car toward the nearest section's forward direction and removes its sideways
	/// offset from the section centre. It works on the rigidbody, so physics applies the moves on
	/// the next step.
	/// </summary>
	private void KeepPlayerOnRoad (TrackTile currTile, DampedSpringVec3 spring = null) {
		Vector3 playerPos = this.m_player.rigidbody.position;
		float fClosestDistSqr = float.PositiveInfinity;
		RoadAISection closestSection = currTile.GetClosestSection (playerPos, ref fClosestDistSqr);
		
		if (closestSection != null) {
			// Face in right direction
			Quaternion curRot = this.m_player.rigidbody.rotation;
			Vector3 newForward = closestSection.GetForwardNormal ();
			
			// The forward direction is flipped whenever its z is negative, so the car always faces
			// toward positive z whichever way the section is oriented.
			if (newForward.z < 0.0f) {
				newForward = -newForward;
			}
			
			Quaternion newRot = Quaternion.LookRotation (newForward);
			// Turns at most 30 degrees per second; at 60 frames per second that is 0.5 degrees per
			// frame.
			Quaternion finalRot = Quaternion.RotateTowards (curRot, newRot, 30.0f * Time.deltaTime);
			
			this.m_player.rigidbody.MoveRotation (finalRot);
			
			// Keep on road
			Vector3 vecToRoadCenter = playerPos - closestSection.transform.position;
			// Projects the offset from the section centre onto the right normal. For example, an
			// offset of (3,0,5) with right normal (1,0,0) gives (3,0,0), and subtracting it moves
			// the car 3 units sideways onto the centre line while keeping its position along the
			// road.
			Vector3 vecSnappedPos = Vector3.Dot (vecToRoadCenter, closestSection.GetRightNormal ()) * closestSection.GetRightNormal ();
			Vector3 vecPlayerSnapPos = playerPos - vecSnappedPos;
			
			if (spring != null) {
				spring.Value = playerPos;
				spring.Target = vecPlayerSnapPos;
				// With a spring, the car moves only by one spring step toward the snapped point
				// this frame.
				vecPlayerSnapPos = spring.Update (Time.deltaTime);
			}
			
			this.m_player.rigidbody.MovePosition (vecPlayerSnapPos);
		}
	}
	
	private IEnumerator PowersTutorialCoroutine () {
		yield break;
	}
	
	public void Finish () {
		this.enabled = false;
		
		if (!CompletedRun1) {
			this.m_hud.SetSteeringHintState (IngameHUD.SteeringHintState.k_eNormal);
			CompletedRun1 = true;
		}
		
		ZalnoviaSingleton<GameManager>.Get.ForceTutorialStart = false;
	}
	
	/// <summary>
	/// Runs in four phases: fade a message in, reset the car and the world, wait, then fade the
	/// message out. Both the car physics and the touch control are off from the reset until after
	/// m_fFadeWaitTime, so the player cannot drive during the change.
	/// </summary>
	private IEnumerator ResetBetweenTasks (System.Action resetCallback = null, bool bResetPlayer = true) {
		// Display success UI
		if (!this.m_bRestartCurrent)
			if (this.m_successSound != null) {
				// m_audioSource exists only when m_successSound was set in Start, which this check
				// mirrors; no sound plays on a restart.
				this.m_audioSource.Play ();
			}
		
		if (this.m_successUI != null) {
			if (this.m_successLabel != null) {
				if (!this.m_bRestartCurrent) {
					this.m_successLabel.text = ZalnoviaCore.Localise (this.m_successStrings[Random.Range (0, this.m_successStrings.Length)], k_sInterstitialMessagesSheetTitle);
				} else {
					string sFailureStringKey = this.m_failureStrings[Random.Range (0, this.m_failureStrings.Length)];
					this.m_successLabel.text = ZalnoviaCore.Localise (sFailureStringKey, k_sInterstitialMessagesSheetTitle);
					// The chosen failure key is logged, so analytics can tell which message was
					// shown.
					ZalnoviaAnalytics.Log ("FailureMessageShown." + sFailureStringKey, ZalnoviaAnalytics.EAnalyticsProvider.k_eAll);
				}
			}
			
			this.m_successUI.SetActive (true);
			UITweener[] tweeners = this.m_successUI.GetComponentsInChildren<UITweener> (true);
			
			if (tweeners != null) {
				foreach (UITweener tween in tweeners) {
					// Tweens are played forward and restarted, and the coroutine waits until the
					// panel alpha reaches 1, so the car is reset while the message fully covers
					// the screen.
					tween.Play (true);
					tween.Reset ();
				}
			}
			
			UIPanel panel = this.m_successUI.GetComponentInChildren<UIPanel> ();
			
			while (panel.alpha < 1.0f) {
				yield return null;
			}
		}
		
		// Reset props
		if (this.m_bSpawnProps && !this.m_bRestartCurrent) {
			for (LinkedListNode<GameObject> node = this.m_freeNoobProps.First; node != null; node = node.Next) {
				if (ParticleSystemCache.IsValid) {
					ParticleSystemCache.Get.ReleasePoolParticles (node.Value, false);
				}
				
				GameObject.Destroy ((node.Value));
			}
			
			for (LinkedListNode<GameObject> node = this.m_usedNoobProps.First; node != null; node = node.Next) {
				if (ParticleSystemCache.IsValid) {
					ParticleSystemCache.Get.ReleasePoolParticles (node.Value, false);
				}
				
				GameObject.Destroy ((node.Value));
			}
			
			this.m_freeNoobProps.Clear ();
			this.m_usedNoobProps.Clear ();
			this.m_bSpawnProps = false;
		}
		
		// Reset player
		this.m_carPhysics.Halt ();
		// Halt, revive and disabling physics happen before the move, so the car does not keep its
		// momentum or any damage into the next step.
		this.m_carPhysics.Revive (100);
		this.m_carPhysics.enabled = false;
		this.m_carSound.Skid (false, 1.0f);
		this.m_touchControl.enabled = false;
		
		if (bResetPlayer) {
			MovePlayer (this.m_playerResetPos, Quaternion.identity);
		}
		
		if (resetCallback != null) {
			resetCallback ();
		}
		
		// Ground detectors are reset after the move and the callback, so they start from the new
		// pose and tiles.
		this.m_carPhysics.ResetGroundDetectors ();
		
		// Display next tutorial UI & clear success
		if (this.m_eRun1Stage == ERun1Stage.k_eStepSmash) {
			// Spawning turns on here, before physics resumes, so sections approached in the smash
			// step get props.
			this.m_bSpawnProps = true;
		}
		
		yield return new WaitForSeconds (this.m_fFadeWaitTime);
		this.m_carPhysics.enabled = true;
		this.m_touchControl.enabled = true;
		
		if (this.m_successUI != null) {
			TweenAlpha[] tweeners = this.m_successUI.GetComponentsInChildren<TweenAlpha> (true);
			
			if (tweeners != null) {
				foreach (TweenAlpha tween in tweeners) {
					// Only the alpha tweens are played in reverse; the coroutine then waits for
					// alpha 0 before hiding the UI.
					tween.Play (false);
					tween.Reset ();
				}
			}
			
			UIPanel panel = this.m_successUI.GetComponentInChildren<UIPanel> ();
			
			while (panel.alpha > 0.0f) {
				yield return null;
			}
			
			this.m_successUI.SetActive (false);
		}
	}
	
	/// <summary>
	/// Sets the rigidbody pose directly, then places the camera on its wanted transform and runs
	/// its LateUpdate at once. The pos and rot parameters are reused as the camera's out values.
	/// </summary>
	private void MovePlayer (Vector3 pos, Quaternion rot) {
		Rigidbody playerr = this.m_player.GetComponent<Rigidbody> ();
		
		playerr.position = pos;
		playerr.rotation = rot;
		
		CameraScript camera = GetComponent<CameraScript> ();
		
		camera.GetWantedTransform (out pos, out rot, null);
		camera.transform.position = pos;
		camera.transform.rotation = rot;
		camera.LateUpdate ();
	}
	
	private void ShowPrompt (string prompt) {
		this.m_hud.SetTutorialText (prompt);
	}
	
	private void ClearPrompt () {
		// Passing null clears the HUD tutorial text.
		this.m_hud.SetTutorialText (null);
	}
	
	/// <summary>
	/// Places props along a section while spawning is on and returns whether spawning is on. The
	/// count is the section length divided by the spacing, rounded down. For example, length 55
	/// with spacing 10 gives 5 props at t = 1/6 through 5/6 between the section's ends. A section
	/// shorter than the spacing gets none and returns false.
	/// </summary>
	public bool RoadSectionApproach (RoadAISection section) {
		if (this.m_bSpawnProps) {
			float fSectionLength = section.GetLength ();
			int nNumProps = (int) (fSectionLength / this.m_fTutorialPropSpacing);
			
			if (nNumProps == 0) {
				return false;
			}
			
			GameObject[] tutorialProps = new GameObject[nNumProps];
			Vector3 startPos = Vector3.zero;
			Vector3 endPos = Vector3.zero;
			section.GetEndVector (false, out startPos);
			section.GetEndVector (true, out endPos);
			startPos += section.transform.position;
			endPos += section.transform.position;
			float fSampleRate = 1.0f / (nNumProps + 1);
			
			for (int nCurProp = 0; nCurProp < nNumProps; ++nCurProp) {
				float t = (nCurProp + 1) * fSampleRate;
				Vector3 destPos = Vector3.Lerp (startPos, endPos, t);
				
				// Points within 40 units of the player (1600 squared) are skipped and their array
				// slots stay null, so props never appear right next to the car.
				if ((destPos - this.m_player.transform.position).sqrMagnitude > (40.0f * 40.0f)) {
					// When the free pool is empty, the first used prop that is not Visible is
					// reclaimed; if none qualifies, a new prop is instantiated, so the pool can
					// grow past k_nMaxNoobProps.
					if (this.m_freeNoobProps.Count == 0) {
						for (LinkedListNode<GameObject> node = this.m_usedNoobProps.First; node != null; node = node.Next) {
							PropDamageController propDamage = node.Value.GetComponent<PropDamageController> ();
							
							if (!propDamage.Visible) {
								this.m_freeNoobProps.AddLast (node.Value);
								this.m_usedNoobProps.Remove (node);
								break;
							}
						}
						
						if (this.m_freeNoobProps.Count == 0) {
							GameObject propPrefab = this.m_tutorialProps[Random.Range (0, this.m_tutorialProps.Length)];
							GameObject newProp = GameObject.Instantiate (propPrefab, Vector3.zero, Quaternion.identity) as GameObject;
							
							GameObjectRestoreBehaviour.SaveObjectState (newProp);
							newProp.SetActive (false);
							this.m_freeNoobProps.AddLast (newProp);
						}
					}
					
					GameObject prop = this.m_freeNoobProps.First.Value;
					this.m_freeNoobProps.RemoveFirst ();
					this.m_usedNoobProps.AddLast (prop);
					prop.SetActive (true);
					GameObjectRestoreBehaviour resetBehaviour = prop.GetComponent<GameObjectRestoreBehaviour> ();
					
					if (resetBehaviour != null) {
						resetBehaviour.RestorePosition = destPos;
						resetBehaviour.RestoreRotation = section.transform.rotation;
						// Restoring the saved state at the new position and rotation resets the
						// prop as it was when first saved, which lets smashed props be reused.
						GameObjectRestoreBehaviour.RestoreObjectState (prop);
					}
					
					tutorialProps[nCurProp] = prop;
					this.m_noobPropSections[prop] = section;
				}
			}
			
			// The array is stored on the section so RoadSectionUnapproach can return exactly these
			// props later.
			section.TutorialProps = tutorialProps;
		}
		
		return this.m_bSpawnProps;
	}
	
	/// <summary>
	/// Returns a section's props to the free pool and hides them; null slots from skipped points
	/// are ignored.
	/// </summary>
	public void RoadSectionUnapproach (RoadAISection section) {
		GameObject[] tutorialProps = section.TutorialProps;
		
		if (tutorialProps != null) {
			for (int nCurProp = 0; nCurProp < tutorialProps.Length; ++nCurProp) {
				GameObject prop = tutorialProps[nCurProp];
				
				if (prop != null && this.m_noobPropSections[prop] == section) {
					this.m_freeNoobProps.AddLast (prop);
					this.m_usedNoobProps.Remove (prop);
					prop.SetActive (false);
				}
			}
			
			// Clearing the reference means a second unapproach on the same section returns nothing
			// twice.
			section.TutorialProps = null;
		}
	}
}
