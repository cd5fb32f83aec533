/*
 * The in-game HUD that LevelManager hands out, on the level's camera rig beside LevelManager. It
 * drives the view, UIHUDRoot: the game's modes and powerups call it for the timer, the race start
 * lights and race display (racer place labels that follow the cars, arrows to racers off screen,
 * progress blips), the steering hint, the warning, bulletin and tutorial texts, the power display
 * and the pause button; where UIHUDRoot has the method it is handed on. Each frame it also shows
 * the HUD while LevelManager wants it and brings the TV rating, smash bucks, distance and damage
 * bar up to date. Screen positions become HUD positions in pixels from the screen's centre, so the
 * widgets placed here sit under an object at the HUD's centre.
 */
using UnityEngine;

[AddComponentMenu("Bandits UI/Ingame HUD")]
public class IngameHUD : MonoBehaviour
{
	public enum SteeringHintState
	{
		k_eNone,		// no hint at all (the touch is used for something else)
		k_eNormal,		// the steering area only
		k_eStatic,		// the touch circle with its icon, standing still
		k_eAnimated,	// the touch circle with its icon, animated
		k_eTutorial		// the animated touch circle without its icon
	}

	private const string	k_sSheetTitle				= "FrontEnd";

	public	UIHUDRoot		m_hudRoot					= null;		// found in the scene when not set
	public	UILabel[]		m_racerPositionLabels		= null;		// one per NPC racer, the player's last
	public	float			m_fRacerLabelHeight			= 2.0f;		// world units above the racer
	public	float			m_fArrowEdgeMargin			= 40.0f;	// pixels between an arrow and the screen edge
	public	Vector3			m_vBlipTrackStart			= new Vector3(-200.0f, 0.0f, 0.0f);
	public	Vector3			m_vBlipTrackEnd				= new Vector3(200.0f, 0.0f, 0.0f);
	public	UILabel[]		m_scoreLabels				= null;		// pool for the points that pop up over smashed things
	public	float			m_fScoreTextTime			= 1.0f;
	public	float			m_fScoreTextRise			= 60.0f;	// pixels the points rise while fading

	private SteeringHintState m_eSteeringHintState		= SteeringHintState.k_eNormal;
	private Transform[]		m_racerTransforms			= null;
	private int[]			m_racerPositionFrames		= null;		// frame each place label was last set
	private int				m_nNextScoreLabel			= 0;
	private bool			m_bHUDShown					= true;
	private int				m_nShownTVRating			= 0;
	private int				m_nShownHealth				= CarPhysics.k_nMaxHealth;
	private float			m_fDistance					= 0.0f;
	private int				m_nShownDistance			= -1;
	private Vector3			m_vLastPlayerPos;

	private void Awake()
	{
		if (m_hudRoot == null)
		{
			m_hudRoot = FindObjectOfType(typeof(UIHUDRoot)) as UIHUDRoot;
		}

		int nNumRacers = (m_racerPositionLabels != null) ? m_racerPositionLabels.Length : 0;
		m_racerTransforms = new Transform[nNumRacers];
		m_racerPositionFrames = new int[nNumRacers];
		for (int i = 0; i < nNumRacers; i++)
		{
			m_racerPositionFrames[i] = -1;
			NGUITools.SetActive(m_racerPositionLabels[i].gameObject, false);
		}

		if (m_scoreLabels != null)
		{
			foreach (UILabel label in m_scoreLabels)
			{
				NGUITools.SetActive(label.gameObject, false);
			}
		}

		// Race and timer displays come on only when a mode asks for them.
		EnableTimer(false);
		EnableRaceStart(false);
		EnableRaceDisplay(false);
	}

	private void Start()
	{
		// After every Awake, so UIHUDRoot has found its hint animation.
		SetSteeringHintState(m_eSteeringHintState);
	}

	private void Update()
	{
		if (!LevelManager.IsValid)
		{
			return;
		}

		bool bWanted = LevelManager.Get.IsHUDWanted();
		if (bWanted != m_bHUDShown)
		{
			m_bHUDShown = bWanted;
			m_hudRoot.SetActive(bWanted);
		}

		int nTVRating = LevelManager.GetTVRating();
		if (nTVRating != m_nShownTVRating)
		{
			m_nShownTVRating = nTVRating;
			m_hudRoot.SetTVRatings(nTVRating);
			m_hudRoot.SetCashEarned(nTVRating / LevelManager.Get.m_nPointsPerSmashBuck);
		}

		// Distance counts only the ground the player covers while playing.
		Vector3 vPlayerPos = LevelManager.GetPlayer1Position();
		vPlayerPos.y = 0.0f;
		if (LevelManager.State == LevelManager.ELevelState.k_ePlaying)
		{
			m_fDistance += Vector3.Distance(vPlayerPos, m_vLastPlayerPos);
		}
		m_vLastPlayerPos = vPlayerPos;
		if ((int)m_fDistance != m_nShownDistance)
		{
			m_nShownDistance = (int)m_fDistance;
			m_hudRoot.SetDistance(m_nShownDistance);
		}

		// Damage is the share of health lost; the bar has one chunk per health chunk.
		CarPhysics carPhysics = LevelManager.GetPlayer1CarPhysics();
		if (carPhysics != null && carPhysics.GetHealth() != m_nShownHealth)
		{
			m_nShownHealth = carPhysics.GetHealth();
			float fDamage = 1.0f - Mathf.Clamp01((float)m_nShownHealth / CarPhysics.k_nMaxHealth);
			m_hudRoot.SetDamage(fDamage, (float)CarPhysics.k_nMaxHealth / carPhysics.GetHealthChunk());
		}
	}

