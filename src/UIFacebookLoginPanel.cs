/*
 * Shows one button that scrolls the front end to the leaderboard screen, plus three Google Play
 * Games buttons whose icons and visibility follow the Google Play Game Services sign-in state.
 * Start finds the parent front-end root, wires click handlers, subscribes to the shared
 * ZalnoviaSocial sign-in events and draws the buttons from the current state. After that, each
 * sign-in success, failure or sign-out event involving Google Play Game Services redraws the
 * buttons through UpdateGpgsButtons. OnDestroy removes the event subscriptions.
 */
using UnityEngine;

[AddComponentMenu("Bandits UI/Facebook Login Panel")]
public class UIFacebookLoginPanel : UIFrontEndPanel
{
	const string k_sGooglePlayIcon = "UiFeGPGS";
	const string k_sGoogleSignInIcon = "UiFeGoogleSignInIcon";
	const string k_sGoogleLeaderboardIcon = "UiFeGPGSLeaderboards";
	const string k_sGoogleAchievementsIcon = "UiFeGPGSAchievements";

	public GameObject m_nextButton;

	public GameObject m_gpgsButton1;
	public GameObject m_gpgsButton2;
	public GameObject m_gpgsButton3;

	public UISprite m_gpgsSprite1;
	public UISprite m_gpgsSprite2;
	public UISprite m_gpgsSprite3;

	
	/// <summary>
	/// Set in Start from the nearest parent that has a UIFrontEndRoot. It stays null if there is
	/// none.
	/// </summary>
	private UIFrontEndRoot m_frontEndRoot;

	public override void Start()
	{
		base.Start();
	
		m_frontEndRoot = NGUITools.FindInParents<UIFrontEndRoot>(gameObject);

		UIEventListener.Get(m_nextButton).onClick += OnNextButtonClicked;

		UIEventListener.Get(m_gpgsButton1).onClick += OnGpgsButton1Clicked;
		UIEventListener.Get(m_gpgsButton2).onClick += OnGpgsButton2Clicked;
		UIEventListener.Get(m_gpgsButton3).onClick += OnGpgsButton3Clicked;

		// These events are static, so OnDestroy must remove the same handlers.
		ZalnoviaSocial.NetworkLogInSuccess += OnSocialLogInSuccess;
		ZalnoviaSocial.NetworkLogInFail += OnSocialLogInFail;
		ZalnoviaSocial.NetworkLogOut += OnSocialLogOut;

		// The events only report later changes, so the buttons are first drawn from the current
		// sign-in state.
		bool bSignedIn = ZalnoviaSocial.Get.IsLoggedIn(ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices);
		UpdateGpgsButtons(bSignedIn);
	}

	void OnEnable()
	{
	}

	override public void OnDestroy()
	{
		ZalnoviaSocial.NetworkLogInSuccess -= OnSocialLogInSuccess;
		ZalnoviaSocial.NetworkLogInFail -= OnSocialLogInFail;
		ZalnoviaSocial.NetworkLogOut -= OnSocialLogOut;

		base.OnDestroy();
	}

	private void OnNextButtonClicked(GameObject button)
	{
		// With no UIFrontEndRoot parent, the click does nothing.
		if (m_frontEndRoot)
		{
			m_frontEndRoot.ScrollToScreen(UIFrontEndRoot.EScreenID.k_eLeaderboard, true);
		}
	}

	private void OnGpgsButton1Clicked(GameObject button)
	{
		Debug.Log("GPGS button 1 clicked");
	}

	private void OnGpgsButton2Clicked(GameObject button)
	{
		Debug.Log("GPGS button 2 clicked");
		if (ZalnoviaSocial.Get.IsLoggedIn(ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices))
		{
			ZalnoviaSocial.Get.ShowNativeLeaderboardUI("TopTVRating", ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices);
		}
	}

	private void OnGpgsButton3Clicked(GameObject button)
	{
		Debug.Log("GPGS button 3 clicked");
		// Button 3 has two roles: signed out, it starts a sign-in; signed in, it opens
		// achievements for every provider.
		if (!ZalnoviaSocial.Get.IsLoggedIn(ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices))
		{
			ZalnoviaSocial.Get.LogIn(ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices, false, false);
		}
		else
		{
			ZalnoviaSocial.Get.ShowNativeAchievementsUI(ZalnoviaSocial.ESocialProvider.k_eAll);
		}
	}

	private void UpdateGpgsButtons(bool bSignedIn)
	{
		// All three buttons are hidden first, so each call starts from the same state and a
		// signed-out redraw leaves only button 3 visible.
		NGUITools.SetActive(m_gpgsButton1, false);
		NGUITools.SetActive(m_gpgsButton2, false);
		NGUITools.SetActive(m_gpgsButton3, false);


		if (bSignedIn == true)
		{
			m_gpgsSprite1.spriteName = k_sGooglePlayIcon;
			m_gpgsSprite2.spriteName = k_sGoogleLeaderboardIcon;
			m_gpgsSprite3.spriteName = k_sGoogleAchievementsIcon;

			NGUITools.SetActive(m_gpgsButton1, true);
			NGUITools.SetActive(m_gpgsButton2, true);
			NGUITools.SetActive(m_gpgsButton3, true);
		}
		else
		{
			// Signed out, button 3 shows the sign-in icon, which matches its sign-in role in
			// OnGpgsButton3Clicked.
			m_gpgsSprite3.spriteName = k_sGoogleSignInIcon;
			NGUITools.SetActive(m_gpgsButton3, true);
		}
	}

	override public void OnFrontEndFocus()
	{
		// Logged as "Splash" every time this panel gains front-end focus.
		ZalnoviaSingleton<ZalnoviaAnalytics>.Get.LogScreen("Splash",ZalnoviaAnalytics.EAnalyticsProvider.k_eAll);
	}

	private void OnSocialLogInSuccess(ZalnoviaSocial.ESocialProvider eProvider)
	{
		// The provider is tested as bit flags, so an event covering several providers, Google Play
		// Game Services among them, still passes.
		if ((eProvider & ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices) == ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices)
		{
			UpdateGpgsButtons(true);
		}
	}

	private void OnSocialLogInFail(ZalnoviaSocial.ESocialProvider eProvider)
	{
		if ((eProvider & ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices) == ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices)
		{
			// A failed sign-in and a sign-out both fall back to the signed-out layout.
			UpdateGpgsButtons(false);
		}
	}

	private void OnSocialLogOut(ZalnoviaSocial.ESocialProvider eProvider)
	{
		if ((eProvider & ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices) == ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices)
		{
			UpdateGpgsButtons(false);
		}
	}

}
