// The races. In the front end, the race screen: the current vehicle's tier and a display for each
// of its races, whose go button enables the screen's own level loader. In the level, RaceMode and
// AsyncRaceMode on the camera rig (each switches itself off outside its level type), with the start
// and finish lines and the ghost race's target as their inspector prefabs, and the HUD's race
// pieces: the start lights, the race display (place, blips, arrows to racers off screen) and a place
// label for each racer. The prefabs loaded by name: the AI racer ("NPCRacer", RaceMode's
// m_npcPrefabName, as the tracks name none), the road blockers that tracks place
// ("RoadBlockersMultiplayer") and the ghost's car ("PlayerVenomGTCutscene"). The tracks are data,
// src/Resources/Tracks/<track>.txt. Art is blank.
using System;
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
	const string k_sNPCRacer = "NPCRacer";
	const int k_nRaceHUDRacers = 3;		// the AI racers of each track

	static void RegisterRace()
	{
		UnityPlayer.RegisterResource(k_sNPCRacer, () =>
		{
			GameObject car = new GameObject(k_sNPCRacer);
			car.layer = CollisionLayers.k_nEnemy;
			car.AddComponent<Rigidbody>();
			car.AddComponent<BoxCollider>().size = new Vector3(2f, 1.5f, 4f);
			car.AddComponent<CarPhysics>();
			CarVFX vfx = car.AddComponent<CarVFX>();
			vfx.m_colour = new Color(0.85f, 0.2f, 0.2f);
			// Its effects, each unused (art is blank), as the engine makes them loading the prefab.
			foreach (FieldInfo field in typeof(CarVFX).GetFields())
			{
				if (field.FieldType == typeof(CarVFX.CarParticleSystem) || field.FieldType == typeof(CarVFX.CarEffect))
				{
					field.SetValue(vfx, Activator.CreateInstance(field.FieldType));
				}
			}
			vfx.m_wheelSparks = new CarVFX.CarParticleSystem[0];
			Art(car, new Vector3(2f, 1.5f, 4f));
			return car;
		});
		UnityPlayer.RegisterResource("Nitro", () =>
		{
			GameObject nitro = new GameObject("Nitro");
			nitro.AddComponent<ParticleSystem>();
			return nitro;
		});
		UnityPlayer.RegisterResource("RoadBlockersMultiplayer", () =>
		{
			GameObject blocker = new GameObject("RoadBlockersMultiplayer");
			blocker.layer = CollisionLayers.k_nCollision;
			blocker.AddComponent<BoxCollider>().size = new Vector3(4f, 2f, 2f);
			Art(blocker, new Vector3(4f, 2f, 2f));
			return blocker;
		});
		UnityPlayer.RegisterResource("PlayerVenomGTCutscene", () =>
		{
			GameObject ghost = new GameObject("PlayerVenomGTCutscene");
			ghost.AddComponent<Rigidbody>();
			ghost.AddComponent<BoxCollider>().size = new Vector3(2f, 1.5f, 4f);
			Art(ghost, new Vector3(2f, 1.5f, 4f));
			return ghost;
		});
	}

	// The race screen, for the front end's list of screens.
	static UIRaceSelectPanel RaceSelect(GameObject screens)
	{
		UIRaceSelectPanel panel = Add<UIRaceSelectPanel>(screens, "Races");
		panel.m_titleLabel = Label(panel.gameObject, "RacesTitle", "Races");
		UIRaceSelectTierDisplay tier = panel.m_tierDisplay = Add<UIRaceSelectTierDisplay>(panel.gameObject, "Tier");
		tier.m_titleLabel = Label(tier.gameObject, "TierTitle", "");
		tier.m_nameLabel = Label(tier.gameObject, "TierName", "");
		tier.m_completionLabel = Label(tier.gameObject, "TierCompletion", "");
		tier.m_completedTick = Sprite(tier.gameObject, "TierCompletedTick", "Tick");

		// As many displays as the longest tier has races, and each race's icon.
		int nRaces = 0;
		foreach (GameManager.RaceModeTier raceTier in GameManager.Get.GetRaceModeTiers())
		{
			nRaces = Mathf.Max(nRaces, raceTier.m_races.Length);
			for (int i = 0; i < raceTier.m_races.Length; i++)
			{
				UnityPlayer.RegisterResource("UiFeImageRace" + (raceTier.m_nTier > 0 ? raceTier.m_nTier : raceTier.m_nUseIconsFromTier) + "_" + (i + 1), () => new Texture2D(1, 1));
			}
		}
		panel.m_raceDisplays = new UIRaceInfoDisplay[nRaces];
		for (int i = 0; i < nRaces; i++)
		{
			string sName = "Race" + (i + 1);
			UIRaceInfoDisplay race = panel.m_raceDisplays[i] = Add<UIRaceInfoDisplay>(panel.gameObject, sName);
			race.m_raceNumberLabel = Label(race.gameObject, sName + "Number", "");
			race.m_raceStatusLabel1 = Label(race.gameObject, sName + "Status1", "");
			race.m_raceStatusLabel2 = Label(race.gameObject, sName + "Status2", "");
			race.m_raceIcon = Add<UITexture>(race.gameObject, sName + "Icon");
			race.m_completedStuffToggle = Sprite(race.gameObject, sName + "CompletedTick", "Tick").gameObject;
			race.m_notCompletedStuffToggle = Sprite(race.gameObject, sName + "Flag", "RaceFlag").gameObject;
			race.m_goButton = Button(race.gameObject, sName + "GoButton", "");
			race.m_goButtonLabel = race.m_goButton.GetComponentInChildren<UILabel>();
			race.m_goButtonIcon = Sprite(race.m_goButton, sName + "GoIcon", "GoIcon");
			race.m_goButtonLockedSprite = Sprite(race.m_goButton, sName + "LockedIcon", "LockedIcon");
		}

		GameObject loader = panel.m_levelLoader = Node(panel.gameObject, "RaceLevelLoader");
		loader.AddComponent<LevelLoader>().m_levelsToLoad = new[] { new LevelLoader.LevelToLoad { m_sLevelName = "ForestMountainMaster", m_bAdditiveLoad = false } };
		loader.SetActive(false);
		return panel;
	}

	// The level's race modes and the HUD's race pieces.
	static void RaceModes(GameObject rig, IngameHUD ingameHUD, UIHUDRoot hud)
	{
		RaceMode race = rig.AddComponent<RaceMode>();
		race.m_npcPrefabName = k_sNPCRacer;
		race.m_startLinePrefab = UnityPlayer.BuildAsset(() =>
		{
			GameObject line = new GameObject("StartLine");
			Art(line, new Vector3(k_fRoadWidth, 0.1f, 1f));
			return line;
		});
		race.m_finishLinePrefab = UnityPlayer.BuildAsset(() =>
		{
			GameObject line = new GameObject("FinishLine");
			line.AddComponent<FinishLine>();
			BoxCollider box = line.AddComponent<BoxCollider>();
			box.size = new Vector3(1f, 10f, 2f);
			box.isTrigger = true;
			Art(line, new Vector3(k_fRoadWidth, 0.1f, 1f));
			return line;
		});
		rig.AddComponent<AsyncRaceMode>().m_finishPrefab = UnityPlayer.BuildAsset(() =>
		{
			GameObject target = new GameObject("AsyncRaceTarget");
			SphereCollider sphere = target.AddComponent<SphereCollider>();
			sphere.radius = 5f;
			sphere.isTrigger = true;
			Art(target, new Vector3(10f, 10f, 10f));
			return target;
		});

		GameObject root = hud.m_hudRoot;
		hud.m_raceStart = Node(root, "RaceStart");
		hud.m_raceStartLights = new UISprite[4];
		for (int i = 0; i < 3; i++)
		{
			hud.m_raceStartLights[i] = Sprite(hud.m_raceStart, "RaceLight" + (i + 1), "RaceLightRed");
		}
		hud.m_raceStartLights[3] = Sprite(hud.m_raceStart, "RaceLightGo", "RaceLightGreen");
		hud.m_raceDisplay = Node(root, "RaceDisplay");
		hud.m_racePositionLabel = Label(hud.m_raceDisplay, "RacePosition", "");
		hud.m_playerBlip = Sprite(hud.m_raceDisplay, "PlayerBlip", "RaceBlip");
		hud.m_racerBlips = new UISprite[k_nRaceHUDRacers];
		hud.m_racerArrows = new UISprite[k_nRaceHUDRacers];
		ingameHUD.m_racerPositionLabels = new UILabel[k_nRaceHUDRacers + 1];
		for (int i = 0; i < k_nRaceHUDRacers; i++)
		{
			hud.m_racerBlips[i] = Sprite(hud.m_raceDisplay, "RacerBlip" + (i + 1), "RaceBlip");
			hud.m_racerArrows[i] = Sprite(hud.m_raceDisplay, "RacerArrow" + (i + 1), "RaceArrow");
			ingameHUD.m_racerPositionLabels[i] = Label(root, "RacerPlace" + (i + 1), "");
		}
		ingameHUD.m_racerPositionLabels[k_nRaceHUDRacers] = Label(root, "PlayerPlace", "");
	}
}