	private void LateUpdate()
	{
		// A place label shows only in a frame its racer was placed on screen.
		for (int i = 0; i < m_racerTransforms.Length; i++)
		{
			GameObject labelObj = m_racerPositionLabels[i].gameObject;
			bool bShow = m_racerPositionFrames[i] == Time.frameCount && m_racerTransforms[i] != null;
			SetHUDItemActive(labelObj, bShow);
			if (bShow)
			{
				Vector3 vScreen = LevelManager.GetCamera().WorldToScreenPoint(m_racerTransforms[i].position + Vector3.up * m_fRacerLabelHeight);
				labelObj.transform.localPosition = ScreenToHUD(vScreen);
			}
		}
	}

	private static Vector3 ScreenToHUD(Vector2 vScreen)
	{
		return new Vector3(vScreen.x - Screen.width * 0.5f, vScreen.y - Screen.height * 0.5f, 0.0f);
	}

	private void SetHUDItemActive(GameObject widget, bool bActive)
	{
		if (widget && NGUITools.GetActive(widget) != bActive)
		{
			NGUITools.SetActive(widget, bActive);
		}
	}

	// pause ==================================================================
	public void PauseButtonPressed()
	{
		if (LevelManager.IsPaused)
		{
			LevelManager.Get.UnPauseGame();
		}
		else
		{
			LevelManager.Get.PauseGame();
		}
	}

	// texts ==================================================================
	public void SetWarningText(string sText)
	{
		m_hudRoot.SetWarningText(sText);
	}

	public void SetTutorialText(string sText)
	{
		m_hudRoot.SetTutorialText(sText);
	}

	public void SetBulletinText(string sText, string sSubText)
	{
		m_hudRoot.SetBulletinText(sText, sSubText);
	}

	public bool IsShowingBulletinText()
	{
		return m_hudRoot.IsShowingBulletinText();
	}

	/// <summary>
	/// Pops the points up over tAt, rising and fading over m_fScoreTextTime; the pool's labels are
	/// used in turn.
	/// </summary>
	public void ShowScoreHUDText(int nPoints, Transform tAt)
	{
		if (m_scoreLabels == null || m_scoreLabels.Length == 0)
		{
			return;
		}

		UILabel label = m_scoreLabels[m_nNextScoreLabel];
		m_nNextScoreLabel = (m_nNextScoreLabel + 1) % m_scoreLabels.Length;

		label.text = "+" + nPoints;
		label.alpha = 1.0f;
		Vector3 vPos = ScreenToHUD(LevelManager.GetCamera().WorldToScreenPoint(tAt.position));
		label.cachedTransform.localPosition = vPos;
		NGUITools.SetActive(label.gameObject, true);

		TweenPosition.Begin(label.gameObject, m_fScoreTextTime, vPos + Vector3.up * m_fScoreTextRise);
		TweenAlpha.Begin(label.gameObject, m_fScoreTextTime, 0.0f).onFinished = OnScoreTextFinished;
	}

	private void OnScoreTextFinished(UITweener tween)
	{
		NGUITools.SetActive(tween.gameObject, false);
	}

	// displays ===============================================================
	public void EnableScoringDisplays(bool bEnable)
	{
		SetHUDItemActive(m_hudRoot.m_factsAndFigures, bEnable);
	}

	public void EnableDamageBar(bool bEnable)
	{
		SetHUDItemActive(m_hudRoot.m_damageBar, bEnable);
	}

	public void SetPowerDisplayActive(bool bActive)
	{
		SetHUDItemActive(m_hudRoot.m_powersDisplayRoot, bActive);
	}

	public void SetPowerDisplay(string sSpriteName, int nNumRemaining)
	{
		m_hudRoot.SetPowerDisplay(sSpriteName, nNumRemaining);
	}

	public void EnableTimer(bool bEnable)
	{
		SetHUDItemActive(m_hudRoot.m_timer, bEnable);
	}

	/// <summary>
	/// The fill shows the share of fDuration left; the label the whole seconds left, rounded up.
	/// </summary>
	public void SetTimer(float fTimeRemaining, float fDuration)
	{
		fTimeRemaining = Mathf.Max(fTimeRemaining, 0.0f);
		if (m_hudRoot.m_timerFillSprite)
		{
			m_hudRoot.m_timerFillSprite.fillAmount = (fDuration > 0.0f) ? fTimeRemaining / fDuration : 0.0f;
		}
		if (m_hudRoot.m_timerLabel)
		{
			m_hudRoot.m_timerLabel.text = Mathf.CeilToInt(fTimeRemaining).ToString();
		}
	}

