// The state that lasts across scenes: GameManager's wanted level, currencies, ranks, vehicles, shop
// offers and popups, StatsManager driving ObjectivesManager's objectives, ProgressionData's
// timelines and AudioManager's commentary.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Every test starts from FreshStart and builds only the parts it checks: a GameManager,
/// objectives, a currency display, ProgressionData or the audio objects. Several tests reload the
/// saved progress into new objects, to show which state outlasts a restart.
/// </summary>
public class StateTests
{
	// A fresh start: no saved progress and no objects.
	static void FreshStart()
	{
		// Dropping the objects first makes the next GameManager.Get create a new instance, as the
		// reload checks below rely on; clearing Prefs then leaves that instance no saved progress
		// to read.
		UnityPlayer.Reset();
		Prefs.Get.Clear();
	}

	[Fact]
	public void WantedLevelChangesRaiseTheEventsAndAreSavedAndReadBack()
	{
		FreshStart();
		GameManager game = GameManager.Get;
		List<int> levels = new List<int>();
		List<int> maxLevels = new List<int>();
		// Each handler adds every value the event raises to its list, so the lists show which
		// changes raised an event and which did not.
		game.WantedLevelChanged += levels.Add;
		game.MaxWantedLevelChanged += maxLevels.Add;

		// Trace: setting 2 raises 2, and setting 2 again raises nothing. Adding 10 asks for 12,
		// which is held at the maximum of 5, so the list holds exactly 2 and 5.
		game.WantedLevel = 2;
		game.WantedLevel = 2;
		game.WantedLevel += 10;
		Assert.Equal(new[] { 2, 5 }, levels);
		Assert.True(game.IsMaxWantedLevel);
		// Reaching the maximum is counted once in the stats.
		Assert.Equal(1, StatsManager.Get.GetInt("TimesReachedMaxWanted"));

		// A lawyer raises the maximum by one; a bribe clears the level.
		game.PurchasedLawyer();
		// The lawyer lifts the maximum from 5 to 6, so the level of 5 is no longer at the maximum.
		Assert.Equal(new[] { 6 }, maxLevels);
		Assert.False(game.IsMaxWantedLevel);
		game.WantedLevel = 4;
		// The timestamp of the last change is kept to compare with the one that is read back.
		DateTime stamp = game.WantedLevelTimestamp;

		// Reset and then Load stand for a restart that reads the saved progress. NotSame proves
		// the values come from the save and not from the old instance.
		UnityPlayer.Reset();
		Prefs.Get.Load();
		GameManager read = GameManager.Get;
		Assert.NotSame(game, read);
		Assert.Equal(4, read.WantedLevel);
		Assert.Equal(6, read.MaxWantedLevel);
		Assert.Equal(stamp, read.WantedLevelTimestamp);

		read.PurchasedBribe();
		Assert.Equal(0, read.WantedLevel);
	}

	[Fact]
	public void WantedStarsWearOffOnePerRechargePeriodSinceTheLastChange()
	{
		FreshStart();
		ZalnoviaPlayerPrefs.SetInt("WantedLevel", 3);
		// Level 3 is saved with a timestamp 65 minutes old, written as DateTime.ToBinary text,
		// before GameManager exists to read it.
		ZalnoviaPlayerPrefs.SetString("WantedLevelTimestamp", DateTime.Now.AddMinutes(-65).ToBinary().ToString());
		GameManager game = GameManager.Get;
		List<int> levels = new List<int>();
		game.WantedLevelChanged += levels.Add;

		// A few frames give the new GameManager time to apply the time that has passed.
		UnityPlayer.Run(5);
		// 30-minute periods: two have passed, the third has five minutes to go.
		Assert.Equal(new[] { 2, 1 }, levels);
		// The timestamp moves on by whole periods only: 65 minus two 30-minute periods leaves it 5
		// minutes back. The check allows 5 seconds for the time the test takes.
		Assert.True(Math.Abs((DateTime.Now.AddMinutes(-5) - game.WantedLevelTimestamp).TotalSeconds) < 5);
	}

