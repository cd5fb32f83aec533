// The vehicle swap: the level's VehicleSwapManager and the vehicles and listeners it loads by the
// names its fields hold. The boat waits at each shore's swap point: driving through its listener
// swaps the car into the boat (a CarPhysics boat kept afloat by Buoyancy) and the next shore swaps it
// back. The tank drops at a crossroads' bonus swap point for a vehicle with the tank keys and lasts
// until its timer swaps the car back. A cop car entry names the car the cop keys swap in. Art is
// blank.
using UnityEngine;

public static partial class Scenes
{
	const string k_sBoat = "Boat";
	const string k_sBoatListener = "BoatSwapListener";
	const string k_sTank = "Tank";
	const string k_sTankListener = "TankSwapListener";
	const string k_sCopCar = "PlayerCopCar";

	static void VehicleSwap()
	{
		VehicleSwapManager manager = new GameObject("VehicleSwapManager").AddComponent<VehicleSwapManager>();
		manager.m_oSwapBackEffect = Load("VehicleSwapBackEffect");
		manager.m_sBoatVehiclePrefab = k_sBoat;
		manager.m_sBoatListenerPrefab = k_sBoatListener;
		manager.m_sTankVehiclePrefab = k_sTank;
		manager.m_sTankListenerPrefab = k_sTankListener;
		manager.m_oCopCarVehicleDefs = new[] { new VehicleSwapManager.CopCarVehicleDef { m_sPrefabName = k_sCopCar, m_sPlayerPrefabToMatch = "", m_nVehicleTierToMatch = -1 } };
	}

	static void RegisterSwapPrefabs()
	{
		// The swap-back effect, played through the level's effect cache, which loads it by name.
		UnityPlayer.RegisterResource("VehicleSwapBackEffect", () => Effect("VehicleSwapBackEffect"));
		UnityPlayer.RegisterResource("CarEngine", () =>
		{
			GameObject engine = new GameObject("CarEngine");
			engine.AddComponent<AudioSource>().playOnAwake = false;
			return engine;
		});
		UnityPlayer.RegisterResource(k_sBoat, () => Boat());
		UnityPlayer.RegisterResource(k_sTank, () => Tank());
		UnityPlayer.RegisterResource(k_sCopCar, () => PlayerCar(k_sCopCar));
		UnityPlayer.RegisterResource("TankProjectileA", () =>
		{
			GameObject shell = new GameObject("TankProjectileA");
			shell.layer = CollisionLayers.k_nPlayer;
			shell.tag = "Projectile";
			shell.AddComponent<Rigidbody>().useGravity = false;
			shell.AddComponent<SphereCollider>().radius = 0.5f;
			shell.AddComponent<ProjectileController>().m_bDisableOnFirstImpact = true;
			Art(shell, Vector3.one);
			return shell;
		});
		UnityPlayer.RegisterResource(k_sBoatListener, () => BoatListener());
		UnityPlayer.RegisterResource(k_sTankListener, () =>
		{
			// The tank crashes in: an explosion and slow motion as the car reaches it, then the swap.
			GameObject listener = new GameObject(k_sTankListener);
			VehicleSwapListener swap = SwapTrigger(listener, "Swap", new Vector3(k_fRoadWidth, 4f, 10f)).AddComponent<VehicleSwapListener>();
			swap.m_eVehicleType = VehicleSwapManager.EVehicleType.k_eBonus;
			SwapTrigger(listener, "Effect", new Vector3(k_fRoadWidth, 4f, 10f)).AddComponent<VehicleSwapEffectListener>();
			Art(Node(listener, "TankDrop"), new Vector3(4f, 3f, 6f));
			return listener;
		});
	}

	// A boat: it drives on the water as a car does on the road, afloat at the water height.
	static GameObject Boat()
	{
		GameObject boat = new GameObject(k_sBoat);
		boat.layer = CollisionLayers.k_nPlayer;
		boat.AddComponent<Rigidbody>();
		boat.AddComponent<BoxCollider>().size = new Vector3(2.5f, 1.5f, 6f);
		boat.AddComponent<CarPhysics>().m_eVehicleType = CarPhysics.EVehicleType.k_eBoat;
		boat.AddComponent<Buoyancy>().m_fWaterHeight = k_fWaterHeight;
		EngineSound(boat);
		boat.AddComponent<ControlManager>();
		Art(boat, new Vector3(2.5f, 1.5f, 6f));
		return boat;
	}

