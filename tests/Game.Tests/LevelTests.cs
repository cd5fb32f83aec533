// The running level: LevelManager's states, time, slow motion, scoring and icon pools, EscapeMode's
// checkpoints, and the data it races on (PointPathData, KDTree, GameRecord).
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Every test starts with UnityPlayer.Reset so that statics such as LevelManager.Get and the
/// singletons carry nothing over. Frame counts assume 30 frames a second: Run(30) is about one
/// second, and seconds are turned into frames by multiplying by 30.
/// </summary>
public class LevelTests
{
	/// <summary>
	/// Only points 1 and 2 get metadata values, so point 0 checks that an all-default entry
	/// survives the round trip too.
	/// </summary>
	static PointPathData MakePath(bool bMetaData)
	{
		PointPathData path = new PointPathData();
		// Each coordinate, such as 1.5, 0.25 or 22.75, is exactly representable as a float, so
		// exact equality after going through text is a fair expectation.
		path.m_vPathPoints = new Vector3[] { new Vector3(0f, 0f, 0f), new Vector3(1.5f, 0.25f, 10f), new Vector3(-3f, 0f, 22.75f) };
		path.m_nNumPoints = 3;
		path.m_bHasMetaData = bMetaData;
		if (bMetaData)
		{
			path.m_pathPointMetaData = new PointPathData.PathPointMetaData[3];
			// The malformed-text test swaps this 45 for "fast", so the speed has to show up in the
			// text as the digits 45.
			path.m_pathPointMetaData[1].m_fSpeedMPH = 45f;
			path.m_pathPointMetaData[1].m_fStopTime = 2.5f;
			path.m_pathPointMetaData[2].m_bWaterSwap = true;
		}
		return path;
	}

	[Fact]
	public void PointPathDataSurvivesSerialisingAndReadingBack()
	{
		UnityPlayer.Reset();
		// Both forms are tried because the metadata flag changes how long each point line is.
		foreach (bool bMetaData in new[] { true, false })
		{
			PointPathData path = MakePath(bMetaData);
			// The path is read from the middle of a longer text, as PremadeTrack does.
			StringReader reader = new StringReader(path.SerialiseToString() + "next,line\n");

			PointPathData read = new PointPathData();
			// Reading has to stop exactly at the path's last line: the next ReadLine must return
			// the trailing text, neither skipped nor swallowed.
			Assert.True(read.DeserialiseFromReader(reader));
			Assert.Equal("next,line", reader.ReadLine());

			Assert.Equal(3, read.m_nNumPoints);
			Assert.Equal(path.m_vPathPoints, read.m_vPathPoints);
			Assert.Equal(bMetaData, read.m_bHasMetaData);
			if (bMetaData)
			{
				// Assert.Equal compares the struct arrays element by element, so every metadata
				// field of all three points must match.
				Assert.Equal(path.m_pathPointMetaData, read.m_pathPointMetaData);
			}
		}
	}

	[Fact]
	public void PointPathDataRejectsTruncatedOrMalformedText()
	{
		UnityPlayer.Reset();
		string text = MakePath(true).SerialiseToString();
		string[] lines = text.Split('\n');

		// Only the first two lines of a three-point path are given, so the reader runs dry partway
		// through; the result must be false, not a partial path.
		Assert.False(new PointPathData().DeserialiseFromReader(new StringReader(lines[0] + "\n" + lines[1] + "\n")));
		// A number field made non-numeric must also fail the whole read.
		Assert.False(new PointPathData().DeserialiseFromReader(new StringReader(text.Replace("45", "fast"))));
		// A point line without its metadata is the wrong length.
		Assert.False(new PointPathData().DeserialiseFromReader(new StringReader("1,1\n1,2,3\n")));
	}