	[Fact]
	public void CurrencyAmountFormatsAsTheStoreShowsIt()
	{
		FreshStart();
		GameManager.CurrencyAmount bucks = new GameManager.CurrencyAmount(1500, GameManager.ECurrency.k_eSmashBucks);
		// The amount goes into the store under its own store currency string, which the display
		// then reads back.
		ZalnoviaStore.Get.CurrencyAddToBalance(bucks.GetStoreCurrencyString(), bucks.m_nAmount);
		UICurrencyDisplay display = null;
		// The display and its label are made inside Build, and one Step lets the display write its
		// label.
		UnityPlayer.Build(() =>
		{
			display = new GameObject("display").AddComponent<UICurrencyDisplay>();
			display.m_inLabel = new GameObject("label").AddComponent<UILabel>();
		});
		UnityPlayer.Step();

		// The currency display shows the store's balance in the same words as the amount itself.
		Assert.Equal(display.m_inLabel.text, bucks.ToString());
		Assert.Contains("1500", bucks.ToString());
		// The text must hold the number and must not be the bare format key, so a key left
		// unresolved fails here.
		Assert.NotEqual("SMASH_BUCKS_FORMAT", bucks.ToString());

		// Coloured, only the number takes the colour, so a symbol keeps its own.
		GameManager.CurrencyAmount chips = new GameManager.CurrencyAmount(25, GameManager.ECurrency.k_eBanditChips);
		Assert.Equal("BanditChips", chips.GetStoreCurrencyString());
		// Trace: if the plain text is "25 BC", the coloured one must be "[ff8000]25[-] BC", with
		// the markup round the digits only.
		Assert.Equal(chips.ToString().Replace("25", "[ff8000]25[-]"), chips.ToStringColour("ff8000"));
	}

	[Fact]
	public void SpendingTakesTheBalanceOrOffersTheShop()
	{
		FreshStart();
		// The popup offers the shop on button A and cancel on button B, under the message ID that
		// SpendOrBuyCurrency is given.
		GameManager game = BuildGameWithPopups(def => { def.m_sPopupID = "CANCEL_MSG_BRIBE"; def.m_sBody = "NOT_ENOUGH"; def.m_sButtonA = "SHOP"; def.m_sButtonB = "CANCEL"; });
		ZalnoviaStore.Get.CurrencyAddToBalance("BanditChips", 30);
		int nSpent = 0, nCancelled = 0;

		// With 30 chips the bribe is paid: the spend action runs once, the cost leaves the balance
		// and no popup shows.
		game.SpendOrBuyCurrency(game.m_bribeCost, "CANCEL_MSG_BRIBE", () => nSpent++, () => nCancelled++);
		Assert.Equal(1, nSpent);
		Assert.Equal(30 - game.m_bribeCost.m_nAmount, ZalnoviaStore.Get.GetBalance("BanditChips"));
		Assert.False(game.IsPopupVisible());

		// Not enough left: the popup offers the shop, and cancelling it calls the cancel action.
		game.SpendOrBuyCurrency(game.m_bribeCost, "CANCEL_MSG_BRIBE", () => nSpent++, () => nCancelled++);
		Assert.True(game.IsPopupVisible());
		// Button B is the cancel, so the cancel action runs and no spend happens.
		game.m_popupButtonB.SendMessage("OnClick");
		Assert.False(game.IsPopupVisible());
		Assert.Equal(1, nSpent);
		Assert.Equal(1, nCancelled);
		// The failed attempt takes nothing from the balance.
		Assert.Equal(30 - game.m_bribeCost.m_nAmount, ZalnoviaStore.Get.GetBalance("BanditChips"));

		// Balances are kept with the progress.
		UnityPlayer.Reset();
		Prefs.Get.Load();
		GameManager read = GameManager.Get;
		// The balance left after the bribe must survive the reload.
		Assert.Equal(30 - game.m_bribeCost.m_nAmount, ZalnoviaStore.Get.GetBalance("BanditChips"));
	}