	// steering hint ==========================================================
	public SteeringHintState GetSteeringHintState()
	{
		return m_eSteeringHintState;
	}

	public void SetSteeringHintState(SteeringHintState eState)
	{
		m_eSteeringHintState = eState;
		bool bCircle = eState >= SteeringHintState.k_eStatic;
		m_hudRoot.EnableSteeringHintBackground(eState != SteeringHintState.k_eNone);
		m_hudRoot.EnableSteeringHint(bCircle);
		m_hudRoot.EnableSteeringHintIcon(eState == SteeringHintState.k_eStatic || eState == SteeringHintState.k_eAnimated);
		m_hudRoot.EnableSteeringHintAnim(eState == SteeringHintState.k_eAnimated || eState == SteeringHintState.k_eTutorial);
	}

	// race start =============================================================
	public int GetNumRaceStartLights()
	{
		return (m_hudRoot.m_raceStartLights != null) ? m_hudRoot.m_raceStartLights.Length : 0;
	}

	/// <summary>
	/// Shows the start lights, all off, or hides them.
	/// </summary>
	public void EnableRaceStart(bool bEnable)
	{
		SetHUDItemActive(m_hudRoot.m_raceStart, bEnable);
		if (bEnable)
		{
			for (int i = 0; i < GetNumRaceStartLights(); i++)
			{
				NGUITools.SetActive(m_hudRoot.m_raceStartLights[i].gameObject, false);
			}
		}
	}

	public void EnableRaceStartLight(int nLight)
	{
		NGUITools.SetActive(m_hudRoot.m_raceStartLights[nLight].gameObject, true);
	}

	// race display ===========================================================
	public void EnableRaceDisplay(bool bEnable)
	{
		SetHUDItemActive(m_hudRoot.m_raceDisplay, bEnable);
	}

	public int GetNumRacerPositions()
	{
		return m_racerTransforms.Length;
	}

	public void SetRacerPositionTransform(int nRacer, Transform tRacer)
	{
		m_racerTransforms[nRacer] = tRacer;
	}

	/// <summary>
	/// Shows the racer's place over it for this frame; the player's place also goes to the race
	/// display's place label through SetPlayerRacePosition.
	/// </summary>
	public void SetRacerPosition(int nRacer, int nPlace)
	{
		m_racerPositionLabels[nRacer].text = ZalnoviaCore.Localise("RACE_PLACE_" + nPlace, k_sSheetTitle);
		m_racerPositionFrames[nRacer] = Time.frameCount;
	}

	public void SetPlayerRacePosition(int nPlace)
	{
		if (m_hudRoot.m_racePositionLabel)
		{
			m_hudRoot.m_racePositionLabel.text = ZalnoviaCore.Localise("RACE_PLACE_" + nPlace, k_sSheetTitle);
		}
	}

	/// <summary>
	/// Points arrow nArrow from the player towards a racer off screen, held inside the screen's
	/// edge (by m_fArrowEdgeMargin) where the racer would be.
	/// </summary>
	public void SetRacerArrow(int nArrow, Vector2 vRacerScreenPos, Vector2 vPlayerScreenPos, Color colour)
	{
		UISprite arrow = m_hudRoot.m_racerArrows[nArrow];
		Vector2 vDir = vRacerScreenPos - vPlayerScreenPos;
		Vector2 vPos = new Vector2(Mathf.Clamp(vRacerScreenPos.x, m_fArrowEdgeMargin, Screen.width - m_fArrowEdgeMargin),
		                           Mathf.Clamp(vRacerScreenPos.y, m_fArrowEdgeMargin, Screen.height - m_fArrowEdgeMargin));
		SetHUDItemActive(arrow.gameObject, true);
		arrow.cachedTransform.localPosition = ScreenToHUD(vPos);
		arrow.cachedTransform.localRotation = Quaternion.Euler(0.0f, 0.0f, Mathf.Atan2(vDir.y, vDir.x) * Mathf.Rad2Deg);
		arrow.color = colour;
	}

	public void DisableRacerArrow(int nArrow)
	{
		SetHUDItemActive(m_hudRoot.m_racerArrows[nArrow].gameObject, false);
	}

	/// <summary>
	/// Places a racer's blip (the player's for nBlip -1) along the race display's track, at
	/// fRaceDistance (0 start, 1 finish).
	/// </summary>
	public void SetRacerBlip(int nBlip, float fRaceDistance, Color colour)
	{
		UISprite blip = (nBlip < 0) ? m_hudRoot.m_playerBlip : m_hudRoot.m_racerBlips[nBlip];
		blip.cachedTransform.localPosition = Vector3.Lerp(m_vBlipTrackStart, m_vBlipTrackEnd, fRaceDistance);
		blip.color = colour;
	}
}
