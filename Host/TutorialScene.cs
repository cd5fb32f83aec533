// The first-run tutorial. In the level, the Tutorial on the camera rig, off as its Awake expects (it
// turns itself on while run 1 is unfinished or a start is forced), with its inspector values: the
// props it pools for the smash step (the breakable cone and portaloo), the success and failure
// message keys of the FrontEnd sheet and its step times. The prefabs it loads by name: the message
// panel shown between its tasks ("TutorialSuccessUI": a panel whose alpha a TweenAlpha fades, and
// its label) and the intro cutscene ("TutorialIntroCutscene": the level's camera, the player, the
// intro cop and the steering guide, "TutorialGuide", held on locators under animated nodes for the
// clip's length). In the front end, the overlays of the tutorials' stages. Art is blank; nothing is
// posed.
using UnityEngine;

public static partial class Scenes
{
	const float k_fIntroCutsceneLength = 4f;

	static void LevelTutorial(GameObject rig)
	{
		Tutorial tutorial = rig.AddComponent<Tutorial>();
		tutorial.enabled = false;
		tutorial.m_introCutscenePrefab = "TutorialIntroCutscene";
		tutorial.m_successUIPrefabName = "TutorialSuccessUI";
		tutorial.m_successSound = new AudioClip { name = "TutorialSuccess" };
		tutorial.m_tutorialProps = new[] { Load("Cone"), Load("Portaloo") };
		tutorial.m_fTutorialPropSpacing = 5f;
		tutorial.m_successStrings = new[] { "TUTORIAL_SUCCESS_1", "TUTORIAL_SUCCESS_2", "TUTORIAL_SUCCESS_3" };
		tutorial.m_failureStrings = new[] { "TUTORIAL_FAILURE_1", "TUTORIAL_FAILURE_2" };
	}

	static void RegisterTutorial()
	{
		UnityPlayer.RegisterResource("TutorialSuccessUI", () =>
		{
			GameObject ui = new GameObject("TutorialSuccessUI");
			ui.AddComponent<UIPanel>().alpha = 0f;
			TweenAlpha fade = ui.AddComponent<TweenAlpha>();
			fade.from = 0f;
			fade.duration = 0.5f;
			fade.enabled = false;
			Label(ui, "TutorialSuccessText", "");
			return ui;
		});
		UnityPlayer.RegisterResource("TutorialGuide", () =>
		{
			TutorialGuide guide = new GameObject("TutorialGuide").AddComponent<TutorialGuide>();
			guide.mGuideMaterial = new Material(new Shader()) { name = "TutorialGuide" };
			guide.oTouchPoint = Node(guide.gameObject, "GuideTouchPoint");
			guide.oTargetRing = Node(guide.gameObject, "GuideTargetRing");
			return guide.gameObject;
		});
		UnityPlayer.RegisterResource("TutorialIntroCutscene", IntroCutscene);
	}

	// The cutscene, placed at the start tile's centre: the camera behind and above the car as the
	// cop comes up the road ahead, and the steering guide around the car, each on a locator under a
	// node that plays the intro's clip; the camera node follows the player's locator, looking at it.
	static GameObject IntroCutscene()
	{
		GameObject root = new GameObject("TutorialIntroCutscene");
		Cutscene cutscene = root.AddComponent<Cutscene>();
		IntroClip(root);

		GameObject player = CutsceneLocator(root, "Player", new Vector3(0f, 0f, 20f), Quaternion.identity);
		GameObject guide = CutsceneLocator(root, "Guide", player.transform.localPosition, Quaternion.identity);
		GameObject cop = CutsceneLocator(root, "Cop", new Vector3(4f, 0f, 45f), Quaternion.Euler(0f, 180f, 0f));
		Node(cop, "CopSiren").AddComponent<LookAtCamera>();
		// The camera looks down its locator's back, as one exported from the animation package does.
		GameObject camera = CutsceneLocator(root, "Camera", Vector3.zero, Quaternion.Euler(0f, 180f, 0f));
		camera.AddComponent<HeadTracking>();
		SmoothFollowTarget follow = camera.transform.parent.gameObject.AddComponent<SmoothFollowTarget>();
		follow.m_vTargetPos = player.transform;
		follow.Offset = new Vector3(0f, 8f, -18f);
		follow.transform.position = player.transform.position + follow.Offset;
		follow.transform.LookAt(player.transform.position);

		cutscene.m_actors = new[]
		{
			new Cutscene.Actor { m_eActorType = Cutscene.EActorType.k_eCamera, m_oTransformLocator = camera },
			new Cutscene.Actor { m_eActorType = Cutscene.EActorType.k_ePlayer, m_oTransformLocator = player },
			new Cutscene.Actor { m_eActorType = Cutscene.EActorType.k_eCop, m_oTransformLocator = cop, m_bDestroyOnEnd = true },
			new Cutscene.Actor { m_eActorType = Cutscene.EActorType.k_eProp, m_oPrefab = Load("TutorialGuide"), m_oTransformLocator = guide, m_bDestroyOnEnd = true },
		};
		cutscene.m_sounds = new Cutscene.Sound[0];
		return root;
	}

