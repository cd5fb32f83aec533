/*
 * Shows the wanted-level panel and lets the player lower the level with a lawyer, a bribe or a
 * friend invite. Start subscribes to the GameManager wanted-level events and OnDestroy
 * unsubscribes. Each event re-runs RefreshButtons, and a drop to zero schedules a delayed close of
 * m_jailRoot. OnEnable reads the entry level, restores the saved invite timestamp and then
 * refreshes buttons and countdown. Dimmed buttons still receive clicks, so the handlers check the
 * flags that SetButtonActive keeps in step with the dimming. Purchases go through
 * SpendOrBuyCurrency with separate success and cancel callbacks.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("Bandits UI/Jail Panel")]
public class UIJailPanel : MonoBehaviour
{
	public UILabel m_titleLabel = null;
	public UILabel m_messageLabel = null;
	public UILabel m_timerLabel = null;
	public UISprite m_timerFillSprite = null;
	public GameObject m_lawyerButton = null;
	public GameObject m_bribeButton = null;
	public GameObject m_inviteButton = null;
	public GameObject m_continueButton = null;
	public UILabel m_continueDescriptionLabel = null;
	public GameObject m_jailRoot = null;
	public AudioClip m_purchaseSound = null;
	public AudioClip m_lockedSound = null;
	
	/// <summary>
	/// Sheet name passed to ZalnoviaCore.Localise for every key read here except the continue
	/// description, which passes null.
	/// </summary>
	private const string k_sSheetTitle = "FrontEnd";
	private const string k_sLastInviteTimestampKey = "LastJailInviteTimestamp";
	private const int k_nHoursToRechargeInvite = 24;
	/// <summary>
	/// Seconds DelayedCloseJailPanel waits before hiding m_jailRoot, so the cleared state stays
	/// visible briefly.
	/// </summary>
	private const float k_fPauseBeforeAutoClose = 2.5f;
	
	private System.DateTime m_LastInviteTimestamp;
	
	/// <summary>
	/// A dimmed button still gets clicks, so the handlers read these flags to decide whether to act
	/// or play the locked sound. Only SetButtonActive writes them.
	/// </summary>
	private bool m_bLawyerButtonActive = true;
	private bool m_bBribeButtonActive = true;
	private bool m_bContinueButtonActive = true;
	private UIFrontEndRoot m_frontEndRoot = null;
	private bool m_bIsDoingBribeTutorial = false;
	
	/// <summary>
	/// Only a drop from a positive entry level to zero closes the panel, so opening it at zero does
	/// not close it straight away.
	/// </summary>
	private int m_nWantedLevelOnEnter = 0;

	/// <summary>
	/// UIFrontEndRoot sets this true as the tutorial's bribe step begins. It is cleared when the
	/// bribe is bought or when the wanted level reaches zero.
	/// </summary>
	public bool isDoingBribeTutorial
	{
		get { return m_bIsDoingBribeTutorial; }
		set { m_bIsDoingBribeTutorial = value; }
	}

	void Awake()
	{
	}
	
	void Start ()
	{
		if( m_lawyerButton )
		{
			UIEventListener.Get( m_lawyerButton ).onClick += OnLawyerButton;

			UILabel oLabel = m_lawyerButton.GetComponentInChildren<UILabel>();
			if( oLabel != null )
			{
				oLabel.text = string.Format( ZalnoviaCore.Localise( "LAWYER_FORMAT", k_sSheetTitle ), ZalnoviaSingleton<GameManager>.Get.m_lawyerCost.m_nAmount.ToString() );
			}
		}
		
		if( m_bribeButton )
		{
			UIEventListener.Get( m_bribeButton ).onClick += OnBribeButton;

			UILabel oLabel = m_bribeButton.GetComponentInChildren<UILabel>();
			if( oLabel != null )
            {
				oLabel.text = string.Format( ZalnoviaCore.Localise( "BRIBE_FORMAT", k_sSheetTitle ), ZalnoviaSingleton<GameManager>.Get.m_bribeCost.m_nAmount.ToString() );
            }
		}

		if( m_inviteButton )
		{
			UIButtonSocialMedia oButton = m_inviteButton.GetComponent<UIButtonSocialMedia>();
			if( oButton != null )
			{
				oButton.PostSuccess += OnInviteSuccess;
			}
		}
		
		if( m_continueButton )
		{
			UIEventListener.Get( m_continueButton ).onClick += OnContinueButton;
		}
		
		ZalnoviaSingleton<GameManager>.Get.WantedLevelChanged += OnWantedLevelChanged;
		ZalnoviaSingleton<GameManager>.Get.MaxWantedLevelChanged += OnMaxWantedLevelChanged;

		if (m_frontEndRoot == null)
		{
			m_frontEndRoot = FindObjectOfType(typeof(UIFrontEndRoot)) as UIFrontEndRoot;
		}
	}
	
	void Update()
	{
		// check to see if the jail panel should close from a android back button press
		if(ZalnoviaSingleton<GameManager>.Get.IsBackButtonPressed(true))
		{
			m_jailRoot.SetActive(false);
		}
	}
	
	void OnEnable()
	{
		// Unity runs OnEnable before Start, so on the first enable the lookup in Start has not
		// happened yet and the root is found here.
		if (m_frontEndRoot == null)
		{
			m_frontEndRoot = FindObjectOfType(typeof(UIFrontEndRoot)) as UIFrontEndRoot;
		}

		ZalnoviaSingleton<GameManager>.Get.HideOptionsScreen();

        StartCoroutine( PeriodicInviteButtonCheck() );

		m_nWantedLevelOnEnter = ZalnoviaSingleton<GameManager>.Get.WantedLevel;

		// Entering at max level during either of these two stages moves the tutorial back to the
		// entered-jail stage and shows the popup. Reopening after pressing Continue therefore
		// shows the popup again.
		if( m_nWantedLevelOnEnter == ZalnoviaSingleton<GameManager>.Get.MaxWantedLevel )
		{
			if( m_frontEndRoot.GetTutorialProgress() == UITutorialOverlay.ETutorialStage.k_eJailFirstMaxWanted
			    || m_frontEndRoot.GetTutorialProgress() == UITutorialOverlay.ETutorialStage.k_eJailSelectedContinue
			    )
			{
				m_frontEndRoot.SetTutorialProgress( UITutorialOverlay.ETutorialStage.k_eJailEnteredJailScreen );
				ZalnoviaSingleton<GameManager>.Get.ShowPopup( "JAIL_MAX_WANTED_2", null, null );
			}
		}

		string sLastTime = ZalnoviaPlayerPrefs.GetString( k_sLastInviteTimestampKey, string.Empty );
		if( string.IsNullOrEmpty( sLastTime ) )
        {
			// With nothing saved, the timestamp is set 48 hours back, which is more than the 24
			// hours CheckInviteButton requires.
			m_LastInviteTimestamp = System.DateTime.Now;
            m_LastInviteTimestamp = m_LastInviteTimestamp.AddDays( -2 ); // guarantee it to be unlocked when running checks
        }
        else
        {
            // The saved value is the DateTime.ToBinary string written by OnInviteSuccess. A
            // non-numeric string makes Convert.ToInt64 throw.
            long nLastTime = System.Convert.ToInt64( sLastTime );
			m_LastInviteTimestamp = System.DateTime.FromBinary( nLastTime );
        }

		RefreshButtons();
		RefreshCountdown( m_nWantedLevelOnEnter );

		// Analytics
		ZalnoviaSingleton<ZalnoviaAnalytics>.Get.LogScreen( "Wanted", ZalnoviaAnalytics.EAnalyticsProvider.k_eAll );
	}
	
	void OnDisable()
	{
		// if we've completed an achievement, go to the missions page
		if(m_frontEndRoot != null && ZalnoviaSingleton<ObjectivesManager>.Exists && ZalnoviaSingleton<ObjectivesManager>.Get.HaveAnyActiveObjectivesBeenCompleted() )
		{
			m_frontEndRoot.ScrollToScreen( UIFrontEndRoot.EScreenID.k_eObjectives, true );
		}
		
		if( ZalnoviaSingleton<GameManager>.Exists )
		{
			ZalnoviaSingleton<GameManager>.Get.LogActiveScreen();
		}
	}
	
	void OnDestroy()
	{
		// make sure we're still alive so that we don't get errors on level changes
		if( ZalnoviaSingleton<GameManager>.Exists )
		{
			ZalnoviaSingleton<GameManager>.Get.WantedLevelChanged -= OnWantedLevelChanged;
			ZalnoviaSingleton<GameManager>.Get.MaxWantedLevelChanged -= OnMaxWantedLevelChanged;
		}
	}
	
	public void RefreshCountdown( int wantedLevel )
	{
		int recharge_time = ZalnoviaSingleton<GameManager>.Get.m_nWantedStarRechargeTime;
		// The level drops recharge_time minutes after WantedLevelTimestamp, so diff is the time
		// left and goes negative once that moment has passed.
		DateTime time = ZalnoviaSingleton<GameManager>.Get.WantedLevelTimestamp.AddMinutes( recharge_time );
		
		TimeSpan diff = time - DateTime.Now;
		
		if( m_timerLabel )
		{
			// Only the Minutes and Seconds components are shown, so hours are lost. For example,
			// 75 minutes left displays as 15:00.
			string digits = string.Format( "{0:00}:{1:00}", (int)diff.Minutes, (int)diff.Seconds );
			if( wantedLevel == 0 )
			{
				NGUITools.SetActive( m_timerLabel.gameObject, false );
			}
			else
			{
				NGUITools.SetActive( m_timerLabel.gameObject, true );
				
				if( wantedLevel == ZalnoviaSingleton<GameManager>.Get.MaxWantedLevel )
				{
					m_timerLabel.text = string.Format( ZalnoviaCore.Localise( "WANTED_LEVEL_TIMER_MAX_FORMAT", k_sSheetTitle ), digits );
				}
				else
				{
					m_timerLabel.text = string.Format( ZalnoviaCore.Localise( "WANTED_LEVEL_TIMER_NORMAL_FORMAT", k_sSheetTitle ), digits );
				}
			}
		}
		
		if( m_timerFillSprite )
		{
			if( wantedLevel == 0 )
			{
				m_timerFillSprite.fillAmount = 0.0f;
			}
			else
			{
				// NB: This can be misleading in the case where the max wanted and rechare levels are not what has changed
				// (Because we are setting the  whole wanted level time on each inter-star time change)
				// We would need to track the prev values to get the right % there.
				float fPercentage = (float)diff.TotalMinutes / (float)recharge_time;
				m_timerFillSprite.fillAmount = fPercentage;
			}
		}
	}
	
	void OnWantedLevelChanged( int wantedLevel )
	{
		RefreshButtons();

		// The tutorial cleanup runs before the delayed close starts.
		if( wantedLevel == 0 && m_nWantedLevelOnEnter > 0 )
		{
			if( m_bIsDoingBribeTutorial == true )
			{
				if( ZalnoviaSingleton<GameManager>.Get.IsPopupVisible() )
				{
					ZalnoviaSingleton<GameManager>.Get.HidePopup();
				}

				ZalnoviaSingleton<GameManager>.Get.SetPopupHasBeenShown( "JAIL_MAX_WANTED_3", false );

				// The flag is cleared as soon as the bribe cost is subtracted, so the subtraction
				// happens at most once. A bribe bought through OnBribeButton has already reset it
				// to 0, so no subtraction happens here.
				if( ZalnoviaPlayerPrefs.GetInt( "GivenMoneyForBribeTutorial", 0 ) == 1 )
				{
					GameManager.CurrencyAmount bribeCost = ZalnoviaSingleton<GameManager>.Get.m_bribeCost;
					ZalnoviaSingleton<ZalnoviaStore>.Get.CurrencySubtractFromBalance( bribeCost.GetStoreCurrencyString(), bribeCost.m_nAmount, true );
					ZalnoviaPlayerPrefs.SetInt( "GivenMoneyForBribeTutorial", 0 );
				}

				m_frontEndRoot.SetTutorialProgress( UITutorialOverlay.ETutorialStage.k_eJailPurchasedBribe );
				NGUITools.EnableAlphaTween( m_bribeButton, false, 1.0f );

				m_bIsDoingBribeTutorial = false;

				// Runs again after the flag is cleared so the lawyer, invite and continue buttons
				// come back from the tutorial's dimmed state.
				RefreshButtons();
			}

			StartCoroutine( DelayedCloseJailPanel() );
		}
	}

	IEnumerator DelayedCloseJailPanel()
	{
		yield return new WaitForSeconds( k_fPauseBeforeAutoClose );

		if( m_jailRoot != null )
        {
			NGUITools.SetActive( m_jailRoot, false );
        }
	}
	
	void OnMaxWantedLevelChanged( int wantedLevel )
	{
		RefreshButtons();
	}
	
	public void RefreshButtons()
	{
		int wantedLevel = ZalnoviaSingleton<GameManager>.Get.WantedLevel;
		bool bIsMaxWantedLevel = ZalnoviaSingleton<GameManager>.Get.IsMaxWantedLevel;
		
		if( m_titleLabel )
		{
			if( bIsMaxWantedLevel )
			{
				m_titleLabel.text = ZalnoviaCore.Localise( "MAX_WANTED_LEVEL", k_sSheetTitle );
			}
			else
			{
				m_titleLabel.text = string.Format( ZalnoviaCore.Localise( "WANTED_LEVEL_FORMAT", k_sSheetTitle ), wantedLevel );
			}
		}
		
		if( m_messageLabel )
		{
			if( bIsMaxWantedLevel )
			{
				m_messageLabel.text = ZalnoviaCore.Localise( "JAIL_MSG_IN_JAIL", k_sSheetTitle );
			}
			else
			{
				m_messageLabel.text = ZalnoviaCore.Localise( "JAIL_MSG_NOT_IN_JAIL", k_sSheetTitle );
			}
		}

		UITutorialOverlay.ETutorialStage eTutorialStage = m_frontEndRoot.GetTutorialProgress();

		// This compares the enum's numeric values, so it depends on every stage between these two
		// being declared between them.
		bool bCanContinue = (int)eTutorialStage >= (int)UITutorialOverlay.ETutorialStage.k_eJailFirstMaxWanted
							&& (int)eTutorialStage <= (int)UITutorialOverlay.ETutorialStage.k_eJailPurchasedBribe;
		NGUITools.EnableAlphaTween( m_continueButton, bCanContinue, 1.0f );
		
		// The bribe button is only tweened in during the tutorial, and it is dimmed whenever the
		// wanted level is zero.
		NGUITools.EnableAlphaTween( m_bribeButton, m_bIsDoingBribeTutorial, 1.0f );
		SetButtonActive( m_bribeButton, ( wantedLevel > 0 ) );
		
		// During the bribe tutorial every other button is dimmed so the player is steered to the
		// bribe.
		if( m_bIsDoingBribeTutorial == true )
		{
			SetButtonActive( m_lawyerButton, false );
			SetButtonActive( m_inviteButton, false );
			SetButtonActive( m_continueButton, false );
		}
		else
		{
			// Once the lawyer has been bought, its button stays dimmed.
			SetButtonActive( m_lawyerButton, !ZalnoviaSingleton<GameManager>.Get.HasPurchasedLawyer() );
			CheckInviteButton();
            SetButtonActive( m_continueButton, true );
			if( m_continueDescriptionLabel )
			{
                m_continueDescriptionLabel.text = ZalnoviaCore.Localise( (bIsMaxWantedLevel) ? "RACE_AT_MAX_WANTED" : "CONTINUE_DESC", null );
			}
		}
	}
	
	private void OnLawyerButton( GameObject buttonObject )
	{
		if( !m_bLawyerButtonActive )
		{
			NGUITools.PlaySound( m_lockedSound );
			return;
		}
		GameManager.CurrencyAmount oLawyerCost = ZalnoviaSingleton<GameManager>.Get.m_lawyerCost;

		// NB: This Spend or Buy will pop the whole Jail panel when the add cash screen appears
		ZalnoviaSingleton<GameManager>.Get.SpendOrBuyCurrency( oLawyerCost,
			"CANCEL_MSG_LAWYER",
			() =>
			{
				// This runs only after the currency is spent. A cancel takes the second callback,
				// which just plays the locked sound.
				NGUITools.PlaySound( m_purchaseSound );
				ZalnoviaSingleton<GameManager>.Get.PurchasedLawyer();
				ZalnoviaSingleton<GameManager>.Get.OnCurrencyPurchaseComplete( oLawyerCost, "Lawyer" );
				ZalnoviaSingleton<GameManager>.Get.ShowPopup( "LAWYER_SALES_PITCH_3", null, null );
			},
			() =>
			{
				NGUITools.PlaySound( m_lockedSound );
			}
			);
	}

	private void OnBribeButton( GameObject buttonObject )
	{
		if( !m_bBribeButtonActive )
		{
			NGUITools.PlaySound( m_lockedSound );
			return;
		}
		GameManager.CurrencyAmount oBribeCost = ZalnoviaSingleton<GameManager>.Get.m_bribeCost; 

		// NB: This Spend or Buy will pop the whole Jail panel when the add cash screen appears
		ZalnoviaSingleton<GameManager>.Get.SpendOrBuyCurrency( oBribeCost,
			"CANCEL_MSG_BRIBE",
			() =>
			{
				NGUITools.PlaySound( m_purchaseSound );
				// Resetting the gift flag and the tutorial flag here means any later wanted-level
				// change skips the tutorial cleanup in OnWantedLevelChanged, including the
				// subtraction of the gift.
				if( m_bIsDoingBribeTutorial == true )
				{
					ZalnoviaSingleton<GameManager>.Get.OnCurrencyPurchaseComplete( ZalnoviaSingleton<GameManager>.Get.m_bribeCost, "TutorialBribe" );
					m_frontEndRoot.SetTutorialProgress( UITutorialOverlay.ETutorialStage.k_eJailPurchasedBribe );
					ZalnoviaPlayerPrefs.SetInt( "GivenMoneyForBribeTutorial", 0 );	// we gave a few bucks so that they didn't have to recharge before buying the bribe
					m_bIsDoingBribeTutorial = false;
				}
				else
				{
					ZalnoviaSingleton<GameManager>.Get.OnCurrencyPurchaseComplete( ZalnoviaSingleton<GameManager>.Get.m_bribeCost, "Bribe" );
				}
				ZalnoviaSingleton<GameManager>.Get.PurchasedBribe();
			},
			() =>
			{
				NGUITools.PlaySound( m_lockedSound );
			}
			);
	}
	
	private void OnContinueButton( GameObject buttonObject )
	{
		if( !m_bContinueButtonActive )
		{
			NGUITools.PlaySound( m_lockedSound );
			return;
		}

		// Continue only advances the tutorial from the entered-jail stage; otherwise it does
		// nothing.
		if( m_frontEndRoot.GetTutorialProgress() == UITutorialOverlay.ETutorialStage.k_eJailEnteredJailScreen )
		{
			m_frontEndRoot.SetTutorialProgress( UITutorialOverlay.ETutorialStage.k_eJailSelectedContinue );
		}
	}
	
    private void OnInviteSuccess( ZalnoviaSocial.ESocialProvider eProvider )
    {
		// The invite button is only dimmed, not blocked, so the same conditions as CheckInviteButton
		// are tested here before the level is lowered.
		if( ( System.DateTime.Now - m_LastInviteTimestamp ).TotalHours <= k_nHoursToRechargeInvite || ZalnoviaSingleton<GameManager>.Get.WantedLevel <= 0 )
		{
			NGUITools.PlaySound( m_lockedSound );
			return;
		}
		ZalnoviaSingleton<GameManager>.Get.WantedLevel--;

        m_LastInviteTimestamp = System.DateTime.Now;
        // Stored in the ToBinary form that OnEnable parses back.
        ZalnoviaPlayerPrefs.SetString( k_sLastInviteTimestampKey, m_LastInviteTimestamp.ToBinary().ToString() );
    }
	
    // have to perform periodic checks to see if button should be enabled or not
    private IEnumerator PeriodicInviteButtonCheck()
    {
        while( true )
        {
            CheckInviteButton();

            // Rechecks every 600 seconds. Unity stops the coroutine when the object is disabled,
            // and OnEnable starts a new one.
            yield return new WaitForSeconds( 10.0f * 60.0f );
        }
    }

    private void CheckInviteButton()
    {
        TimeSpan tsTimeSinceInvite = ( System.DateTime.Now - m_LastInviteTimestamp );
        // The comparison is strict. An invite 23 hours ago keeps the button dimmed, while one 25
        // hours ago enables it if the wanted level is above zero.
        bool bWasReset = tsTimeSinceInvite.TotalHours > k_nHoursToRechargeInvite;
		bool bShouldEnable = bWasReset && ZalnoviaSingleton<GameManager>.Get.WantedLevel > 0;
		SetButtonActive( m_inviteButton, bShouldEnable );
    }
	
	private void SetButtonActive( GameObject oButton, bool bActive )
	{
		if( oButton == null )
		{
			return;
		}

		// The invite button has no click flag, so for it only the dimming changes.
		if( oButton == m_lawyerButton )
		{
			m_bLawyerButtonActive = bActive;
		}
		else if( oButton == m_bribeButton )
		{
			m_bBribeButtonActive = bActive;
		}
		else if( oButton == m_continueButton )
		{
			m_bContinueButtonActive = bActive;
		}

		// Passing true includes inactive children, so widgets that are shown later also get the
		// alpha.
		Component[] arrWidgets = oButton.transform.GetComponentsInChildren( typeof( UIWidget ), true );
		if( arrWidgets != null )
		{
			foreach( UIWidget widget in arrWidgets )
			{
				Color newColor = widget.color;
				// This overwrites each widget's own alpha, so any other alpha set on these widgets
				// is lost.
				newColor.a = bActive ? 1.0f : 0.25f;
				widget.color = newColor;
			}
		}
	}
}