	[Fact]
	public void KDTreeFindsTheNearestPointLikeAFullScan()
	{
		UnityPlayer.Reset();
		// The fixed seed makes the 200 points and 50 queries the same on every run. Queries come
		// from a wider box than the points, so some lie outside the points' extent.
		System.Random random = new System.Random(7);
		Vector3[] points = new Vector3[200];
		for (int i = 0; i < points.Length; i++)
			points[i] = new Vector3(random.Next(-500, 500), random.Next(-20, 20), random.Next(-500, 500));

		KDTree tree = new KDTree();
		tree.Build(points);

		for (int q = 0; q < 50; q++)
		{
			Vector3 query = new Vector3(random.Next(-600, 600), random.Next(-30, 30), random.Next(-600, 600));
			int nBest = 0;
			// A brute-force scan is the reference. Strict < keeps the first of equally near
			// points, so the check below compares distances, not indices, because the tree may
			// return a different point at the same distance.
			for (int i = 1; i < points.Length; i++)
				if ((points[i] - query).sqrMagnitude < (points[nBest] - query).sqrMagnitude)
					nBest = i;

			// Infinity puts no limit on the search.
			float fDistSq = float.PositiveInfinity;
			int nFound = tree.NearestPointTo(query, ref fDistSq);
			Assert.Equal((points[nBest] - query).sqrMagnitude, (points[nFound] - query).sqrMagnitude);
			// The ref argument comes back holding the squared distance to the point found.
			Assert.Equal((points[nFound] - query).sqrMagnitude, fDistSq);
		}

		// The distance passed in limits the search: nothing nearer than it gives -1.
		float fLimit = 0.5f;
		// All coordinates are whole numbers, so every squared distance is whole, and the 0.5 limit
		// leaves out every point not exactly at the query.
		Assert.Equal(-1, tree.NearestPointTo(points[0] + new Vector3(3f, 0f, 0f), ref fLimit));
		// When nothing is found, the limit is left unchanged.
		Assert.Equal(0.5f, fLimit);
	}

	[Fact]
	public void GameRecordKeepsEachFramesEventsAndTheFinishTime()
	{
		UnityPlayer.Reset();
		// 60 is the duration given at construction; it holds until a frame ends the record.
		GameRecord record = new GameRecord(null, 60f);
		Assert.Equal(60f, record.Duration);

		// Event type 0 goes into every frame, carrying (i, 2i). Type 2 carries 100 × i and is
		// skipped on frame 1.
		for (int i = 0; i < 3; i++)
		{
			record.StartFrame();
			record.AddEvent(0, new GameRecord.Vec2(i, 2 * i));
			if (i != 1)
				record.AddEvent(2, 100 * i);
			// Only the last frame is ended with true, and that makes Duration take its start time
			// in place of 60.
			record.EndFrame(i == 2);
		}

		Assert.Equal(3, record.NumFrames);
		// Frames start 1/30 s apart, so frame 2 starts at 2/30 ≈ 0.0667, checked to five decimals.
		Assert.Equal(2f / 30f, record.Frames[2].m_timeStart, 5);
		Assert.Equal(record.Frames[2].m_timeStart, record.Duration);
		// Frame 2's Vec2 is (2, 4), so y is 4.
		Assert.Equal(4f, ((GameRecord.Vec2)record.Events[record.FindFrameEvent(2, 0)].m_data).y);
		// Frame 2's type-2 event holds 100 × 2 = 200.
		Assert.Equal(200, (int)record.Events[record.FindFrameEvent(2, 2)].m_data);
		// -1 for a type that frame 1 never recorded, and for frame 3, beyond the three frames.
		Assert.Equal(-1, record.FindFrameEvent(1, 2));
		Assert.Equal(-1, record.FindFrameEvent(3, 0));
	}

	// A level scene in its plainest form: player 1's car, and the camera rig holding the camera,
	// LevelManager and EscapeMode.
	static LevelManager BuildLevel(out GameObject player)
	{
		GameObject car = null;
		LevelManager levelManager = null;
		// Loading FrontEnd creates a marker object, so a test can see that the level has left for
		// it.
		UnityPlayer.RegisterScene("FrontEnd", () => new GameObject("FrontEndLoaded"));
		UnityPlayer.Build(() =>
		{
			car = new GameObject("Player");
			car.AddComponent<Rigidbody>();
			car.AddComponent<BoxCollider>();
			car.AddComponent<CarPhysics>();
			GameObject rig = new GameObject("LevelManager");
			GameObject camera = new GameObject("Camera");
			camera.AddComponent<Camera>();
			// The camera sits under the rig alongside LevelManager and EscapeMode.
			camera.transform.parent = rig.transform;
			levelManager = rig.AddComponent<LevelManager>();
			levelManager.m_player1 = car;
			rig.AddComponent<EscapeMode>();
		});
		player = car;
		// Two frames let the components start; the level is then waiting for a tap.
		UnityPlayer.Run(2);
		return levelManager;
	}

