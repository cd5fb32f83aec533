// The game's own UI: the in-game HUD driving UIHUDRoot, the front end's screens, focus, navigation
// and tutorial progress, and the car upgrade tutorial on the car select screen.
using UnityEngine;
using Xunit;

/// <summary>
/// Each test resets the player and builds its UI from bare GameObjects inside UnityPlayer.Build,
/// filling in the public fields a root component reads. It then steps frames, calls HUD or
/// front-end methods, and checks labels, active flags and the stored stage. BuildHUD and
/// BuildFrontEnd are the shared builders. The HUD tests reach UIHUDRoot through an IngameHUD that
/// points at it, while the front-end tests read focus, panel position and tutorial stage back from
/// UIFrontEndRoot. Tests that touch tutorial progress clear Prefs and reset Tutorial first, because
/// the stage outlives the objects that show it.
/// </summary>
public class UITests
{
	/// <summary>
	/// Makes a named GameObject under parent and returns the added component, so a root field can
	/// be filled and parented in one call.
	/// </summary>
	static T Child<T>(string sName, GameObject parent) where T : Component
	{
		GameObject go = new GameObject(sName);
		go.transform.parent = parent.transform;
		return go.AddComponent<T>();
	}

	static UIHUDRoot BuildHUD(out IngameHUD hud)
	{
		// These start as null because they are only assigned inside the Build lambda; a C# lambda
		// cannot capture the out parameter hud, so hud is set from ingameHUD afterwards.
		UIHUDRoot root = null;
		IngameHUD ingameHUD = null;
		UnityPlayer.Build(() =>
		{
			GameObject ui = new GameObject("HUD");
			root = ui.AddComponent<UIHUDRoot>();
			root.m_hudRoot = ui;
			root.m_warningLabel = Child<UILabel>("Warning", ui);
			root.m_tutorialTextLabel = Child<UILabel>("Tutorial", ui);
			// The tutorial background, timer, race displays and touch circle are left unparented;
			// the tests only read their own active flags.
			root.m_tutorialTextLabelBackground = new GameObject("TutorialBack");
			root.m_timer = new GameObject("Timer");
			root.m_timerFillSprite = Child<UISprite>("TimerFill", root.m_timer);
			root.m_timerLabel = Child<UILabel>("TimerLabel", root.m_timer);
			root.m_powersLabel = Child<UILabel>("Powers", ui);
			root.m_powersIcon = Child<UISprite>("PowersIcon", ui);
			root.m_raceStart = new GameObject("RaceStart");
			root.m_raceStartLights = new[] { Child<UISprite>("Light0", root.m_raceStart), Child<UISprite>("Light1", root.m_raceStart), Child<UISprite>("Light2", root.m_raceStart) };
			root.m_raceDisplay = new GameObject("RaceDisplay");
			root.m_touchCircle = new GameObject("TouchCircle");
			// The Animation is needed because SetSteeringHintState switches its enabled flag,
			// which the steering test reads.
			root.m_touchCircle.AddComponent<Animation>();
			root.m_touchCircleIcon = new GameObject("TouchIcon");
			root.m_steeringHintBackground = new GameObject("SteerBack");
			// IngameHUD sits on its own object and reaches the labels only through m_hudRoot, so
			// every HUD call below goes IngameHUD to UIHUDRoot.
			ingameHUD = new GameObject("Rig").AddComponent<IngameHUD>();
			ingameHUD.m_hudRoot = root;
		});
		// One frame runs before the test reads anything, so the HUD's start-up state, such as the
		// hidden timer and race displays asserted next, is in place.
		UnityPlayer.Step();
		hud = ingameHUD;
		return root;
	}

