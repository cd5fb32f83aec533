// The vehicle swap in the host's level: a car driven through a shore's swap point becomes the boat,
// the boat floats across the lake and the next shore gives the car back; a vehicle with the tank keys
// meets the tank at a crossroads, scores it and fires its shot; and the rules those rest on.
using UnityEngine;
using Xunit;

public class SwapTests
{
	const int k_nSedan = 0;
	const int k_nMonsterTruck = 2;

	// An escape run (the tutorial runs done) with the given car, from the boot through Play.
	static GameObject StartLevel(int nVehicle)
	{
		UnityPlayer.Reset();
		Prefs.Get.Clear();
		Scenes.Register();
		Application.LoadLevel(0);
		UnityPlayer.Run(30);
		Tutorial.CompletedRun1 = Tutorial.CompletedRun2 = true;
		GameManager.Get.CurrentVehicle = nVehicle;
		UnityPlayer.FindObject("PlayButton").SendMessage("OnClick");
		UnityPlayer.Run(60);
		UnityPlayer.QueueTouch(0, 480f, 60f, TouchPhase.Began);
		UnityPlayer.Run(60);
		return LevelManager.GetPlayer1();
	}

	// The cones down the placed tiles' roads taken away: each one the car hits scores.
	static void ClearCones()
	{
		foreach (PropDamageController prop in Object.FindObjectsOfType<PropDamageController>())
		{
			if (prop.name.StartsWith("Cone"))
			{
				prop.gameObject.SetActive(false);
			}
		}
	}

	// The car put on a tile, as driving there would: the randomiser sees it enter.
	static void Enter(TrackTile tile)
	{
		ClearCones();
		LevelManager.GetPlayer1().transform.position = tile.transform.position;
		UnityPlayer.Run(10);
		Assert.Same(tile, TileRandomiser.Get.CurrentTile);
	}

	// Enters tile after tile on the set it is on (none that matches) until, after nMinTiles, the
	// current one has a tile joined that matches, and returns that.
	static TrackTile EnterUntilJoined(System.Func<TrackTile, bool> match, int nMinTiles)
	{
		TileRandomiser randomiser = TileRandomiser.Get;
		for (int i = 0; i < 40; i++)
		{
			TrackTile current = randomiser.CurrentTile;
			TrackTile next = null;
			for (int a = 0; a < TrackTile.k_nMaxAnchors; a++)
			{
				TrackTile joined = current.GetAttachedTile((TrackTile.EAnchorType)a);
				if (joined == null || joined == randomiser.PreviousTile)
				{
					continue;
				}
				if (match(joined) && i >= nMinTiles)
				{
					return joined;
				}
				if (next == null || (!match(joined) && !joined.IsTransition))
				{
					next = joined;
				}
			}
			if (next == null)
			{
				UnityPlayer.Run(10);
				continue;
			}
			Enter(next);
		}
		return null;
	}

	// The car set down at the tile's side that joins the current tile, heading for its centre, and
	// driven (a touch held behind it) until player 1 is another vehicle or it is past the centre; the
	// car's place and velocity in the frame before the swap are kept.
	static void DriveInto(TrackTile tile, out Vector3 vPosition, out Vector3 vVelocity)
	{
		GameObject car = LevelManager.GetPlayer1();
		Vector3 vEdge = tile.GetAnchorTransform(TrackTile.OppositeAnchor(JoinedBy(tile))).position;
		Vector3 vIn = (tile.transform.position - vEdge).normalized;
		ClearCones();
		car.transform.position = vEdge - vIn * 10f;
		car.transform.rotation = Quaternion.LookRotation(vIn);
		car.rigidbody.velocity = vIn * 25f;
		// The camera behind it, as after driving there: the steering touch is read on screen.
		Vector3 vCamera;
		Quaternion qCamera;
		CameraScript cameraScript = LevelManager.GetCameraScript();
		cameraScript.GetWantedTransform(out vCamera, out qCamera);
		cameraScript.transform.position = vCamera;
		cameraScript.transform.rotation = qCamera;
		vPosition = vVelocity = Vector3.zero;
		for (int i = 0; i < 300 && LevelManager.GetPlayer1() == car && Vector3.Dot(car.transform.position - tile.transform.position, vIn) < 20f; i++)
		{
			Camera camera = LevelManager.GetCamera();
			Vector3 vScreen = camera.WorldToScreenPoint(car.transform.position);
			Vector3 vBehind = vScreen - camera.WorldToScreenPoint(car.transform.position + vIn);
			vBehind.z = 0f;
			vBehind = vScreen + vBehind.normalized * 120f;
			// The finger put down first (a pause, such as a popup's, lets go of the steering).
			UnityPlayer.QueueTouch(0, vBehind.x, vBehind.y, i == 0 ? TouchPhase.Began : TouchPhase.Moved);
			vPosition = car.transform.position;
			vVelocity = car.rigidbody.velocity;
			UnityPlayer.Step();
		}
	}

