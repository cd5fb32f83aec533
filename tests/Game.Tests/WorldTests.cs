// The vehicles and the world around them: CarPhysics' speed, boost, health and deaths, the attack
// slots around a target, and putting pooled objects back as they were saved.
using UnityEngine;
using Xunit;

/// <summary>
/// Each test resets the player and builds cars by hand from a GameObject, Rigidbody, box collider
/// and CarPhysics, then runs frames and checks what CarPhysics, DriveAI, AttackSlotManager or
/// GameObjectRestoreBehaviour report. HitWithMissile deals one enemy hit per call by showing a
/// trigger over the car for a single frame. BuildLevel supplies the LevelManager, player car and
/// audio resource that AI cops need, and MakeCop sets such a car driving. The health tests rely on
/// a chunk of 25 out of 100, so four hits kill a car from full health.
/// </summary>
public class WorldTests
{
	static CarPhysics MakeCar(string sName, Vector3 vPosition)
	{
		GameObject car = new GameObject(sName);
		car.transform.position = vPosition;
		car.AddComponent<Rigidbody>();
		// The collider gives the car a 2 by 1.5 by 4 body; CarPhysics is added last, after its
		// Rigidbody and collider already exist.
		car.AddComponent<BoxCollider>().size = new Vector3(2f, 1.5f, 4f);
		return car.AddComponent<CarPhysics>();
	}

	// Enemy missiles: a trigger tagged Projectile, switched on over the car for one hit.
	static void HitWithMissile(CarPhysics car)
	{
		GameObject missile = new GameObject("Missile");
		// The enemy layer together with the Projectile tag is what makes the car treat the overlap
		// as an enemy missile hit.
		missile.layer = CollisionLayers.k_nEnemy;
		missile.tag = "Projectile";
		missile.transform.position = car.transform.position;
		missile.AddComponent<SphereCollider>().isTrigger = true;
		// Kinematic keeps the missile from falling while still letting trigger events fire.
		missile.AddComponent<Rigidbody>().isKinematic = true;
		// One frame lets the trigger overlap register as a hit.
		UnityPlayer.Run(1);
		// Object.Destroy is deferred to the end of the frame, so the frame that follows removes
		// the missile before the next call creates another; each call then counts as exactly one
		// hit.
		Object.Destroy(missile);
		UnityPlayer.Run(1);
	}

	// A level with player 1 and its camera rig, which AI drivers report to.
	static void BuildLevel()
	{
		// Any code loading the resource named Audio gets an object carrying the Fabric managers.
		UnityPlayer.RegisterResource("Audio", () =>
		{
			GameObject audio = new GameObject("Audio");
			audio.AddComponent<Fabric.FabricManager>();
			audio.AddComponent<Fabric.EventManager>();
			return audio;
		});
		UnityPlayer.Build(() =>
		{
			GameObject rig = new GameObject("LevelManager");
			new GameObject("Camera").AddComponent<Camera>().transform.parent = rig.transform;
			LevelManager levelManager = rig.AddComponent<LevelManager>();
			// The player starts 100 units back on z, away from the cops placed at x 20 to 60.
			levelManager.m_player1 = MakeCar("Player", new Vector3(0f, 0f, -100f)).gameObject;
			rig.AddComponent<EscapeMode>();
		});
		UnityPlayer.Run(2);
	}

	static DriveAI MakeCop(string sName, Vector3 vPosition)
	{
		CarPhysics cop = MakeCar(sName, vPosition);
		cop.gameObject.layer = CollisionLayers.k_nEnemy;
		DriveAI driveAI = cop.gameObject.AddComponent<DriveAI>();
		// The DriveAI gets a frame of its own before it is given a point 50 units ahead to drive
		// to.
		UnityPlayer.Run(1);
		driveAI.m_vDrivePoint = vPosition + Vector3.forward * 50f;
		driveAI.ChangeDriveState(DriveAI.EDriveState.k_eDriveToPoint);
		return driveAI;
	}