	[Fact]
	public void IngameHUDCallsReachTheHUDsLabelsAndSprites()
	{
		UnityPlayer.Reset();
		IngameHUD hud;
		UIHUDRoot root = BuildHUD(out hud);
		// Timer and race displays start hidden until a mode asks for them.
		Assert.False(root.m_timer.activeSelf);
		Assert.False(root.m_raceStart.activeSelf);

		hud.SetWarningText("Watch out");
		hud.SetTutorialText("Steer");
		hud.SetPowerDisplay("BoostIcon", 2);
		hud.EnableTimer(true);
		// For 2.5 of 10 seconds the fill is 2.5 / 10 = 0.25, and the label is expected to read 3,
		// the time rounded up to whole seconds.
		hud.SetTimer(2.5f, 10f);
		Assert.True(root.m_warningLabel.gameObject.activeSelf);
		Assert.Equal("Watch out", root.m_warningLabel.text);
		Assert.Equal("Steer", root.m_tutorialTextLabel.text);
		Assert.Equal("2", root.m_powersLabel.text);
		Assert.Equal("BoostIcon", root.m_powersIcon.spriteName);
		Assert.True(root.m_timer.activeSelf);
		Assert.Equal(0.25f, root.m_timerFillSprite.fillAmount, 4);
		Assert.Equal("3", root.m_timerLabel.text);

		// A null warning hides the label instead of showing empty text.
		hud.SetWarningText(null);
		Assert.False(root.m_warningLabel.gameObject.activeSelf);

		// The start lights come on one by one after the start shows them all off.
		hud.EnableRaceStart(true);
		// The count is the three light sprites given to m_raceStartLights in BuildHUD.
		Assert.Equal(3, hud.GetNumRaceStartLights());
		// Lighting index 0 shows the race start group and that one light only, so light 1 stays
		// off.
		hud.EnableRaceStartLight(0);
		Assert.True(root.m_raceStart.activeSelf);
		Assert.True(root.m_raceStartLights[0].gameObject.activeSelf);
		Assert.False(root.m_raceStartLights[1].gameObject.activeSelf);
	}

	[Fact]
	public void SteeringHintStatesShowTheirPartsOfTheHint()
	{
		UnityPlayer.Reset();
		IngameHUD hud;
		UIHUDRoot root = BuildHUD(out hud);
		Animation anim = root.m_touchCircle.GetComponent<Animation>();

		// The four states, traced: none hides circle and background; static shows circle, icon and
		// background with the animation off; tutorial animates the circle without its icon; normal
		// hides the circle but keeps the background.
		hud.SetSteeringHintState(IngameHUD.SteeringHintState.k_eNone);
		Assert.Equal(IngameHUD.SteeringHintState.k_eNone, hud.GetSteeringHintState());
		Assert.False(root.m_touchCircle.activeSelf);
		Assert.False(root.m_steeringHintBackground.activeSelf);

		hud.SetSteeringHintState(IngameHUD.SteeringHintState.k_eStatic);
		Assert.True(root.m_touchCircle.activeSelf && root.m_touchCircleIcon.activeSelf && root.m_steeringHintBackground.activeSelf);
		Assert.False(anim.enabled);

		hud.SetSteeringHintState(IngameHUD.SteeringHintState.k_eTutorial);
		Assert.True(anim.enabled);
		Assert.False(root.m_touchCircleIcon.activeSelf);

		hud.SetSteeringHintState(IngameHUD.SteeringHintState.k_eNormal);
		Assert.False(root.m_touchCircle.activeSelf);
		Assert.True(root.m_steeringHintBackground.activeSelf);
	}

