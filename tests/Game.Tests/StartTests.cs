// The game starting as a player meets it, through the host's scenes: the boot scene loading the
// front end, the front end's screens, and Play loading the level.
using UnityEngine;
using Xunit;

public class StartTests
{
	// Saves a wanted level and balances, then boots the game and runs it into the front end. Prefs
	// keeps the file it first used (the test run's PersistentData folder), so the saved progress is
	// cleared there rather than moved.
	static void Boot(int nWantedLevel, int nSmashBucks, int nBanditChips)
	{
		UnityPlayer.Reset();
		Prefs.Get.Clear();
		ZalnoviaPlayerPrefs.SetInt("WantedLevel", nWantedLevel);
		ZalnoviaPlayerPrefs.SetInt("Balance_SmashBucks", nSmashBucks);
		ZalnoviaPlayerPrefs.SetInt("Balance_BanditChips", nBanditChips);
		Scenes.Register();
		Application.LoadLevel(0);
		UnityPlayer.Run(30);
	}

	static string Text(string sLabel)
	{
		return UnityPlayer.FindObject(sLabel).GetComponent<UILabel>().text;
	}

	static void Click(string sButton)
	{
		UnityPlayer.FindObject(sButton).SendMessage("OnClick");
	}

	[Fact]
	public void BootReachesTheFrontEndShowingTheSavedWantedLevelAndCurrencies()
	{
		Boot(3, 1234, 56);
		Assert.Equal("FrontEnd", Application.loadedLevelName);
		Assert.Equal("3", Text("WantedLabel"));
		Assert.Equal(0.6f, UnityPlayer.FindObject("WantedFill").GetComponent<UISprite>().fillAmount, 3);
		Assert.Equal("1234 SB", Text("SmashBucksLabel"));
		Assert.Equal("56 BC", Text("BanditChipsLabel"));
		Assert.Equal("SEDAN", Text("CarName"));
	}

	[Fact]
	public void NavigationButtonsMoveTheFocusBetweenFrontEndScreens()
	{
		Boot(0, 0, 0);
		UIFrontEndRoot frontEnd = Object.FindObjectOfType<UIFrontEndRoot>();
		Assert.True(frontEnd.m_screens[0].hasFocus);
		Assert.False(UnityPlayer.FindObject("PreviousButton").activeSelf);

		Click("NextButton");
		UnityPlayer.Run(30);
		Assert.Equal(UIFrontEndRoot.EScreenID.k_eObjectives, frontEnd.CurrentScreen);
		Assert.True(frontEnd.m_screens[1].hasFocus);
		Assert.False(frontEnd.m_screens[0].hasFocus);
		Assert.Equal(-frontEnd.m_fScreenWidth, frontEnd.m_draggablePanel.transform.localPosition.x, 3);
		Assert.True(UnityPlayer.FindObject("PreviousButton").activeSelf);
	}

	[Fact]
	public void PlayLoadsTheLevelAndTheLevelStartsPlaying()
	{
		Boot(0, 0, 0);
		Tutorial.CompletedRun1 = Tutorial.CompletedRun2 = true;
		Click("PlayButton");
		UnityPlayer.Run(60);
		Assert.Equal("ForestMountainMaster", Application.loadedLevelName);
		Assert.Equal(LevelManager.ELevelState.k_eWaitToPlay, LevelManager.State);

		// The run starts at the player's first touch.
		UnityPlayer.Tap(Screen.width / 2, Screen.height / 2);
		UnityPlayer.Run(30);
		Assert.Equal(LevelManager.ELevelState.k_ePlaying, LevelManager.State);
	}
}
