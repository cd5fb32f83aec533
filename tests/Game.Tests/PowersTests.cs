// The car's powers and controls in the host's level: each active power fired as a player fires it
// (let go of the steering, tap the targets in the slow motion that follows, touch again), the passive
// powers, the double-tap ram, and every control type steering the car. The attackers the powers aim
// at are the level's police: the cops of its AttackAIManager's pool.
using UnityEngine;
using Xunit;

public class PowersTests
{
	// A run in the level with the vehicle given, its powers replaced when given and the control type
	// saved. With bPlaceCops the police spawn no cops of their own: the test brings them in (Cop).
	// Without bNewSave the run is the program's next, on the save so far.
	static GameObject StartRun(int nVehicle, GameManager.EPowerType[] powers = null, GameManager.EControlType eControl = GameManager.EControlType.kPush, bool bPlaceCops = false, bool bNewSave = true)
	{
		UnityPlayer.Reset();
		if (bNewSave)
		{
			Prefs.Get.Clear();
		}
		// The game loads the tutorial flags as it wakes; they are set after.
		GameManager game = GameManager.Get;
		Tutorial.CompletedRun1 = Tutorial.CompletedRun2 = true;
		game.CurrentVehicle = nVehicle;
		if (powers != null)
		{
			game.GetCurrentVehicleDef().m_powers = powers;
		}
		ZalnoviaPlayerPrefs.SetInt("ControlType", (int)eControl);
		Scenes.Register();
		Application.LoadLevel("ForestMountainMaster");
		UnityPlayer.Run(1);
		AttackAIManager.Get.SpawnAttackers = !bPlaceCops;
		UnityPlayer.Run(14);
		return LevelManager.GetPlayer1();
	}

	static GameObject Car(string sName, int nLayer)
	{
		GameObject car = new GameObject(sName);
		car.layer = nLayer;
		car.AddComponent<Rigidbody>();
		car.AddComponent<BoxCollider>().size = new Vector3(2f, 1.5f, 4f);
		car.AddComponent<CarPhysics>();
		return car;
	}

	// Cop nCop of the police's pool, brought in as AttackAIManager spawns one, to chase the player's
	// car: where the car is, offset in its frame and heading its way.
	static GameObject Cop(int nCop, Vector3 vOffset)
	{
		AttackAIManager.AttackerInstance cop = AttackAIManager.Get.CopAttackers[nCop];
		Transform player = LevelManager.GetPlayer1().transform;
		cop.CachedTransform.position = player.TransformPoint(vOffset);
		cop.CachedTransform.rotation = player.rotation;
		cop.CachedGameObject.SetActive(true);
		cop.CachedAttackAI.OnSpawned(nCop, player);
		return cop.CachedGameObject;
	}

	static void Drive(int nFrames)
	{
		UnityPlayer.QueueTouch(0, 480f, 60f, TouchPhase.Began);
		UnityPlayer.Run(nFrames);
	}

	// Fires the active power as a player does: lets go of the steering (targeting starts, in slow
	// motion), taps each target, and touches the screen again.
	static void Fire(params GameObject[] targets)
	{
		UnityPlayer.QueueTouch(0, 480f, 60f, TouchPhase.Ended);
		UnityPlayer.Run(3);
		Assert.True(LevelManager.Get.IsInSlowMotion);
		foreach (GameObject target in targets)
		{
			Vector3 vScreen = LevelManager.GetCamera().WorldToScreenPoint(target.transform.position);
			UnityPlayer.Tap(vScreen.x, vScreen.y);
			UnityPlayer.Run(3);
		}
		UnityPlayer.QueueTouch(0, 480f, 60f, TouchPhase.Began);
		UnityPlayer.Run(2);
		Assert.False(LevelManager.Get.IsInSlowMotion);
	}

	static UIHUDRoot Hud()
	{
		return LevelManager.Get.GetIngameHUD().m_hudRoot;
	}

	static int ActiveIcons(string sName)
	{
		int nActive = 0;
		foreach (GameObject icon in UnityPlayer.SceneObjects())
		{
			if (icon.name == sName + "(Clone)" && icon.activeInHierarchy)
			{
				nActive++;
			}
		}
		return nActive;
	}