	[Fact]
	public void IngameHUDKeepsTheHUDInStepWithTheLevelAndPauses()
	{
		UnityPlayer.Reset();
		LevelManager levelManager = null;
		CarPhysics carPhysics = null;
		UIHUDRoot root = null;
		UnityPlayer.Build(() =>
		{
			GameObject car = new GameObject("Player");
			car.AddComponent<Rigidbody>();
			car.AddComponent<BoxCollider>();
			carPhysics = car.AddComponent<CarPhysics>();
			GameObject ui = new GameObject("HUD");
			root = ui.AddComponent<UIHUDRoot>();
			root.m_TVRatingsLabel = Child<UILabel>("TV", ui);
			root.m_cashLabel = Child<UILabel>("Cash", ui);
			root.m_damageBar = new GameObject("DamageBar");
			root.m_damageBarFillSprite = Child<UISprite>("DamageFill", root.m_damageBar);
			root.m_damageChunks = new GameObject[0];
			root.m_pauseButton = Child<UISprite>("Pause", ui).gameObject;
			root.m_pauseButtonSprite = root.m_pauseButton.GetComponent<UISprite>();
			GameObject rig = new GameObject("LevelManager");
			Child<Camera>("Camera", rig);
			levelManager = rig.AddComponent<LevelManager>();
			levelManager.m_player1 = car;
			IngameHUD hud = rig.AddComponent<IngameHUD>();
			hud.m_scoreLabels = new[] { Child<UILabel>("Points", ui) };
		});
		// As the tutorial tests show, a first touch takes a level out of waiting to play; three
		// frames let that happen before any score is counted.
		UnityPlayer.Tap(100f, 100f);
		UnityPlayer.Run(3);

		// Points scored at a spot pop up there for a moment.
		levelManager.UpdatePlayerScore(LevelManager.EPointsSource.k_eDestroyedProp, carPhysics.transform, 1230);
		// The scene has a single score label, so this pop-up is the one the 1230 points went to.
		UILabel points = levelManager.GetIngameHUD().m_scoreLabels[0];
		Assert.True(points.gameObject.activeSelf);
		Assert.Contains("1230", points.text);
		// Reviving with 50 leaves the car at half health for the damage bar check below; the 40
		// frames also let the score pop-up time out.
		carPhysics.Revive(50);
		UnityPlayer.Run(40);
		Assert.False(points.gameObject.activeSelf);
		// The total is formatted with group separators for the current culture, e.g. 1,230 under
		// an English culture.
		Assert.Equal(1230.ToString("n0"), root.m_TVRatingsLabel.text);
		// Cash is points over m_nPointsPerSmashBuck in integer division, so any remainder below
		// one buck is dropped.
		Assert.Contains((1230 / levelManager.m_nPointsPerSmashBuck).ToString(), root.m_cashLabel.text);
		// Half the health lost of four chunks: the bar fills to 0.5 / 0.75 of its length.
		Assert.Equal(0.5f / 0.75f, root.m_damageBarFillSprite.fillAmount, 2);

		// The button toggles: the first click pauses with a time scale of 0 and shows the play
		// texture, and the second click resumes.
		root.m_pauseButton.SendMessage("OnClick");
		Assert.True(LevelManager.IsPaused);
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(root.m_sPlayButtonTexture, root.m_pauseButtonSprite.spriteName);
		root.m_pauseButton.SendMessage("OnClick");
		Assert.False(LevelManager.IsPaused);
	}

	/// <summary>
	/// Passed panels fill the first screen slots in order; the rest of the four slots get blank
	/// panels. Slot index matches EScreenID here: slot 0 is car select, 1 objectives, 3
	/// leaderboard.
	/// </summary>
	static UIFrontEndRoot BuildFrontEnd(params UIFrontEndPanel[] screens)
	{
		UIFrontEndRoot root = null;
		UnityPlayer.Build(() =>
		{
			GameObject go = new GameObject("FrontEnd");
			root = go.AddComponent<UIFrontEndRoot>();
			root.m_draggablePanel = Child<UIPanel>("Screens", go);
			root.m_previousButton = new GameObject("Previous");
			root.m_nextButton = new GameObject("Next");
			root.m_screens = new UIFrontEndPanel[4];
			for (int i = 0; i < 4; i++)
			{
				root.m_screens[i] = (i < screens.Length) ? screens[i] : Child<UIFrontEndPanel>("Screen" + i, root.m_draggablePanel.gameObject);
				// Passed panels are reparented as well, so every screen moves with the draggable
				// panel.
				root.m_screens[i].transform.parent = root.m_draggablePanel.transform;
			}
		});
		UnityPlayer.Step();
		return root;
	}

	[Fact]
	public void MovingToAScreenGivesItFocusAndTakesItFromTheLast()
	{
		UnityPlayer.Reset();
		Prefs.Get.Clear();
		UIFrontEndRoot root = BuildFrontEnd();
		UIFrontEndPanel[] screens = root.m_screens;
		// The front end opens on screen 0, which has nothing before it, so the previous button is
		// hidden.
		Assert.True(screens[0].hasFocus);
		Assert.False(root.m_previousButton.activeSelf);

		root.m_nextButton.SendMessage("OnClick");
		Assert.Equal(UIFrontEndRoot.EScreenID.k_eObjectives, root.CurrentScreen);
		Assert.False(screens[0].hasFocus);
		Assert.True(screens[1].hasFocus);

		// Jumping several screens at once moves focus straight from screen 1 to screen 3 without
		// passing through screen 2.
		root.ScrollToScreen(UIFrontEndRoot.EScreenID.k_eLeaderboard, true);
		Assert.False(screens[1].hasFocus);
		Assert.True(screens[3].hasFocus);
		// The last screen has no next button; the panel slides until that screen is in view.
		Assert.False(root.m_nextButton.activeSelf);
		UnityPlayer.Run(30);
		// The panel moves left one screen width per screen, so screen 3 in view puts it at x = -3
		// × width; 30 frames let the slide finish.
		Assert.Equal(-3 * root.m_fScreenWidth, root.m_draggablePanel.transform.localPosition.x, 2);

		// With navigation off, the buttons hide.
		root.disableNavigationButtons = true;
		// The previous button was showing on screen 3, so hiding it here is caused by the flag and
		// not by the screen.
		Assert.False(root.m_previousButton.activeSelf);
	}

