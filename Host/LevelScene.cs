// The level that the front end's Play loads, and the prefabs that the game loads by name.
using UnityEngine;

public static partial class Scenes
{
	// The camera rig (LevelManager first: CameraScript wakes asking it for the camera), the HUD and
	// the progression data. LevelManager spawns player 1 from the current vehicle's prefab. No track
	// yet: a car without GroundDetector children counts as on the road.
	static void BuildLevel()
	{
		GameObject rig = new GameObject("LevelManager");
		rig.AddComponent<LevelManager>();
		CameraScript cameraScript = rig.AddComponent<CameraScript>();
		cameraScript.m_fDesiredHeightAboveTarget = 20f;
		cameraScript.m_fDesiredDistBehindTarget = 15f;
		IngameHUD ingameHUD = rig.AddComponent<IngameHUD>();
		rig.AddComponent<EscapeMode>();
		GameObject camera = HUDChild("Camera", rig);
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		new GameObject("ProgressionData").AddComponent<ProgressionData>();

		GameObject ui = new GameObject("HUD");
		ui.AddComponent<UIZalnoviaRoot>();
		UIHUDRoot hud = ui.AddComponent<UIHUDRoot>();
		ingameHUD.m_hudRoot = hud;
		GameObject root = hud.m_hudRoot = HUDChild("HUDRoot", ui);
		hud.m_factsAndFigures = HUDChild("FactsAndFigures", root);
		hud.m_TVRatingsLabel = HUDLabel("TVRatings", hud.m_factsAndFigures);
		hud.m_TVRatingsLabel.text = "0";
		hud.m_cashLabel = HUDLabel("Cash", hud.m_factsAndFigures);
		hud.m_distanceLabel = HUDLabel("Distance", hud.m_factsAndFigures);
		hud.m_warningLabel = HUDLabel("Warning", root);
		hud.m_tutorialTextLabel = HUDLabel("TutorialText", root);
		hud.m_tutorialTextLabelBackground = HUDSprite("TutorialTextBackground", root, "TutorialTextBackground").gameObject;
		hud.m_tutorialTextLabel.gameObject.SetActive(false);
		hud.m_tutorialTextLabelBackground.SetActive(false);
		hud.m_bulletinLabel = HUDLabel("Bulletin", root);
		hud.m_bulletinLabelBackground = HUDSprite("BulletinBackground", root, "BulletinBackground").gameObject;
		hud.m_powersDisplayRoot = HUDChild("PowersDisplay", root);
		hud.m_powersLabel = HUDLabel("Powers", hud.m_powersDisplayRoot);
		hud.m_powersIcon = HUDSprite("PowersIcon", hud.m_powersDisplayRoot, "");
		hud.m_pauseButtonSprite = HUDSprite("PauseButton", root, "PauseButton");
		hud.m_pauseButton = hud.m_pauseButtonSprite.gameObject;
		hud.m_steeringHintBackground = HUDSprite("SteeringHintBackground", root, "SteeringHintBackground").gameObject;
		hud.m_touchCircle = HUDSprite("TouchCircle", root, "TouchCircle").gameObject;
		hud.m_touchCircle.AddComponent<Animation>();
		hud.m_touchCircleIcon = HUDSprite("TouchCircleIcon", hud.m_touchCircle, "TouchCircleIcon").gameObject;
		hud.m_timer = HUDChild("Timer", root);
		hud.m_timerFillSprite = HUDSprite("TimerFill", hud.m_timer, "TimerFill");
		hud.m_timerLabel = HUDLabel("TimerLabel", hud.m_timer);
		hud.m_damageBar = HUDChild("DamageBar", root);
		hud.m_damageBarFillSprite = HUDSprite("DamageBarFill", hud.m_damageBar, "DamageBarFill");
		hud.m_damageChunks = new GameObject[0];
	}

	static void RegisterPrefabs()
	{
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

	// The player's car: physics, sound and the touch controls (ControlManager brings the follow and
	// joypad controls and their trajectory path).
	static GameObject PlayerCar(string sName)
	{
		GameObject car = new GameObject(sName);
		car.layer = CollisionLayers.k_nPlayer;
		car.AddComponent<Rigidbody>();
		car.AddComponent<BoxCollider>().size = new Vector3(2f, 1.5f, 4f);
		car.AddComponent<CarPhysics>();
		car.AddComponent<CarSound>();
		car.AddComponent<ControlManager>();
		car.AddComponent<TouchRamControl>();
		return car;
	}

	static GameObject HUDChild(string sName, GameObject parent)
	{
		GameObject child = new GameObject(sName);
		child.transform.parent = parent.transform;
		return child;
	}

	static UILabel HUDLabel(string sName, GameObject parent)
	{
		return HUDChild(sName, parent).AddComponent<UILabel>();
	}

	// The art is blank: a sprite shows by its name only.
	static UISprite HUDSprite(string sName, GameObject parent, string sSpriteName)
	{
		UISprite sprite = HUDChild(sName, parent).AddComponent<UISprite>();
		sprite.spriteName = sSpriteName;
		return sprite;
	}
}