	[Fact]
	public void TheBoostIsFiredByTappingTheCarAndSpeedsItUpForItsDuration()
	{
		GameObject player = StartRun(0);
		CarPhysics car = player.GetComponent<CarPhysics>();
		// The first run with the power prompts for it, once.
		Assert.Equal("Tap for boost", Hud().m_warningLabel.text);
		Assert.Equal(1, ZalnoviaPlayerPrefs.GetInt("BoostPromptShown", 0));
		Assert.Equal("UiHudNitro", Hud().m_powersIcon.spriteName);
		Assert.Equal("10", Hud().m_powersLabel.text);

		Drive(30);
		UnityPlayer.QueueTouch(0, 480f, 60f, TouchPhase.Ended);
		UnityPlayer.Run(3);
		Assert.Equal(1, ActiveIcons("PowerupTargetReadyIcon"));
		Vector3 vScreen = LevelManager.GetCamera().WorldToScreenPoint(player.transform.position);
		UnityPlayer.Tap(vScreen.x, vScreen.y);
		UnityPlayer.Run(3);
		Assert.Equal(1, ActiveIcons("PowerupTargetPickedIcon"));
		Assert.False(car.IsBoosting);
		UnityPlayer.QueueTouch(0, 480f, 60f, TouchPhase.Began);
		UnityPlayer.Run(2);
		Assert.True(car.IsBoosting);
		Assert.Equal("9", Hud().m_powersLabel.text);
		Assert.Equal(0, ActiveIcons("PowerupTargetPickedIcon"));

		// Past the car's own top speed, with the time left on the HUD's timer.
		UnityPlayer.Run(75);
		Assert.True(player.rigidbody.velocity.magnitude > car.m_fTopSpeed * 1.1f);
		Assert.True(Hud().m_timer.activeSelf);
		Assert.Equal("3", Hud().m_timerLabel.text);
		UnityPlayer.Run(90);
		Assert.False(car.IsBoosting);
		Assert.False(Hud().m_timer.activeSelf);

		// It fires again while uses remain.
		Fire(player);
		Assert.True(car.IsBoosting);
		Assert.Equal("8", Hud().m_powersLabel.text);
	}

	[Fact]
	public void TheOilSlickIsDroppedWhereTheCarIsSpreadsAcrossTheRoadAndDriesUp()
	{
		GameObject player = StartRun(0, new[] { GameManager.EPowerType.k_eCarPowerupOilSlick });
		Assert.Equal("UiHudOil", Hud().m_powersIcon.spriteName);
		Drive(30);
		Fire(player);
		Assert.Equal("9", Hud().m_powersLabel.text);

		OilSlickController slick = null;
		foreach (OilSlickController pooled in OilSlickManager.Get.GetComponentsInChildren<OilSlickController>(true))
		{
			if (pooled.gameObject.activeSelf)
			{
				Assert.Null(slick);
				slick = pooled;
			}
		}
		Assert.NotNull(slick);
		Assert.True((slick.transform.position - player.transform.position).magnitude < 3f);
		Assert.True(slick.CompareTag("Oil Slick"));
		Assert.True(slick.GetComponentInChildren<ParticleSystem>().isPlaying);
		UnityPlayer.Run(40);
		CapsuleCollider trigger = slick.GetComponent<CapsuleCollider>();
		Assert.Equal(0.75f, trigger.radius, 2);
		Assert.Equal(11.5f, trigger.height, 1);
		// It holds, then shrinks away.
		UnityPlayer.Run(150);
		Assert.False(slick.gameObject.activeSelf);

		Drive(10);
		Fire(player);
		Assert.Equal("8", Hud().m_powersLabel.text);
	}