	static GameObject CutsceneLocator(GameObject root, string sName, Vector3 vPosition, Quaternion qRotation)
	{
		GameObject motion = Node(root, sName + "Motion");
		IntroClip(motion);
		GameObject locator = Node(motion, sName + "Locator");
		locator.transform.localPosition = vPosition;
		locator.transform.localRotation = qRotation;
		return locator;
	}

	static void IntroClip(GameObject go)
	{
		go.AddComponent<Animation>().clip = new AnimationClip { name = "Intro", length = k_fIntroCutsceneLength };
	}

	// The front end's tutorial overlays, each a hint shown while the tutorial is at its stages: by
	// Play while a tutorial waits for it, on the wanted level display and in the jail, by the button
	// to the races and in the races, and in the garage (the car upgrade's own is built with it).
	// Play tells the root when it is pressed.
	static void FrontEndTutorials(UIFrontEndRoot frontEnd, GameObject play)
	{
		frontEnd.m_playButton = play;
		GameObject wanted = frontEnd.GetComponentsInChildren<UIWantedLevelDisplay>(true)[0].gameObject;
		GameObject jail = frontEnd.GetComponentsInChildren<UIJailPanel>(true)[0].m_jailRoot;
		GameObject races = frontEnd.GetComponentsInChildren<UIRaceSelectPanel>(true)[0].gameObject;
		GameObject carSelect = frontEnd.GetComponentsInChildren<UICarSelectPanel>(true)[0].gameObject;
		UITutorialOverlay overlay = Overlay(frontEnd.gameObject, "PlayTutorial", "Press Play", UITutorialOverlay.ETutorialStage.k_ePowersInitialState, UITutorialOverlay.ETutorialStage.k_ePowersPressedStart,
			UITutorialOverlay.ETutorialStage.k_eCarUpgradeSwiped, UITutorialOverlay.ETutorialStage.k_eCarUpgradePressedStart, UITutorialOverlay.ETutorialStage.k_eJailSelectedContinue, UITutorialOverlay.ETutorialStage.k_eJailContinuePressedStart);
		overlay.m_bUsedInPowersTutorial = overlay.m_bUsedInCarUpgradeTutorial = overlay.m_bUsedInJailTutorial = true;
		Overlay(wanted, "JailTutorial", "Max wanted level! Tap here", UITutorialOverlay.ETutorialStage.k_eJailFirstMaxWanted, UITutorialOverlay.ETutorialStage.k_eJailEnteredJailScreen).m_bUsedInJailTutorial = true;
		Overlay(jail, "JailContinueTutorial", "Tap Continue to run at the max wanted level", UITutorialOverlay.ETutorialStage.k_eJailEnteredJailScreen, UITutorialOverlay.ETutorialStage.k_eJailSelectedContinue).m_bUsedInJailTutorial = true;
		Overlay(frontEnd.m_nextButton, "RaceTutorial", "Go to the races", UITutorialOverlay.ETutorialStage.k_eRaceInitialState, UITutorialOverlay.ETutorialStage.k_eRacePressedRaceTab).m_bUsedInRaceTutorial = true;
		Overlay(races, "RaceGoTutorial", "Tap Go to race", UITutorialOverlay.ETutorialStage.k_eRacePressedRaceTab, UITutorialOverlay.ETutorialStage.k_eRaceFinished).m_bUsedInRaceTutorial = true;
		Overlay(carSelect, "CarSelectTutorial", "Step through the garage to see the other cars", UITutorialOverlay.ETutorialStage.k_eCarSelectInitialState, UITutorialOverlay.ETutorialStage.k_eCarSelectSwipedToCar).m_bUsedInCarSelectTutorial = true;
	}

	// An overlay active from each stage given to the next one given.
	static UITutorialOverlay Overlay(GameObject parent, string sName, string sText, params UITutorialOverlay.ETutorialStage[] eStages)
	{
		UITutorialOverlay overlay = Add<UITutorialOverlay>(parent, sName + "Overlay");
		overlay.m_activePeriods = new UITutorialOverlay.ActivePeriod[eStages.Length / 2];
		for (int i = 0; i < overlay.m_activePeriods.Length; i++)
		{
			overlay.m_activePeriods[i] = new UITutorialOverlay.ActivePeriod { m_activeFrom = eStages[2 * i], m_activeUntil = eStages[2 * i + 1] };
		}
		Label(overlay.gameObject, sName + "Text", sText);
		return overlay;
	}
}
