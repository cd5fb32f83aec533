// The car's powers and controls in the host's level: each active power fired as a player fires it
// (let go of the steering, tap the targets in the slow motion that follows, touch again), the passive
// powers, the double-tap ram, and every control type steering the car. The attackers the powers aim
// at are the attack manager's cops, here plain cars on the attackers' layer (the police's own cars
// and their AI come with the police).
using UnityEngine;
using Xunit;

public class PowersTests
{
	// A run in the level with the vehicle given, its powers replaced when given, the control type
	// saved, and when asked an attack manager whose pool holds that many cops.
	static GameObject StartRun(int nVehicle, GameManager.EPowerType[] powers = null, GameManager.EControlType eControl = GameManager.EControlType.kPush, int nCops = 0)
	{
		UnityPlayer.Reset();
		Prefs.Get.Clear();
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
		if (nCops > 0)
		{
			UnityPlayer.RegisterResource("Cop", () => Car("Cop", CollisionLayers.k_nEnemy));
			AttackAIManager attackers = new GameObject("AttackAIManager").AddComponent<AttackAIManager>();
			attackers.m_bSyncWithProgressionData = false;
			attackers.m_sCopAttackerPrefabName = "Cop";
			attackers.m_nMaxAttackersPerWave = nCops;
			attackers.SpawnAttackers = false;
		}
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

	// Cop nCop of the pool, sent in where the player's car is, offset in its own frame.
	static GameObject Cop(int nCop, Vector3 vOffset)
	{
		GameObject cop = AttackAIManager.Get.CopAttackers[nCop].CachedGameObject;
		cop.SetActive(true);
		cop.transform.position = LevelManager.GetPlayer1().transform.TransformPoint(vOffset);
		return cop;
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

	[Fact]
	public void TheStunnerStunsTheAttackersInReachThatThePlayerTaps()
	{
		GameObject player = StartRun(0, new[] { GameManager.EPowerType.k_eCarPowerupStunner }, GameManager.EControlType.kPush, 3);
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
		GameObject player = StartRun(1, null, GameManager.EControlType.kPush, 1);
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
	public void TheSonicBoomBlastsTheCarsAroundAway()
	{
		// The monster truck's power.
		GameObject player = StartRun(2);
		Assert.Equal("UiHudATeam", Hud().m_powersIcon.spriteName);
		Drive(20);
		GameObject cop = Car("Cop", CollisionLayers.k_nEnemy);
		cop.transform.position = player.transform.TransformPoint(new Vector3(15f, 0f, 0f));
		UnityPlayer.Run(2);
		Vector3 vBefore = cop.transform.position;

		Fire(player);
		Assert.Equal("9", Hud().m_powersLabel.text);
		Assert.True(player.transform.Find("SonicBoom(Clone)").GetComponent<ParticleSystem>().isPlaying);
		Assert.False(player.transform.Find("SonicBoomTrigger").gameObject.activeSelf);
		UnityPlayer.Run(10);
		Vector3 vMoved = cop.transform.position - vBefore;
		// Out to the side it stood on.
		Assert.True(vMoved.x > 5f);
		Assert.Equal(1, ZalnoviaSingleton<StatsManager>.Get.GetInt("CopCarsSonicBoomed", 0));
	}

	[Fact]
	public void TheMonsterTrucksPassivesChargeItsChassisOnAnAttackersHitAndRepelOtherCars()
	{
		GameObject player = StartRun(2);
		TouchPowerupControl powers = player.GetComponent<TouchPowerupControl>();
		CarPowerupElectrifiedChassis chassis = (CarPowerupElectrifiedChassis)powers.GetPassivePowerupOfType(typeof(CarPowerupElectrifiedChassis));
		Assert.Same(player.GetComponent<CarPowerupElectrifiedChassis>(), chassis);
		CarPowerupRepulser repulser = (CarPowerupRepulser)powers.GetPassivePowerupOfType(typeof(CarPowerupRepulser));
		Assert.Same(player.transform, repulser.transform.parent);

		// The repulser pushes away what comes near, but not the attackers.
		GameObject traffic = Car("Traffic", CollisionLayers.k_nTraffic);
		traffic.transform.position = player.transform.position + new Vector3(6f, 0f, 0f);
		GameObject cop = Car("Cop", CollisionLayers.k_nEnemy);
		cop.transform.position = player.transform.position + new Vector3(-6f, 0f, 0f);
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
		GameObject player = StartRun(0, null, GameManager.EControlType.kPush, 1);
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