	[Fact]
	public void PopupsShowOnceUnlessTheyRepeatAndOtherwiseDoTheirDefaultAction()
	{
		FreshStart();
		// The first popup shows once, with a title and a body that has a {0} slot. The second
		// repeats but needs the TotalRuns stat at 2 first.
		GameManager game = BuildGameWithPopups(
			def => { def.m_sPopupID = "WATER_INTRO"; def.m_sTitle = "WATER_TITLE"; def.m_sBody = "WATER_BODY {0}"; def.m_sButtonA = "OK"; },
			def => { def.m_sPopupID = "TIP"; def.m_sBody = "TIP_BODY"; def.m_sButtonA = "OK"; def.m_bMessageRepeats = true; def.m_sStatPrerequisiteName = "TotalRuns"; def.m_nStatPrerequisiteValue = 2; });
		int nOk = 0;

		game.ShowPopup("WATER_INTRO", () => nOk++);
		Assert.True(game.IsPopupVisible());
		// The popup counts as shown as soon as it appears, not when it is closed.
		Assert.True(game.HasPopupBeenShown("WATER_INTRO"));
		Assert.Equal("WATER_TITLE", game.m_popupTitleLabel.text);
		// The {0} in "WATER_BODY {0}" is filled with 7, giving "WATER_BODY 7".
		game.FormatPopupBody("WATER_INTRO", 7);
		Assert.Equal("WATER_BODY 7", game.m_popupBodyLabel.text);
		// Button A hides the popup and runs the action it was given, once.
		game.m_popupButtonA.SendMessage("OnClick");
		Assert.False(game.IsPopupVisible());
		Assert.Equal(1, nOk);

		// Seen already: it does not appear, and its button A action runs at once.
		game.ShowPopup("WATER_INTRO", () => nOk++);
		Assert.False(game.IsPopupVisible());
		Assert.Equal(2, nOk);

		// A repeating popup waits for its stat prerequisite.
		game.ShowPopup("TIP");
		// TotalRuns is still 0, below the required 2, so the tip stays hidden.
		Assert.False(game.IsPopupVisible());
		StatsManager.Get.SetInt("TotalRuns", 2);
		// Once the prerequisite is met, a repeating popup can be asked for again and again and
		// still shows.
		game.ShowPopup("TIP");
		game.ShowPopup("TIP");
		Assert.True(game.IsPopupVisible());
	}

	[Fact]
	public void StatsRaiseTheirEventAndObjectivesProgressByIt()
	{
		FreshStart();
		Tutorial.CompletedRun2 = true;
		// Five props are broken before the objectives exist, so the smash objective must not count
		// them.
		StatsManager.Get.SetInt("BrokenPropTotal", 5);
		List<string> updates = new List<string>();
		// The handler records each update as key=value, which shows that the event carries the new
		// total and not the increment.
		StatsManager.Get.UpdateInt += (sender, e) => updates.Add(e.Key + "=" + e.Value);
		ObjectivesManager objectives = BuildObjectives();
		// One Step lets the manager activate its objectives and note where the stats stand.
		UnityPlayer.Step();
		Objective smash = objectives.GetActiveObjective(0);
		Objective stun = objectives.GetActiveObjective(1);
		Assert.Equal("SMASH_10", smash.uniqueID);

		// Progress counts from activation, when 5 props were already broken.
		StatsManager.Get.IncrementInt("BrokenPropTotal", 6);
		Assert.Equal("BrokenPropTotal=11", updates[updates.Count - 1]);
		Assert.False(smash.isCompleted);
		// Trace: activated at 5, the total reaches 11 for a progress of 6, short of 10. Four more
		// make 15, a progress of 10, which meets the target.
		StatsManager.Get.IncrementInt("BrokenPropTotal", 4);
		Assert.True(smash.isCompleted);

		// A "most" objective keeps the best value seen.
		StatsManager.Get.SetInt("CarsStunnedTogether", 2);
		// Dropping to 1 does not lose the best of 2, and 3 then meets the target.
		StatsManager.Get.SetInt("CarsStunnedTogether", 1);
		Assert.False(stun.isCompleted);
		StatsManager.Get.SetInt("CarsStunnedTogether", 3);
		Assert.True(stun.isCompleted);

		int nPoints = -1;
		GameManager.Get.PointsEarnedThisRankChanged += n => nPoints = n;
		// Both completed objectives are scored: the method returns 2, and the rank points event
		// reports 2.
		Assert.Equal(2, objectives.ScoreCompletedObjectives());
		Assert.Equal(2, nPoints);
		Assert.True(smash.hasBeenScored);
	}

