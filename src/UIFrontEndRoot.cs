/*
 * The front end's root. Its screens (one UIFrontEndPanel each, in EScreenID order) stand side by
 * side under the draggable panel, one screen width apart; scrolling to a screen slides the panel so
 * that screen is in view, takes the focus from the screen that had it and gives it to the new one.
 * The player moves a screen left or right with the navigation buttons or, while the draggable panel
 * is enabled, with a swipe; a tutorial can turn both off. The front-end tutorial's progress is
 * kept here, saved across scenes, and shown by every UITutorialOverlay under the root; it moves on
 * as the front end opens, as Play is pressed and as the screens report the player's steps. The
 * jail tutorial's bribe step begins here as the front end opens.
 */
using UnityEngine;

[AddComponentMenu("Bandits UI/Frontend Root")]
public class UIFrontEndRoot : MonoBehaviour
{
	public enum EScreenID
	{
		k_eCarSelect,
		k_eObjectives,
		k_eSocial,
		k_eLeaderboard
	}

	private const string k_sTutorialProgressKey = "FrontEndTutorialProgress";
	private const float k_fSwipeScreenFraction = 0.2f;	// share of the screen's width a swipe must cover

	public UIFrontEndPanel[] m_screens = null;			// indexed by EScreenID
	public EScreenID m_eStartScreen = EScreenID.k_eCarSelect;
	public MonoBehaviour m_draggablePanel = null;		// holds the screens; moved to scroll them
	public float m_fScreenWidth = 960.0f;
	public float m_fScrollTime = 0.4f;
	public GameObject m_previousButton = null;
	public GameObject m_nextButton = null;
	public GameObject m_playButton = null;

	private EScreenID m_eCurrentScreen;
	private UIFrontEndPanel m_focusPanel = null;
	private bool m_bDisableNavigationButtons = false;
	private UITutorialOverlay[] m_tutorialOverlays;
	private UITutorialOverlay.ETutorialStage m_eTutorialProgress;
	private float m_fSwipeStartX;

	public EScreenID CurrentScreen
	{
		get { return m_eCurrentScreen; }
	}

	/// <summary>
	/// Hides the navigation buttons, so the player stays on this screen until it is set back.
	/// </summary>
	public bool disableNavigationButtons
	{
		get { return m_bDisableNavigationButtons; }
		set
		{
			m_bDisableNavigationButtons = value;
			RefreshNavigationButtons();
		}
	}

	void Awake()
	{
		for (int i = 0; i < m_screens.Length; i++)
		{
			m_screens[i].transform.localPosition = new Vector3(i * m_fScreenWidth, 0.0f, 0.0f);
		}
		m_tutorialOverlays = GetComponentsInChildren<UITutorialOverlay>(true);
		m_eTutorialProgress = (UITutorialOverlay.ETutorialStage)ZalnoviaPlayerPrefs.GetInt(k_sTutorialProgressKey, 0);
	}

	void Start()
	{
		if (m_previousButton)
		{
			UIEventListener.Get(m_previousButton).onClick += OnPreviousButton;
		}
		if (m_nextButton)
		{
			UIEventListener.Get(m_nextButton).onClick += OnNextButton;
		}
		if (m_playButton)
		{
			UIEventListener.Get(m_playButton).onClick += OnPlayButton;
		}
		SetTutorialProgress(DueTutorialStage(m_eTutorialProgress));
		if (m_eTutorialProgress == UITutorialOverlay.ETutorialStage.k_eJailFinishedFirstMaxRun)
		{
			BeginBribeTutorial();
		}
		ScrollToScreen(m_eStartScreen, false);
	}