	// The police's own cars against the slick and the chassis: a cop that drives over the slick spins
	// out, and a spinning one that slides into the car while its electrified chassis is charging (an
	// attacker's hit charges it) explodes, and the kill scores.
	[Fact]
	public void ACopOnTheOilSlickSpinsOutAndOneSpinningIntoTheChargingChassisExplodes()
	{
		GameObject player = StartRun(0, new[] { GameManager.EPowerType.k_eCarPowerupOilSlick, GameManager.EPowerType.k_eElectrifiedChassis }, GameManager.EControlType.kPush, true);
		CarPowerupElectrifiedChassis chassis = player.GetComponent<CarPowerupElectrifiedChassis>();
		Drive(30);
		Fire(player);
		UnityPlayer.Run(20);
		GameObject cop = Cop(0, new Vector3(0f, 0f, -25f));
		DriveAI driveAI = cop.GetComponent<DriveAI>();
		for (int i = 0; i < 90 && driveAI.DyingState == DriveAI.EDyingState.k_eNone; i++)
		{
			UnityPlayer.Run(1);
		}
		Assert.Equal(DriveAI.EDyingState.k_eCarSpin, driveAI.DyingState);
		Assert.Equal(1, ZalnoviaSingleton<StatsManager>.Get.GetInt("CopCarsOilSlicked", 0));
		Assert.True(cop.GetComponent<CarPhysics>().IsAlive);

		GameObject other = Cop(1, new Vector3(-1.5f, 0f, 0f));
		UnityPlayer.Run(2);
		Assert.True(chassis.IsCharging);
		other.transform.position = player.transform.TransformPoint(new Vector3(-20f, 0f, 0f));
		int nRating = LevelManager.GetTVRating();
		cop.transform.position = player.transform.TransformPoint(new Vector3(1.6f, 0f, 0f));
		UnityPlayer.Run(1);
		Assert.False(cop.GetComponent<CarPhysics>().IsAlive);
		Assert.True(System.Array.Find(cop.GetComponentsInChildren<ParticleSystem>(), p => p.name.StartsWith("CarExplosion")).isPlaying);
		Assert.Equal(nRating + 250, LevelManager.GetTVRating());
	}

	[Fact]
	public void TheStunnerStunsTheAttackersInReachThatThePlayerTaps()
	{
		GameObject player = StartRun(0, new[] { GameManager.EPowerType.k_eCarPowerupStunner }, GameManager.EControlType.kPush, true);
		Assert.Equal("UiHudStunner", Hud().m_powersIcon.spriteName);
		Drive(20);
		GameObject left = Cop(0, new Vector3(-6f, 0f, 8f));
		GameObject right = Cop(1, new Vector3(6f, 0f, 8f));
		Cop(2, new Vector3(0f, 0f, 60f));
		UnityPlayer.Run(2);
		// The two in reach are marked.
		Assert.Equal(2, ActiveIcons("PowerupHitIcon"));

		Fire(left, right);
		Assert.False(left.GetComponent<CarPhysics>().IsAlive);
		Assert.False(right.GetComponent<CarPhysics>().IsAlive);
		Assert.True(AttackAIManager.Get.CopAttackers[2].CachedCarPhysics.IsAlive);
		Assert.Equal(2, ZalnoviaSingleton<StatsManager>.Get.GetInt("CopCarsStunned", 0));
		Assert.Equal(2, ZalnoviaSingleton<StatsManager>.Get.GetInt("CarsStunnedTogether", 0));
		Assert.Equal("9", Hud().m_powersLabel.text);
	}

	[Fact]
	public void TheRamPowerLungesAtTheTappedAttackerAndHurtsIt()
	{
		// The A-Team van's power.
		GameObject player = StartRun(1, null, GameManager.EControlType.kPush, true);
		CarPhysics van = player.GetComponent<CarPhysics>();
		Assert.Equal("UiHudRam", Hud().m_powersIcon.spriteName);
		Drive(20);
		GameObject cop = Cop(0, new Vector3(3f, 0f, 7f));
		UnityPlayer.Run(2);
		Assert.Equal("Lift your finger", Hud().m_tutorialTextLabel.text);
		UnityPlayer.QueueTouch(0, 480f, 60f, TouchPhase.Ended);
		UnityPlayer.Run(3);
		Assert.Equal("Tap to ram", Hud().m_tutorialTextLabel.text);
		Vector3 vScreen = LevelManager.GetCamera().WorldToScreenPoint(cop.transform.position);
		UnityPlayer.Tap(vScreen.x, vScreen.y);
		UnityPlayer.Run(3);
		Assert.Equal("Ram!", Hud().m_tutorialTextLabel.text);
		UnityPlayer.QueueTouch(0, 480f, 60f, TouchPhase.Began);
		UnityPlayer.Run(1);
		Assert.True(van.IsCurrentRamTarget(cop));
		Assert.False(Hud().m_tutorialTextLabel.gameObject.activeSelf);
		Assert.Equal("9", Hud().m_powersLabel.text);

		UnityPlayer.Run(10);
		Assert.Equal(CarPhysics.k_nMaxHealth - cop.GetComponent<CarPhysics>().GetHealthChunk(), cop.GetComponent<CarPhysics>().GetHealth());
		Assert.Equal(CarPhysics.k_nMaxHealth, van.GetHealth());
	}