	[Fact]
	public void ObjectiveProgressIsSavedAndSingleRunObjectivesRestartEachRun()
	{
		FreshStart();
		Tutorial.CompletedRun2 = true;
		ObjectivesManager objectives = BuildObjectives();
		UnityPlayer.Step();
		StatsManager.Get.IncrementInt("BrokenPropTotal", 4);
		StatsManager.Get.IncrementInt("DistanceTravelled", 300);
		// Progress of 4 props and 300 distance is saved before the restart.
		objectives.SaveProgress();

		UnityPlayer.Reset();
		Prefs.Get.Load();
		objectives = BuildObjectives();
		UnityPlayer.Step();
		// Trace: the saved progress of 4 plus 6 new props reaches 10, so progress carries over the
		// reload and does not restart.
		StatsManager.Get.IncrementInt("BrokenPropTotal", 6);
		Assert.True(objectives.GetActiveObjective(0).isCompleted);

		// The single-run objective counts from the run's start, and damage starts it over.
		Objective noDamage = objectives.GetActiveObjective(2);
		// The per-run reset drops the 300 saved distance, so the no-damage objective counts from
		// here.
		objectives.ResetPerRunObjectives();
		StatsManager.Get.IncrementInt("DistanceTravelled", 400);
		StatsManager.Get.IncrementInt("PlayerDamageTotal", 1);
		// Trace: 400, then damage sets the count back to 0, then 400 more, short of 500; the next
		// 100 makes 500.
		StatsManager.Get.IncrementInt("DistanceTravelled", 400);
		Assert.False(noDamage.isCompleted);
		StatsManager.Get.IncrementInt("DistanceTravelled", 100);
		Assert.True(noDamage.isCompleted);
	}

	[Fact]
	public void EnoughRankPointsRaiseTheRankAndPayItsReward()
	{
		FreshStart();
		GameManager game = GameManager.Get;
		List<int> ranks = new List<int>();
		game.PlayerRankChanged += ranks.Add;
		// The reward is read before any points are earned, to compare with the balance after the
		// rank rises.
		int nReward = game.m_ranks[1].m_nReward;

		for (int i = 0; i < game.GetPointsToNextRank(); i++)
		{
			Assert.Equal(i, game.PointsEarnedThisRank);
			// Each registered objective adds one point, which the assert at the top of the loop
			// checks on every pass.
			game.RegisterCompletedObjective(null);
		}
		// A single rank change to 2, with the points reset to 0 and the reward paid in smash
		// bucks.
		Assert.Equal(new[] { 2 }, ranks);
		Assert.Equal(0, game.PointsEarnedThisRank);
		Assert.Equal(nReward, ZalnoviaStore.Get.GetBalance("SmashBucks"));

		// The last rank keeps its points capped and goes no further.
		while (game.PlayerRank < game.m_ranks.Length - 1)
		{
			game.RegisterCompletedObjective(null);
		}
		// Twenty more objectives at the last rank neither raise it nor take the points past the
		// rank's threshold.
		for (int i = 0; i < 20; i++)
		{
			game.RegisterCompletedObjective(null);
		}
		Assert.Equal(game.m_ranks.Length - 1, game.PlayerRank);
		Assert.Equal(game.GetPointsToNextRank(), game.PointsEarnedThisRank);
	}

