/*
 * The front end's car select screen: one UICarSelectEntry per vehicle, of which the shown vehicle's
 * is active. The previous and next buttons step through the vehicles, and a vehicle the player owns
 * becomes the one to drive. The first time the screen gets the focus after the tutorial runs, the
 * car upgrade tutorial starts: a player short of the upgrade's price is given it, navigation is
 * locked until the player has bought an upgrade (the stat display unlocks it), and leaving the
 * screen after that upgrade completes the tutorial. The car select tutorial moves on as the player
 * steps to another car, and ends as the screen is left.
 */
using UnityEngine;

[AddComponentMenu("Bandits UI/Car Select Panel")]
public class UICarSelectPanel : UIFrontEndPanel
{
	public UICarSelectEntry[] m_entries = null;
	public GameObject m_previousCarButton = null;
	public GameObject m_nextCarButton = null;
	public AudioClip m_upgradeSound = null;
	public AudioClip m_lockedSound = null;

	private UIFrontEndRoot m_frontEndRoot = null;
	private int m_nShownVehicle = -1;
	private bool m_bHasUpgraded = false;

	public bool hasUpgraded
	{
		get { return m_bHasUpgraded; }
		set { m_bHasUpgraded = value; }
	}

	/// <summary>
	/// From reaching this screen in the upgrade tutorial until the upgrade is confirmed.
	/// </summary>
	public bool isDoingUpgradeTutorial
	{
		get
		{
			UITutorialOverlay.ETutorialStage eStage = frontEndRoot.GetTutorialProgress();
			return eStage >= UITutorialOverlay.ETutorialStage.k_eCarUpgradeSwipedToCarSelectScreen
				&& eStage <= UITutorialOverlay.ETutorialStage.k_eCarUpgradePressedConfirm;
		}
	}

	private UIFrontEndRoot frontEndRoot
	{
		get
		{
			if (m_frontEndRoot == null)
			{
				m_frontEndRoot = NGUITools.FindInParents<UIFrontEndRoot>(gameObject);
			}
			return m_frontEndRoot;
		}
	}

	public override void Start()
	{
		base.Start();
		if (m_previousCarButton)
		{
			UIEventListener.Get(m_previousCarButton).onClick += OnPreviousCarButton;
		}
		if (m_nextCarButton)
		{
			UIEventListener.Get(m_nextCarButton).onClick += OnNextCarButton;
		}
		if (m_nShownVehicle < 0)
		{
			ShowVehicle(GameManager.Get.CurrentVehicle, false);
		}
	}

	/// <summary>
	/// Shows that vehicle's entry only; with bSelect, a vehicle the player owns becomes the current
	/// one.
	/// </summary>
	public void ShowVehicle(int nVehicleIndex, bool bSelect)
	{
		m_nShownVehicle = nVehicleIndex;
		foreach (UICarSelectEntry entry in m_entries)
		{
			if (entry.gameObject.activeSelf && entry.m_nVehicleIndex != nVehicleIndex)
			{
				entry.CloseAllStatPanelsExcept(null, false);
			}
			NGUITools.SetActive(entry.gameObject, entry.m_nVehicleIndex == nVehicleIndex);
		}
		if (bSelect && frontEndRoot.GetTutorialProgress() == UITutorialOverlay.ETutorialStage.k_eCarSelectInitialState)
		{
			frontEndRoot.SetTutorialProgress(UITutorialOverlay.ETutorialStage.k_eCarSelectSwipedToCar);
		}
		if (bSelect && GameManager.Get.GetVehicleList()[nVehicleIndex].hasBeenPurchased)
		{
			GameManager.Get.CurrentVehicle = nVehicleIndex;
		}
	}

	public override void OnFrontEndFocus()
	{
		base.OnFrontEndFocus();

		UITutorialOverlay.ETutorialStage eStage = frontEndRoot.GetTutorialProgress();
		if (Tutorial.CompletedAllTutorialRuns && !Tutorial.CompletedCarUpgradeTutorial &&
		    (eStage == UITutorialOverlay.ETutorialStage.k_eNotRunning || eStage == UITutorialOverlay.ETutorialStage.k_eCarUpgradeInitialState))
		{
			m_bHasUpgraded = false;
			frontEndRoot.SetTutorialProgress(UITutorialOverlay.ETutorialStage.k_eCarUpgradeSwipedToCarSelectScreen);

			// The tutorial's upgrade is given (the tutorial's confirm clears the flag).
			frontEndRoot.GiveTutorialPrice(GameManager.Get.GetCurrentVehicleDef().m_speedStat.upgradeCost, "GivenMoneyForCarUpgradeTutorial");
			frontEndRoot.disableNavigationButtons = true;
			if (frontEndRoot.m_draggablePanel)
			{
				frontEndRoot.m_draggablePanel.enabled = false;
			}
		}
	}

	public override void OnFrontEndLostFocus()
	{
		base.OnFrontEndLostFocus();

		foreach (UICarSelectEntry entry in m_entries)
		{
			entry.CloseAllStatPanelsExcept(null, false);
		}

		if (m_bHasUpgraded && frontEndRoot.GetTutorialProgress() == UITutorialOverlay.ETutorialStage.k_eCarUpgradePressedConfirm)
		{
			frontEndRoot.SetTutorialProgress(UITutorialOverlay.ETutorialStage.k_eCarUpgradeSwiped);
			Tutorial.CompletedCarUpgradeTutorial = true;
		}
		else if (frontEndRoot.GetTutorialProgress() == UITutorialOverlay.ETutorialStage.k_eCarSelectSwipedToCar)
		{
			frontEndRoot.SetTutorialProgress(UITutorialOverlay.ETutorialStage.k_eCarSelectFinished);
		}
	}

	private void OnPreviousCarButton(GameObject button)
	{
		int nNumVehicles = GameManager.Get.GetVehicleList().Length;
		ShowVehicle((m_nShownVehicle + nNumVehicles - 1) % nNumVehicles, true);
	}

	private void OnNextCarButton(GameObject button)
	{
		ShowVehicle((m_nShownVehicle + 1) % GameManager.Get.GetVehicleList().Length, true);
	}
}
