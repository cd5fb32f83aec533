/*
 * Shows or hides an overlay object depending on which tutorial stage has been reached. Stages are
 * compared by their order in ETutorialStage, so each ActivePeriod covers a run of consecutive
 * stages.
 */
using System;
using UnityEngine;

[AddComponentMenu("Bandits UI/Tutorial Overlay")]
public class UITutorialOverlay : MonoBehaviour
{
	[Serializable]
	public class ActivePeriod
	{
		public ETutorialStage m_activeFrom;

		public ETutorialStage m_activeUntil;
	}

	public enum ETutorialStage
	{
		k_eNotRunning,
		k_ePowersInitialState,
		k_ePowersClickedSlot,
		k_ePowersSelectedPower,
		k_ePowersPressedStart,
		k_ePowersFinished,
		k_eCarUpgradeInitialState,
		k_eCarUpgradeSwipedToCarSelectScreen,
		k_eCarUpgradePressedUpgrade,
		k_eCarUpgradePressedConfirm,
		k_eCarUpgradeSwiped,
		k_eCarUpgradePressedStart,
		k_eCarUpgradeFinish,
		k_eJailInitialState,
		k_eJailFirstMaxWanted,
		k_eJailEnteredJailScreen,
		k_eJailSelectedContinue,
		k_eJailContinuePressedStart,
		k_eJailFinishedFirstMaxRun,
		k_eJailPurchasedBribe,
		k_eJailFinished,
		k_eRaceInitialState,
		k_eRacePressedRaceTab,
		k_eRaceFinished,
		k_eCarSelectInitialState,
		k_eCarSelectSwipedToCar,
		k_eCarSelectFinished
	}

	public ActivePeriod[] m_activePeriods;

	public bool m_bUsedInPowersTutorial;

	public bool m_bUsedInJailTutorial;

	public bool m_bUsedInCarUpgradeTutorial;

	public bool m_bUsedInRaceTutorial;

	public bool m_bUsedInCarSelectTutorial;

	public void SetTutorialProgress(ETutorialStage progressPoint)
	{
		bool flag = false;
		if (m_activePeriods != null)
		{
			ActivePeriod[] activePeriods = m_activePeriods;
			foreach (ActivePeriod activePeriod in activePeriods)
			{
				// Each period includes its start and excludes its end. A period from
				// k_ePowersClickedSlot to k_ePowersFinished shows the overlay for ClickedSlot,
				// SelectedPower and PressedStart, and hides it at Finished.
				if (progressPoint >= activePeriod.m_activeFrom && progressPoint < activePeriod.m_activeUntil)
				{
					flag = true;
					break;
				}
			}
		}
		// The overlay is hidden when no period matches or none are set.
		NGUITools.SetActive(base.gameObject, flag);
	}
}
