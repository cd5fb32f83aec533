// The police: the level's AttackAIManager (cop cars from the progression data's prefab names, a SWAT
// van and a chopper as its special attackers) and ObstaclesManager (roadblocks and spike strips, the
// agency's at the maximum wanted level), and the prefabs they and the intro cutscenes load by name.
// Art is blank.
using UnityEngine;

public static partial class Scenes
{
	static void BuildPolice()
	{
		AttackAIManager attackers = new GameObject("AttackAIManager").AddComponent<AttackAIManager>();
		attackers.m_specialAttackers = new[]
		{
			new AttackAIManager.SpecialAttackerPrefabData { m_sPrefabName = "SWATVan", m_eAttackerType = AttackAIManager.EAttackerType.k_eSWATAttacker },
			new AttackAIManager.SpecialAttackerPrefabData { m_sPrefabName = "PoliceChopper", m_eAttackerType = AttackAIManager.EAttackerType.k_eChopperAttacker },
		};
		ObstaclesManager obstacles = new GameObject("ObstaclesManager").AddComponent<ObstaclesManager>();
		obstacles.m_sRoadblockBarrierPrefab = "RoadblockBarrier";
		obstacles.m_sRoadblockVehiclePrefab = "RoadblockCar";
		obstacles.m_sSpikeStripPrefab = "SpikeStrip";
		obstacles.m_sMaxWantedRoadblockBarrierPrefab = "AgencyRoadblockBarrier";
		obstacles.m_sMaxWantedRoadblockVehiclePrefab = "AgencyRoadblockCar";
		obstacles.m_sMaxWantedSpikeStripPrefab = "AgencySpikeStrip";
	}

	static void RegisterPolice()
	{
		// The cop attackers named in Resources/ProgressionData.txt, and the special attackers.
		foreach (string sCop in new[] { "SedanPolice", "SuperAgency" })
		{
			string sName = sCop;
			UnityPlayer.RegisterResource(sName, () => CopCar(sName, false));
		}
		UnityPlayer.RegisterResource("SWATVan", () => CopCar("SWATVan", true));
		UnityPlayer.RegisterResource("PoliceChopper", Chopper);
		UnityPlayer.RegisterResource("ChopperMissile", Missile);
		foreach (string sEffect in new[] { "MissileTrail", "MissileLaunch", "MissileImpact", "RoadblockImpactLow", "RoadblockImpactMedium", "RoadblockImpactHigh", "RoadblockExplosion" })
		{
			string sName = sEffect;
			UnityPlayer.RegisterResource(sName, () => Effect(sName));
		}
		UnityPlayer.RegisterResource("MissileTargetReticule", () =>
		{
			GameObject reticule = new GameObject("MissileTargetReticule");
			Art(reticule, new Vector3(4f, 0.1f, 4f));
			return reticule;
		});
		foreach (string sPrefix in new[] { "", "Agency" })
		{
			string sBarrier = sPrefix + "RoadblockBarrier", sCar = sPrefix + "RoadblockCar", sSpikes = sPrefix + "SpikeStrip";
			UnityPlayer.RegisterResource(sBarrier, () => RoadblockBarrier(sBarrier));
			UnityPlayer.RegisterResource(sCar, () => Destructible(sCar, CollisionLayers.k_nTraffic));
			UnityPlayer.RegisterResource(sSpikes, () => SpikeStrip(sSpikes));
		}
		// The cop of the intro cutscenes (Cutscene picks the agency's at the maximum wanted level).
		foreach (string sIntro in new[] { "SedanPoliceDestructibleIntro", "SuperAgencyDestructibleIntro" })
		{
			string sName = sIntro;
			UnityPlayer.RegisterResource(sName, () => Destructible(sName, CollisionLayers.k_nEnemy));
		}
	}

	// A cop car: the attack AI on its navigation, driving AI and physics, wheels on the ground and
	// effects (CarVFX) like the player's car; a priority attacker (the SWAT van) takes slots from the
	// others.
	static GameObject CopCar(string sName, bool bPriority)
	{
		GameObject car = new GameObject(sName);
		car.layer = CollisionLayers.k_nEnemy;
		car.AddComponent<Rigidbody>();
		car.AddComponent<BoxCollider>().size = new Vector3(2f, 1.5f, 4f);
		CarPhysics carPhysics = car.AddComponent<CarPhysics>();
		carPhysics.m_tFrontWheels = new[] { Wheel(car, "WheelFrontLeft", -0.8f, 1.3f), Wheel(car, "WheelFrontRight", 0.8f, 1.3f) };
		carPhysics.m_tRearWheels = new[] { Wheel(car, "WheelRearLeft", -0.8f, -1.3f), Wheel(car, "WheelRearRight", 0.8f, -1.3f) };
		// The wheels on the cops' layer with the body, as a prefab's children take its layer: what
		// leaves attackers alone (the sonic repulser) leaves their wheels alone too.
		foreach (GroundDetector wheel in car.GetComponentsInChildren<GroundDetector>())
		{
			wheel.gameObject.layer = car.layer;
		}
		car.AddComponent<AttackAI>().m_bPriorityAttacker = bPriority;
		Art(car, new Vector3(2f, 1.5f, 4f));
		CarEffects(car);
		AttackerDebug(car);
		return car;
	}

