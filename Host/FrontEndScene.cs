// The front end scene: the UI root with the currency, wanted level and rank displays, the screens
// (car select, objectives, social, leaderboard) side by side under the draggable panel with the
// navigation buttons, the jail panel opened by the wanted level display, and Play, which enables
// the level loader as the game's scenes do, through a LevelLoadListener.
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// BuildFrontEnd builds every front end object under one "FrontEnd" root, then wires the button
	/// responses, and builds the tutorials and the shop last.
	/// </summary>
	static void BuildFrontEnd()
	{
		GameObject root = new GameObject("FrontEnd");
		root.AddComponent<UIZalnoviaRoot>();
		UIFrontEndRoot frontEnd = root.AddComponent<UIFrontEndRoot>();
		// The listener is kept in a local because its responders are assigned only near the end,
		// once the Play button, the loader, the wanted node and the jail all exist.
		LevelLoadListener listener = root.AddComponent<LevelLoadListener>();
		root.AddComponent<BasicMusicTrigger>();

		GameObject topBar = Node(root, "TopBar");
		// Each currency display gets a child label named after it, e.g. "SmashBucks" gets
		// "SmashBucksLabel".
		Currency(topBar, "SmashBucks", GameManager.ECurrency.k_eSmashBucks);
		Currency(topBar, "BanditChips", GameManager.ECurrency.k_eBanditChips);
		// The wanted display sits on a plain node rather than one made by Button, and that node
		// carries its own circular bar; the same node is the trigger object of the responder that
		// shows the jail.
		GameObject wanted = Node(topBar, "WantedButton");
		CircularBar(wanted, "WantedFill");
		wanted.AddComponent<UIWantedLevelDisplay>().m_label = Label(wanted, "WantedLabel", "");
		UIRankPanel rank = Add<UIRankPanel>(topBar, "Rank");
		rank.m_rankLabel = Label(rank.gameObject, "RankLabel", "");
		rank.m_rewardLabel = Label(rank.gameObject, "RankReward", "");
		// The rank's circular bar goes on its own "RankBar" child, while the wanted bar is on the
		// wanted node itself, because CircularBar adds the component to whatever object it is
		// given.
		rank.m_rankProgressBar = CircularBar(Node(rank.gameObject, "RankBar"), "RankFill");

		// The screens, in EScreenID order.
		UIPanel screens = Add<UIPanel>(root, "Screens");
		frontEnd.m_draggablePanel = screens;
		UICarSelectPanel carSelect = Add<UICarSelectPanel>(screens.gameObject, "CarSelect");
		carSelect.m_titleLabel = Label(carSelect.gameObject, "CarSelectTitle", "Garage");
		carSelect.m_previousCarButton = Button(carSelect.gameObject, "PreviousCarButton", "<");
		carSelect.m_nextCarButton = Button(carSelect.gameObject, "NextCarButton", ">");
		// The garage gets one entry per vehicle in GameManager's list at build time; an empty list
		// leaves m_entries an empty array.
		GameManager.VehicleDef[] vehicles = GameManager.Get.GetVehicleList();
		carSelect.m_entries = new UICarSelectEntry[vehicles.Length];
		for (int i = 0; i < vehicles.Length; i++)
		{
			// Entry names come from vehicle names, e.g. "Sedan" gives "Car_Sedan", and
			// m_nVehicleIndex records the list position, so the third vehicle gets 2.
			UICarSelectEntry entry = carSelect.m_entries[i] = Add<UICarSelectEntry>(carSelect.gameObject, "Car_" + vehicles[i].m_sName);
			entry.m_nVehicleIndex = i;
			entry.m_nameLabel = Label(entry.gameObject, "CarName", "");
			// Each entry gets three stat displays, and StatDisplay also creates each stat's
			// upgrade panel directly under the entry.
			entry.m_speedDisplay = StatDisplay(entry, "Speed");
			entry.m_strengthDisplay = StatDisplay(entry, "Strength");
			entry.m_handlingDisplay = StatDisplay(entry, "Handling");
			entry.m_buyButton = Button(entry.gameObject, "BuyButton", "");
		}
		// The overlay and its text are children of the car select screen. It is flagged for the
		// car upgrade tutorial and has a single active period, from stage
		// k_eCarUpgradeSwipedToCarSelectScreen until k_eCarUpgradeSwiped.
		UITutorialOverlay overlay = Add<UITutorialOverlay>(carSelect.gameObject, "UpgradeTutorialOverlay");
		overlay.m_bUsedInCarUpgradeTutorial = true;
		overlay.m_activePeriods = new[] { new UITutorialOverlay.ActivePeriod { m_activeFrom = UITutorialOverlay.ETutorialStage.k_eCarUpgradeSwipedToCarSelectScreen, m_activeUntil = UITutorialOverlay.ETutorialStage.k_eCarUpgradeSwiped } };
		Label(overlay.gameObject, "UpgradeTutorialText", "Upgrade your car!");

		UIObjectivesPanel objectives = Add<UIObjectivesPanel>(screens.gameObject, "Objectives");
		objectives.m_titleLabel = Label(objectives.gameObject, "ObjectivesTitle", "Objectives");
		// Both label arrays are sized by k_maxActiveObjectives and the loop fills every slot, so
		// description and progress labels pair up by index. Names are 1-based, e.g. slot 0 gets
		// "Objective1" and "Objective1Progress".
		objectives.m_descriptionLabels = new UILabel[ObjectivesManager.k_maxActiveObjectives];
		objectives.m_progressLabels = new UILabel[ObjectivesManager.k_maxActiveObjectives];
		for (int i = 0; i < ObjectivesManager.k_maxActiveObjectives; i++)
		{
			objectives.m_descriptionLabels[i] = Label(objectives.gameObject, "Objective" + (i + 1), "");
			objectives.m_progressLabels[i] = Label(objectives.gameObject, "Objective" + (i + 1) + "Progress", "");
		}
		objectives.m_completedLabel = Label(objectives.gameObject, "ObjectivesCompleted", "");

		UIFacebookLoginPanel social = Add<UIFacebookLoginPanel>(screens.gameObject, "Social");
		social.m_titleLabel = Label(social.gameObject, "SocialTitle", "Social");
		social.m_nextButton = Button(social.gameObject, "LeaderboardButton", "Leaderboard");
		// These three buttons get null text, not "" like the other blank buttons, and each icon
		// sprite is created as a child of its button rather than of the panel.
		social.m_gpgsButton1 = Button(social.gameObject, "GPGSButton1", null);
		social.m_gpgsButton2 = Button(social.gameObject, "GPGSButton2", null);
		social.m_gpgsButton3 = Button(social.gameObject, "GPGSButton3", null);
		social.m_gpgsSprite1 = Sprite(social.m_gpgsButton1, "GPGSIcon1", "");
		social.m_gpgsSprite2 = Sprite(social.m_gpgsButton2, "GPGSIcon2", "");
		social.m_gpgsSprite3 = Sprite(social.m_gpgsButton3, "GPGSIcon3", "");

		UILeaderboardPanel leaderboard = Add<UILeaderboardPanel>(screens.gameObject, "Leaderboard");
		leaderboard.m_titleLabel = Label(leaderboard.gameObject, "LeaderboardTitle", "Leaderboard");
		// The leaderboard has a fixed three rows, unlike the garage's per-vehicle entries; each
		// row has rank, name and score labels and a UITexture for the picture.
		for (int i = 0; i < 3; i++)
		{
			UILeaderboardEntry row = Add<UILeaderboardEntry>(leaderboard.gameObject, "Row" + (i + 1));
			row.m_rankLabel = Label(row.gameObject, "RowRank", "");
			row.m_nameLabel = Label(row.gameObject, "RowName", "");
			row.m_scoreLabel = Label(row.gameObject, "RowScore", "");
			row.m_playerImage = Add<UITexture>(row.gameObject, "RowPicture");
		}
		// The fifth screen is whatever RaceSelect builds under the same Screens object. The
		// previous and next buttons hang off the root, outside the draggable panel.
		frontEnd.m_screens = new UIFrontEndPanel[] { carSelect, objectives, social, leaderboard, RaceSelect(screens.gameObject) };
		frontEnd.m_previousButton = Button(root, "PreviousButton", "<<");
		frontEnd.m_nextButton = Button(root, "NextButton", ">>");

		// The jail: opened by the wanted level display, closed by its continue button (or back).
		UIJailPanel jail = Add<UIJailPanel>(root, "JailRoot");
		// The panel's own object is its root, so every jail widget is a child of it and toggling
		// m_jailRoot shows or hides all of them together.
		jail.m_jailRoot = jail.gameObject;
		jail.m_titleLabel = Label(jail.m_jailRoot, "JailTitle", "");
		jail.m_messageLabel = Label(jail.m_jailRoot, "JailMessage", "");
		jail.m_timerLabel = Label(jail.m_jailRoot, "JailTimer", "");
		jail.m_timerFillSprite = Sprite(jail.m_jailRoot, "JailTimerFill", "JailTimerFill");
		jail.m_lawyerButton = Button(jail.m_jailRoot, "LawyerButton", "");
		jail.m_bribeButton = Button(jail.m_jailRoot, "BribeButton", "");
		// Of the jail buttons, the invite button alone also gets UIButtonSocialMedia.
		jail.m_inviteButton = Button(jail.m_jailRoot, "InviteButton", "Invite a friend");
		jail.m_inviteButton.AddComponent<UIButtonSocialMedia>();
		jail.m_continueButton = Button(jail.m_jailRoot, "ContinueButton", "Continue");
		jail.m_continueDescriptionLabel = Label(jail.m_jailRoot, "ContinueDescription", "");
		// The jail starts hidden; the responders below enable it from the wanted node and disable
		// it from the continue button.
		jail.m_jailRoot.SetActive(false);

		GameObject play = Button(root, "PlayButton", "Play");
		// The loader is a child of the root and replaces the current scene with
		// "ForestMountainMaster" (not additive). It is deactivated right after setup, and the Play
		// responder turns it on.
		GameObject loader = Node(root, "LevelLoader");
		loader.AddComponent<LevelLoader>().m_levelsToLoad = new[] { new LevelLoader.LevelToLoad { m_sLevelName = "ForestMountainMaster", m_bAdditiveLoad = false } };
		loader.SetActive(false);
		// Each responder pairs a trigger object with enabling or disabling a target.
		listener.m_responders = new[] {
			Responder(play, LevelLoadListener.EEventResponse.k_eEnable, loader),
			Responder(wanted, LevelLoadListener.EEventResponse.k_eEnable, jail.m_jailRoot),
			Responder(jail.m_continueButton, LevelLoadListener.EEventResponse.k_eDisable, jail.m_jailRoot) };
		// FrontEndTutorials gets the front end root component and the Play button.
		FrontEndTutorials(frontEnd, play);
		BuildShop();
	}

	/// <summary>
	/// Builds one currency's display under parent, with a child label for its value.
	/// </summary>
	static void Currency(GameObject parent, string sName, GameManager.ECurrency eCurrency)
	{
		UICurrencyDisplay display = Add<UICurrencyDisplay>(parent, sName);
		display.m_currencyToDisplay = eCurrency;
		display.m_inLabel = Label(display.gameObject, sName + "Label", "");
	}

	/// <summary>
	/// Adds the bar to go itself and creates the fill as a child whose object name and sprite name
	/// are both sFillName, e.g. "WantedFill".
	/// </summary>
	static UICircularBar CircularBar(GameObject go, string sFillName)
	{
		UICircularBar bar = go.AddComponent<UICircularBar>();
		bar.m_fillBarSprite = Sprite(go, sFillName, sFillName);
		return bar;
	}

	// A stat's main panel (pip bars and upgrade button) and, beside it, its confirmation panel,
	// parked one width to the right.
	static UICarStatDisplay StatDisplay(UICarSelectEntry entry, string sStat)
	{
		// The display is a child of the entry named after the stat. The upgrade panel is created
		// under the entry too, not under the display, so its own anchor offset of (1, 0) places it
		// independently of the display.
		UICarStatDisplay display = Add<UICarStatDisplay>(entry.gameObject, sStat);
		display.gameObject.AddComponent<UIAnchorPixelOffset>();
		display.m_containingPanel = entry;
		display.m_activeSprite = Sprite(display.gameObject, sStat + "Active", "StatPipsActive");
		display.m_inactiveSprite = Sprite(display.gameObject, sStat + "Inactive", "StatPipsInactive");
		display.m_blockedSprite = Sprite(display.gameObject, sStat + "Blocked", "StatPipsBlocked");
		// All three pip sprites get the same scale of 398 by 32 by 1.
		foreach (UISprite bar in new[] { display.m_activeSprite, display.m_inactiveSprite, display.m_blockedSprite })
		{
			bar.transform.localScale = new Vector3(398f, 32f, 1f);
		}
		display.m_oUpgradeButton = Button(display.gameObject, sStat + "UpgradeButton", "");
		// The background sprite is a child of the upgrade button and is not kept in a field; the
		// display refers only to the button.
		Sprite(display.m_oUpgradeButton, sStat + "UpgradeBackground", "UpgradeButton");
		display.m_oUpgradePanel = Node(entry.gameObject, sStat + "UpgradePanel");
		display.m_oUpgradePanel.AddComponent<UIAnchorPixelOffset>().relativeOffset = Vector2.right;
		display.m_upgradeConfirmLabel = Label(display.m_oUpgradePanel, sStat + "ConfirmLabel", "");
		display.m_oUpgradeConfirmButton = Button(display.m_oUpgradePanel, sStat + "ConfirmButton", "Confirm");
		display.m_oUpgradeCancelButton = Button(display.m_oUpgradePanel, sStat + "CancelButton", "Cancel");
		return display;
	}

	/// <summary>
	/// Every responder made here triggers on a button click; only the response and the target
	/// differ between calls.
	/// </summary>
	static LevelLoadListener.Responder Responder(GameObject button, LevelLoadListener.EEventResponse eResponse, GameObject target)
	{
		return new LevelLoadListener.Responder { m_eEventTrigger = LevelLoadListener.EEventTrigger.k_eButtonClicked, m_oTriggerObject = button, m_eEventResponse = eResponse, m_oResponseTargetRef = target };
	}
}