	[Fact]
	public void TutorialProgressSetOnTheRootIsShownByOverlaysAndReadBack()
	{
		UnityPlayer.Reset();
		Prefs.Get.Clear();
		Tutorial.ResetProgress();
		UITutorialOverlay jailOverlay = null;
		UIFrontEndRoot root = null;
		UnityPlayer.Build(() =>
		{
			GameObject go = new GameObject("FrontEnd");
			root = go.AddComponent<UIFrontEndRoot>();
			root.m_screens = new[] { Child<UIFrontEndPanel>("Screen", go) };
			jailOverlay = Child<UITutorialOverlay>("JailHint", go);
			// The overlay is shown only for stages from entering the jail screen until the bribe
			// purchase; the continue stage set below falls inside that period.
			jailOverlay.m_activePeriods = new[] { new UITutorialOverlay.ActivePeriod { m_activeFrom = UITutorialOverlay.ETutorialStage.k_eJailEnteredJailScreen, m_activeUntil = UITutorialOverlay.ETutorialStage.k_eJailPurchasedBribe } };
		});
		UnityPlayer.Step();
		Assert.Equal(UITutorialOverlay.ETutorialStage.k_eNotRunning, root.GetTutorialProgress());
		Assert.False(jailOverlay.gameObject.activeSelf);

		root.SetTutorialProgress(UITutorialOverlay.ETutorialStage.k_eJailSelectedContinue);
		Assert.Equal(UITutorialOverlay.ETutorialStage.k_eJailSelectedContinue, root.GetTutorialProgress());
		Assert.True(jailOverlay.gameObject.activeSelf);

		// A front end built again (the scene loaded anew) goes on from the saved stage.
		Object.DestroyImmediate(root.gameObject);
		UIFrontEndRoot again = BuildFrontEnd();
		Assert.Equal(UITutorialOverlay.ETutorialStage.k_eJailSelectedContinue, again.GetTutorialProgress());
	}

	[Fact]
	public void CarSelectRunsTheUpgradeTutorialOnceAfterTheTutorialRuns()
	{
		UnityPlayer.Reset();
		Prefs.Get.Clear();
		Tutorial.ResetProgress();
		// Both tutorial runs are marked done, which is the condition for the upgrade tutorial to
		// start on car select.
		Tutorial.CompletedRun1 = true;
		Tutorial.CompletedRun2 = true;
		UICarSelectPanel carSelect = null;
		UnityPlayer.Build(() =>
		{
			carSelect = new GameObject("CarSelect").AddComponent<UICarSelectPanel>();
			// With no entries, the panel needs no car data to run its tutorial logic.
			carSelect.m_entries = new UICarSelectEntry[0];
		});
		// Car select goes in slot 0, the opening screen, so the front end reaches it as soon as it
		// is built.
		UIFrontEndRoot root = BuildFrontEnd(carSelect);

		// Reaching the screen starts the tutorial and locks navigation until an upgrade is bought.
		Assert.True(carSelect.isDoingUpgradeTutorial);
		Assert.True(root.disableNavigationButtons);
		Assert.False(root.m_draggablePanel.enabled);

		// These lines stand for a bought upgrade and a released lock, so the scroll away can end
		// the tutorial.
		root.SetTutorialProgress(UITutorialOverlay.ETutorialStage.k_eCarUpgradePressedConfirm);
		carSelect.hasUpgraded = true;
		root.disableNavigationButtons = false;
		root.ScrollToScreen(UIFrontEndRoot.EScreenID.k_eObjectives, true);
		Assert.Equal(UITutorialOverlay.ETutorialStage.k_eCarUpgradeSwiped, root.GetTutorialProgress());
		Assert.False(carSelect.isDoingUpgradeTutorial);
		Assert.True(Tutorial.CompletedCarUpgradeTutorial);

		// Coming back does not start it again.
		root.ScrollToScreen(UIFrontEndRoot.EScreenID.k_eCarSelect, true);
		Assert.False(root.disableNavigationButtons);
		// Tutorial progress is static, so it is reset here to keep the completed flags out of
		// later tests.
		Tutorial.ResetProgress();
	}
}
