// The front end's garage buying a car, the car upgrade tutorial's given upgrade, the objectives
// screen listing the active objectives as runs score them and move the list on, and the jail
// tutorial's bribe step.
using UnityEngine;
using Xunit;

public class FrontEndTests
{
	// The game booted into the front end with a fresh save: its tutorial runs done as asked, and the
	// car upgrade's tutorial, which holds the front end on the garage, done unless asked not to be.
	static void Boot(bool bRun2Done = true, bool bUpgradeTutorialDone = true, int nSmashBucks = 0)
	{
		UnityPlayer.Reset();
		Prefs.Get.Clear();
		Tutorial.ResetProgress();
		Tutorial.CompletedRun1 = true;
		Tutorial.CompletedRun2 = bRun2Done;
		Tutorial.CompletedCarUpgradeTutorial = bUpgradeTutorialDone;
		ZalnoviaPlayerPrefs.SetInt("Balance_SmashBucks", nSmashBucks);
		Restart();
	}

	// The program started again on the same save.
	static void Restart()
	{
		UnityPlayer.Reset();
		Scenes.Register();
		Application.LoadLevel(0);
		UnityPlayer.Run(30);
	}

	static void Click(string sButton, int nFrames = 1)
	{
		UnityPlayer.FindObject(sButton).SendMessage("OnClick");
		UnityPlayer.Run(nFrames);
	}

	static string Text(string sLabel)
	{
		return UnityPlayer.FindObject(sLabel).GetComponent<UILabel>().text;
	}

	static int Balance(string sCurrency)
	{
		return ZalnoviaStore.Get.GetBalance(sCurrency);
	}

	// A run from the front end's Play, ended by the car's death, back to the front end.
	static void PlayARun(System.Action duringTheRun = null)
	{
		Click("PlayButton", 60);
		UnityPlayer.QueueTouch(0, 480f, 60f, TouchPhase.Began);
		UnityPlayer.Run(10);
		if (duringTheRun != null)
		{
			duringTheRun();
		}
		LevelManager.Get.KillPlayer();
		UnityPlayer.Run(200);
		Assert.Equal("FrontEnd", Application.loadedLevelName);
	}

	[Fact]
	public void BuyingACarInTheGarageSpendsItsPriceAndMakesItTheCarThatPlays()
	{
		Boot(nSmashBucks: 20000);
		UICarSelectEntry[] entries = Object.FindObjectOfType<UICarSelectPanel>().m_entries;
		Assert.False(entries[0].m_buyButton.activeSelf);
		Click("NextCarButton");
		Assert.Equal("15000 SB", Text("BuyButtonLabel"));

		Click("BuyButton");
		GameManager.VehicleDef van = GameManager.Get.GetVehicleList()[1];
		Assert.Equal(5000, Balance("SmashBucks"));
		Assert.True(van.hasBeenPurchased);
		Assert.Equal(1, GameManager.Get.CurrentVehicle);
		Assert.Equal(1, StatsManager.Get.GetInt("CarsPurchased"));
		Assert.Equal(15000, StatsManager.Get.GetInt("TotalSmashBucksSpent"));
		Assert.False(entries[1].m_buyButton.activeSelf);

		Click("PlayButton", 60);
		Assert.Equal("PlayerATeamVan(Clone)", LevelManager.GetPlayer1().name);
	}

	[Fact]
	public void ACarTooDearBuysNothingAndOffersTheShopOfItsCurrency()
	{
		Boot(nSmashBucks: 5);
		Click("NextCarButton");
		Click("BuyButton");
		Assert.Equal("Not enough money", Text("PopupTitle"));
		Click("PopupButtonB");
		Assert.False(GameManager.Get.IsPopupVisible());
		Assert.False(GameManager.Get.GetVehicleList()[1].hasBeenPurchased);
		Assert.Equal(0, GameManager.Get.CurrentVehicle);
		Assert.Equal(5, Balance("SmashBucks"));
		Assert.Equal(0, StatsManager.Get.GetInt("CarsPurchased"));

		// The monster truck costs bandit chips: the popup's Shop opens on their screen.
		Click("NextCarButton");
		Assert.Equal("250 BC", Text("BuyButtonLabel"));
		Click("BuyButton");
		Click("PopupButtonA", 15);
		Assert.True(UnityPlayer.FindObject("BanditChipsGrid").activeInHierarchy);
		Assert.False(GameManager.Get.GetVehicleList()[2].hasBeenPurchased);
	}

	[Fact]
	public void TheCarUpgradeTutorialGivesItsUpgradesPriceOnceAndTheConfirmSpendsIt()
	{
		Boot(bUpgradeTutorialDone: false, nSmashBucks: 5);
		GameManager.VehicleDef sedan = GameManager.Get.GetCurrentVehicleDef();
		int nCost = sedan.m_speedStat.upgradeCost.m_nAmount;
		Assert.Equal(5 + nCost, Balance("SmashBucks"));

		// Started again during the tutorial, the player is given nothing more.
		Restart();
		Assert.Equal(5 + nCost, Balance("SmashBucks"));

		Click("SpeedUpgradeButton", 15);
		Click("SpeedConfirmButton", 30);
		sedan = GameManager.Get.GetCurrentVehicleDef();
		Assert.Equal(1, sedan.m_speedStat.currentValue);
		Assert.Equal(5, Balance("SmashBucks"));
		Assert.Equal(1, StatsManager.Get.GetInt("SpeedUpgradesPurchased"));
		Assert.Equal("Upgraded!", Text("PopupTitle"));
		Assert.Equal(0, ZalnoviaPlayerPrefs.GetInt("GivenMoneyForCarUpgradeTutorial", 1));
	}