	// The chopper flies (no gravity) and fires from a launcher under each side.
	static GameObject Chopper()
	{
		GameObject chopper = new GameObject("PoliceChopper");
		chopper.AddComponent<Rigidbody>().useGravity = false;
		CapsuleCollider capsule = chopper.AddComponent<CapsuleCollider>();
		capsule.direction = 2;
		capsule.radius = 1.5f;
		capsule.height = 8f;
		chopper.AddComponent<CarPhysics>().m_eVehicleType = CarPhysics.EVehicleType.k_eChopper;
		ChopperAI ai = chopper.AddComponent<ChopperAI>();
		ai.m_sMissilePrefabName = "ChopperMissile";
		ai.m_sMissileParticleName = "MissileLaunch";
		ai.m_tMissileLaunchers = new Transform[2];
		for (int i = 0; i < 2; i++)
		{
			ai.m_tMissileLaunchers[i] = Node(chopper, i == 0 ? "LauncherLeft" : "LauncherRight").transform;
			ai.m_tMissileLaunchers[i].localPosition = new Vector3(i == 0 ? -1.5f : 1.5f, -1f, 1f);
		}
		Art(chopper, new Vector3(3f, 3f, 8f));
		AttackerDebug(chopper);
		return chopper;
	}

	// A seeking missile: an enemy projectile whose blast hurts the vehicles it reaches.
	static GameObject Missile()
	{
		GameObject missile = new GameObject("ChopperMissile");
		missile.layer = CollisionLayers.k_nEnemy;
		missile.tag = "Projectile";
		missile.AddComponent<Rigidbody>().useGravity = false;
		SphereCollider sphere = missile.AddComponent<SphereCollider>();
		sphere.radius = 0.5f;
		sphere.isTrigger = true;
		ProjectileController projectile = missile.AddComponent<ProjectileController>();
		projectile.m_sTrailParticleName = "MissileTrail";
		projectile.m_sTargetReticuleName = "MissileTargetReticule";
		projectile.m_sImpactParticleName = "MissileImpact";
		projectile.m_fImpactRadius = 3f;
		Art(missile, new Vector3(0.5f, 0.5f, 1.5f));
		return missile;
	}

	// A roadblock barrier: solid, it sets off the roadblock's cars when the player hits it.
	static GameObject RoadblockBarrier(string sName)
	{
		GameObject barrier = new GameObject(sName);
		barrier.layer = CollisionLayers.k_nCollision;
		barrier.AddComponent<BoxCollider>().size = new Vector3(10f, 1.5f, 1f);
		barrier.AddComponent<VehicleTriggerExplosion>().m_oVehiclesToExplode = new GameObject[0];
		Art(barrier, new Vector3(10f, 1.5f, 1f));
		return barrier;
	}

	// A parked vehicle that takes damage and explodes (a roadblock car, a cutscene's cop), with the
	// effects it plays; it stays where it is put (no gravity, as nothing holds it on the road).
	static GameObject Destructible(string sName, int nLayer)
	{
		GameObject car = new GameObject(sName);
		car.layer = nLayer;
		car.AddComponent<Rigidbody>().useGravity = false;
		car.AddComponent<BoxCollider>().size = new Vector3(2f, 1.5f, 4.5f);
		VehicleDamageController damage = car.AddComponent<VehicleDamageController>();
		damage.m_sImpactLowName = "RoadblockImpactLow";
		damage.m_sImpactMediumName = "RoadblockImpactMedium";
		damage.m_sImpactHighName = "RoadblockImpactHigh";
		damage.m_sExplosionName = "RoadblockExplosion";
		Art(car, new Vector3(2f, 1.5f, 4.5f));
		return car;
	}

	// A spike strip: its trigger (on the spike strip layer) grows across the road as it deploys.
	static GameObject SpikeStrip(string sName)
	{
		GameObject strip = new GameObject(sName);
		strip.layer = CollisionLayers.k_nSpikeStrip;
		strip.AddComponent<BoxCollider>().size = new Vector3(1f, 0.5f, 1f);
		SpikeStripTrigger trigger = strip.AddComponent<SpikeStripTrigger>();
		trigger.m_oEndObject = Node(strip, "End");
		trigger.m_oSpikesObject = Node(strip, "Spikes");
		trigger.m_oSparksObject = Add<ParticleSystem>(strip, "Sparks");
		Art(strip, new Vector3(1f, 0.3f, 1f));
		return strip;
	}
}
