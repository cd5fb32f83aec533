// The shop as the game opens it (the short-of-money popup) with its grids filled from the store,
// purchases answered unpaid by the store stand-in, the store incentives, and the leaderboard screen
// showing the scores that runs report; then the rules under them: special offers and one-off
// products leaving the shop.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ShopTests
{
	// Boots the game into the front end with no saved progress.
	static void Boot()
	{
		UnityPlayer.Reset();
		Prefs.Get.Clear();
		Scenes.Register();
		Application.LoadLevel(0);
		UnityPlayer.Run(30);
	}

	static void Click(string sButton)
	{
		UnityPlayer.FindObject(sButton).SendMessage("OnClick");
		UnityPlayer.Run(15);
	}

	// The object of that name, or its child at sChild.
	static GameObject Find(string sObject, string sChild = null)
	{
		GameObject go = UnityPlayer.FindObject(sObject);
		return (sChild == null) ? go : go.transform.Find(sChild)?.gameObject;
	}

	static string Text(string sObject, string sChild = null)
	{
		return Find(sObject, sChild).GetComponent<UILabel>().text;
	}

	// With no smash bucks, the player confirms a speed upgrade and takes the popup's shop button.
	static GameObject OpenSmashBucksShop()
	{
		Boot();
		GameManager.Get.SetPopupHasBeenShown("UPGRADE_SPEED", true);
		Click("SpeedUpgradeButton");
		Click("SpeedConfirmButton");
		Click("PopupButtonA");
		return Find("SmashBucksGrid");
	}

	// The store's answer to a paid purchase, which the stand-in never gives: only a test plays it.
	static void Paid(string sProductID)
	{
		ZalnoviaStore store = ZalnoviaStore.Get;
		FieldInfo field = typeof(ZalnoviaStore).GetField("PurchaseSucceeded", BindingFlags.Instance | BindingFlags.NonPublic);
		((ZalnoviaStore.PurchaseSucceededHandler)field.GetValue(store))(store.GetProduct(sProductID));
	}

	[Fact]
	public void TheShortOfMoneyPopupOpensTheSmashBucksShopFilledFromTheStore()
	{
		GameObject grid = OpenSmashBucksShop();
		Assert.True(grid.activeInHierarchy);
		Assert.False(Find("SmashBucksWaiting").activeSelf);
		Assert.False(Find("FrontEnd").activeSelf);
		// The smash bucks packs and the starter bundle, each named by its grid priority and product.
		List<string> entries = new List<string>();
		foreach (Transform entry in grid.transform)
		{
			entries.Add(entry.name);
		}
		Assert.Equal(new[] { "1smashbucks_small", "2smashbucks_large", "0starter_bundle_1" }, entries);
		Assert.Equal("5000 SB", Text("SmashBucksGrid", "1smashbucks_small/ProductQuantity"));
		Assert.Equal("$0.99", Text("SmashBucksGrid", "1smashbucks_small/ProductPrice"));

		// Back leads to the shop's menu, then closes the shop and brings the front end back.
		Click("BackButton");
		Assert.True(Find("ShopMainMenu").activeInHierarchy);
		Click("BackButton");
		Assert.False(Find("Shop").activeSelf);
		Assert.True(Find("FrontEnd").activeSelf);
	}

	[Fact]
	public void AnUnpaidPurchaseShowsTheFailureAndAddsNothing()
	{
		OpenSmashBucksShop();
		Click("2smashbucks_large");
		Assert.True(GameManager.Get.IsPopupVisible());
		Assert.Equal("The purchase could not be completed.", Text("PopupBody"));
		Click("PopupButtonA");
		Click("0starter_bundle_1");
		Assert.True(Find("SmashBucksGrid", "0starter_bundle_1").activeSelf);

		Click("PopupButtonA");
		Click("BackButton");
		Click("BackButton");
		Assert.Equal("0 SB", Text("SmashBucksLabel"));
		Assert.Equal("0 BC", Text("BanditChipsLabel"));
	}

	[Fact]
	public void TheSpecialOffersScreenShowsTheIncentivesAndNoVideoIsAvailable()
	{
		OpenSmashBucksShop();
		Click("BackButton");
		Click("SpecialOffersButton");
		Assert.Equal(GameManager.Get.m_facebookLikeReward.ToString(), Text("FacebookLikeQuantity"));
		Assert.Equal("$2.99", Text("RemoveAds_ad_blockerPrice"));
		Assert.Equal("", Text("VideoQuantity"));

		Click("Video");
		Assert.Equal("No video is available right now.", Text("PopupBody"));
	}

	[Fact]
	public void TheLeaderboardScreenShowsTheScoresRunsReportWithThePlayersRowMarked()
	{
		Boot();
		Tutorial.CompletedRun1 = Tutorial.CompletedRun2 = true;
		// Another player's score, as the leaderboard service holds it.
		ZalnoviaSocial.Get.leaderboards["TopTVRating"] = new List<ZalnoviaSocial.Score> {
			new ZalnoviaSocial.Score { m_user = new ZalnoviaSocial.User { m_sName = "Ace" }, m_nValue = 5000 } };
		Click("PlayButton");
		UnityPlayer.Run(60);
		UnityPlayer.Tap(480f, 60f);
		UnityPlayer.Run(30);
		LevelManager.Get.UpdatePlayerScore(LevelManager.EPointsSource.k_eDestroyedProp, null, 1230);
		LevelManager.Get.KillPlayer();
		UnityPlayer.Run(200);
		Assert.Equal("FrontEnd", Application.loadedLevelName);

		Click("LeaderboardButton");
		Assert.Equal("Rank 1", Text("Leaderboard", "Row1/RowRank"));
		Assert.Equal("ACE", Text("Leaderboard", "Row1/RowName"));
		Assert.Equal(5000.ToString("N0"), Text("Leaderboard", "Row1/RowScore"));
		Assert.Equal("You", Text("Leaderboard", "Row2/RowName"));
		Assert.Equal(1230.ToString("N0"), Text("Leaderboard", "Row2/RowScore"));
		UILeaderboardEntry row2 = Find("Leaderboard", "Row2").GetComponent<UILeaderboardEntry>();
		Assert.Equal(row2.m_playerColour, row2.m_rankLabel.color);
		Assert.False(Find("Leaderboard", "Row3/RowName").activeSelf);
	}

	[Fact]
	public void RunningOffersShowAndPayTheirQuantityWhileExpiredOnesShowTheNormalOne()
	{
		OpenSmashBucksShop();
		Assert.Equal("60000 SB", Text("SmashBucksGrid", "2smashbucks_large/ProductQuantity"));
		Assert.Equal("50000 SB", Text("SmashBucksGrid", "2smashbucks_large/ProductOldQuantity"));
		Assert.Equal("20% extra free", Text("SmashBucksGrid", "2smashbucks_large/ProductOffer"));
		// The bandit chips offer ran at Christmas 2013 only.
		Click("BackButton");
		Click("BanditChipsButton");
		Assert.Equal("[ffffff]500[-] BC", Text("BanditChipsGrid", "2banditchips_large/ProductQuantity"));
		Assert.False(Find("BanditChipsGrid", "2banditchips_large/ProductOfferBadge").activeSelf);

		Paid("smashbucks_large");
		Paid("banditchips_large");
		Assert.Equal(60000, ZalnoviaStore.Get.GetBalance("SmashBucks"));
		Assert.Equal(500, ZalnoviaStore.Get.GetBalance("BanditChips"));
	}

	[Fact]
	public void OneOffProductsLeaveTheShopOnceBoughtAndStayGone()
	{
		GameObject grid = OpenSmashBucksShop();
		Paid("starter_bundle_1");
		Assert.False(grid.transform.Find("0starter_bundle_1").gameObject.activeSelf);
		Assert.Equal(GameManager.Get.StarterBundleSmashBucks, ZalnoviaStore.Get.GetBalance("SmashBucks"));
		Assert.Equal(GameManager.Get.StarterBundleBanditChips, ZalnoviaStore.Get.GetBalance("BanditChips"));
		Click("BackButton");
		Click("SpecialOffersButton");
		Paid("ad_blocker");
		Assert.False(Find("RemoveAds_ad_blocker").activeSelf);

		// The front end built anew offers neither.
		Application.LoadLevel("FrontEnd");
		UnityPlayer.Run(5);
		GameManager.Get.m_shopFrontEnd.ShowBanditChipsScreen();
		UnityPlayer.Run(2);
		Assert.Null(Find("BanditChipsGrid", "0starter_bundle_1"));
		Click("BackButton");
		Click("SpecialOffersButton");
		Assert.False(Find("RemoveAds_ad_blocker").activeSelf);
	}
}
