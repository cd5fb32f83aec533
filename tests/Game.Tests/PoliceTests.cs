// The police in the level as the host builds it: a cop that AttackAIManager spawns takes a slot on
// the player's car and rams it until the run ends, a head-on hit by the player takes a cop down, the
// chopper's missile lands, a roadblock and a spike strip placed ahead are hit, and a run raises the
// wanted level until the maximum brings the agency's cars. Then the rules: escalation and immunity.
using UnityEngine;
using Xunit;

public class PoliceTests
{
	// A run's quick start (the tutorial runs done) for a player of that rank and wanted level.
	static GameObject StartLevel(int nRank = 1, int nWantedLevel = 0)
	{
		UnityPlayer.Reset();
		Prefs.Get.Clear();
		ZalnoviaPlayerPrefs.SetInt("PlayerRank", nRank);
		ZalnoviaPlayerPrefs.SetInt("WantedLevel", nWantedLevel);
		// The flags as the cleared save has them (an earlier test may have left them set), then done.
		Tutorial.ResetProgress();
		Tutorial.CompletedRun1 = Tutorial.CompletedRun2 = true;
		GameManager.Get.CurrentVehicle = 0;
		Scenes.Register();
		Application.LoadLevel("ForestMountainMaster");
		UnityPlayer.Run(15);
		return LevelManager.GetPlayer1();
	}

	static void HoldTouch()
	{
		UnityPlayer.QueueTouch(0, 480f, 60f, TouchPhase.Began);
	}

	// The car put on the next tile along the track, as driving there would.
	static TrackTile EnterNextTile()
	{
		TileRandomiser randomiser = TileRandomiser.Get;
		TrackTile current = randomiser.CurrentTile;
		for (int a = 0; a < TrackTile.k_nMaxAnchors; a++)
		{
			TrackTile next = current.GetAttachedTile((TrackTile.EAnchorType)a);
			if (next != null && next != randomiser.PreviousTile)
			{
				LevelManager.GetPlayer1().transform.position = next.transform.position;
				UnityPlayer.Run(10);
				break;
			}
		}
		return randomiser.CurrentTile;
	}

	static AttackAIManager.AttackerInstance FirstActiveCop()
	{
		foreach (AttackAIManager.AttackerInstance cop in AttackAIManager.Get.CopAttackers)
		{
			if (cop.CachedGameObject.activeSelf)
			{
				return cop;
			}
		}
		return null;
	}

	[Fact]
	public void ACopSpawnsTakesASlotAndRamsThePlayerUntilTheRunEnds()
	{
		GameObject player = StartLevel();
		CarPhysics carPhysics = player.GetComponent<CarPhysics>();
		AttackSlotManager slots = player.GetComponent<AttackSlotManager>();
		// A slow car, so that the cops catch it on the start's straights.
		carPhysics.OverrideTopSpeedMPH(25f);
		HoldTouch();

		AttackAI slotHolder = null;
		for (int i = 0; i < 30 * 40 && !LevelManager.Get.IsGameOver(); i++)
		{
			UnityPlayer.Run(1);
			AttackAIManager.AttackerInstance cop = FirstActiveCop();
			if (slotHolder == null && cop != null && ((AttackAI)cop.CachedAttackAI).TargetAttackSlotIndex != -1)
			{
				slotHolder = (AttackAI)cop.CachedAttackAI;
				Assert.Equal("SedanPolice(Clone)", cop.CachedGameObject.name);
				Assert.Same(cop.CachedGameObject, slots.GetAttackSlotUser(slotHolder.TargetAttackSlotIndex));
				Assert.Equal(CarPhysics.k_nMaxHealth, carPhysics.GetHealth());
			}
		}

		// Rammed chunk by chunk, the car is wrecked and the run is over; the cops let go of it.
		Assert.NotNull(slotHolder);
		Assert.False(carPhysics.IsAlive);
		Assert.True(LevelManager.Get.IsGameOver());
		Assert.Equal(-1, slotHolder.TargetAttackSlotIndex);
		for (int i = 0; i < (int)AttackSlotManager.ESlotType.k_eMaxNumSwipe; i++)
		{
			Assert.Null(slots.GetAttackSlotUser(i));
		}
	}