	[Fact]
	public void CarAcceleratesToItsTopSpeedInItsTimeAndBoostsPastIt()
	{
		UnityPlayer.Reset();
		CarPhysics car = MakeCar("Car", Vector3.zero);
		UnityPlayer.Run(1);
		// Full throttle with no steering and no boost.
		car.SetControls(1f, 0f, false);

		// Half the acceleration time in, the curve has given three quarters of the top speed.
		UnityPlayer.Run(60);
		Assert.InRange(car.m_fSpeed, 0.65f * car.m_fTopSpeed, 0.85f * car.m_fTopSpeed);
		// After 135 frames in all, the speed has settled at top speed and the car has covered more
		// than 60 units.
		UnityPlayer.Run(75);
		Assert.Equal(car.m_fTopSpeed, car.m_fSpeed, 3);
		Assert.InRange(car.TopSpeedMPH, 67f, 67.2f);
		Assert.True(car.transform.position.z > 60f);

		car.EnableBoost(3f);
		Assert.True(car.IsBoosting);
		// After 75 boosted frames the speed reaches the boost top speed; after 30 more the boost
		// has run out with zero time left.
		UnityPlayer.Run(75);
		Assert.Equal(car.m_fBoostTopSpeed, car.m_fSpeed, 3);
		UnityPlayer.Run(30);
		Assert.False(car.IsBoosting);
		Assert.Equal(0f, car.BoostTimeRemaining);
		// Once the boost ends the speed is still between the two top speeds, so it falls back
		// gradually instead of dropping at once.
		Assert.InRange(car.m_fSpeed, car.m_fTopSpeed + 0.1f, car.m_fBoostTopSpeed - 0.1f);

		// Without drive it rolls to a stop.
		car.CanDrive = false;
		// With drive off, 400 frames are enough for the speed to reach 0 and the car to count as
		// stationary.
		UnityPlayer.Run(400);
		Assert.Equal(0f, car.m_fSpeed, 3);
		Assert.True(car.IsStationary);
	}

	[Fact]
	public void AngleBasedSteeringTurnsOntoTheHeadingWithoutOvershooting()
	{
		UnityPlayer.Reset();
		CarPhysics car = MakeCar("Car", Vector3.zero);
		UnityPlayer.Run(1);
		for (int i = 0; i < 60; ++i)
		{
			// The heading wanted is due east: the angle left to turn, positive to the right.
			float fAngle = Vector3.Angle(car.transform.forward, Vector3.right) * Mathf.Sign(Vector3.Cross(car.transform.forward, Vector3.right).y);
			car.SetControls(0.5f, fAngle, false);
			UnityPlayer.Run(1);
			// Checked every frame, so even a one-frame overshoot past due east would fail.
			Assert.InRange(car.transform.eulerAngles.y, 0f, 90.01f);
		}
		Assert.Equal(90f, car.transform.eulerAngles.y, 1);
		Assert.True(car.transform.position.x > 5f);
	}

	[Fact]
	public void CarLosesHealthAChunkAHitDiesAtNoneAndRevives()
	{
		UnityPlayer.Reset();
		CarPhysics car = MakeCar("Car", Vector3.zero);
		UnityPlayer.Run(1);
		// A chunk of 25 of the 100 starting health means one hit takes 25 and four hits kill.
		Assert.Equal(25, car.GetHealthChunk());

		HitWithMissile(car);
		Assert.Equal(75, car.GetHealth());
		car.Invincible = true;
		// While invincible, a hit leaves health at 75.
		HitWithMissile(car);
		Assert.Equal(75, car.GetHealth());
		car.Invincible = false;

		HitWithMissile(car);
		HitWithMissile(car);
		Assert.True(car.IsAlive);
		// 75, 50 and 25 after the first three hits, then 0 on the fourth, which kills the car.
		HitWithMissile(car);
		Assert.Equal(0, car.GetHealth());
		Assert.False(car.IsAlive);
		// The death is stamped with the time of the frame it happened in.
		Assert.InRange(car.TimeOfDeath, Time.time - 0.1f, Time.time);

		car.Revive(100);
		Assert.True(car.IsAlive);
		Assert.Equal(100, car.GetHealth());
		// A revived car takes damage again as normal.
		HitWithMissile(car);
		Assert.Equal(75, car.GetHealth());
	}

	[Fact]
	public void ARamHurtsItsTargetOnceAndNotTheRammer()
	{
		UnityPlayer.Reset();
		CarPhysics player = MakeCar("Player", Vector3.zero);
		player.gameObject.layer = CollisionLayers.k_nPlayer;
		// The cop starts 6 units behind the player on z, so the ram strikes the player's rear with
		// the cop's front.
		CarPhysics cop = MakeCar("Cop", new Vector3(0f, 0f, -6f));
		cop.gameObject.layer = CollisionLayers.k_nEnemy;
		UnityPlayer.Run(1);

		// Too slow to hurt by speed alone; the ram makes it count.
		cop.DoRam(player.gameObject, 10f);
		Assert.True(cop.IsCurrentRamTarget(player.gameObject));
		UnityPlayer.Run(15);
		// The player loses one chunk, and the rammer loses none.
		Assert.Equal(75, player.GetHealth());
		Assert.Equal(100, cop.GetHealth());
		Assert.True(cop.LastRamDamageDealt);

		CarPhysics.CollisionData hit = player.LastCollisionData;
		Assert.Same(cop.gameObject, hit.m_oCollisionGameObject);
		Assert.Equal(CarPhysics.ECollisionTarget.k_eEnemyCar, hit.m_eCollisionTarget);
		Assert.Equal(CarPhysics.ECollisionSide.k_eRear, hit.m_eCollisionSide);
		Assert.Equal(CarPhysics.ECollisionSide.k_eFront, hit.m_eOtherVehicleCollisionSide);
		Assert.True(hit.m_bOtherVehicleRamHit);
		Assert.Equal(25, hit.m_nDamageReceived);
		Assert.Equal(CarPhysics.ECollisionTarget.k_ePlayerCar, cop.LastCollisionData.m_eCollisionTarget);
	}

