// The races through the host's scenes: the front end's race screen starting a race, a race driven to
// its finish against the AI racers with its prize and completion saved, and the ghost race
// recording a run and racing the next one against it; then the rules they rest on.
using UnityEngine;
using Xunit;

public class RaceTests
{
	// The game booted into the front end with a fresh save whose tutorial runs are done.
	static void Boot()
	{
		UnityPlayer.Reset();
		Prefs.Get.Clear();
		// The flags as the cleared save has them (an earlier test may have left them set), then done,
		// and the car upgrade's tutorial, which holds the front end on the garage, done too.
		Tutorial.ResetProgress();
		Tutorial.CompletedRun1 = Tutorial.CompletedRun2 = Tutorial.CompletedCarUpgradeTutorial = true;
		Scenes.Register();
		Application.LoadLevel(0);
		UnityPlayer.Run(30);
	}

	static void Click(string sButton)
	{
		UnityPlayer.FindObject(sButton).SendMessage("OnClick");
		UnityPlayer.Run(1);
	}

	static string Text(string sLabel)
	{
		return UnityPlayer.FindObject(sLabel).GetComponent<UILabel>().text;
	}

	// A race of tier 1 loaded as the given level type.
	static void LoadRace(GameManager.ELevelType eLevelType, int nRace = 0)
	{
		GameManager game = GameManager.Get;
		game.CurrentLevelType = eLevelType;
		game.CurrentRaceTier = game.GetRaceModeTiers()[0];
		game.CurrentRaceIndex = nRace;
		if (eLevelType == GameManager.ELevelType.k_eAsyncRace)
		{
			game.GameRecord = new GameRecord(game.RaceTrack, 60f);
		}
		Application.LoadLevel("ForestMountainMaster");
		UnityPlayer.Run(90);
	}

	// A tap high on the screen (clear of the car's controls) starts the countdown; the touch held
	// behind the car then drives it from the green light on.
	static void StartAndDrive()
	{
		UnityPlayer.Tap(480f, 620f);
		UnityPlayer.Run(100);
		UnityPlayer.QueueTouch(0, 480f, 60f, TouchPhase.Began);
	}

	// Drives on to the track's second last tile, then back onto the racing line (x 0, heading
	// north) as steering there would, so the car meets the ghost race's target at the last tile.
	static void DriveToTheLastTile()
	{
		UnityPlayer.QueueTouch(0, 480f, 60f, TouchPhase.Began);
		for (int i = 0; i < 600 && TileRandomiser.Get.CurrentTileIndex != TileRandomiser.Get.Track.NumTiles - 2; i++)
		{
			UnityPlayer.Step();
		}
		Transform player = LevelManager.GetPlayer1().transform;
		player.position = new Vector3(0f, player.position.y, player.position.z);
		player.rotation = Quaternion.identity;
	}

	// Through the countdown and the first second and a half of the race, as the race display
	// comes on.
	static FollowPathAI[] StartRacing()
	{
		StartAndDrive();
		UnityPlayer.Run(70);
		Assert.True(UnityPlayer.FindObject("RaceDisplay").activeInHierarchy);
		return Object.FindObjectsOfType<FollowPathAI>();
	}

	// A racer put on the track at (x, z), heading north.
	static void Put(Component racer, float fX, float fZ)
	{
		racer.transform.position = new Vector3(fX, 0f, fZ);
		racer.transform.rotation = Quaternion.identity;
	}

	static void RunUntilLevel(string sLevel, int nMaxFrames)
	{
		for (int i = 0; i < nMaxFrames && Application.loadedLevelName != sLevel; i++)
		{
			UnityPlayer.Step();
		}
		Assert.Equal(sLevel, Application.loadedLevelName);
	}

	[Fact]
	public void TheRaceScreenShowsTheCarsTierAndStartsOnlyAPlayableRace()
	{
		Boot();
		for (int i = 0; i < 4; i++)
		{
			Click("NextButton");
		}
		Assert.Equal("Tier 1", Text("TierTitle"));
		Assert.Equal("Rookie Cup", Text("TierName"));
		Assert.Equal("0 / 2", Text("TierCompletion"));
		Assert.Equal("1000 SB", Text("Race1Status2"));
		Assert.Equal("Go", Text("Race1GoButtonLabel"));
		Assert.Equal("Locked", Text("Race2GoButtonLabel"));

		// The locked race stays on the front end.
		Click("Race2GoButton");
		UnityPlayer.Run(30);
		Assert.Equal("FrontEnd", Application.loadedLevelName);
		Assert.Equal(GameManager.ELevelType.k_eEscape, GameManager.Get.CurrentLevelType);

		Click("Race1GoButton");
		RunUntilLevel("ForestMountainMaster", 60);
		UnityPlayer.Run(90);
		GameManager game = GameManager.Get;
		Assert.Equal(GameManager.ELevelType.k_eRace, game.CurrentLevelType);
		Assert.Equal(1, game.CurrentRaceTier.m_nTier);
		Assert.Equal(0, game.CurrentRaceIndex);
		Assert.True(LevelManager.Get.GetComponent<RaceMode>().enabled);
		Assert.False(LevelManager.Get.GetComponent<EscapeMode>().enabled);
		Assert.Equal(3, Object.FindObjectsOfType<FollowPathAI>().Length);
		Assert.Equal("Get ready!", Text("Warning"));
	}