	[Fact]
	public void LevelWaitsForThePlayerThenPlaysUntilDeathAndLeavesForTheFrontEnd()
	{
		UnityPlayer.Reset();
		GameObject player;
		LevelManager levelManager = BuildLevel(out player);
		Assert.Same(levelManager, LevelManager.Get);
		Assert.Equal(LevelManager.ELevelState.k_eWaitToPlay, LevelManager.State);
		Assert.Equal(0f, LevelManager.PlayTime);

		// After the tap, 31 frames give about one second of play time, hence the 0.9–1.1 range.
		UnityPlayer.Tap(100f, 100f);
		UnityPlayer.Run(31);
		Assert.Equal(LevelManager.ELevelState.k_ePlaying, LevelManager.State);
		Assert.InRange(LevelManager.PlayTime, 0.9f, 1.1f);
		Assert.True(levelManager.CanScore());

		// The run count is read before the death so that the increment of exactly one can be
		// checked.
		int nRuns = ZalnoviaSingleton<StatsManager>.Get.GetInt("TotalRuns", 0);
		levelManager.KillPlayer();
		UnityPlayer.Run(1);
		Assert.Equal(LevelManager.ELevelState.k_eGameOver, LevelManager.State);
		Assert.True(levelManager.IsGameOver());
		Assert.False(levelManager.CanScore());
		Assert.Equal(nRuns + 1, ZalnoviaSingleton<StatsManager>.Get.GetInt("TotalRuns", 0));

		// The game-over delay in seconds, times 30 frames, plus 2 frames of margin; by then the
		// front end has loaded and the level is gone.
		UnityPlayer.Run((int)(levelManager.m_fGameOverTime * 30f) + 2);
		Assert.NotNull(UnityPlayer.FindObject("FrontEndLoaded"));
		Assert.False(LevelManager.IsValid);
	}

	// The host's level places no car: player 1 is the current vehicle's prefab with its upgrades and
	// the chosen controls, and a touch sets the run going.
	[Fact]
	public void TheLevelSpawnsTheCurrentVehicleWithItsStatsAndControlsAndATouchDrivesIt()
	{
		UnityPlayer.Reset();
		// Clearing prefs puts vehicle upgrades and the control choice back to their defaults
		// before vehicle 1 is picked.
		Prefs.Get.Clear();
		GameManager gameManager = GameManager.Get;
		gameManager.CurrentVehicle = 1;
		Tutorial.CompletedRun1 = Tutorial.CompletedRun2 = true;
		// The definition is read before loading, so the spawned car can be checked against its
		// prefab name and speed stat.
		GameManager.VehicleDef vehicle = gameManager.GetCurrentVehicleDef();
		Scenes.Register();
		Application.LoadLevel("ForestMountainMaster");
		// The track streams in under the car first.
		UnityPlayer.Run(15);

		GameObject player = LevelManager.GetPlayer1();
		// Instantiate appends "(Clone)" to the prefab's name.
		Assert.Equal(vehicle.m_sPrefabName + "(Clone)", player.name);
		Assert.Equal(vehicle.GetLevel(vehicle.m_speedStat).m_fTopSpeedMPH, player.GetComponent<CarPhysics>().TopSpeedMPH, 3);
		// Push, the default control type, steers with the follow control alone.
		Assert.Same(player.GetComponent<TouchFollowControl>(), player.GetComponent<ControlManager>().CurrentControlType);
		Assert.False(player.GetComponent<TouchJoyPadControl>().enabled);
		// Progression time stays at zero until the first touch starts the run.
		Assert.Equal(0f, ProgressionData.Get.ProgressionTime);

		// A touch behind the car pushes it forward.
		UnityPlayer.QueueTouch(0, 480f, 60f, TouchPhase.Began);
		UnityPlayer.Run(30);
		Assert.Equal(LevelManager.ELevelState.k_ePlaying, LevelManager.State);
		Assert.InRange(ProgressionData.Get.ProgressionTime, 0.9f, 1.1f);
		// About one second of pushing has to carry the car more than 5 units along z.
		Assert.True(player.transform.position.z > 5f);
	}

