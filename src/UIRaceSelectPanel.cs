/*
 * The front end's race screen: the race tier of the current vehicle (UIRaceSelectTierDisplay) and
 * one UIRaceInfoDisplay per race of that tier, filled each time the screen gets the focus. A race
 * display's go button starts its race when the race is playable: the level type, tier and race are
 * set and the level loads as Play loads it, by enabling the screen's level loader. Coming to the
 * screen and starting a race move the race tutorial on.
 */
using UnityEngine;

[AddComponentMenu("Bandits UI/Race Select Panel")]
public class UIRaceSelectPanel : UIFrontEndPanel
{
	public UIRaceSelectTierDisplay m_tierDisplay = null;
	public UIRaceInfoDisplay[] m_raceDisplays = null;
	public GameObject m_levelLoader = null;

	public override void Start()
	{
		base.Start();
		foreach (UIRaceInfoDisplay display in m_raceDisplays)
		{
			if (display.m_goButton)
			{
				UIEventListener.Get(display.m_goButton).onClick += OnGoButton;
			}
		}
	}

	/// <summary>
	/// Coming here is the race tutorial's step after its start.
	/// </summary>
	public override void OnFrontEndFocus()
	{
		base.OnFrontEndFocus();
		RefreshPageContents();
		AdvanceTutorial(UITutorialOverlay.ETutorialStage.k_eRaceInitialState);
	}

	/// <summary>
	/// Shows the tier whose number is the current vehicle's tier; displays beyond its races are
	/// hidden.
	/// </summary>
	public override void RefreshPageContents()
	{
		int nTier = GameManager.Get.GetCurrentVehicleDef().m_nTier;
		GameManager.RaceModeTier raceTier = System.Array.Find(GameManager.Get.GetRaceModeTiers(), tier => tier.m_nTier == nTier);
		m_tierDisplay.SetDisplay(raceTier);
		for (int i = 0; i < m_raceDisplays.Length; i++)
		{
			bool bShown = raceTier != null && i < raceTier.m_races.Length;
			NGUITools.SetActive(m_raceDisplays[i].gameObject, bShown);
			if (bShown)
			{
				m_raceDisplays[i].SetDisplay(raceTier, i);
			}
		}
	}

	private void OnGoButton(GameObject button)
	{
		UIRaceInfoDisplay display = NGUITools.FindInParents<UIRaceInfoDisplay>(button);
		if (display.raceTier == null || !display.raceTier.IsRacePlayable(display.raceIndex))
		{
			return;
		}

		AdvanceTutorial(UITutorialOverlay.ETutorialStage.k_eRacePressedRaceTab);
		GameManager.Get.CurrentLevelType = GameManager.ELevelType.k_eRace;
		GameManager.Get.CurrentRaceTier = display.raceTier;
		GameManager.Get.CurrentRaceIndex = display.raceIndex;
		NGUITools.SetActive(m_levelLoader, true);
	}

	/// <summary>
	/// Moves the race tutorial from eStage to the next one, when it is at eStage.
	/// </summary>
	private void AdvanceTutorial(UITutorialOverlay.ETutorialStage eStage)
	{
		UIFrontEndRoot frontEndRoot = NGUITools.FindInParents<UIFrontEndRoot>(gameObject);
		if (frontEndRoot != null && frontEndRoot.GetTutorialProgress() == eStage)
		{
			frontEndRoot.SetTutorialProgress(eStage + 1);
		}
	}
}