	[Fact]
	public void ThreePowerRamsThatHitACopEndTheRamPowersPrompts()
	{
		StartRun(1, null, GameManager.EControlType.kPush, true);
		Drive(20);

		// A power ram whose cop is gone before it lands counts nothing.
		GameObject cop = Cop(0, new Vector3(3f, 0f, 7f));
		UnityPlayer.Run(2);
		Fire(cop);
		cop.SetActive(false);
		UnityPlayer.Run(30);
		Assert.Equal(0, ZalnoviaPlayerPrefs.GetInt("CopCarsRammed", 0));

		for (int i = 1; i <= 3; i++)
		{
			cop = Cop(i, new Vector3(3f, 0f, 7f));
			UnityPlayer.Run(2);
			Fire(cop);
			UnityPlayer.Run(30);
			Assert.Equal(i, ZalnoviaPlayerPrefs.GetInt("CopCarsRammed", 0));
		}

		// The next run's ram power shows no prompt.
		StartRun(1, null, GameManager.EControlType.kPush, true, false);
		Drive(20);
		Cop(0, new Vector3(3f, 0f, 7f));
		UnityPlayer.Run(2);
		Assert.False(Hud().m_tutorialTextLabel.gameObject.activeSelf);
	}

	[Fact]
	public void TheSonicBoomBlastsTheCarsAroundAway()
	{
		// The monster truck's power.
		GameObject player = StartRun(2, null, GameManager.EControlType.kPush, true);
		Assert.Equal("UiHudATeam", Hud().m_powersIcon.spriteName);
		Drive(20);
		GameObject cop = Cop(0, new Vector3(15f, 0f, 0f));
		UnityPlayer.Run(2);
		Vector3 vBefore = cop.transform.position;
		// The props around taken away: the blast breaks them too, and each scores.
		foreach (PropDamageController prop in Object.FindObjectsOfType<PropDamageController>())
		{
			prop.gameObject.SetActive(false);
		}
		int nRating = LevelManager.GetTVRating();

		Fire(player);
		Assert.Equal("9", Hud().m_powersLabel.text);
		Assert.True(player.transform.Find("SonicBoom(Clone)").GetComponent<ParticleSystem>().isPlaying);
		Assert.False(player.transform.Find("SonicBoomTrigger").gameObject.activeSelf);
		UnityPlayer.Run(10);
		Vector3 vMoved = cop.transform.position - vBefore;
		// Out to the side it stood on, and killed: the kill scores.
		Assert.True(vMoved.x > 5f);
		Assert.Equal(1, ZalnoviaSingleton<StatsManager>.Get.GetInt("CopCarsSonicBoomed", 0));
		Assert.False(cop.GetComponent<CarPhysics>().IsAlive);
		Assert.Equal(DriveAI.EDyingState.k_ePowerupKill, cop.GetComponent<DriveAI>().DyingState);
		Assert.Equal(nRating + 250, LevelManager.GetTVRating());
	}