	[Fact]
	public void ARunRestartsSingleRunObjectivesAndScoresTheCompletedOnesAtItsEnd()
	{
		UnityPlayer.Reset();
		Prefs.Get.Clear();
		Tutorial.CompletedRun2 = true;
		Objective objective = null;
		UnityPlayer.Build(() =>
		{
			GameObject holder = new GameObject("Objectives");
			objective = holder.AddComponent<Objective>();
			// A single-run objective: 3 BrokenPropTotal counts within one run complete it.
			objective.m_sUniqueID = "RUN_SMASH_3";
			objective.m_sSimpleCounterString = "BrokenPropTotal";
			objective.m_nTargetValue = 3;
			objective.m_bIsSingleRun = true;
			holder.AddComponent<ObjectivesManager>();
		});
		// One step lets ObjectivesManager start before any stats move.
		UnityPlayer.Step();
		// These 2 counts come before the run and are expected not to carry into it.
		StatsManager.Get.IncrementInt("BrokenPropTotal", 2);

		GameObject player;
		LevelManager levelManager = BuildLevel(out player);
		UnityPlayer.Tap(100f, 100f);
		UnityPlayer.Run(2);
		// Counting began again with the run: two more are not yet three.
		StatsManager.Get.IncrementInt("BrokenPropTotal", 2);
		Assert.False(objective.isCompleted);
		StatsManager.Get.IncrementInt("BrokenPropTotal", 1);
		Assert.True(objective.isCompleted);
		// Completed but not scored: scoring waits for the run's end.
		Assert.False(objective.hasBeenScored);

		levelManager.KillPlayer();
		UnityPlayer.Run(1);
		Assert.True(objective.hasBeenScored);
		// Scoring the one objective earns one point toward the rank.
		Assert.Equal(1, GameManager.Get.PointsEarnedThisRank);
	}

	// A timed objective's window opens anew in each run: one left open late in a run does not
	// count the next run's stats past the time limit.
	[Fact]
	public void ATimedObjectiveCountsWithinItsTimeLimitFromEachRunsStart()
	{
		UnityPlayer.Reset();
		Prefs.Get.Clear();
		Tutorial.CompletedRun2 = true;
		ObjectiveTimed objective = null;
		UnityPlayer.Build(() =>
		{
			GameObject holder = new GameObject("Objectives");
			objective = holder.AddComponent<ObjectiveTimed>();
			objective.m_sUniqueID = "SMASH_2_IN_2";
			objective.m_sSimpleCounterString = "BrokenPropTotal";
			objective.m_nTargetValue = 2;
			// The counts have to reach 2 within 2 seconds.
			objective.m_fTimeLimit = 2f;
			holder.AddComponent<ObjectivesManager>();
		});
		UnityPlayer.Step();

		GameObject player;
		LevelManager levelManager = BuildLevel(out player);
		UnityPlayer.Tap(100f, 100f);
		// 90 frames put the first run 3 s in, past the time limit, before its single count.
		UnityPlayer.Run(90);
		StatsManager.Get.IncrementInt("BrokenPropTotal", 1);
		// Destroying the rig and the car ends the first run without a game over, and a fresh level
		// is built.
		UnityEngine.Object.Destroy(levelManager.gameObject);
		UnityEngine.Object.Destroy(player);

		levelManager = BuildLevel(out player);
		UnityPlayer.Tap(100f, 100f);
		UnityPlayer.Run(2);
		StatsManager.Get.IncrementInt("BrokenPropTotal", 1);
		// 3 s pass, so the count before this and the count after it are too far apart to pair.
		UnityPlayer.Run(90);
		StatsManager.Get.IncrementInt("BrokenPropTotal", 1);
		Assert.False(objective.isCompleted);
		// This count lands in the same frame as the previous one, and these two complete the
		// target.
		StatsManager.Get.IncrementInt("BrokenPropTotal", 1);
		Assert.True(objective.isCompleted);
	}