	[Fact]
	public void VehicleStatsComeFromTheirSavedUpgradeLevels()
	{
		FreshStart();
		// The saved strength level is written before GameManager is created, so the van is made
		// with it.
		ZalnoviaPlayerPrefs.SetInt("car_ateamvan_stat_strength", 2);
		GameManager game = GameManager.Get;
		GameManager.VehicleDef van = game.GetNamedVehicle("A_TEAM_VAN");
		Assert.False(van.hasBeenPurchased);
		Assert.True(game.GetVehicleList()[0].hasBeenPurchased);

		game.CurrentVehicle = Array.IndexOf(game.GetVehicleList(), van);
		// Choosing a vehicle by setting CurrentVehicle marks the choice as made from outside.
		Assert.True(game.VehicleIndexSetExternally);
		Assert.Equal(2, van.m_strengthStat.currentValue);
		// Trace: at level 2 the strength comes from m_carStatLevels[1], and the next upgrade's
		// cost comes from m_carStatLevels[2].
		Assert.Equal(van.m_carStatLevels[1].m_nStrength, game.GetVehicleStrength(game.CurrentVehicle));
		Assert.Equal(van.m_carStatLevels[2].m_nUpgradeCost, van.m_strengthStat.upgradeCost.m_nAmount);
		Assert.True(game.DoesPlayerHavePower(GameManager.EPowerType.k_eCarPowerupRam));
		Assert.False(game.DoesPlayerHavePower(GameManager.EPowerType.k_eTankKeys));

		van.m_speedStat.currentValue = van.m_speedStat.maxValue;
		van.m_strengthStat.currentValue = van.m_strengthStat.maxValue;
		// Speed and strength at their maximum are not enough; handling must be at its maximum too.
		Assert.False(van.IsFullyUpgraded());
		van.m_handlingStat.currentValue = van.m_handlingStat.maxValue;
		Assert.Equal(1, game.GetNumVehiclesFullyUpgraded());
	}

	[Fact]
	public void RacesOpenInOrderAndATierCompletesWithItsLastRace()
	{
		FreshStart();
		GameManager game = GameManager.Get;
		// Tier 1 as GameData.txt has it: races 0 and 1, the first vehicle's tier.
		GameManager.RaceModeTier tier = new GameManager.RaceModeTier { m_nTier = 1,
			m_races = new[] { new GameManager.RaceDetails { m_nRaceIndex = 0 }, new GameManager.RaceDetails { m_nRaceIndex = 1 } } };
		game.CurrentRaceTier = tier;
		game.CurrentRaceIndex = 1;
		// The current race's details are the tier's race at CurrentRaceIndex, the same object.
		Assert.Same(tier.m_races[1], game.GetCurrentRaceDetails());
		Assert.Equal(tier.m_nTier.ToString(), tier.ToString());

		// The first race is open from the start, and each later race opens when the one before it
		// is completed.
		Assert.True(tier.IsRacePlayable(0));
		Assert.False(tier.IsRacePlayable(1));
		tier.m_races[0].isCompleted = true;
		Assert.True(tier.IsRacePlayable(1));
		Assert.False(tier.AreAllRacesComplete());
		tier.m_races[1].isCompleted = true;
		Assert.True(tier.AreAllRacesComplete());

		// A vehicle's own record covers the races of its tier.
		GameManager.VehicleDef car = game.GetVehicleList()[0];
		// The vehicle keeps its own completion record, set race by race, separate from the tier's
		// flags.
		car.SetRaceComplete(tier.m_races[0].m_nRaceIndex, true);
		Assert.False(car.AreAllRacesComplete());
		car.SetRaceComplete(tier.m_races[1].m_nRaceIndex, true);
		Assert.True(car.AreAllRacesComplete());
	}