	[Fact]
	public void TheMonsterTrucksPassivesChargeItsChassisOnAnAttackersHitAndRepelOtherCars()
	{
		GameObject player = StartRun(2, null, GameManager.EControlType.kPush, true);
		TouchPowerupControl powers = player.GetComponent<TouchPowerupControl>();
		CarPowerupElectrifiedChassis chassis = (CarPowerupElectrifiedChassis)powers.GetPassivePowerupOfType(typeof(CarPowerupElectrifiedChassis));
		Assert.Same(player.GetComponent<CarPowerupElectrifiedChassis>(), chassis);
		CarPowerupRepulser repulser = (CarPowerupRepulser)powers.GetPassivePowerupOfType(typeof(CarPowerupRepulser));
		Assert.Same(player.transform, repulser.transform.parent);

		// The repulser pushes away what comes near, but not the attackers.
		GameObject traffic = Car("Traffic", CollisionLayers.k_nTraffic);
		traffic.transform.position = player.transform.position + new Vector3(6f, 0f, 0f);
		GameObject cop = Cop(0, new Vector3(-6f, 0f, 0f));
		UnityPlayer.Run(10);
		Assert.True(traffic.transform.position.x > player.transform.position.x + 6.5f);
		Assert.Equal(player.transform.position.x - 6f, cop.transform.position.x, 2);
		Assert.False(chassis.IsCharging);

		// An attacker's hit charges the chassis for a while.
		cop.transform.position = player.transform.position + new Vector3(-1.5f, 0f, 0f);
		UnityPlayer.Run(2);
		Assert.True(chassis.IsCharging);
		cop.transform.position = player.transform.position + new Vector3(-20f, 0f, 0f);
		UnityPlayer.Run((int)(chassis.m_fChargeTime * 30f));
		Assert.False(chassis.IsCharging);
	}

	[Fact]
	public void ADoubleTapRamsTheNearestAttackerThenRechargesBeforeTheNext()
	{
		GameObject player = StartRun(0, null, GameManager.EControlType.kPush, true);
		TouchRamControl ram = player.GetComponent<TouchRamControl>();
		CarPhysics car = player.GetComponent<CarPhysics>();
		GameObject cop = Cop(0, new Vector3(1f, 0f, 12f));
		Assert.Same(cop, ram.FindRamTarget());

		// A double tap at the top of the screen, where it does not steer.
		UnityPlayer.Tap(600f, 500f);
		UnityPlayer.Tap(600f, 500f);
		UnityPlayer.Run(4);
		Assert.True(car.IsCurrentRamTarget(cop));
		Vector3 vToCop = cop.transform.position - player.transform.position;
		Assert.True(player.rigidbody.velocity.magnitude > 40f);
		Assert.True(Vector3.Angle(player.rigidbody.velocity, vToCop) < 15f);
		Assert.True(ram.ChargeAmount < 0.1f);
		UnityPlayer.Run(15);
		Assert.Equal(CarPhysics.k_nMaxHealth - cop.GetComponent<CarPhysics>().GetHealthChunk(), cop.GetComponent<CarPhysics>().GetHealth());
		Assert.Equal(0, ZalnoviaPlayerPrefs.GetInt("CopCarsRammed", 0));

		// Until it has recharged a double tap does nothing; then it rams again, straight ahead with
		// no attacker in reach.
		cop.SetActive(false);
		float fCharge = ram.ChargeAmount;
		UnityPlayer.Tap(600f, 500f);
		UnityPlayer.Tap(600f, 500f);
		UnityPlayer.Run(4);
		Assert.InRange(ram.ChargeAmount, fCharge, 1f);
		UnityPlayer.Run(150);
		Assert.Equal(1f, ram.ChargeAmount);
		Assert.Null(ram.FindRamTarget());
		float fSpeed = Vector3.Dot(player.rigidbody.velocity, player.transform.forward);
		UnityPlayer.Tap(600f, 500f);
		UnityPlayer.Tap(600f, 500f);
		UnityPlayer.Run(4);
		Assert.True(ram.ChargeAmount < 0.1f);
		Assert.True(Vector3.Dot(player.rigidbody.velocity, player.transform.forward) > fSpeed + 40f);
	}