	[Fact]
	public void TheObjectivesScreenListsTheActiveObjectivesWithTheirProgress()
	{
		Boot();
		StatsManager.Get.SetInt("CarsStunnedTogether", 2);
		StatsManager.Get.IncrementInt("SpeedUpgradesPurchased");
		Click("NextButton");

		Assert.Equal("Buy a speed upgrade", Text("Objective1"));
		Assert.Equal("Done", Text("Objective1Progress"));
		Assert.Equal("Stun 3 cop cars at once", Text("Objective2"));
		Assert.Equal("2 / 3", Text("Objective2Progress"));
		Assert.Equal("Smash 2 roadblocks without taking damage", Text("Objective3"));
		Assert.Equal("0 / 2", Text("Objective3Progress"));
		Assert.Equal("1 of 5 objectives done", Text("ObjectivesCompleted"));
	}

	[Fact]
	public void ScoredObjectivesGiveWayToTheNextWithinOneProgramRun()
	{
		// Before the tutorial's second run the slots are empty; its end brings the objectives.
		Boot(bRun2Done: false);
		UIFrontEndRoot frontEnd = Object.FindObjectOfType<UIFrontEndRoot>();
		frontEnd.ScrollToScreen(UIFrontEndRoot.EScreenID.k_eObjectives, false);
		Assert.Equal("", Text("Objective1"));
		Assert.Equal("", Text("Objective1Progress"));
		PlayARun();
		Click("NextButton");
		Assert.Equal("Buy a speed upgrade", Text("Objective1"));
		Assert.Equal("Stun 3 cop cars at once", Text("Objective2"));

		// Two done in a run are scored at its end, and the next two take their slots.
		PlayARun(() =>
		{
			StatsManager.Get.SetInt("CarsStunnedTogether", 3);
			StatsManager.Get.IncrementInt("RoadBlocksDestroyed", 2);
		});
		Click("NextButton");
		Assert.Equal("Buy a speed upgrade", Text("Objective1"));
		Assert.Equal("Stun 5 cop cars in 60 seconds", Text("Objective2"));
		Assert.Equal("Cross the lake by boat in the first 90 seconds of a run", Text("Objective3"));
		Assert.Equal("2 of 5 objectives done", Text("ObjectivesCompleted"));

		// The lake crossed early in an escape run completes it.
		PlayARun(() => StatsManager.Get.IncrementInt("RiverDashesCompleted"));
		Assert.Equal(3, ObjectivesManager.Get.CalculateCompletedObjectives());
	}

	// Back in the front end from the jail tutorial's run at the maximum wanted level, the level
	// still there: the bribe step begins.
	static UIFrontEndRoot BeginBribeStep()
	{
		Boot();
		GameManager.Get.WantedLevel = GameManager.Get.MaxWantedLevel;
		Object.FindObjectOfType<UIFrontEndRoot>().SetTutorialProgress(UITutorialOverlay.ETutorialStage.k_eJailContinuePressedStart);
		PlayARun();
		return Object.FindObjectOfType<UIFrontEndRoot>();
	}

	static float Alpha(string sLabel)
	{
		return UnityPlayer.FindObject(sLabel).GetComponent<UILabel>().color.a;
	}

	[Fact]
	public void TheBribeStepGivesTheBribeOnceAndTheBribeBoughtInItClearsTheLevel()
	{
		BeginBribeStep();
		Assert.Equal("Still wanted!", Text("PopupTitle"));
		Assert.Equal(20, Balance("BanditChips"));
		Assert.Equal(1, ZalnoviaPlayerPrefs.GetInt("GivenMoneyForBribeTutorial", 0));

		// Started again during the step, the player is given nothing more, and the jail lights
		// the bribe alone.
		Restart();
		Assert.Equal(20, Balance("BanditChips"));
		Click("WantedButton", 5);
		Assert.Equal(1f, Alpha("BribeButtonLabel"));
		Assert.Equal(0.25f, Alpha("LawyerButtonLabel"));
		Assert.Equal(0.25f, Alpha("InviteButtonLabel"));
		Assert.Equal(0.25f, Alpha("ContinueButtonLabel"));

		Click("BribeButton", 90);
		Assert.Equal(0, Balance("BanditChips"));
		Assert.Equal(0, GameManager.Get.WantedLevel);
		Assert.Equal(UITutorialOverlay.ETutorialStage.k_eJailPurchasedBribe, Object.FindObjectOfType<UIFrontEndRoot>().GetTutorialProgress());
		Assert.Equal(0, ZalnoviaPlayerPrefs.GetInt("GivenMoneyForBribeTutorial", 1));
		Assert.False(UnityPlayer.FindObject("JailRoot").activeSelf);
	}

	[Fact]
	public void AWantedLevelRunningOutDuringTheBribeStepTakesTheGivenChipsBack()
	{
		UIFrontEndRoot frontEnd = BeginBribeStep();
		Click("WantedButton", 5);
		GameManager.Get.WantedLevel = 0;
		Assert.False(GameManager.Get.IsPopupVisible());
		Assert.False(GameManager.Get.HasPopupBeenShown("JAIL_MAX_WANTED_3"));
		Assert.Equal(0, Balance("BanditChips"));
		Assert.Equal(UITutorialOverlay.ETutorialStage.k_eJailPurchasedBribe, frontEnd.GetTutorialProgress());
	}
}
