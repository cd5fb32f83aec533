// The first-run tutorial in the host's level: its intro cutscene holding the car and letting it go,
// a step giving way to the next once its goal is met, a guided step run again after a death, the
// whole run saving its flags so that the next run is a normal one; and the front-end tutorials'
// stages moving on as the player goes through them.
using UnityEngine;
using Xunit;

public class TutorialTests
{
	// A new save's first run, as the front end's Play starts it.
	static GameObject StartTutorial(int nWantedLevel = 0)
	{
		UnityPlayer.Reset();
		Prefs.Get.Clear();
		ZalnoviaPlayerPrefs.SetInt("WantedLevel", nWantedLevel);
		GameManager.Get.CurrentVehicle = 0;
		Tutorial.ResetProgress();
		Scenes.Register();
		Application.LoadLevel("ForestMountainMaster");
		UnityPlayer.Run(15);
		return LevelManager.GetPlayer1();
	}

	static string Text(string sLabel)
	{
		GameObject label = UnityPlayer.FindObject(sLabel);
		return label.activeInHierarchy ? label.GetComponent<UILabel>().text : null;
	}

	// Steps until the HUD's tutorial text starts with sText.
	static void RunUntilPrompt(string sText, int nMaxFrames = 600)
	{
		for (int i = 0; i < nMaxFrames && (Text("TutorialText") == null || !Text("TutorialText").StartsWith(sText)); i++)
		{
			UnityPlayer.Step();
		}
		Assert.StartsWith(sText, Text("TutorialText"));
	}

	// A finger put down behind the car and held (a step begins with the finger lifted).
	static void Hold()
	{
		UnityPlayer.QueueTouch(0, 480f, 60f, TouchPhase.Ended);
		UnityPlayer.Run(2);
		UnityPlayer.QueueTouch(0, 480f, 60f, TouchPhase.Began);
	}

	[Fact]
	public void TheIntroCutsceneHoldsTheCarWithTheMaxWantedCopThenLetsItGo()
	{
		GameObject player = StartTutorial(5);
		Cutscene cutscene = LevelManager.Tutorial.Cutscene;
		Assert.True(LevelManager.Tutorial.CutsceneActive);
		Assert.True(LevelManager.Get.IsCutsceneControlling(player));
		Assert.True(LevelManager.Get.IsCutsceneControlling(LevelManager.GetCamera().gameObject));
		Assert.NotNull(UnityPlayer.FindObject("SuperAgencyDestructibleIntro(Clone)"));
		Assert.NotNull(UnityPlayer.FindObject("TutorialGuide(Clone)"));
		Assert.True(player.rigidbody.isKinematic);
		// A touch does not start the run while the cutscene holds the car, nor move it.
		UnityPlayer.Tap(480f, 60f);
		UnityPlayer.Run(30);
		Assert.Equal(LevelManager.ELevelState.k_eWaitToPlay, LevelManager.State);
		Assert.Equal(Vector3.zero, player.transform.position);
		Assert.False(LevelManager.Get.IsHUDWanted());

		// At the clip's end the cop and the guide go, and the car is the player's again.
		UnityPlayer.Run(110);
		Assert.False(cutscene.IsPlaying());
		Assert.False(LevelManager.Get.IsCutsceneControlling(player));
		Assert.Null(UnityPlayer.FindObject("SuperAgencyDestructibleIntro(Clone)"));
		Assert.Null(UnityPlayer.FindObject("TutorialGuide(Clone)"));
		Assert.False(player.rigidbody.isKinematic);
		Assert.Equal(0f, player.GetComponent<CarPhysics>().GetThrottle());
		Assert.Equal(LevelManager.ELevelState.k_eWaitToPlay, LevelManager.State);
		Hold();
		UnityPlayer.Run(10);
		Assert.Equal(LevelManager.ELevelState.k_ePlaying, LevelManager.State);
	}

	[Fact]
	public void DrivingStraightForItsTimeMovesTheTutorialOnToSteering()
	{
		GameObject player = StartTutorial();
		RunUntilPrompt("Hold to drive straight: 5");
		Assert.True(UnityPlayer.FindObject("TouchCircle").activeInHierarchy);
		Hold();
		UnityPlayer.Run(60);
		Assert.StartsWith("Hold to drive straight: 3", Text("TutorialText"));

		// The blocker across the start tile's exit holds the car back while the time runs out.
		for (int i = 0; i < 120; i++)
		{
			UnityPlayer.Step();
			Assert.True(player.transform.position.z < 30f);
		}
		Assert.Null(Text("TutorialText"));
		Assert.Contains(Text("TutorialSuccessText"), new[] { "Nice driving!", "Great job!", "You got it!" });

		// The car is put back where it started for the next step.
		RunUntilPrompt("Drag to steer: 8", 120);
		Assert.Equal(Vector3.zero, player.transform.position);
		Assert.True(player.GetComponent<CarPhysics>().CanSteer);
	}

	[Fact]
	public void ADeathInAGuidedStepRunsTheStepAgain()
	{
		GameObject player = StartTutorial();
		RunUntilPrompt("Hold to drive straight");
		Hold();
		RunUntilPrompt("Drag to steer: 8");
		Hold();
		UnityPlayer.Run(45);
		Assert.StartsWith("Drag to steer: 7", Text("TutorialText"));

		LevelManager.Get.KillPlayer();
		UnityPlayer.Run(20);
		Assert.Contains(Text("TutorialSuccessText"), new[] { "Whoops! Try that again.", "Not quite. Once more!" });
		RunUntilPrompt("Drag to steer: 8");
		Assert.True(LevelManager.IsPlayer1Alive());
		Assert.Equal(LevelManager.ELevelState.k_ePlaying, LevelManager.State);
		Assert.Equal(Vector3.zero, player.transform.position);
	}