	// The exit of the current tile that the tile is joined to.
	static TrackTile.EAnchorType JoinedBy(TrackTile tile)
	{
		TrackTile current = TileRandomiser.Get.CurrentTile;
		for (int a = 0; a < TrackTile.k_nMaxAnchors; a++)
		{
			if (current.GetAttachedTile((TrackTile.EAnchorType)a) == tile)
			{
				return (TrackTile.EAnchorType)a;
			}
		}
		return TrackTile.EAnchorType.COUNT;
	}

	static int EnginesPlaying()
	{
		int nPlaying = 0;
		foreach (AudioSource source in Object.FindObjectsOfType<AudioSource>())
		{
			if (source.name.StartsWith("CarEngine") && source.isPlaying)
			{
				nPlaying++;
			}
		}
		return nPlaying;
	}

	static GameObject DriveOntoTheBoat(out Vector3 vCarPosition, out Vector3 vCarVelocity)
	{
		TrackTile shore = EnterUntilJoined(tile => tile != null && tile.IsTransition, 0);
		Assert.NotNull(shore);
		DriveInto(shore, out vCarPosition, out vCarVelocity);
		return LevelManager.GetPlayer1();
	}

	[Fact]
	public void ACarDrivenThroughAShoresSwapPointHandsPlayer1ToTheBoat()
	{
		GameObject car = StartLevel(k_nSedan);
		Assert.Equal(1, EnginesPlaying());
		Vector3 vCarPosition, vCarVelocity;
		GameObject boat = DriveOntoTheBoat(out vCarPosition, out vCarVelocity);

		// Player 1 is the boat, where the car was and as fast; the car is hidden and its engine off.
		Assert.Equal(CarPhysics.EVehicleType.k_eBoat, LevelManager.GetPlayer1CarPhysics().VehicleType);
		Assert.Equal(VehicleSwapManager.EVehicleType.k_eBoat, VehicleSwapManager.Get.VehicleType);
		Assert.False(car.activeSelf);
		Assert.True((boat.transform.position - vCarPosition).magnitude < vCarVelocity.magnitude * 0.1f + 0.5f);
		Assert.True((boat.rigidbody.velocity - vCarVelocity).magnitude < 1f);
		Assert.True(LevelManager.IsPlayer1Alive());
		Assert.Equal(1, EnginesPlaying());

		// It steers by the chosen controls; the camera, the approach sphere and the HUD follow it:
		// the powers display goes.
		Assert.Same(boat.GetComponent<TouchFollowControl>(), boat.GetComponent<ControlManager>().CurrentControlType);
		Assert.Same(boat.transform, LevelManager.GetCameraScript().Target);
		UnityPlayer.Step();
		Assert.Equal(boat.transform.position, LevelManager.GetPlayer1Approach().transform.position);
		Assert.False(LevelManager.Get.GetIngameHUD().m_hudRoot.m_powersDisplayRoot.activeSelf);
		Assert.True(VehicleSwapManager.Get.AutoSwapBackActive);
	}