	void Update()
	{
		if (m_draggablePanel == null || !m_draggablePanel.enabled || Input.touchCount == 0)
		{
			return;
		}

		// A swipe to the left brings in the next screen, one to the right the previous one.
		Touch touch = Input.GetTouch(0);
		if (touch.phase == TouchPhase.Began)
		{
			m_fSwipeStartX = touch.position.x;
		}
		else if (touch.phase == TouchPhase.Ended)
		{
			float fSwipe = touch.position.x - m_fSwipeStartX;
			if (Mathf.Abs(fSwipe) > Screen.width * k_fSwipeScreenFraction)
			{
				ScrollBy((fSwipe < 0.0f) ? 1 : -1);
			}
		}
	}

	/// <summary>
	/// Brings eScreen into view, sliding over m_fScrollTime when bAnimated, and hands it the focus.
	/// </summary>
	public void ScrollToScreen(EScreenID eScreen, bool bAnimated)
	{
		m_eCurrentScreen = eScreen;
		if (m_draggablePanel)
		{
			Vector3 vPos = m_draggablePanel.transform.localPosition;
			vPos.x = -(int)eScreen * m_fScreenWidth;
			TweenPosition.Begin(m_draggablePanel.gameObject, bAnimated ? m_fScrollTime : 0.0f, vPos);
		}

		UIFrontEndPanel panel = m_screens[(int)eScreen];
		if (panel != m_focusPanel)
		{
			if (m_focusPanel != null)
			{
				m_focusPanel.OnFrontEndLostFocus();
			}
			m_focusPanel = panel;
			panel.OnFrontEndFocus();
			panel.LogView();
		}
		RefreshNavigationButtons();
	}

	/// <summary>
	/// Goes to the car select screen showing that vehicle.
	/// </summary>
	public void ShowVehicle(int nVehicleIndex)
	{
		ScrollToScreen(EScreenID.k_eCarSelect, true);
		UICarSelectPanel carSelectPanel = m_screens[(int)EScreenID.k_eCarSelect] as UICarSelectPanel;
		if (carSelectPanel != null)
		{
			carSelectPanel.ShowVehicle(nVehicleIndex, false);
		}
	}

	public UITutorialOverlay.ETutorialStage GetTutorialProgress()
	{
		return m_eTutorialProgress;
	}

	public void SetTutorialProgress(UITutorialOverlay.ETutorialStage eStage)
	{
		m_eTutorialProgress = eStage;
		ZalnoviaPlayerPrefs.SetInt(k_sTutorialProgressKey, (int)eStage);
		foreach (UITutorialOverlay overlay in m_tutorialOverlays)
		{
			overlay.SetTutorialProgress(eStage);
		}
	}

	/// <summary>
	/// The stage as the front end opens: the run that Play started from a tutorial's last stage has
	/// finished that tutorial (the jail's once the maximum wanted level is over), and the next one
	/// begins when it is due: the powers after the first tutorial run, the car upgrade after both,
	/// the jail the first time the wanted level is at its maximum, then the race and car select.
	/// </summary>
	private UITutorialOverlay.ETutorialStage DueTutorialStage(UITutorialOverlay.ETutorialStage eStage)
	{
		bool bMaxWanted = GameManager.Get.IsMaxWantedLevel;
		if (eStage == UITutorialOverlay.ETutorialStage.k_ePowersPressedStart || eStage == UITutorialOverlay.ETutorialStage.k_eCarUpgradePressedStart || eStage == UITutorialOverlay.ETutorialStage.k_eJailContinuePressedStart)
		{
			eStage++;
		}
		if ((eStage == UITutorialOverlay.ETutorialStage.k_eJailFinishedFirstMaxRun || eStage == UITutorialOverlay.ETutorialStage.k_eJailPurchasedBribe) && !bMaxWanted)
		{
			eStage = UITutorialOverlay.ETutorialStage.k_eJailFinished;
		}
		if ((eStage == UITutorialOverlay.ETutorialStage.k_eNotRunning || eStage == UITutorialOverlay.ETutorialStage.k_ePowersFinished) && Tutorial.CompletedAllTutorialRuns && !Tutorial.CompletedCarUpgradeTutorial)
		{
			return UITutorialOverlay.ETutorialStage.k_eCarUpgradeInitialState;
		}
		if (eStage == UITutorialOverlay.ETutorialStage.k_eNotRunning && Tutorial.CompletedRun1 && !Tutorial.CompletedPowersTutorial)
		{
			return UITutorialOverlay.ETutorialStage.k_ePowersInitialState;
		}
		if (eStage < UITutorialOverlay.ETutorialStage.k_eJailFirstMaxWanted && bMaxWanted)
		{
			return UITutorialOverlay.ETutorialStage.k_eJailFirstMaxWanted;
		}
		if (eStage == UITutorialOverlay.ETutorialStage.k_eJailFinished || eStage == UITutorialOverlay.ETutorialStage.k_eRaceFinished)
		{
			return eStage + 1;
		}
		return eStage;
	}

