/*
 * The front end's root. Its screens (one UIFrontEndPanel each, in EScreenID order) stand side by
 * side under the draggable panel, one screen width apart; scrolling to a screen slides the panel so
 * that screen is in view, takes the focus from the screen that had it and gives it to the new one.
 * The player moves a screen left or right with the navigation buttons or, while the draggable panel
 * is enabled, with a swipe; a tutorial can turn both off. The front-end tutorial's progress is
 * kept here, saved across scenes, and shown by every UITutorialOverlay under the root.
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
		SetTutorialProgress(m_eTutorialProgress);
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