	// A cop brought in behind the car holds back for its engine delay, then gives chase.
	[Fact]
	public void ACopSpawnedBehindTheCarStartsItsEngineOnlyAfterItsDelay()
	{
		GameObject player = StartLevel();
		AttackAIManager.Get.SpawnAttackers = false;
		HoldTouch();
		UnityPlayer.Run(60);
		AttackAIManager.AttackerInstance cop = AttackAIManager.Get.CopAttackers[0];
		AttackAI attackAI = (AttackAI)cop.CachedAttackAI;
		cop.CachedTransform.position = player.transform.TransformPoint(new Vector3(0f, 0f, -20f));
		cop.CachedTransform.rotation = player.transform.rotation;
		cop.CachedGameObject.SetActive(true);
		attackAI.OnSpawned(0, player.transform);
		UnityPlayer.Run(15);
		Assert.Equal(AttackAI.EAIState.k_eWaitForTarget, attackAI.CurrentAIState);
		UnityPlayer.Run(30);
		Assert.NotEqual(AttackAI.EAIState.k_eWaitForTarget, attackAI.CurrentAIState);
	}

	[Fact]
	public void ThePlayerHittingACopHeadOnTakesItDown()
	{
		GameObject player = StartLevel();
		HoldTouch();
		// A cop on the chase, at full speed.
		AttackAIManager.AttackerInstance cop = null;
		for (int i = 0; i < 300 && (cop == null || ((AttackAI)cop.CachedAttackAI).CurrentAIState != AttackAI.EAIState.k_eApproachTarget); i++)
		{
			UnityPlayer.Run(1);
			cop = FirstActiveCop();
		}
		UnityPlayer.Run(60);

		// Met head on: the car runs into the cop's front at speed.
		cop.CachedTransform.position = player.transform.position + player.transform.forward * 8f;
		cop.CachedTransform.rotation = Quaternion.LookRotation(-player.transform.forward);
		cop.CachedGameObject.rigidbody.velocity = Vector3.zero;
		int nRating = LevelManager.GetTVRating();
		UnityPlayer.Run(10);
		Assert.False(cop.CachedCarPhysics.IsAlive);
		Assert.Equal(DriveAI.EDyingState.k_eTakedown, cop.CachedGameObject.GetComponent<DriveAI>().DyingState);
		Assert.Equal(nRating + 500, LevelManager.GetTVRating());
	}

	[Fact]
	public void TheChopperFiresAMissileThatLands()
	{
		UnityPlayer.Reset();
		Prefs.Get.Clear();
		ZalnoviaPlayerPrefs.SetInt("PlayerRank", 5);
		// The flags as the cleared save has them (an earlier test may have left them set), then done.
		Tutorial.ResetProgress();
		Tutorial.CompletedRun1 = Tutorial.CompletedRun2 = true;
		GameManager.Get.CurrentVehicle = 0;
		Scenes.Register();
		Application.LoadLevel("ForestMountainMaster");
		UnityPlayer.Run(1);
		// A run that has gone on long enough for choppers: one comes at the first tile entered.
		ProgressionData.Get.ProgressionTime = 200f;
		UnityPlayer.Run(14);
		GameObject player = LevelManager.GetPlayer1();
		player.GetComponent<CarPhysics>().OverrideTopSpeedMPH(25f);
		HoldTouch();
		AttackAIManager.AttackerInstance chopper = AttackAIManager.Get.ChopperAttacker;
		for (int i = 0; i < 300 && !chopper.CachedGameObject.activeSelf; i++)
		{
			UnityPlayer.Run(1);
		}
		Assert.True(chopper.CachedGameObject.activeSelf);
		Assert.Equal(ChopperAI.EAIState.k_eChase, ((ChopperAI)chopper.CachedAttackAI).CurrentAIState);
		Assert.Equal(LevelManager.GetFlyHeight(), chopper.CachedTransform.position.y, 3);

		// It keeps some 30 m from its target and fires while on screen: a camera high enough shows
		// that ring. The missile flies to the reticule on the road ahead and blows up there.
		LevelManager.GetCameraScript().m_fDesiredHeightAboveTarget = 60f;
		ProjectileController missile = null;
		for (int i = 0; i < 90 && missile == null; i++)
		{
			UnityPlayer.Run(1);
			missile = Object.FindObjectOfType<ProjectileController>();
		}
		Assert.NotNull(missile);
		Assert.Equal("ChopperMissile(Clone)", missile.name);
		GameObject reticule = GameObject.Find("MissileTargetReticule(Clone)");
		Assert.True(reticule.activeInHierarchy);
		Vector3 vTarget = reticule.transform.position;
		UnityPlayer.Run(60);
		Assert.False(reticule.activeInHierarchy);
		Assert.True((missile.transform.position - vTarget).magnitude < 5f);
		Assert.Equal(3f, missile.GetComponent<SphereCollider>().radius);
		UnityPlayer.Run(60);
		Assert.False(missile.gameObject.activeSelf);
	}