	[Fact]
	public void ReachingTheCheckpointCountsAHitScoresAndSetsTheNextOneAhead()
	{
		UnityPlayer.Reset();
		GameObject player;
		LevelManager levelManager = BuildLevel(out player);
		EscapeMode escapeMode = levelManager.GetComponent<EscapeMode>();
		UnityPlayer.Tap(100f, 100f);
		UnityPlayer.Run(3);

		// The checkpoint is 50 units ahead of a car near the start, so nothing is hit yet.
		escapeMode.ForceCheckpoint(new Vector3(0f, 5f, 50f));
		UnityPlayer.Run(2);
		Assert.Equal(0, levelManager.NumCheckpointsHit);

		// The car lands about 3.6 units from the checkpoint across x and z, 5 below it. The
		// rigidbody is moved too, so physics does not put the car back.
		player.transform.position = new Vector3(3f, 0f, 48f);
		player.rigidbody.position = player.transform.position;
		UnityPlayer.Run(1);
		Assert.Equal(1, levelManager.NumCheckpointsHit);
		// The checkpoint's source points are the only score so far, so they make up the whole
		// rating.
		Assert.Equal(levelManager.m_nSourcePoints[(int)LevelManager.EPointsSource.k_eCheckpoint], LevelManager.GetTVRating());

		// The next checkpoint is placed the destination distance away; the same spot no longer counts.
		UnityPlayer.Run(2);
		Assert.Equal(1, levelManager.NumCheckpointsHit);

		// Switched off, the mode counts nothing.
		escapeMode.ForceCheckpoint(player.transform.position);
		// With the checkpoint forced onto the car, a disabled mode still must not count it.
		escapeMode.Enable(false);
		UnityPlayer.Run(2);
		Assert.Equal(1, levelManager.NumCheckpointsHit);
	}

	[Fact]
	public void ScoringUsesTheSourcesPointsAndCountsNotableEventsOnce()
	{
		UnityPlayer.Reset();
		GameObject player;
		LevelManager levelManager = BuildLevel(out player);

		// Nothing scores before play starts.
		levelManager.ScoreTakedown(player);
		// The state is still waiting to play, so the takedown adds nothing.
		Assert.Equal(0, LevelManager.GetTVRating());

		UnityPlayer.Tap(100f, 100f);
		UnityPlayer.Run(3);
		// An explicit 25 is used in place of the source's points.
		levelManager.UpdatePlayerScore(LevelManager.EPointsSource.k_eDestroyedProp, null, 25);
		// Passing 0 makes the source's own points count, as the expected total shows.
		levelManager.UpdatePlayerScore(LevelManager.EPointsSource.k_eHitTrafficCar, null, 0);
		levelManager.SetNotableEvent(LevelManager.ENotableEvents.k_eTank);
		// The same notable event set twice scores only once.
		levelManager.SetNotableEvent(LevelManager.ENotableEvents.k_eTank);

		int[] points = levelManager.m_nSourcePoints;
		Assert.Equal(25 + points[(int)LevelManager.EPointsSource.k_eHitTrafficCar] + points[(int)LevelManager.EPointsSource.k_eNotableEvent], LevelManager.GetTVRating());
	}

