// The level that the front end's Play loads, and the prefabs that the game loads by name.
using UnityEngine;

public static partial class Scenes
{
	// The camera rig (LevelManager first: CameraScript wakes asking it for the camera), the HUD,
	// the progression data, and the track: the streamer loading the tile sets (TrackScenes.cs), the
	// randomiser joining their tiles ahead of the car, and the traffic settings the roads read.
	// LevelManager spawns player 1 from the current vehicle's prefab.
	static void BuildLevel()
	{
		GameObject rig = new GameObject("LevelManager");
		PowerupIcons(rig.AddComponent<LevelManager>());
		CameraScript cameraScript = rig.AddComponent<CameraScript>();
		cameraScript.m_fDesiredHeightAboveTarget = 20f;
		cameraScript.m_fDesiredDistBehindTarget = 15f;
		IngameHUD ingameHUD = rig.AddComponent<IngameHUD>();
		rig.AddComponent<EscapeMode>();
		LevelTutorial(rig);
		GameObject camera = Node(rig, "Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		LevelEffects(rig, camera);
		new GameObject("ProgressionData").AddComponent<ProgressionData>();
		GameObject track = new GameObject("Track");
		track.AddComponent<TileSetStreamer>().m_tileSetScenes = new[] { k_sLandSet, k_sLakeSet };
		track.AddComponent<TrackRandomiserBranching>().m_blockerPrefab = "Blocker";
		new GameObject("TrafficManager").AddComponent<TrafficManager>();
		BuildPolice();

		GameObject ui = new GameObject("HUD");
		ui.AddComponent<UIZalnoviaRoot>();
		UIHUDRoot hud = ui.AddComponent<UIHUDRoot>();
		ingameHUD.m_hudRoot = hud;
		GameObject root = hud.m_hudRoot = Node(ui, "HUDRoot");
		hud.m_factsAndFigures = Node(root, "FactsAndFigures");
		hud.m_TVRatingsLabel = Label(hud.m_factsAndFigures, "TVRatings", "0");
		hud.m_cashLabel = Label(hud.m_factsAndFigures, "Cash", "");
		hud.m_distanceLabel = Label(hud.m_factsAndFigures, "Distance", "");
		hud.m_warningLabel = Label(root, "Warning", "");
		hud.m_tutorialTextLabel = Label(root, "TutorialText", "");
		hud.m_tutorialTextLabelBackground = Sprite(root, "TutorialTextBackground", "TutorialTextBackground").gameObject;
		hud.m_tutorialTextLabel.gameObject.SetActive(false);
		hud.m_tutorialTextLabelBackground.SetActive(false);
		hud.m_bulletinLabel = Label(root, "Bulletin", "");
		hud.m_bulletinLabelBackground = Sprite(root, "BulletinBackground", "BulletinBackground").gameObject;
		hud.m_powersDisplayRoot = Node(root, "PowersDisplay");
		hud.m_powersLabel = Label(hud.m_powersDisplayRoot, "Powers", "");
		hud.m_powersIcon = Sprite(hud.m_powersDisplayRoot, "PowersIcon", "");
		hud.m_pauseButtonSprite = Sprite(root, "PauseButton", "PauseButton");
		hud.m_pauseButton = hud.m_pauseButtonSprite.gameObject;
		hud.m_steeringHintBackground = Sprite(root, "SteeringHintBackground", "SteeringHintBackground").gameObject;
		hud.m_touchCircle = Sprite(root, "TouchCircle", "TouchCircle").gameObject;
		hud.m_touchCircle.AddComponent<Animation>();
		hud.m_touchCircleIcon = Sprite(hud.m_touchCircle, "TouchCircleIcon", "TouchCircleIcon").gameObject;
		hud.m_timer = Node(root, "Timer");
		hud.m_timerFillSprite = Sprite(hud.m_timer, "TimerFill", "TimerFill");
		hud.m_timerLabel = Label(hud.m_timer, "TimerLabel", "");
		hud.m_damageBar = Node(root, "DamageBar");
		hud.m_damageBarFillSprite = Sprite(hud.m_damageBar, "DamageBarFill", "DamageBarFill");
		hud.m_damageChunks = new GameObject[0];
		DebugTools();
		RaceModes(rig, ingameHUD, hud);
		VehicleSwap();
	}

	static void RegisterPrefabs()
	{
		RegisterTrack();
		RegisterPowers();
		RegisterRace();
		RegisterPolice();
		RegisterSwapPrefabs();
		RegisterProps();
		RegisterTutorial();
		UnityPlayer.RegisterResource("Audio", () =>
		{
			GameObject audio = new GameObject("Audio");
			audio.AddComponent<Fabric.FabricManager>();
			audio.AddComponent<Fabric.EventManager>();
			return audio;
		});
		foreach (string sPrefab in new[] { "PlayerSedan", "PlayerATeamVan", "PlayerMonsterTruck" })
		{
			string sName = sPrefab;
			UnityPlayer.RegisterResource(sName, () => PlayerCar(sName));
		}
	}

	// The player's car: physics with a ground detector at each wheel, sound, the touch controls
	// (ControlManager brings the follow and joypad controls and their trajectory path) and the powers.
	static GameObject PlayerCar(string sName)
	{
		GameObject car = new GameObject(sName);
		car.layer = CollisionLayers.k_nPlayer;
		car.AddComponent<Rigidbody>();
		car.AddComponent<BoxCollider>().size = new Vector3(2f, 1.5f, 4f);
		CarPhysics carPhysics = car.AddComponent<CarPhysics>();
		carPhysics.m_tFrontWheels = new[] { Wheel(car, "WheelFrontLeft", -0.8f, 1.3f), Wheel(car, "WheelFrontRight", 0.8f, 1.3f) };
		carPhysics.m_tRearWheels = new[] { Wheel(car, "WheelRearLeft", -0.8f, -1.3f), Wheel(car, "WheelRearRight", 0.8f, -1.3f) };
		EngineSound(car);
		car.AddComponent<ControlManager>();
		car.AddComponent<TouchRamControl>();
		PowersCar(car);
		car.AddComponent<AttackSlotManager>();
		CarSmashing(car);
		return car;
	}

	static Transform Wheel(GameObject car, string sName, float fX, float fZ)
	{
		GroundDetector wheel = Add<GroundDetector>(car, sName);
		wheel.transform.localPosition = new Vector3(fX, -0.4f, fZ);
		wheel.gameObject.AddComponent<SphereCollider>().isTrigger = true;
		return wheel.transform;
	}
}