	[Fact]
	public void ARoadblockAndASpikeStripAheadAreHit()
	{
		GameObject player = StartLevel();
		CarPhysics carPhysics = player.GetComponent<CarPhysics>();
		// No cops: only the roadblock and the spikes meet the car.
		AttackAIManager.Get.SpawnAttackers = false;
		HoldTouch();
		UnityPlayer.Run(2);
		// Late in a run both come every other tile: tiles are entered until the straight north of
		// the car's tile has both.
		ProgressionData.Get.ProgressionTime = 140f;
		ObstaclesManager.RoadblockInstance roadblock = ObstaclesManager.Get.RoadblockInstances[0];
		ObstaclesManager.SpikeStripInstance spikes = ObstaclesManager.Get.SpikeStripInstances[0];
		TrackTile ahead = null;
		for (int i = 0; i < 6 && (ahead == null || roadblock.Tile != ahead); i++)
		{
			ahead = EnterNextTile().GetAttachedTile(TrackTile.EAnchorType.k_eNorth);
		}
		Assert.Same(ahead, roadblock.Tile);
		Assert.Same(ahead, spikes.Tile);
		// Its cones cleared from the car's way: the barrier's points are all that it scores there.
		foreach (GameObject prop in ahead.m_props)
		{
			if (prop != null && prop.name.StartsWith("Cone"))
			{
				prop.SetActive(false);
			}
		}
		RoadblockPoint point = ahead.RoadblockPoints[0];
		Assert.Equal(point.m_roadblockBarrierPoint.transform.position, roadblock.Barriers[0].transform.position);
		Assert.Equal(point.m_roadblockVehiclePoints[1].transform.position, roadblock.Vehicles[1].transform.position);
		Assert.True(point.m_noTrafficTrigger.activeSelf);
		Assert.Equal(ahead.SpikeStripPoints[0].transform.position, spikes.SpikeStrip.transform.position);

		// Over the spikes: the tyres go and a chunk of health with them.
		while (player.transform.position.z < spikes.SpikeStrip.transform.position.z + 2f)
		{
			UnityPlayer.Run(1);
		}
		Assert.True(carPhysics.TakenSpikeStripDamage);
		Assert.Equal(CarPhysics.k_nMaxHealth - carPhysics.GetHealthChunk(), carPhysics.GetHealth());

		// Through the barrier: the roadblock scores and its cars' fuses are lit.
		int nRating = LevelManager.GetTVRating();
		while (player.transform.position.z < roadblock.Barriers[0].transform.position.z + 2f)
		{
			UnityPlayer.Run(1);
		}
		Assert.Equal(nRating + 300, LevelManager.GetTVRating());
		UnityPlayer.Run(45);
		Assert.True(roadblock.Vehicles[0].GetComponent<VehicleDamageController>().Exploded);
		Assert.True(roadblock.Vehicles[1].GetComponent<VehicleDamageController>().Exploded);
	}