	// A tank: a land vehicle on four ground detectors whose active power is its shot.
	static GameObject Tank()
	{
		GameObject tank = new GameObject(k_sTank);
		tank.layer = CollisionLayers.k_nPlayer;
		tank.AddComponent<Rigidbody>();
		tank.AddComponent<BoxCollider>().size = new Vector3(3.5f, 2.5f, 7f);
		CarPhysics carPhysics = tank.AddComponent<CarPhysics>();
		carPhysics.m_eVehicleType = CarPhysics.EVehicleType.k_eTank;
		carPhysics.m_tFrontWheels = new[] { Wheel(tank, "TrackFrontLeft", -1.5f, 2.5f), Wheel(tank, "TrackFrontRight", 1.5f, 2.5f) };
		carPhysics.m_tRearWheels = new[] { Wheel(tank, "TrackRearLeft", -1.5f, -2.5f), Wheel(tank, "TrackRearRight", 1.5f, -2.5f) };
		EngineSound(tank);
		tank.AddComponent<ControlManager>();
		tank.AddComponent<TouchPowerupControl>();
		Art(tank, new Vector3(3.5f, 2.5f, 7f));
		return tank;
	}

	// The boat's jetty, laid along the road through the shore's swap point: the vehicle that drives
	// in is taken along it to the far end and sent off (VehicleSwapControllerListener), swapped on
	// the way at the middle (VehicleSwapListener), and the end it came in by is barred behind it.
	static GameObject BoatListener()
	{
		GameObject listener = new GameObject(k_sBoatListener);
		BoxCollider box = listener.AddComponent<BoxCollider>();
		box.size = new Vector3(k_fRoadWidth, 6f, 30f);
		box.isTrigger = true;
		VehicleSwapControllerListener controller = listener.AddComponent<VehicleSwapControllerListener>();
		controller.m_bAlignPlayer = true;
		controller.m_oSwapEffects = new GameObject[2];
		controller.m_oSwapBarriers = new GameObject[2];
		for (int i = 0; i < 2; i++)
		{
			float fSide = i == 0 ? 1f : -1f;
			GameObject effect = controller.m_oSwapEffects[i] = Node(listener, i == 0 ? "SwapEffectAhead" : "SwapEffectBehind");
			effect.transform.localPosition = new Vector3(0f, 0f, fSide * 15f);
			effect.transform.localRotation = Quaternion.LookRotation(Vector3.forward * fSide);
			effect.SetActive(false);
			GameObject barrier = controller.m_oSwapBarriers[i] = Node(listener, i == 0 ? "SwapBarrierAhead" : "SwapBarrierBehind");
			barrier.layer = CollisionLayers.k_nCollision;
			barrier.transform.localPosition = new Vector3(0f, 0f, fSide * 16f);
			barrier.AddComponent<BoxCollider>().size = new Vector3(k_fRoadWidth, 4f, 1f);
			Art(barrier, new Vector3(k_fRoadWidth, 4f, 1f));
			barrier.SetActive(false);
		}
		VehicleSwapListener swap = SwapTrigger(listener, "Swap", new Vector3(k_fRoadWidth, 6f, 4f)).AddComponent<VehicleSwapListener>();
		swap.m_eVehicleType = VehicleSwapManager.EVehicleType.k_eBoat;
		swap.m_fSwapBackTimeout = 40f;
		Art(Node(listener, "Jetty"), new Vector3(8f, 0.5f, 30f));
		return listener;
	}

	// The vehicles' sound, all with the one engine prefab, so an engine kept across a swap fits the
	// next vehicle.
	static void EngineSound(GameObject vehicle)
	{
		vehicle.AddComponent<CarSound>().m_enginePrefab = Resources.Load("CarEngine") as GameObject;
	}

	static GameObject SwapTrigger(GameObject listener, string sName, Vector3 vSize)
	{
		GameObject trigger = Node(listener, sName);
		BoxCollider box = trigger.AddComponent<BoxCollider>();
		box.size = vSize;
		box.isTrigger = true;
		return trigger;
	}
}