	[Fact]
	public void AICarsDieTheWayTheyWereKilled()
	{
		UnityPlayer.Reset();
		BuildLevel();

		// Shot to pieces: it explodes.
		DriveAI shot = MakeCop("Shot", new Vector3(20f, 0f, 0f));
		// Four hits at 25 each take the cop from 100 to 0.
		for (int i = 0; i < 4; ++i)
		{
			HitWithMissile(shot.GetComponent<CarPhysics>());
		}
		Assert.Equal(DriveAI.EDyingState.k_ePowerupKill, shot.DyingState);

		// Stunned: it spins out.
		DriveAI stunned = MakeCop("Stunned", new Vector3(40f, 0f, 0f));
		// A stun kills the car at once, without any frames passing.
		stunned.GetComponent<CarPhysics>().DoStunned(Vector3.right);
		Assert.False(stunned.GetComponent<CarPhysics>().IsAlive);
		Assert.Equal(DriveAI.EDyingState.k_eStunnerKill, stunned.DyingState);

		// Off the road: it falls, and dies once far enough down, leaving where it last stood.
		DriveAI fallen = MakeCop("Fallen", new Vector3(60f, 0f, 0f));
		GameObject detector = new GameObject("Wheel");
		detector.transform.parent = fallen.transform;
		detector.transform.localPosition = Vector3.zero;
		// A trigger wheel with a GroundDetector but no road under it, so the car finds no ground
		// and falls.
		detector.AddComponent<SphereCollider>().isTrigger = true;
		detector.AddComponent<GroundDetector>();
		CarPhysics fallenCar = fallen.GetComponent<CarPhysics>();
		// Called after the wheel is added, so the car picks up the new detector.
		fallenCar.ResetGroundDetectors();
		UnityPlayer.Run(90);
		Assert.True(fallenCar.FellToDeath);
		Assert.False(fallenCar.IsAlive);
		Assert.Equal(DriveAI.EDyingState.k_eFellToDeath, fallen.DyingState);
		// The safe position keeps the starting height of 0 and not the depth it fell to.
		Assert.Equal(0f, fallenCar.SafeDeathPosition.y, 1);
	}

	[Fact]
	public void AttackSlotsGoOneAttackerEachAndFreeOnRelease()
	{
		UnityPlayer.Reset();
		GameObject road = new GameObject("Road");
		road.layer = CollisionLayers.k_nCollision;
		road.tag = GroundDetector.k_sCompletelyDrivableTag;
		// The road is centred at -0.5 and 1 high, so its top is at y = 0 where the slots lie.
		road.transform.position = new Vector3(0f, -0.5f, 0f);
		road.AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);

		GameObject target = new GameObject("Player");
		target.AddComponent<BoxCollider>().size = new Vector3(2f, 1.5f, 4f);
		AttackSlotManager slots = target.AddComponent<AttackSlotManager>();
		// The attackers are bare objects; the slots only store who holds them.
		GameObject attackerA = new GameObject("CopA");
		GameObject attackerB = new GameObject("CopB");
		UnityPlayer.Run(2);

		// Approach slots: each attacker gets the closest free one.
		Vector3 vBehindLeft = new Vector3(-6f, 0f, -20f);
		// Searches approach slots from 0 up to k_eMaxNumApproach for a point behind and to the
		// left of the target.
		int nSlotA = slots.GetClosestFreeApproachSlot(vBehindLeft, 0, (int)AttackSlotManager.ESlotType.k_eMaxNumApproach);
		Assert.Equal(0, nSlotA);
		slots.AcquireApproachSlot(nSlotA, attackerA);
		Assert.False(slots.IsApproachSlotFree(nSlotA));
		Assert.Same(attackerA, slots.GetApproachSlotUser(nSlotA));
		int nSlotB = slots.GetClosestFreeApproachSlot(vBehindLeft, 0, (int)AttackSlotManager.ESlotType.k_eMaxNumApproach);
		// With slot 0 taken, the next closest free slot is 1.
		Assert.Equal(1, nSlotB);
		// The search that ignores occupancy still returns slot 0.
		Assert.Equal(nSlotA, slots.GetClosestApproachSlot(vBehindLeft, 0, (int)AttackSlotManager.ESlotType.k_eMaxNumApproach));
		slots.ReleaseApproachSlot(nSlotA);
		Assert.True(slots.IsApproachSlotFree(nSlotA));
		Assert.Equal(nSlotA, slots.GetClosestFreeApproachSlot(vBehindLeft, 0, (int)AttackSlotManager.ESlotType.k_eMaxNumApproach));