	[Fact]
	public void RunsRaiseTheWantedLevelAndTheMaximumBringsTheAgency()
	{
		GameObject player = StartLevel(1, 3);
		Assert.Equal("SedanPolice(Clone)", AttackAIManager.Get.CopAttackers[0].CachedGameObject.name);
		HoldTouch();
		UnityPlayer.Run(30);
		LevelManager.Get.KillPlayer();
		UnityPlayer.Run(5);
		GameManager gameManager = GameManager.Get;
		Assert.Equal(4, gameManager.WantedLevel);
		Assert.False(gameManager.IsMaxWantedLevel);
		Assert.True((System.DateTime.Now - gameManager.WantedLevelTimestamp).TotalSeconds < 60);

		// The next run's end reaches the maximum, and the one after stays there.
		Application.LoadLevel("ForestMountainMaster");
		UnityPlayer.Run(15);
		HoldTouch();
		UnityPlayer.Run(30);
		LevelManager.Get.KillPlayer();
		UnityPlayer.Run(5);
		Assert.Equal(gameManager.MaxWantedLevel, gameManager.WantedLevel);
		Assert.True(gameManager.IsMaxWantedLevel);

		// At the maximum the cops, the roadblocks, the spikes and the intro's cop are the agency's.
		Application.LoadLevel("ForestMountainMaster");
		UnityPlayer.Run(15);
		AttackAIManager.AttackerInstance cop = AttackAIManager.Get.CopAttackers[0];
		Assert.Equal("SuperAgency(Clone)", cop.CachedGameObject.name);
		Assert.True(AttackAIManager.Get.IsAgencyAttacker(cop.CachedGameObject));
		Assert.Equal("AgencyRoadblockBarrier(Clone)", ObstaclesManager.Get.RoadblockInstances[0].Barriers[0].name);
		Assert.Equal("AgencyRoadblockCar(Clone)", ObstaclesManager.Get.RoadblockInstances[0].Vehicles[0].name);
		Assert.Equal("AgencySpikeStrip(Clone)", ObstaclesManager.Get.SpikeStripInstances[0].SpikeStrip.name);
		Cutscene intro = null;
		UnityPlayer.Build(() =>
		{
			intro = new GameObject("Intro").AddComponent<Cutscene>();
			intro.gameObject.AddComponent<Animation>();
			intro.m_actors = new[] { new Cutscene.Actor { m_eActorType = Cutscene.EActorType.k_eCop, m_oTransformLocator = new GameObject("CopLocator") } };
			intro.m_actors[0].m_oTransformLocator.transform.parent = intro.transform;
			intro.m_sounds = new Cutscene.Sound[0];
		});
		intro.Play();
		Assert.Equal("SuperAgencyDestructibleIntro(Clone)", intro.m_actors[0].m_oGameObject.name);

		HoldTouch();
		UnityPlayer.Run(30);
		LevelManager.Get.KillPlayer();
		UnityPlayer.Run(5);
		Assert.Equal(gameManager.MaxWantedLevel, gameManager.WantedLevel);
	}

	[Fact]
	public void TheChaseEscalatesAsTheRunGoesOn()
	{
		StartLevel();
		HoldTouch();
		UnityPlayer.Run(5);
		AttackAIManager attackers = AttackAIManager.Get;
		// Early on: one cop at a time, and no roadblocks or spikes however many tiles go by.
		Assert.Equal(1, attackers.CalculateNumAttackersPerWave());
		for (int i = 0; i < 3; i++)
		{
			EnterNextTile();
		}
		foreach (ObstaclesManager.RoadblockInstance roadblock in ObstaclesManager.Get.RoadblockInstances)
		{
			Assert.Null(roadblock.Tile);
		}
		foreach (ObstaclesManager.SpikeStripInstance spikes in ObstaclesManager.Get.SpikeStripInstances)
		{
			Assert.Null(spikes.Tile);
		}

		// The waves grow along the timeline, up to the pool made for the largest.
		ProgressionData.Get.ProgressionTime = 30f;
		Assert.Equal(2, attackers.CalculateNumAttackersPerWave());
		ProgressionData.Get.ProgressionTime = 150f;
		Assert.Equal(4, attackers.CalculateNumAttackersPerWave());
		Assert.Equal(4, attackers.CopAttackers.Length);
	}

	[Fact]
	public void SpikesSpareACarThatIsImmuneToThem()
	{
		GameObject player = StartLevel();
		CarPhysics carPhysics = player.GetComponent<CarPhysics>();
		carPhysics.m_bImmuneToSpikeStrips = true;
		GameObject spikes = Object.Instantiate(Resources.Load("SpikeStrip"), new Vector3(-3f, 0f, 60f), Quaternion.Euler(0f, 90f, 0f)) as GameObject;
		BoxCollider trigger = spikes.GetComponent<BoxCollider>();
		UnityPlayer.Run(2);
		Assert.Equal(1f, trigger.size.z);

		// The strip shoots out across the road as the car comes in range, and it drives over.
		HoldTouch();
		while (player.transform.position.z < 62f)
		{
			UnityPlayer.Run(1);
		}
		Assert.True(trigger.size.z > 10f);
		Assert.False(carPhysics.TakenSpikeStripDamage);
		Assert.Equal(CarPhysics.k_nMaxHealth, carPhysics.GetHealth());
	}
}