	[Fact]
	public void TheBoatFloatsAcrossTheLakeAndTheNextShoreGivesTheCarBack()
	{
		GameObject car = StartLevel(k_nSedan);
		Vector3 vCarPosition, vCarVelocity;
		GameObject boat = DriveOntoTheBoat(out vCarPosition, out vCarVelocity);

		// A few seconds out the water's introduction pauses the game until it is closed.
		for (int i = 0; i < 150 && !GameManager.Get.IsPopupVisible(); i++)
		{
			UnityPlayer.Step();
		}
		Assert.True(LevelManager.IsPaused);
		Assert.Equal(0f, Time.timeScale);
		UnityPlayer.FindObject("PopupButtonA").SendMessage("OnClick");
		UnityPlayer.Step();
		Assert.False(LevelManager.IsPaused);

		// On the water the boat floats at the water's height: in the water, yet alive.
		TrackTile shore = EnterUntilJoined(tile => tile != null && tile.IsTransition, 0);
		Assert.Equal(TrackTile.ETileType.k_eWater, TileRandomiser.Get.CurrentTile.Type);
		UnityPlayer.Run(60);
		CarPhysics boatPhysics = boat.GetComponent<CarPhysics>();
		Assert.True(boatPhysics.FellIntoWater);
		Assert.True(boatPhysics.IsAlive);
		Assert.InRange(boat.transform.position.y, LevelManager.GetWaterMeshHeight() - 0.3f, LevelManager.GetWaterMeshHeight() + 0.3f);

		// Through the next shore's swap point the car comes back, and drives on on land.
		DriveInto(shore, out vCarPosition, out vCarVelocity);
		Assert.Same(car, LevelManager.GetPlayer1());
		Assert.True(car.activeSelf);
		Assert.False(boat.activeSelf);
		Assert.Equal(VehicleSwapManager.EVehicleType.k_eNone, VehicleSwapManager.Get.VehicleType);
		Assert.False(VehicleSwapManager.Get.AutoSwapBackActive);
		UnityPlayer.Run(30);
		Assert.True(LevelManager.IsPlayer1Alive());
		Assert.Equal(0f, car.transform.position.y, 2);
		Assert.Equal(1, ZalnoviaSingleton<StatsManager>.Get.GetInt("RiverDashesCompleted"));
		Assert.Equal(1, EnginesPlaying());
	}

	// Drives into crossroads after crossroads (their bonus swap points) until the tank drops at one.
	static GameObject DriveUntilTheTankDrops()
	{
		GameObject car = LevelManager.GetPlayer1();
		for (int i = 0; i < 4 && LevelManager.GetPlayer1() == car; i++)
		{
			TrackTile crossroads = EnterUntilJoined(tile => tile != null && tile.NumVehicleSwapPoints > 0 && tile.VehicleSwapPoints[0].VehicleType == VehicleSwapManager.EVehicleType.k_eBonus, 0);
			Vector3 vCarPosition, vCarVelocity;
			DriveInto(crossroads, out vCarPosition, out vCarVelocity);
		}
		return LevelManager.GetPlayer1();
	}

	[Fact]
	public void AVehicleWithTheTankKeysMeetsTheTankAtACrossroadsScoresItAndFiresItsShot()
	{
		GameObject truck = StartLevel(k_nMonsterTruck);
		int nRating = LevelManager.GetTVRating();
		int nUses = truck.GetComponent<TouchPowerupControl>().ActiveCarPowerup.NumPowerupUsesRemaining;
		GameObject tank = DriveUntilTheTankDrops();

		// The tank crashes in: player 1 is the tank, in slow motion, and the run scores the tank.
		Assert.Equal(CarPhysics.EVehicleType.k_eTank, LevelManager.GetPlayer1CarPhysics().VehicleType);
		Assert.Equal(VehicleSwapManager.EVehicleType.k_eBonus, VehicleSwapManager.Get.VehicleType);
		Assert.False(truck.activeSelf);
		Assert.True(LevelManager.Get.IsInSlowMotion);
		Assert.Equal(nRating + 1000, LevelManager.GetTVRating());
		Assert.Equal(1, ZalnoviaSingleton<StatsManager>.Get.GetInt("TanksDriven"));

		// Its power is the shot, with the truck's uses: a touch let go starts the aim, a tap on the
		// tank picks it, and the next tap fires.
		CarPowerupActive shot = tank.GetComponent<TouchPowerupControl>().ActiveCarPowerup;
		Assert.IsType<CarPowerupTankShot>(shot);
		Assert.Equal(nUses, shot.NumPowerupUsesRemaining);
		UnityPlayer.QueueTouch(0, 480f, 60f, TouchPhase.Ended);
		UnityPlayer.Run(60);
		UnityPlayer.QueueTouch(0, 480f, 60f, TouchPhase.Began);
		UnityPlayer.Run(3);
		UnityPlayer.QueueTouch(0, 480f, 60f, TouchPhase.Ended);
		UnityPlayer.Run(3);
		Vector3 vScreen = LevelManager.GetCamera().WorldToScreenPoint(tank.transform.position);
		UnityPlayer.Tap(vScreen.x, vScreen.y);
		UnityPlayer.Run(10);
		UnityPlayer.Tap(vScreen.x, vScreen.y);
		UnityPlayer.Run(10);
		Assert.Equal(nUses - 1, shot.NumPowerupUsesRemaining);
		ProjectileController shell = Object.FindObjectOfType<ProjectileController>();
		Assert.True(shell.gameObject.activeInHierarchy);
		Assert.True(Vector3.Dot(shell.rigidbody.velocity, tank.transform.forward) > 50f);
	}