	// The touches of each control type pushing to the left (fSide -1) or right (+1): push and
	// follow move the finger holding the whip behind or ahead of the car, draw and gesture draw a
	// path, tilt slides the slider bar's button, the d-pad holds its arrow, the joystick moves its
	// thumb.
	static float SteeredHeading(GameManager.EControlType eControl, float fSide)
	{
		GameObject player = StartRun(0, null, eControl);
		Assert.Same(player.GetComponent<ControlManager>().GetControl(eControl), player.GetComponent<ControlManager>().CurrentControlType);
		switch (eControl)
		{
			case GameManager.EControlType.kPush:
				Gesture(new Vector2(480f, 60f), new Vector2(480f + fSide * 250f, 60f), 20);
				break;
			case GameManager.EControlType.kFollow:
				Gesture(new Vector2(480f, 400f), new Vector2(480f + fSide * 250f, 400f), 20);
				break;
			case GameManager.EControlType.kDraw:
				Gesture(new Vector2(480f, 380f), new Vector2(480f + fSide * 250f, 410f), 20);
				break;
			case GameManager.EControlType.kGesture:
				Gesture(new Vector2(480f, 200f), new Vector2(480f + fSide * 250f, 260f), 20);
				break;
			case GameManager.EControlType.kTilt:
				Gesture(new Vector2(480f, 64f), new Vector2(480f + fSide * 250f, 64f), 20);
				break;
			case GameManager.EControlType.kDPad:
				UnityPlayer.QueueTouch(0, fSide < 0f ? 100f : 250f, 80f, TouchPhase.Began);
				UnityPlayer.Run(6);
				break;
			case GameManager.EControlType.kJoyStick:
				Gesture(new Vector2(125f, 109f), new Vector2(125f + fSide * 100f, 109f), 20);
				break;
		}
		return Mathf.DeltaAngle(0f, player.transform.eulerAngles.y);
	}

	static void Gesture(Vector2 vFrom, Vector2 vTo, int nFrames)
	{
		UnityPlayer.QueueTouch(0, vFrom.x, vFrom.y, TouchPhase.Began);
		UnityPlayer.Run(2);
		UnityPlayer.QueueTouch(0, (vFrom.x + vTo.x) * 0.5f, (vFrom.y + vTo.y) * 0.5f, TouchPhase.Moved);
		UnityPlayer.Run(2);
		UnityPlayer.QueueTouch(0, vTo.x, vTo.y, TouchPhase.Moved);
		UnityPlayer.Run(nFrames);
	}

	// The joystick's thumb lifted while another finger stays down lets go of the car.
	[Fact]
	public void TheJoystickLetsGoWhenItsThumbLiftsWithAnotherFingerDown()
	{
		GameObject player = StartRun(0, null, GameManager.EControlType.kJoyStick);
		Gesture(new Vector2(125f, 109f), new Vector2(225f, 109f), 20);
		UnityPlayer.QueueTouch(1, 800f, 300f, TouchPhase.Began);
		UnityPlayer.Run(2);
		UnityPlayer.QueueTouch(0, 225f, 109f, TouchPhase.Ended);
		UnityPlayer.Run(2);
		float fHeading = player.transform.eulerAngles.y;
		UnityPlayer.Run(20);
		Assert.Equal(fHeading, player.transform.eulerAngles.y, 1);
	}

	// Push and tilt reverse the controls: the finger going left turns the car right.
	[Theory]
	[InlineData(GameManager.EControlType.kPush, true)]
	[InlineData(GameManager.EControlType.kFollow, false)]
	[InlineData(GameManager.EControlType.kDraw, false)]
	[InlineData(GameManager.EControlType.kGesture, false)]
	[InlineData(GameManager.EControlType.kTilt, true)]
	[InlineData(GameManager.EControlType.kDPad, false)]
	[InlineData(GameManager.EControlType.kJoyStick, false)]
	public void EachControlTypeSteersTheCarLeftAndRight(GameManager.EControlType eControl, bool bReversed)
	{
		float fLeft = SteeredHeading(eControl, -1f) * (bReversed ? -1f : 1f);
		float fRight = SteeredHeading(eControl, 1f) * (bReversed ? -1f : 1f);
		Assert.True(fLeft < -10f, eControl + " left: " + fLeft);
		Assert.True(fRight > 10f, eControl + " right: " + fRight);
	}
}