	[Fact]
	public void ARaceDrivenToTheFinishBanksItsPrizeAndSavesTheWin()
	{
		Boot();
		LoadRace(GameManager.ELevelType.k_eRace);
		GameObject player = LevelManager.GetPlayer1();
		Assert.Equal(new Vector3(0f, 0f, -40f), player.transform.position);
		StartAndDrive();

		// Through the lights, the car held still until the green one.
		Assert.Equal(LevelManager.ELevelState.k_eWaitToPlay, LevelManager.State);
		Assert.True(UnityPlayer.FindObject("RaceLight3").activeInHierarchy);
		UnityPlayer.Run(80);
		Assert.Equal(LevelManager.ELevelState.k_ePlaying, LevelManager.State);
		Assert.True(UnityPlayer.FindObject("RaceDisplay").activeInHierarchy);
		Assert.Contains(Text("RacePosition"), new[] { "1st", "2nd", "3rd", "4th" });

		RunUntilLevel("FrontEnd", 900);
		GameManager game = GameManager.Get;
		GameManager.RaceDetails race = game.GetRaceModeTiers()[0].m_races[0];
		Assert.Equal(1, LevelManager.PlayerRaceFinishPosition);
		Assert.True(race.isCompleted);
		Assert.True(game.GetCurrentVehicleDef().IsRaceComplete(race.m_nRaceIndex));
		Assert.Equal(1000, ZalnoviaSingleton<ZalnoviaStore>.Get.GetBalance("SmashBucks"));
		Assert.Equal(1, ZalnoviaSingleton<StatsManager>.Get.GetInt("NumRacesWon", 0));
		Assert.True(game.GetRaceModeTiers()[0].IsRacePlayable(1));
		// Back in the front end, Play is an escape run again.
		Assert.Equal(GameManager.ELevelType.k_eEscape, game.CurrentLevelType);
	}

	[Fact]
	public void TheGhostRaceRecordsARunAndRacesTheNextAgainstIt()
	{
		Boot();
		LoadRace(GameManager.ELevelType.k_eAsyncRace);
		GameRecord record = GameManager.Get.GameRecord;
		// A slow start: the car waits a second after the green light.
		UnityPlayer.Tap(480f, 620f);
		UnityPlayer.Run(160);
		DriveToTheLastTile();

		// Reaching the last tile keeps the run as the record and races again, on the same tiles.
		TileSet tileSet = TileSetStreamer.Get.TileSets[0];
		LevelManager firstRun = LevelManager.Get;
		for (int i = 0; i < 600 && LevelManager.Get == firstRun; i++)
		{
			UnityPlayer.Step();
		}
		Assert.Equal("ForestMountainMaster", Application.loadedLevelName);
		Assert.Same(record, GameManager.Get.GameRecord);
		Assert.True(record.NumFrames > 100);
		Assert.True(record.Duration < record.TimeLimit);
		UnityPlayer.Run(5);
		Assert.Null(TilePreload.Get);
		Assert.Same(tileSet, TileSetStreamer.Get.TileSets[0]);
		Assert.Equal(GameManager.ELevelType.k_eAsyncRace, GameManager.Get.CurrentLevelType);

		// The ghost drives the recorded run, against the clock of the record's time.
		UnityPlayer.Run(85);
		GameObject ghost = GameObject.Find("PlayerVenomGTCutscene(Clone)");
		Assert.NotNull(ghost);
		Assert.Null(ghost.GetComponent<Rigidbody>());
		StartAndDrive();
		UnityPlayer.Run(150);
		Assert.True(ghost.transform.position.z > 0f);
		float fNearest = float.PositiveInfinity;
		for (int i = 0; i < record.NumFrames; i++)
		{
			GameRecord.Vec2 vRecorded = (GameRecord.Vec2)record.Events[record.FindFrameEvent(i, 0)].m_data;
			fNearest = Mathf.Min(fNearest, (new Vector2(vRecorded.x, vRecorded.y) - new Vector2(ghost.transform.position.x, ghost.transform.position.z)).magnitude);
		}
		Assert.True(fNearest < 1.5f);
		int nSecondsLeft = int.Parse(Text("TimerLabel"));
		Assert.InRange(nSecondsLeft, 1, Mathf.CeilToInt(record.Duration) - 3);

		// Beating the ghost to the end ends the ghost race for the front end.
		DriveToTheLastTile();
		RunUntilLevel("FrontEnd", 600);
		Assert.Null(GameManager.Get.GameRecord);
		Assert.Equal(GameManager.ELevelType.k_eEscape, GameManager.Get.CurrentLevelType);
	}