		// Attack slots: free on the road, in use once taken, free again when released.
		int nSwipeLeft = (int)AttackSlotManager.ESlotType.k_eSwipeLeft;
		Assert.True(slots.IsAttackSlotFree(nSwipeLeft));
		// The swipe-left slot lies more than 2.5 units left of the target, outside its 2-unit
		// width.
		Assert.True(slots.GetAttackSlot(nSwipeLeft).Position.x < -2.5f);
		slots.AcquireAttackSlot(nSwipeLeft, attackerA);
		Assert.Equal(AttackSlotManager.ESlotStatus.k_eInUse, slots.GetAttackSlot(nSwipeLeft).Status);
		Assert.Same(attackerA, slots.GetAttackSlotUser(nSwipeLeft));
		// A frame passes between taking and releasing the slot, so the release time is from a
		// later frame.
		UnityPlayer.Run(1);
		slots.ReleaseAttackSlot(nSwipeLeft);
		Assert.True(slots.IsAttackSlotFree(nSwipeLeft));
		Assert.Equal(Time.time, slots.GetAttackSlot(nSwipeLeft).LastReleasedTime);

		// Another car standing in a slot makes it unusable.
		int nSwipeRight = (int)AttackSlotManager.ESlotType.k_eSwipeRight;
		CarPhysics blocker = MakeCar("Blocker", slots.GetAttackSlot(nSwipeRight).Position);
		blocker.gameObject.layer = CollisionLayers.k_nEnemy;
		// Gravity is off so the blocker stays at the slot's height for the frames the check needs.
		blocker.GetComponent<Rigidbody>().useGravity = false;
		UnityPlayer.Run(2);
		Assert.Equal(AttackSlotManager.ESlotStatus.k_eInvalid, slots.GetAttackSlot(nSwipeRight).Status);
	}

	[Fact]
	public void RestoringAnObjectPutsBackWhatWasSaved()
	{
		UnityPlayer.Reset();
		GameObject prop = new GameObject("Prop");
		prop.transform.position = new Vector3(1f, 0f, 2f);
		Rigidbody body = prop.AddComponent<Rigidbody>();
		body.isKinematic = true;
		GameObject part = new GameObject("Part");
		part.transform.parent = prop.transform;
		part.transform.localPosition = new Vector3(0f, 1f, 0f);
		// Saves the prop's transform and kinematic flag along with its child's local position and
		// active state, so the changes below can be undone.
		GameObjectRestoreBehaviour.SaveObjectState(prop);

		prop.transform.position = new Vector3(50f, 3f, 0f);
		prop.transform.rotation = Quaternion.Euler(0f, 45f, 90f);
		part.transform.localPosition = new Vector3(4f, 0f, 0f);
		part.SetActive(false);
		body.isKinematic = false;
		body.velocity = new Vector3(5f, 0f, 0f);

		GameObjectRestoreBehaviour.RestoreObjectState(prop);
		Assert.Equal(new Vector3(1f, 0f, 2f), prop.transform.position);
		Assert.Equal(Quaternion.identity, prop.transform.rotation);
		Assert.Equal(new Vector3(0f, 1f, 0f), part.transform.localPosition);
		Assert.True(part.activeSelf);
		Assert.True(body.isKinematic);

		// Restored somewhere else: the object moves, its parts keep their places on it.
		GameObjectRestoreBehaviour restore = prop.GetComponent<GameObjectRestoreBehaviour>();
		restore.RestorePosition = new Vector3(10f, 0f, 10f);
		restore.RestoreRotation = Quaternion.Euler(0f, 90f, 0f);
		GameObjectRestoreBehaviour.RestoreObjectState(prop);
		Assert.Equal(new Vector3(10f, 0f, 10f), prop.transform.position);
		// The part's local (0,1,0) is unchanged by a 90 degree turn about y, so it ends at
		// (10,0,10) + (0,1,0) = (10,1,10), checked within a small float tolerance.
		Assert.True((part.transform.position - new Vector3(10f, 1f, 10f)).sqrMagnitude < 1e-6f);
	}
}