	[Fact]
	public void ShopOffersRunOnlyWithinTheirTimePeriods()
	{
		FreshStart();
		TimedContentManager timed = ZalnoviaSingleton<TimedContentManager>.Get;
		Assert.True(timed.IsWithinTimePeriod("StarterOffer"));
		Assert.True(timed.GetRemainingTime("StarterOffer") > TimeSpan.Zero);
		Assert.False(timed.IsWithinTimePeriod("Halloween2013"));
		Assert.Equal(TimeSpan.Zero, timed.GetRemainingTime("Halloween2013"));
		// An ID with no period is outside any time period and does not fail.
		Assert.False(timed.IsWithinTimePeriod("NoSuchPeriod"));

		GameManager game = GameManager.Get;
		// Expired offers are refreshed before the product data is read.
		game.RefreshExpiredSpecialOffers();
		GameManager.ExtraProductData always = game.GetExtraProductData("smashbucks_large");
		GameManager.ExtraProductData christmas = game.GetExtraProductData("banditchips_large");
		Assert.Equal(always.m_specialOfferQuantity, always.GetSpecialOfferQuantity());
		// The Christmas offer has expired, so its offer quantity is 0 and the normal quantity
		// applies.
		Assert.Equal(0, christmas.GetSpecialOfferQuantity());
		Assert.Null(game.GetExtraProductData("no_such_product"));
	}

	[Fact]
	public void ProgressionMovesThroughItsTimelinesWhileStarted()
	{
		FreshStart();
		ProgressionData progression = null;
		UnityPlayer.Build(() => progression = new GameObject("progression").AddComponent<ProgressionData>());
		int nChanges = 0;
		progression.ProgressionTimeChanged += (sender, e) => nChanges++;
		Assert.True(ProgressionData.IsValid);
		ProgressionData.AttackerEntry first = progression.AttackerTimelineEntry;
		Assert.Equal(0f, first.m_fTime);
		// At time 0 there is an attacker entry but no roadblock entry yet.
		Assert.Null(progression.RoadblockTimelineEntry);

		UnityPlayer.Run(60);
		// Time stays at 0 until StartProgression is called.
		Assert.Equal(0f, progression.ProgressionTime);

		progression.StartProgression();
		// This runs 31 seconds at the 30 frames a second these tests use, past the attacker entry
		// at 30 seconds.
		UnityPlayer.Run(30 * 31);
		Assert.NotSame(first, progression.AttackerTimelineEntry);
		Assert.Equal(30f, progression.AttackerTimelineEntry.m_fTime);
		Assert.NotNull(progression.RoadblockTimelineEntry);
		Assert.Equal(2, nChanges);

		progression.PauseProgression();
		float fPaused = progression.ProgressionTime;
		UnityPlayer.Run(30);
		// While paused the time does not move.
		Assert.Equal(fPaused, progression.ProgressionTime);

		// Rewinding the time moves back to the earlier entries.
		progression.ProgressionTime = 0f;
		Assert.Same(first, progression.AttackerTimelineEntry);
		Assert.Equal(3, nChanges);

		ProgressionData.AttackerPrefabEntry prefab = new ProgressionData.AttackerPrefabEntry { m_requiredPlayerLevel = 3, m_sPlayerVehiclePrefabToMatch = "PlayerATeamVan", m_sPrefabName = "SWATVan" };
		// The entry matches at level 3 with the van. Level 2 is below what it needs, and another
		// player vehicle gives null even at level 5.
		Assert.Equal("SWATVan", prefab.GetPrefabName(3, "PlayerATeamVan"));
		Assert.Null(prefab.GetPrefabName(2, "PlayerATeamVan"));
		Assert.Null(prefab.GetPrefabName(5, "PlayerSedan"));
	}