	[Fact]
	public void PlacesFollowTheRacingLineAndAFinisherKeepsItsPlace()
	{
		Boot();
		LoadRace(GameManager.ELevelType.k_eRace);
		FollowPathAI[] npcs = StartRacing();
		Put(LevelManager.GetPlayer1().transform, 0f, 100f);
		Put(npcs[0], -10f, 150f);
		Put(npcs[1], -5f, 50f);
		Put(npcs[2], 5f, 120f);
		UnityPlayer.Run(1);
		Assert.Equal("3rd", Text("RacePosition"));
		Assert.Equal("3rd", Text("PlayerPlace"));
		Assert.Equal("1st", Text("RacerPlace1"));
		Assert.Equal("4th", Text("RacerPlace2"));

		// The first over the line stays first from there on, wherever it is.
		Put(npcs[1], -5f, 351f);
		UnityPlayer.Run(1);
		Put(npcs[0], -10f, 20f);
		Put(npcs[1], -5f, 10f);
		Put(npcs[2], 5f, 30f);
		UnityPlayer.Run(1);
		Assert.Equal("2nd", Text("RacePosition"));
	}

	[Fact]
	public void ALostRacePaysNothingAndWinningATiersLastRaceCompletesTheTier()
	{
		Boot();
		GameManager game = GameManager.Get;
		GameManager.RaceModeTier tier = game.GetRaceModeTiers()[0];
		tier.m_races[0].isCompleted = true;
		game.GetCurrentVehicleDef().SetRaceComplete(tier.m_races[0].m_nRaceIndex, true);

		// Second over the line (its finish heads north too): a loss.
		LoadRace(GameManager.ELevelType.k_eRace, 1);
		Vector3 vFinish = game.RaceTrack.m_finishPos;
		FollowPathAI[] npcs = StartRacing();
		Put(npcs[0], vFinish.x - 10f, vFinish.z + 1f);
		UnityPlayer.Run(1);
		Put(LevelManager.GetPlayer1().transform, vFinish.x, vFinish.z + 1f);
		RunUntilLevel("FrontEnd", 300);
		Assert.Equal(2, LevelManager.PlayerRaceFinishPosition);
		Assert.False(tier.m_races[1].isCompleted);
		Assert.Equal(0, ZalnoviaSingleton<ZalnoviaStore>.Get.GetBalance("SmashBucks"));
		Assert.Equal(1, ZalnoviaSingleton<StatsManager>.Get.GetInt("NumRacesLost", 0));

		// First over the line: the tier's last race won, the tier complete and the car gold.
		LoadRace(GameManager.ELevelType.k_eRace, 1);
		StartRacing();
		Put(LevelManager.GetPlayer1().transform, vFinish.x, vFinish.z + 1f);
		UnityPlayer.Run(2);
		Assert.Equal("Tier complete!", Text("PopupTitle"));
		Assert.True(game.CompletedTierForFirstTime);
		Assert.True(tier.AreAllRacesComplete());
		Assert.Equal(1500, ZalnoviaSingleton<ZalnoviaStore>.Get.GetBalance("SmashBucks"));
		Assert.Equal(GameManager.VehicleDef.ESkin.k_eGold, game.GetCurrentVehicleDef().currentSkinID);
	}

	// A track with fractions in its positions and paths reads and writes the same where the
	// decimal separator is a comma, as it does elsewhere.
	[Fact]
	public void ATrackReadsAndWritesTheSameUnderACommaDecimalCulture()
	{
		UnityPlayer.Reset();
		TextAsset oTrackData = Resources.Load("Tracks/Tier1Race1", typeof(TextAsset)) as TextAsset;
		string sText = oTrackData.text.Replace("0,-35,0,350", "0,-35.5,0,350.25").Replace("-10,0,-40", "-10.5,0,-40");
		PremadeTrack expected = new PremadeTrack();
		Assert.True(expected.DeserialiseFromString(sText));

		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		try
		{
			PremadeTrack track = new PremadeTrack();
			Assert.True(track.DeserialiseFromString(sText));
			Assert.Equal(-35.5f, track.m_startPos.z);
			Assert.Equal(expected.SerialiseToString(), track.SerialiseToString());
		}
		finally
		{
			System.Globalization.CultureInfo.CurrentCulture = culture;
		}
	}
}