	[Fact]
	public void TheTanksTimerGivesTheCarBackAndTheBoatsDrownsIt()
	{
		GameObject truck = StartLevel(k_nMonsterTruck);
		GameObject tank = DriveUntilTheTankDrops();
		float fSwapBackTime = VehicleSwapManager.Get.AutoSwapBackTime;
		Assert.Equal(Time.time + 15f, fSwapBackTime, 0);

		// Left standing until its time is up, the tank gives the truck back where it is.
		UnityPlayer.QueueTouch(0, 480f, 60f, TouchPhase.Ended);
		UnityPlayer.Step();
		tank.GetComponent<CarPhysics>().Halt();
		Vector3 vTankPosition = tank.transform.position;
		while (Time.time < fSwapBackTime)
		{
			UnityPlayer.Step();
		}
		UnityPlayer.Step();
		Assert.Same(truck, LevelManager.GetPlayer1());
		Assert.True(Time.time >= fSwapBackTime);
		Assert.False(tank.activeSelf);
		Assert.Equal(VehicleSwapManager.EVehicleType.k_eNone, VehicleSwapManager.Get.VehicleType);
		Assert.True(LevelManager.IsPlayer1Alive());
		Assert.True((truck.transform.position - vTankPosition).magnitude < 0.1f);

		// The boat's time running out on the water drowns player 1 and ends the run.
		StartLevel(k_nSedan);
		Vector3 vCarPosition, vCarVelocity;
		GameObject boat = DriveOntoTheBoat(out vCarPosition, out vCarVelocity);
		UnityPlayer.QueueTouch(0, 480f, 60f, TouchPhase.Ended);
		UnityPlayer.Run(30);
		boat.GetComponent<CarPhysics>().Halt();
		fSwapBackTime = VehicleSwapManager.Get.AutoSwapBackTime;
		while (Time.time < fSwapBackTime)
		{
			if (GameManager.Get.IsPopupVisible())
			{
				UnityPlayer.FindObject("PopupButtonA").SendMessage("OnClick");
			}
			UnityPlayer.Step();
		}
		UnityPlayer.Step();
		Assert.Same(boat, LevelManager.GetPlayer1());
		Assert.False(LevelManager.IsPlayer1Alive());
		Assert.False(VehicleSwapManager.Get.AutoSwapBackActive);
		Assert.Equal(LevelManager.ELevelState.k_eGameOver, LevelManager.State);
	}

	[Fact]
	public void TheSwapVehiclesWaitHiddenAndOnlyTheTankKeysBringTheTank()
	{
		// The sedan has no tank keys: the boat and the cop car wait hidden, no tank is built, and
		// crossroads bring none.
		GameObject car = StartLevel(k_nSedan);
		Transform swapRoot = GameObject.Find("VehicleSwap").transform;
		Assert.False(swapRoot.Find("Boat(Clone)").gameObject.activeSelf);
		Assert.False(swapRoot.Find("PlayerCopCar(Clone)").gameObject.activeSelf);
		Assert.Null(swapRoot.Find("Tank(Clone)"));
		Assert.Same(car, DriveUntilTheTankDrops());
		Assert.Equal(VehicleSwapManager.EVehicleType.k_eNone, VehicleSwapManager.Get.VehicleType);
	}
}
