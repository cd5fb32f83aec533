/*
 * Draws one upgradeable car stat as three pip bars and runs the buy flow for that stat.
 * SetCurrentAndMaxValues sizes the bars from the stat and sets the upgrade button's price or "MAX"
 * text. The upgrade button opens the confirmation panel, after a popup or directly during the
 * tutorial. The confirm button spends currency, and on success AnimateUpgrade raises the stat,
 * slides the panels back, then saves the value and reports stats, achievements and analytics.
 * m_bIsTweening is shared by all three coroutines and makes every button handler ignore clicks
 * while a slide is running.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Bandits UI/Car Stat Display")]
public class UICarStatDisplay : MonoBehaviour
{
	// If the number of pips is changed, make sure that the progress bar is
	// redrawn to have the correct number of pips.
	private const int k_nNumPips = 16;
	private const string k_sFrontEndSheet = "FrontEnd";
	
	public UISprite m_activeSprite;
	public UISprite m_inactiveSprite;
	public UISprite m_blockedSprite;
	/// <summary>
	/// Source of the vehicle definition, tween duration, sounds, tutorial state and the front-end
	/// root used throughout.
	/// </summary>
	public UICarSelectEntry m_containingPanel;
	
	public GameObject m_oUpgradePanel;
	public GameObject m_oUpgradeButton;
	public UILabel m_upgradeConfirmLabel;
	public GameObject m_oUpgradeConfirmButton;
	public GameObject m_oUpgradeCancelButton;
	
	/// <summary>
	/// The stat being shown; null until SetCurrentAndMaxValues is first called, so the button
	/// handlers depend on that call having happened.
	/// </summary>
	private GameManager.UpgradeableStat m_stat = null;
	private UILabel m_upgradeButtonLabel = null;
	private UISprite m_upgradeButtonBackground = null;
	private UIAnchorPixelOffset m_myAnchor = null;
	private UIAnchorPixelOffset m_confirmPanelAnchor = null;
	private bool m_bConfirmationPanelOpen = false;
	/// <summary>
	/// True from the start of any panel slide until it ends; each button handler returns early
	/// while it is set.
	/// </summary>
	private bool m_bIsTweening = false;
	/// <summary>
	/// Every box collider under the upgrade panel, inactive ones included, so they can be switched
	/// together while the panel slides.
	/// </summary>
	private BoxCollider[] m_upgradePanelColliders;
	private UIZalnoviaRoot m_root;

	public bool isConfirmationPanelOpen { get { return m_bConfirmationPanelOpen; } }

	void Awake()
	{
	}

	void Start()
	{
		// Supplies customElementScale for the pip maths; the scale stays 1 when no root is found.
		m_root = NGUITools.FindInParents<UIZalnoviaRoot>(gameObject);
		
		if (m_oUpgradeButton)
		{
			UIEventListener.Get(m_oUpgradeButton).onClick += OnUpgradeButton;
			m_upgradeButtonLabel = m_oUpgradeButton.GetComponentInChildren<UILabel>();
			m_upgradeButtonBackground = m_oUpgradeButton.GetComponentInChildren<UISprite>();
		}
		if (m_oUpgradeConfirmButton)
		{
			UIEventListener.Get(m_oUpgradeConfirmButton).onClick += OnUpgradeConfirmButton;
		}
		if (m_oUpgradeCancelButton)
		{
			UIEventListener.Get(m_oUpgradeCancelButton).onClick += OnUpgradeCancelButton;
		}
		
		m_myAnchor = gameObject.GetComponent<UIAnchorPixelOffset>();
		if (m_oUpgradePanel)
		{
			m_confirmPanelAnchor = m_oUpgradePanel.GetComponent<UIAnchorPixelOffset>();
			// Passing true also collects colliders on inactive children, which matters because the
			// confirmation panel starts hidden.
			Component[] tempComponents = m_oUpgradePanel.transform.GetComponentsInChildren(typeof(BoxCollider), true);
			m_upgradePanelColliders = new BoxCollider[tempComponents.Length];
			for (int i = 0; i < tempComponents.Length; i++)
			{
				m_upgradePanelColliders[i] = (BoxCollider)tempComponents[i];
			}
		}

		// Starts with the main panel shown and the confirmation panel hidden.
		SetVisibility(true, false);

		if (!m_containingPanel || !m_oUpgradeButton || !m_oUpgradeConfirmButton ||
		    !m_oUpgradeCancelButton || !m_upgradeButtonLabel || !m_upgradeButtonBackground ||
		    !m_myAnchor || !m_oUpgradePanel || !m_confirmPanelAnchor)
		{
			Debug.LogError("Something is not hooked up right in a UICarStatDisplay");
		}
	}

	/// <summary>
	/// bChangeUpgradeCost is false while the confirmation panel is animating, so its price text is
	/// left alone until the slide ends.
	/// </summary>
	public void SetCurrentAndMaxValues( GameManager.UpgradeableStat stat, bool bChangeUpgradeCost = true )
	{
		m_stat = stat;
		
		// Calculate full sprite width
		if (m_activeSprite != null && m_inactiveSprite != null && m_blockedSprite != null)
		{
			float fCustomScale = 1f;
			
			if (m_root)
			{
				fCustomScale = m_root.customElementScale;
			}

			float fSpriteWidth = m_activeSprite.transform.localScale.x;
			float fMaxWidth = 398 * fCustomScale;
			// Ratio of the sprite's actual width to its scaled design width, so the pip sizes
			// below follow the sprite. With width 398 and scale 1 the ratio is 1, which gives a
			// start of 23, a pip size of 25 and a box offset of -2.
			float fDisplayScale = fSpriteWidth / fMaxWidth;
			float fStartPos = 23 * fCustomScale * fDisplayScale;
			float fPipSize = 25 * fCustomScale * fDisplayScale;
			float fBoxOffset = fStartPos - fPipSize;
			
			// The three bars always cover 16 pips in total: (current + fudged) + (max - current) +
			// (16 - max - fudged).
			int nActivePips = m_stat.currentValue + m_stat.fudgedPips;
			// Worked example with current 5, fudged 1 and pip size 25: 6 pips give 6*25 + (-2) =
			// 148, so the fill is 148/398 ≈ 0.37.
			float fActiveBarLength = (nActivePips * fPipSize) + fBoxOffset;
			float fActiveFillAmount = fActiveBarLength / fSpriteWidth;
			m_activeSprite.fillAmount = fActiveFillAmount;
			
			int nMaxPips = (m_stat.maxValue - m_stat.currentValue);
			float fMaxBarLength = 0.0f; 
			fMaxBarLength = (nMaxPips * fPipSize) + fBoxOffset;
			float fMaxFillAmount = fMaxBarLength / fSpriteWidth;
			m_inactiveSprite.fillAmount = fMaxFillAmount;

			Vector3 vInactivePos = m_activeSprite.cachedTransform.localPosition;
			// Starts the inactive bar where the active one ends; the box offset is removed again
			// so it is not counted twice (148 - (-2) = 150).
			vInactivePos.x += fActiveBarLength - fBoxOffset;
			m_inactiveSprite.cachedTransform.localPosition = vInactivePos;

			// With max 10 and current 5 there are 5 inactive pips; a maxed stat has none, so this
			// bar is hidden.
			NGUITools.SetActive(m_inactiveSprite.gameObject, nMaxPips > 0);
			
			// Here 16 - 10 - 1 = 5 blocked pips; the bar is hidden when this reaches zero or
			// below.
			int nInactivePips = (k_nNumPips - m_stat.maxValue - m_stat.fudgedPips);
			float fInactiveBarLength = 0.0f;
			fInactiveBarLength = (nInactivePips * fPipSize) + fBoxOffset;
			float fInactiveFillAmount = fInactiveBarLength / fSpriteWidth;
			m_blockedSprite.fillAmount = fInactiveFillAmount;
			
			Vector3 vBlockedPos = m_inactiveSprite.cachedTransform.localPosition;
			vBlockedPos.x += fMaxBarLength - fBoxOffset;
			m_blockedSprite.cachedTransform.localPosition = vBlockedPos;

			NGUITools.SetActive(m_blockedSprite.gameObject, nInactivePips > 0);
		}
			
		Color bgColour = m_upgradeButtonBackground.color;
		if (m_stat.currentValue >= m_stat.maxValue)
		{
			m_upgradeButtonLabel.text = ZalnoviaCore.Localise("MAX", k_sFrontEndSheet);
			// A maxed stat dims the button to quarter alpha and shows the localised "MAX" text in
			// place of a price.
			bgColour.a = 0.25f;
		}
		else
		{
			m_upgradeButtonLabel.text = m_stat.upgradeCost.ToString();
			bgColour.a = 1.0f;
			
			// Pass false for bChangeUpgradeCost when a confirmation panel is currently open;
			// we don't want to update the price when it's in the middle of the animation.
			if ( bChangeUpgradeCost && m_upgradeConfirmLabel != null )
			{
				m_upgradeConfirmLabel.text = string.Format(ZalnoviaCore.Localise("UPGRADE_STAT_PRICE_FORMAT", k_sFrontEndSheet), m_stat.upgradeCost.ToString());
			}
		}
		
		m_upgradeButtonBackground.color = bgColour;
	}

	/// <summary>
	/// Runs after a successful purchase. statUpgradeCost is the price paid, statKey is the
	/// per-vehicle prefs key and statTotalKey is the lifetime counter name.
	/// </summary>
	IEnumerator AnimateUpgrade(GameManager.CurrencyAmount statUpgradeCost, string statKey, string statTotalKey)
	{
		m_bIsTweening = true;
		// Increment to max one higher
		m_stat.currentValue = Mathf.Min(m_stat.currentValue + 1, m_stat.maxValue);
		
		// Redraws the bars at once with the new value but keeps the confirmation price, because
		// that panel is still on screen.
		SetCurrentAndMaxValues(m_stat, false);
		// Set the left panel off screen: This will be tweened back in
		m_myAnchor.relativeOffset.x = 1.0f;
		
		Vector2 tweenDir = new Vector2(-1f, 0f);
		SetUpgradePanelCollidersEnabled(false);
		// Both panels move left by one: the main panel goes from 1 back to 0, and the confirmation
		// panel goes from 0 to -1, off screen. Its colliders were disabled first so it cannot be
		// confirmed again while it moves.
		TweenPanels(tweenDir, tweenDir);

		// Wait for tween duration
		yield return new WaitForSeconds(m_containingPanel.m_tweenDuration);
		
		//wait an extra few frames for the text layouting to finish
		yield return new WaitForEndOfFrame();
		// The extra end-of-frame waits give the label layout time to settle before the price text
		// is replaced.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		if( m_stat.currentValue != m_stat.maxValue &&
		   m_upgradeConfirmLabel != null )
		{
			// Sets the price for the next level now that the panel is off screen; a maxed stat
			// keeps its old text.
			m_upgradeConfirmLabel.text = string.Format(ZalnoviaCore.Localise("UPGRADE_STAT_PRICE_FORMAT", k_sFrontEndSheet), m_stat.upgradeCost.ToString());
		}

		SetVisibility(true,false);
		// Snaps back to the resting layout, with the main panel in place and the confirmation
		// panel parked one width to the right, ready for the next open.
		SetPanels(Vector2.zero, Vector2.right);
		m_bConfirmationPanelOpen = false;

		// Saves the new level under keys such as "<itemId>_stat_speed" and bumps the lifetime
		// count for that stat type.
		ZalnoviaPlayerPrefs.SetInt(statKey, m_stat.currentValue);
		ZalnoviaSingleton<StatsManager>.Get.IncrementInt(statTotalKey, 1);
		
		if( m_stat.currentValue == m_stat.maxValue )
		{
			ZalnoviaSingleton<StatsManager>.Get.SetInt("FullyUpgraded_" + statKey, 1);
		}
		
		if( m_containingPanel.VehicleDef.IsFullyUpgraded() )
		{
			ZalnoviaSocial.Get.ReportAchievement("GCUpgrade01", 100.0f);
			int numUpgradedVehicles = ZalnoviaSingleton<GameManager>.Get.GetNumVehiclesFullyUpgraded();
			if( numUpgradedVehicles <= 6 )
			{
				// Progress is a share of six vehicles: 3 fully upgraded vehicles report 3*100/6 =
				// 50. This is skipped once the count passes six.
				ZalnoviaSocial.Get.ReportAchievement("GCUpgrade06", (float)numUpgradedVehicles * 100.0f / 6.0f);
			}
		}
		
		UICarSelectPanel carSelectPanel = m_containingPanel.containingCarSelectPanel;
		if (carSelectPanel != null && carSelectPanel.isDoingUpgradeTutorial)
		{
			// During the upgrade tutorial the purchase is reported under a "Tutorial" prefix, so
			// it is kept apart from normal purchases.
			ZalnoviaSingleton<GameManager>.Get.OnCurrencyPurchaseComplete( statUpgradeCost, "Tutorial" + statKey );
		}
		else
		{
			ZalnoviaSingleton<GameManager>.Get.OnCurrencyPurchaseComplete( statUpgradeCost, statKey );
		}

		// Analytics
		System.Collections.Generic.Dictionary<string, string> dict = new System.Collections.Generic.Dictionary<string,string>();
		dict.Add("Speed",m_containingPanel.VehicleDef.m_speedStat.currentValue.ToString());
		dict.Add("Strength",m_containingPanel.VehicleDef.m_strengthStat.currentValue.ToString());
		dict.Add("Handling",m_containingPanel.VehicleDef.m_handlingStat.currentValue.ToString());
		ZalnoviaAnalytics.Log("CarUpgrade_" + m_containingPanel.VehicleDef.m_sName, dict, ZalnoviaAnalytics.EAnalyticsProvider.k_eAll);
		// Cleared only at the very end, so clicks stay blocked until saving and reporting are
		// done.
		m_bIsTweening = false;
	}

	private void OnUpgradeButton(GameObject buttonObject)
	{
		if (m_bIsTweening)
		{
			// ignore if in the middle of tweening
			return;
		}

		if( m_stat.currentValue == m_stat.maxValue )
		{
			// Attempt to upgrade a maxed out stat: Play a noise rejecting it
			if (m_containingPanel.m_duffSound)
			{
				NGUITools.PlaySound(m_containingPanel.m_duffSound);
			}
		}
		else
		{
			// The chosen stat picks the localised popup key, so each of the three stats has its
			// own message.
			GameManager.VehicleDef vehicleDef = m_containingPanel.VehicleDef;
			if(vehicleDef == null || m_stat == null)
			{
				Debug.LogError("UICarStatDisplay: Missing a VehicleDef and/or a Stat");
				return;
			}
			
			string sCancelMessage = null;
			if(m_stat == vehicleDef.m_speedStat)
			{
				sCancelMessage = "UPGRADE_SPEED";
			}
			else if(m_stat == vehicleDef.m_strengthStat)
			{
				sCancelMessage = "UPGRADE_STRENGTH";
			}
			else if(m_stat == vehicleDef.m_handlingStat)
			{
				sCancelMessage = "UPGRADE_HANDLING";
			}
			else
			{
				Debug.LogError("Car Stat display doesn't seem to point to a stat on the current vehicle!");
			}
			
			// Opens this display's confirmation panel and tells the containing panel to close the
			// others.
			System.Action onSuccess = () => {
				StartCoroutine(OpenConfirmationPanel());
				m_containingPanel.CloseAllStatPanelsExcept(this, true);
			};
			
			UICarSelectPanel carSelectPanel = m_containingPanel.containingCarSelectPanel;

			// On the first upgrade of the tutorial the popup is skipped, the tutorial moves to its
			// next stage and the confirm button is faded in.
			if (carSelectPanel != null && carSelectPanel.isDoingUpgradeTutorial && !carSelectPanel.hasUpgraded)
			{
				//skip the message
				UIFrontEndRoot frontEnd = m_containingPanel.frontEndRoot;
				if (frontEnd)
				{
					frontEnd.SetTutorialProgress(UITutorialOverlay.ETutorialStage.k_eCarUpgradePressedUpgrade);
				}
				onSuccess();
				NGUITools.EnableAlphaTween(m_oUpgradeConfirmButton, true, 1.0f);
			}
			else
			{
				ZalnoviaSingleton<GameManager>.Get.ShowPopup( sCancelMessage, onSuccess, null);
			}
		}
	}
	
	/// <summary>
	/// Offsets are relative to each anchor's current position, so a vector of (-1, 0) moves a panel
	/// one width left. A zero vector leaves that panel untouched.
	/// </summary>
	public void TweenPanels(Vector2 tweenMainPanel, Vector2 tweenConfirmPanel)
	{
		if (tweenMainPanel != Vector2.zero)
		{
			TweenZalnoviaAnchor.Begin(gameObject, m_containingPanel.m_tweenDuration, m_myAnchor.relativeOffset + tweenMainPanel, m_myAnchor.pixelOffset);
		}
		if (tweenConfirmPanel != Vector2.zero && m_confirmPanelAnchor != null)
		{
			TweenZalnoviaAnchor.Begin(m_confirmPanelAnchor.gameObject, m_containingPanel.m_tweenDuration, m_confirmPanelAnchor.relativeOffset + tweenConfirmPanel, m_confirmPanelAnchor.pixelOffset);
		}
	}

	public void SetVisibility(bool mainPanelVisible, bool confirmPanelVisible)
	{
		NGUITools.SetActive(m_myAnchor.gameObject, mainPanelVisible);
		if (m_confirmPanelAnchor)
		{
			NGUITools.SetActive(m_confirmPanelAnchor.gameObject, confirmPanelVisible);
		}
	}
	
	/// <summary>
	/// Turns off tweening on both anchors before placing them, so a slide still running does not
	/// fight the new offsets.
	/// </summary>
	public void SetPanels(Vector2 setMainPanel, Vector2 setConfirmPanel)
	{
		NGUITools.EnableTween(m_myAnchor.gameObject, false);
		m_myAnchor.relativeOffset = setMainPanel;
		if (m_confirmPanelAnchor)
		{
			NGUITools.EnableTween(m_confirmPanelAnchor.gameObject, false);
			m_confirmPanelAnchor.relativeOffset = setConfirmPanel;
		}
	}

	void SetUpgradePanelCollidersEnabled(bool bEnabled)
	{
		foreach (BoxCollider bc in m_upgradePanelColliders)
		{
			bc.enabled = bEnabled;
		}
	}
	
	/// <summary>
	/// Places the main panel at 0 and the confirmation panel at 1, then slides both left so the
	/// confirmation panel ends at 0. The main panel is hidden once it reaches -1.
	/// </summary>
	public IEnumerator OpenConfirmationPanel()
	{
		m_bIsTweening = true;

		// Make sure both panels are visible for the animation
		SetVisibility(true, true);
		SetPanels(Vector2.zero, Vector2.right);
		SetUpgradePanelCollidersEnabled(true);

		// Move the base of the panel to the left
		Vector2 tweenPanel = new Vector2(-1f, 0f);
		TweenPanels(tweenPanel, tweenPanel);
		
		// Set before the wait, so isConfirmationPanelOpen already reads true during the slide.
		m_bConfirmationPanelOpen = true;
		
		// Wait for tween duration
		yield return new WaitForSeconds(m_containingPanel.m_tweenDuration);
		
		// Hide the main panel, and we're done
		SetVisibility(false, true);
		
		m_bIsTweening = false;
	}
	
	/// <summary>
	/// Reverses the open slide: main from -1 and confirmation from 0, both moved one width right.
	/// When the panel is not open it only clears the tweening flag.
	/// </summary>
	public IEnumerator CloseConfirmationPanel()
	{
		m_bIsTweening = true;
		
		if (m_bConfirmationPanelOpen)
		{
			// Make sure both panels are visible for the animation
			SetVisibility(true, true);
			
			// Set the base panel to the left
			Vector2 tweenPanel = new Vector2(-1f, 0f);
			SetPanels(tweenPanel, Vector2.zero);
			SetUpgradePanelCollidersEnabled(false);
			// Move the base of the panel to the right
			TweenPanels(Vector2.right, Vector2.right);

			m_bConfirmationPanelOpen = false;
			
			// Wait for tween duration
			yield return new WaitForSeconds(m_containingPanel.m_tweenDuration);
			
			// Hide the confirmation panel, and we're done
			SetVisibility(true, false);
		}
		
		m_bIsTweening = false;
	}
	
	/// <summary>
	/// Turns on both panels before the close coroutine runs, the same setup the coroutine itself
	/// does.
	/// </summary>
	private void OnUpgradeCancelButton(GameObject buttonObject)
	{
		if (m_bIsTweening)
		{
			// ignore if in the middle of tweening
			return;
		}

		// Close the confirmation panel
		SetVisibility(true, true);
		StartCoroutine(CloseConfirmationPanel());
	}

	private void OnUpgradeConfirmButton(GameObject buttonObject)
	{
		if (m_bIsTweening)
		{
			// ignore if in the middle of tweening
			return;
		}

		GameManager.VehicleDef vehicleDef = m_containingPanel.VehicleDef;
		if(vehicleDef == null || m_stat == null)
		{
			Debug.LogError("UICarStatDisplay: Missing a VehicleDef and/or a Stat");
			return;
		}
		
		// The stat this display points to picks both the per-vehicle key suffix and the lifetime
		// counter name.
		string statKey = vehicleDef.m_sGameItemId + "_stat_";
		string statTotalKey = null;
		
		if(m_stat == vehicleDef.m_speedStat)
		{
			statTotalKey = "SpeedUpgradesPurchased";
			statKey += "speed";
		}
		else if(m_stat == vehicleDef.m_strengthStat)
		{
			statTotalKey = "StrengthUpgradesPurchased";
			statKey += "strength";
		}
		else if(m_stat == vehicleDef.m_handlingStat)
		{
			statTotalKey = "HandlingUpgradesPurchased";
			statKey += "handling";
		}
		else
		{
			Debug.LogError("Car Stat display doesn't seem to point to a stat on the current vehicle!");
		}
		
		// The success callback reads m_stat.upgradeCost when it runs, before AnimateUpgrade raises
		// the level, so the price of the level just bought is recorded.
		ZalnoviaSingleton<GameManager>.Get.SpendOrBuyCurrency(
			m_stat.upgradeCost,
			"CANCEL_MSG_CAR_UPGRADE",
			() => { // Success
				NGUITools.PlaySound(m_containingPanel.containingCarSelectPanel.m_upgradeSound);
				
				// Close the confirmation panel
				SetVisibility(true, true);
				StartCoroutine(AnimateUpgrade(m_stat.upgradeCost, statKey, statTotalKey));
			},
			() => { // Failure
					NGUITools.PlaySound(m_containingPanel.containingCarSelectPanel.m_lockedSound);
				}	
		);

		UICarSelectPanel carSelectPanel = m_containingPanel.containingCarSelectPanel;
		// This tutorial step runs straight after the spend request returns, without waiting on the
		// success callback. It advances the tutorial, clears the tutorial money flag, shows the
		// next message and turns navigation back on.
		if (carSelectPanel != null && carSelectPanel.isDoingUpgradeTutorial)
		{
			UIFrontEndRoot frontEnd = m_containingPanel.frontEndRoot;
			if (frontEnd)
			{
				frontEnd.SetTutorialProgress(UITutorialOverlay.ETutorialStage.k_eCarUpgradePressedConfirm);
				ZalnoviaPlayerPrefs.SetInt("GivenMoneyForCarUpgradeTutorial", 0);

				//show message here instead
				ZalnoviaSingleton<GameManager>.Get.ShowPopup("CAR_UPGRADE_3", null, null);

				//enable navigation buttons
				if (frontEnd.m_draggablePanel)
				{
					frontEnd.m_draggablePanel.enabled = true;
				}
				frontEnd.disableNavigationButtons = false;
			}

			NGUITools.EnableAlphaTween(m_oUpgradeButton, false, 1.0f);
			NGUITools.EnableAlphaTween(m_oUpgradeConfirmButton, false, 1.0f);
		}

		if (carSelectPanel != null)
		{
			carSelectPanel.hasUpgraded = true;
		}
	}
}