	/// <summary>
	/// The jail tutorial's bribe step, back from the first run at the maximum wanted level with the
	/// level still there: a player short of the bribe is given its price, once (the jail clears the
	/// flag as the step ends), the jail lights the bribe alone, and a popup says to bribe the cops.
	/// </summary>
	private void BeginBribeTutorial()
	{
		GiveTutorialPrice(GameManager.Get.m_bribeCost, "GivenMoneyForBribeTutorial");
		GetComponentsInChildren<UIJailPanel>(true)[0].isDoingBribeTutorial = true;
		GameManager.Get.ShowPopup("JAIL_MAX_WANTED_3");
	}

	/// <summary>
	/// A tutorial's purchase is given: a player short of its price gets that price, once, marked by
	/// the saved flag sGivenKey (cleared where the tutorial's purchase is made).
	/// </summary>
	public void GiveTutorialPrice(GameManager.CurrencyAmount cost, string sGivenKey)
	{
		ZalnoviaStore store = ZalnoviaSingleton<ZalnoviaStore>.Get;
		if (ZalnoviaPlayerPrefs.GetInt(sGivenKey, 0) == 0 && store.GetBalance(cost.GetStoreCurrencyString()) < cost.m_nAmount)
		{
			store.CurrencyAddToBalance(cost.GetStoreCurrencyString(), cost.m_nAmount, true);
			ZalnoviaPlayerPrefs.SetInt(sGivenKey, 1);
		}
	}

	/// <summary>
	/// Play during a tutorial's last front-end stage starts the run that finishes it; the powers
	/// tutorial is done once the power goes into a run.
	/// </summary>
	private void OnPlayButton(GameObject button)
	{
		if (m_eTutorialProgress >= UITutorialOverlay.ETutorialStage.k_ePowersInitialState && m_eTutorialProgress < UITutorialOverlay.ETutorialStage.k_ePowersPressedStart)
		{
			Tutorial.CompletedPowersTutorial = true;
			SetTutorialProgress(UITutorialOverlay.ETutorialStage.k_ePowersPressedStart);
		}
		else if (m_eTutorialProgress == UITutorialOverlay.ETutorialStage.k_eCarUpgradeSwiped || m_eTutorialProgress == UITutorialOverlay.ETutorialStage.k_eJailSelectedContinue)
		{
			SetTutorialProgress(m_eTutorialProgress + 1);
		}
	}

	private void ScrollBy(int nScreens)
	{
		int nScreen = (int)m_eCurrentScreen + nScreens;
		if (nScreen >= 0 && nScreen < m_screens.Length)
		{
			ScrollToScreen((EScreenID)nScreen, true);
		}
	}

	private void OnPreviousButton(GameObject button)
	{
		ScrollBy(-1);
	}

	private void OnNextButton(GameObject button)
	{
		ScrollBy(1);
	}

	/// <summary>
	/// Each button shows while navigation is on and there is a screen on its side.
	/// </summary>
	private void RefreshNavigationButtons()
	{
		NGUITools.SetActive(m_previousButton, !m_bDisableNavigationButtons && m_eCurrentScreen > 0);
		NGUITools.SetActive(m_nextButton, !m_bDisableNavigationButtons && (int)m_eCurrentScreen < m_screens.Length - 1);
	}
}