	[Fact]
	public void TheTutorialRunsEndSavesItsFlagsAndTheNextRunIsANormalOne()
	{
		GameObject player = StartTutorial();
		RunUntilPrompt("Hold to drive straight");
		Hold();
		RunUntilPrompt("Drag to steer");
		Hold();
		RunUntilPrompt("Things to smash: 10");
		// Things smashed, as the props' breaking counts them; the cones on the road are the step's.
		Assert.True(Object.FindObjectsOfType<PropDamageController>().Length > 10);
		ZalnoviaSingleton<StatsManager>.Get.IncrementInt("BrokenPropTotal", 10);
		RunUntilPrompt("Drive through the checkpoint");
		player.rigidbody.position = TileRandomiser.Get.CurrentTile.GetAnchorTransform(TrackTile.EAnchorType.k_eEast).position;
		for (int i = 0; i < 200 && !AttackAIManager.Get.IsRamTutorial; i++)
		{
			UnityPlayer.Step();
		}
		Assert.True(LevelManager.Get.NumCheckpointsHit == 1 && AttackAIManager.Get.IsRamTutorial);

		// The ram as the prompts ask: drive, lift the finger, tap the target (the boost's is the car), go.
		Hold();
		RunUntilPrompt("Lift your finger");
		UnityPlayer.QueueTouch(0, 480f, 60f, TouchPhase.Ended);
		RunUntilPrompt("Tap to ram");
		UnityPlayer.Tap(480f, 320f);
		RunUntilPrompt("Ram!");
		UnityPlayer.QueueTouch(0, 480f, 60f, TouchPhase.Began);
		RunUntilPrompt("Evade the cops");
		Assert.True(LevelManager.Tutorial.IsReadyToPlay);
		Assert.False(AttackAIManager.Get.IsRamTutorial);
		Assert.False(Tutorial.CompletedRun1);

		// A death now ends the run, and with it the tutorial.
		GameManager.Get.ForceTutorialStart = true;
		LevelManager.Get.KillPlayer();
		UnityPlayer.Run(200);
		Assert.Equal("FrontEnd", Application.loadedLevelName);
		Assert.Equal(1, ZalnoviaPlayerPrefs.GetInt("DoneTutorialRun1", 0));
		Assert.Equal(0, ZalnoviaPlayerPrefs.GetInt("DoneTutorialRun2", 0));
		Assert.False(GameManager.Get.ForceTutorialStart);
		Tutorial.Init();
		Assert.True(Tutorial.CompletedRun1);

		// The next run is the quick start of a normal run, its end the tutorial's second run.
		Application.LoadLevel("ForestMountainMaster");
		UnityPlayer.Run(15);
		Assert.False(TileSetStreamer.Get.TutorialMode);
		Assert.False(LevelManager.IsInTutorial);
		Hold();
		UnityPlayer.Run(10);
		LevelManager.Get.KillPlayer();
		UnityPlayer.Run(5);
		Assert.Equal(1, ZalnoviaPlayerPrefs.GetInt("DoneTutorialRun2", 0));
		Assert.True(Tutorial.CompletedAllTutorialRuns);
	}

	// The game booted into the front end with the tutorial's first run done.
	[Fact]
	public void FrontEndTutorialsMoveOnAsThePlayerGoesThroughThem()
	{
		UnityPlayer.Reset();
		Prefs.Get.Clear();
		ZalnoviaPlayerPrefs.SetInt("DoneTutorialRun1", 1);
		Scenes.Register();
		Application.LoadLevel(0);
		UnityPlayer.Run(30);
		UIFrontEndRoot frontEnd = Object.FindObjectOfType<UIFrontEndRoot>();
		Assert.Equal(UITutorialOverlay.ETutorialStage.k_ePowersInitialState, frontEnd.GetTutorialProgress());
		Assert.Equal("Press Play", Text("PlayTutorialText"));

		// Play takes the power into the next run; that run's end finishes the powers tutorial and,
		// both tutorial runs done, the car upgrade's begins on the garage screen.
		UnityPlayer.FindObject("PlayButton").SendMessage("OnClick");
		Assert.True(Tutorial.CompletedPowersTutorial);
		Assert.Equal(UITutorialOverlay.ETutorialStage.k_ePowersPressedStart, frontEnd.GetTutorialProgress());
		UnityPlayer.Run(60);
		Assert.False(LevelManager.IsInTutorial);
		Hold();
		UnityPlayer.Run(10);
		LevelManager.Get.KillPlayer();
		UnityPlayer.Run(200);
		Assert.Equal("FrontEnd", Application.loadedLevelName);
		frontEnd = Object.FindObjectOfType<UIFrontEndRoot>();
		Assert.Equal(UITutorialOverlay.ETutorialStage.k_eCarUpgradeSwipedToCarSelectScreen, frontEnd.GetTutorialProgress());
		Assert.Equal("Upgrade your car!", Text("UpgradeTutorialText"));
		Assert.Null(Text("PlayTutorialText"));

		// Leaving the garage after the upgrade ends that tutorial, and Play starts its run.
		frontEnd.SetTutorialProgress(UITutorialOverlay.ETutorialStage.k_eCarUpgradePressedConfirm);
		frontEnd.GetComponentInChildren<UICarSelectPanel>().hasUpgraded = true;
		frontEnd.ScrollToScreen(UIFrontEndRoot.EScreenID.k_eObjectives, false);
		Assert.Equal("Press Play", Text("PlayTutorialText"));
		UnityPlayer.FindObject("PlayButton").SendMessage("OnClick");
		Assert.Equal(UITutorialOverlay.ETutorialStage.k_eCarUpgradePressedStart, frontEnd.GetTutorialProgress());
	}
}