	[Fact]
	public void SlowMotionBlendsDownEndsByItselfAndPauseStopsPlayTimeButNotRealTime()
	{
		UnityPlayer.Reset();
		GameObject player;
		LevelManager levelManager = BuildLevel(out player);
		UnityPlayer.Tap(100f, 100f);
		UnityPlayer.Run(3);

		levelManager.DoSlowMotion(true, false);
		UnityPlayer.Run(1);
		Assert.True(levelManager.IsInSlowMotion);
		// One frame in, the scale is partway between 1 and 0.2.
		Assert.InRange(Time.timeScale, 0.21f, 0.99f);
		UnityPlayer.Run(10);
		Assert.Equal(0.2f, Time.timeScale, 4);
		// The fixed step is scaled by the same 0.2, so physics still runs as many steps per real
		// second.
		Assert.Equal(0.2f * LevelManager.GetDefaultFixedUpdate(), Time.fixedDeltaTime, 5);

		// The slow-motion duration in frames, plus 10 frames of margin for blending back.
		UnityPlayer.Run((int)(levelManager.m_fSlowMotionDuration * 30f) + 10);
		Assert.False(levelManager.IsInSlowMotion);
		Assert.Equal(LevelManager.GetDefaultTimeScale(), Time.timeScale);

		// Untimed slow motion lasts until ended; an unblended end is immediate.
		levelManager.DoSlowMotion(false, true);
		// With no timer, 100 frames later the scale still holds at 0.2.
		UnityPlayer.Run(100);
		Assert.Equal(0.2f, Time.timeScale, 4);
		levelManager.EndSlowMotion(false);
		Assert.Equal(1f, Time.timeScale);

		float fPlayTime = LevelManager.PlayTime;
		float fRealTime = LevelManager.RealTime;
		levelManager.PauseGame();
		// 30 paused frames leave play time untouched while real time moves on by about one second.
		UnityPlayer.Run(30);
		Assert.True(LevelManager.IsPaused);
		Assert.Equal(fPlayTime, LevelManager.PlayTime);
		Assert.InRange(LevelManager.RealTime - fRealTime, 0.99f, 1.01f);
		levelManager.UnPauseGame();
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void HitMeIconsComeFromAPoolOnlyWhileEnabled()
	{
		UnityPlayer.Reset();
		GameObject player = null;
		LevelManager levelManager = null;
		UnityPlayer.Build(() =>
		{
			player = new GameObject("Player");
			player.AddComponent<CarPhysics>();
			GameObject rig = new GameObject("LevelManager");
			new GameObject("Camera").AddComponent<Camera>().transform.parent = rig.transform;
			levelManager = rig.AddComponent<LevelManager>();
			levelManager.m_player1 = player;
			// With a pool of 2, a third request returns null.
			levelManager.m_nNumHitMeIcons = 2;
			levelManager.m_hitMeIconPrefab = UnityPlayer.BuildAsset(() => new GameObject("HitMe"));
		});

		GameObject first = levelManager.GetHitMeIconInstance();
		GameObject second = levelManager.GetHitMeIconInstance();
		Assert.NotNull(first);
		Assert.NotNull(second);
		Assert.Null(levelManager.GetHitMeIconInstance());
		// No later-icon prefab was given, so that pool is empty.
		Assert.Null(levelManager.GetHitMeLaterIconInstance());

		first.SetActive(true);
		// Returning an icon deactivates it and frees it for reuse.
		levelManager.ReturnHitMeIconInstance(first);
		Assert.False(first.activeSelf);
		levelManager.EnableHitIcons = false;
		// With icons disabled, even a free icon is withheld.
		Assert.Null(levelManager.GetHitMeIconInstance());
		levelManager.EnableHitIcons = true;
		// The returned icon is the one handed out again.
		Assert.Same(first, levelManager.GetHitMeIconInstance());

		// Powerup icon arrays grow to the count asked for and keep the icons they had.
		levelManager.NumPowerupHitIcons = 1;
		GameObject hitIcon = levelManager.PowerupHitIcons[0];
		// Growing from 1 to 3 keeps the icon at index 0.
		levelManager.NumPowerupHitIcons = 3;
		Assert.Equal(3, levelManager.PowerupHitIcons.Length);
		Assert.Same(hitIcon, levelManager.PowerupHitIcons[0]);
		levelManager.NumPowerupTargetIcons = 2;
		// New target-picked icons start inactive.
		Assert.False(levelManager.PowerupTargetPickedIcons[1].activeSelf);
		Assert.Equal(2, levelManager.PowerupTargetReadyIcons.Length);
	}
}