	[Fact]
	public void CommentaryIsHeldBackForAWhileUnlessForced()
	{
		FreshStart();
		// The Audio resource made here carries the Fabric managers, whose EventManager records
		// each event it is sent in postedEvents.
		UnityPlayer.RegisterResource("Audio", () =>
		{
			GameObject audio = new GameObject("Audio");
			audio.AddComponent<Fabric.FabricManager>();
			audio.AddComponent<Fabric.EventManager>();
			return audio;
		});
		AudioManager audioManager = AudioManager.Get;

		// Trace: the first Smash plays. The Smash with no flag, within the interval, is held back.
		// The forced Boat plays. After the interval the next Smash plays, and the explosion sound
		// follows.
		audioManager.TriggerCommentary("Smash", false);
		audioManager.TriggerCommentary("Smash");
		audioManager.TriggerCommentary("Boat", true);
		// The interval in seconds times 30 frames, with two frames more to be sure it has passed.
		UnityPlayer.Run((int)(audioManager.m_fCommentaryInterval * 30) + 2);
		audioManager.TriggerCommentary("Smash", false);
		audioManager.PlaySound3d(AudioManager.SoundType.k_eExplode, Vector3.one);
		Assert.Equal(new[] { "Commentary/Smash", "Commentary/Boat", "Commentary/Smash", "SFX/Explode" }, Fabric.EventManager.Instance.postedEvents);

		// With the sound turned off nothing plays.
		ZalnoviaPlayerPrefs.SetInt("SoundOn", 0);
		audioManager.TriggerCommentary("Boat");
		audioManager.PlaySound3d(AudioManager.SoundType.k_eExplode, Vector3.one);
		// With sound off the count stays at the 4 events posted before.
		Assert.Equal(4, Fabric.EventManager.Instance.postedEvents.Count);
	}

	/// <summary>
	/// Makes a GameManager with bare popup objects. Each def becomes a child of PopupMessageDefs
	/// and is filled in by its set-up action inside the same Build.
	/// </summary>
	static GameManager BuildGameWithPopups(params Action<PopupDef>[] defs)
	{
		GameManager game = null;
		UnityPlayer.Build(() =>
		{
			game = new GameObject("GameManager").AddComponent<GameManager>();
			game.m_popupRoot = new GameObject("Popup");
			game.m_popupTitleLabel = new GameObject("Title").AddComponent<UILabel>();
			game.m_popupBodyLabel = new GameObject("Body").AddComponent<UILabel>();
			game.m_popupButtonA = new GameObject("ButtonA");
			game.m_popupButtonB = new GameObject("ButtonB");
			game.m_popupMessageDefs = new GameObject("PopupMessageDefs").AddComponent<PopupMessageDefs>();
			foreach (Action<PopupDef> setUp in defs)
			{
				PopupDef def = new GameObject("PopupDef").AddComponent<PopupDef>();
				def.transform.parent = game.m_popupMessageDefs.transform;
				setUp(def);
			}
		});
		return game;
	}

	/// <summary>
	/// The three objectives share one object. The tests take them by active index 0, 1 and 2, in
	/// the order they are added here.
	/// </summary>
	static ObjectivesManager BuildObjectives()
	{
		ObjectivesManager objectives = null;
		UnityPlayer.Build(() =>
		{
			GameObject holder = new GameObject("Objectives");
			Objective smash = holder.AddComponent<Objective>();
			smash.m_sUniqueID = "SMASH_10";
			smash.m_sSimpleCounterString = "BrokenPropTotal";
			smash.m_nTargetValue = 10;
			ObjectiveMost stun = holder.AddComponent<ObjectiveMost>();
			stun.m_sUniqueID = "STUN_3";
			stun.m_sSimpleCounterString = "CarsStunnedTogether";
			stun.m_nTargetValue = 3;
			ObjectiveNoDamage noDamage = holder.AddComponent<ObjectiveNoDamage>();
			noDamage.m_sUniqueID = "NO_DAMAGE_500";
			noDamage.m_sSimpleCounterString = "DistanceTravelled";
			noDamage.m_nTargetValue = 500;
			objectives = holder.AddComponent<ObjectivesManager>();
		});
		return objectives;
	}
}
