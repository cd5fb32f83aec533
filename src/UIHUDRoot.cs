/*
 * Drives the in-game HUD. Gameplay code pushes values through the public setters, which format
 * them (often with localised format strings) into NGUI labels and sprites and show or hide widgets
 * as needed. Most setters check their widget reference first, so unassigned widgets are skipped.
 * Awake caches the tweeners of the damage fill sprite and of each damage chunk, and Start hooks
 * the pause button and clears the bulletins. SetDamage replays those cached tweeners, then either
 * tweens the fill directly or lets a coroutine later snap the fill to the shared target value and
 * hide the chunk.
 */
using System.Collections;
using UnityEngine;

[AddComponentMenu("Bandits UI/HUD Root")]
public class UIHUDRoot : MonoBehaviour
{
    public  GameObject		m_hudRoot 					= null;
    public  UILabel 		m_TVRatingsLabel			= null;
    public  UILabel			m_scoreMultiplierLabel		= null;
    public  UILabel			m_cashLabel					= null;
    public  UILabel			m_distanceLabel				= null;
	public  GameObject		m_powersDisplayRoot			= null;
	public  UILabel			m_powersLabel				= null;
	public  UISprite		m_powersIcon				= null;
	public  UILabel			m_bulletinLabel				= null;
	public  UILabel			m_subBulletinLabel			= null;
	public  UILabel			m_warningLabel				= null;
	public	GameObject		m_bulletinLabelBackground	= null;
    public  GameObject      m_factsAndFigures           = null;
    public  GameObject      m_messages                  = null;
    public  UILabel         m_tutorialTextLabel         = null;
    public  GameObject      m_tutorialTextLabelBackground = null;
    public  GameObject      m_pauseButton               = null;
	public	UISprite		m_pauseButtonSprite			= null;
	/// <summary>
	/// Sprite names that OnPauseButton swaps onto m_pauseButtonSprite: the play sprite while
	/// paused, the pause sprite otherwise.
	/// </summary>
	public	string 			m_sPauseButtonTexture		= "PauseButton";
	public	string 			m_sPlayButtonTexture		= "PlayButton";
    public  GameObject      m_arrowCircle               = null;            // touch left & right hint triangles
    public  GameObject      m_touchCircle               = null;            // big circle for touch hint
    public  GameObject      m_touchCircleIcon           = null;            // icon 
    public  GameObject      m_timedSwapTimer            = null;            // Timed powerup swap timer
    public  UISprite        m_timedSwapFillSprite       = null;
    public  UILabel         m_timedSwapLabel            = null;
    public  GameObject      m_timer                     = null;           
    public  UISprite        m_timerFillSprite           = null;
    public  UILabel         m_timerLabel                = null;           
	public	GameObject		m_steeringHintBackground	= null;
    private Animation       m_steeringHintAnim          = null;
    public  UILabel         m_debugTimeLabel            = null;
    public  GameObject      m_debugTimeDisplay          = null;            // debug time on play
    public  GameObject      m_damageBar                 = null;
    public  UISprite        m_damageBarFillSprite       = null;
    /// <summary>
    /// SetDamage blends between these two colours by the target fill value, so a target of 0 gives
    /// the empty colour and 1 gives the full colour.
    /// </summary>
    public	Color			m_damageBarEmptyColour;
    public	Color			m_damageBarFullColour;
	public	float			m_damageBarTweenTime		= 0.75f;
	public	TweenAlpha		m_damageBarTween			= null;
    /// <summary>
    /// Chunk objects indexed by damage level in SetDamage; after Awake each one starts inactive and
    /// is shown only while its tear-off tweens play.
    /// </summary>
    public  GameObject[]    m_damageChunks              = null;
	public	GameObject		m_raceStart					= null;
	public	UISprite[]		m_raceStartLights			= null;
	public 	GameObject		m_raceDisplay				= null;
	public	UISprite[]		m_racerArrows				= null;
	public	UISprite[]		m_racerBlips				= null;
	public	UISprite		m_playerBlip				= null;
	public	UILabel			m_racePositionLabel			= null;
    /// <summary>
    /// Localised cash format, cached in Start and loaded lazily by SetCashEarned if that method is
    /// called first.
    /// </summary>
    private string			m_localisedCashString		= null;
    private const string	k_sSheetTitle				= "FrontEnd";
 	/// <summary>
 	/// Fill amount the damage bar is heading to, clamped to [0,1]. ReplaceDamageChunkAfterTime
 	/// reads it when its wait ends, so it applies the latest value set by SetDamage rather than the
 	/// value from its own hit.
 	/// </summary>
 	private float 			m_fTargetDamageValue 		= 0.0f;
    private UITweener[]     m_damageBarTweens           = null;
    /// <summary>
    /// One tweener array per entry of m_damageChunks, at the same index; an entry stays null where
    /// the chunk slot is null.
    /// </summary>
    private UITweener[][]   m_damageChunkTweens         = null;

    private void Awake()
	{
        // grab the touch input animation system
        if (m_touchCircle)
        {
            // Cached so EnableSteeringHintAnim can toggle it later; this stays null if the touch
            // circle has no Animation component.
            m_steeringHintAnim = m_touchCircle.GetComponent<Animation>();	
        }

        // damage bar to be "filled" from emptyness to fullness
        // - grab tweener components & assign default/starting values
        if (m_damageBarFillSprite)
        {
	        m_damageBarFillSprite.fillAmount = 0.0f;
            // Cached once here; SetDamage sorts these by tweenGroup on each hit.
            m_damageBarTweens = m_damageBarFillSprite.gameObject.GetComponentsInChildren<UITweener>();
        }

        // damage chunks, grab tweeners so we can play them back when damage is applied
        if (m_damageChunks!=null)
        {
            m_damageChunkTweens = new UITweener[m_damageChunks.Length][];
            for (int chunk = 0; chunk < m_damageChunks.Length; ++chunk)
            {
                if (m_damageChunks[chunk] != null)
                {
                    // this is needed to get at all components below (even inactive ones)
                    NGUITools.SetActive(m_damageChunks[chunk], true);
                    m_damageChunkTweens[chunk] = m_damageChunks[chunk].GetComponentsInChildren<UITweener>();
                    // Deactivated again so every chunk starts hidden, whatever its state in the
                    // scene.
                    NGUITools.SetActive(m_damageChunks[chunk], false);
                }
            }
        }
	}

    // Use this for initialization
    private void Start()
    {
		if(m_pauseButton)
		{
			UIEventListener.Get(m_pauseButton).onClick += OnPauseButton;
		}

        // Clear bulletins
        SetBulletinText(null);

        // Cached for SetCashEarned; if the lookup gives null, that method looks it up again on its
        // next call.
        m_localisedCashString = ZalnoviaCore.Localise("SMASH_BUCKS_FORMAT", k_sSheetTitle);
    }

	public void SetActive( bool bActive )
	{
		if (m_hudRoot)
			NGUITools.SetActive(m_hudRoot, bActive);
	}

    public void SetTVRatings(int tvRatings)
    {
        if (m_TVRatingsLabel)
        {
            // The "n0" format adds group separators and drops decimals, e.g. 1234567 shows as
            // 1,234,567 in a culture that groups with commas.
            m_TVRatingsLabel.text = tvRatings.ToString("n0");
        }
    }

    public void SetCashEarned(int cashEarned)
    {
        if (m_cashLabel)
        {
            // Covers calls that arrive before Start has cached the format.
            if (m_localisedCashString == null)
            {
                m_localisedCashString = ZalnoviaCore.Localise("SMASH_BUCKS_FORMAT", k_sSheetTitle);
            }
            m_cashLabel.text = string.Format(m_localisedCashString, cashEarned);
        }
    }

    public void SetScoreMultiplier(float multiplier)
    {
        if (m_scoreMultiplierLabel)
        {
            // Unlike the cash format, this format string is looked up again on every call.
            m_scoreMultiplierLabel.text = string.Format(ZalnoviaCore.Localise("SCORE_MULTIPLIER_FORMAT", k_sSheetTitle), multiplier);
        }
    }

    public void SetDistance(int distance)
    {
        if (m_distanceLabel)
        {
            m_distanceLabel.text = string.Format(ZalnoviaCore.Localise("DISTANCE_FORMAT", k_sSheetTitle), distance);
        }
    }

    public void SetPowerDisplay(string spriteName, int numRemaining)
    {
        if (m_powersLabel)
        {
            m_powersLabel.text = numRemaining.ToString();
        }

        if (m_powersIcon)
        {
            m_powersIcon.spriteName = spriteName;
        }
    }

    /// <summary>
    /// Calls NGUITools.SetActive only when the widget's active state differs from the one
    /// requested; a missing widget is ignored.
    /// </summary>
    private void SetHUDItemActive(GameObject widget, bool active)
    {
        if (widget && NGUITools.GetActive(widget) != active)
        {
            NGUITools.SetActive(widget, active);
        }
    }
	
	private void OnPauseButton( GameObject widget )
	{
	    // The pause request is handled before the sprite is chosen, so LevelManager.IsPaused is
	    // read after the press has taken effect.
	    IngameHUD thisIngameHUD = LevelManager.Get.GetIngameHUD();
		thisIngameHUD.PauseButtonPressed();
		
		if( m_pauseButtonSprite != null )
		{
			if(LevelManager.IsPaused )
			{
				m_pauseButtonSprite.spriteName = m_sPlayButtonTexture;
			}
			else
			{
				m_pauseButtonSprite.spriteName = m_sPauseButtonTexture;
			}
		}
	}

    public void SetBulletinText(string bulletinText, string subBulletinText=null)
    {
        // Both the main label and its background are required; if either is missing nothing
        // changes, including the sub-bulletin.
        if (m_bulletinLabel == null || m_bulletinLabelBackground == null)
        {
            return;
        }

        // Null hides the label and its background but leaves the old text in the label; an empty
        // string still shows them.
        if (bulletinText == null)
        {
            NGUITools.SetActive(m_bulletinLabel.gameObject, false);
            NGUITools.SetActive(m_bulletinLabelBackground.gameObject, false);
        }
        else
        {
            NGUITools.SetActive(m_bulletinLabel.gameObject, true);
            NGUITools.SetActive(m_bulletinLabelBackground.gameObject, true);
            m_bulletinLabel.text = bulletinText;
        }

        // The sub-bulletin is optional and handled after the main one. A null subBulletinText,
        // which is the default, hides it, so a call with one argument also clears any earlier
        // sub-text.
        if (m_subBulletinLabel == null)
        {
            return;
        }

        if (subBulletinText == null)
        {
            NGUITools.SetActive(m_subBulletinLabel.gameObject, false);
        }
        else
        {
            NGUITools.SetActive(m_subBulletinLabel.gameObject, true);
            m_subBulletinLabel.text = subBulletinText;
        }
    }

	public bool IsShowingBulletinText()
	{
		// True only when the label exists, is active in the hierarchy and has non-empty text, so a
		// bulletin set to "" counts as not showing.
		return ( m_bulletinLabel != null && m_bulletinLabel.gameObject.activeInHierarchy && !string.IsNullOrEmpty(m_bulletinLabel.text) );
	}

    public void SetTutorialText(string text)
    {
        if (m_tutorialTextLabel == null || m_tutorialTextLabelBackground == null)
        {
            return;
        }

        // Null hides the label and its background; any other text shows both.
        if (text == null)
        {
            NGUITools.SetActive(m_tutorialTextLabel.gameObject, false);
            NGUITools.SetActive(m_tutorialTextLabelBackground, false);
        }
        else
        {
            NGUITools.SetActive(m_tutorialTextLabel.gameObject, true);
            NGUITools.SetActive(m_tutorialTextLabelBackground, true);
            m_tutorialTextLabel.MakePixelPerfect();
            m_tutorialTextLabel.text = text;
        }
    }

    public void SetWarningText(string warningText)
    {
        if (m_warningLabel == null)
        {
            return;
        }

        if (warningText == null)
        {
            NGUITools.SetActive(m_warningLabel.gameObject, false);
        }
        else
        {
            NGUITools.SetActive(m_warningLabel.gameObject, true);
            m_warningLabel.text = warningText;
        }
    }

    public void EnableSteeringHint(bool bEnable)
    {
        if (m_touchCircle != null)
        {
            NGUITools.SetActive(m_touchCircle, bEnable);
        }
    }

	public void EnableSteeringHintBackground(bool bEnable)
	{
		if(m_steeringHintBackground != null )
		{
			NGUITools.SetActive(m_steeringHintBackground, bEnable);
		}
	}

    /// <summary>
    /// Toggles only the Animation component cached in Awake; does nothing if the touch circle was
    /// unassigned or had no Animation.
    /// </summary>
    public void EnableSteeringHintAnim(bool bEnable)
    {
        if (m_steeringHintAnim)
        {
            m_steeringHintAnim.enabled = bEnable;
        }
    }

    public void EnableSteeringHintIcon(bool bEnable)
    {
        if (m_touchCircleIcon)
        {
            NGUITools.SetActive(m_touchCircleIcon, bEnable);
        }
    }

    /// <summary>
    /// damage is a fraction of total health. With maxNumHealthChunks = 4 and damage 0.5: the target
    /// fill is 0.5 / 0.75 ≈ 0.667, the player is not about to die (that needs 0.75), and the chunk
    /// index is floor((0.5 - 0.25) * 4) = 1.
    /// </summary>
    public void SetDamage(float damage, float maxNumHealthChunks)
    {
        // The target damage value for the fill amount.
        // The whole fill amount is divided by the number of chunks, so remove 1 chunk worth for the scale.
        m_fTargetDamageValue = Mathf.Clamp01(damage / (1.0f - (1.0f/maxNumHealthChunks)));
        // True once damage reaches all but the last chunk, e.g. 0.75 or more with 4 chunks; it
        // switches the tweenGroup 1 tweens below.
        bool bAboutToDie = damage >= (maxNumHealthChunks - 1) / maxNumHealthChunks;

        if (m_damageChunks != null)
        {
            int numHealthChunks = m_damageChunks.Length;
            float chunkAmount = 1.0f / maxNumHealthChunks;

            // ( x - (AMOUNT/CHUNKS) * CHUNKS )
            // Note this also automatically rounds down which is required below.
            float amountRemoving = damage - chunkAmount;
            float intCalc = amountRemoving * maxNumHealthChunks;

            // Damage below one chunk gives a negative floor, e.g. 0.2 with 4 chunks gives
            // floor(-0.2) = -1. That, or an index past the array, falls to the else branch and
            // tweens the fill directly.
            int damageFloor = Mathf.FloorToInt(intCalc);
            if (damageFloor >= 0 && damageFloor < numHealthChunks)
            {
                GameObject damageChunk = m_damageChunks[damageFloor];

                if (damageChunk != null)
                {
                    // The chunk is activated before its tweens restart so that they play on a
                    // visible object.
                    NGUITools.SetActive(damageChunk, true);

                    float maxDelay = 0.0f;

                    // Start playing back the custom animation for the tweens
                    foreach (UITweener tween in m_damageChunkTweens[damageFloor])
                    {
                        // Each tween restarts from its beginning; the longest delay plus duration
                        // becomes the wait before the chunk is swapped out.
                        tween.Reset();
                        tween.Play(true);

                        // The length of time the damage chunk takes to replace the damage fill sprite
                        float totalLength = tween.delay + tween.duration;
                        if (totalLength > maxDelay)
                        {
                            maxDelay = totalLength;
                        }
                    }

                    // "Destroy" the damage chunk after the custom tween has played - SetActive helps ensure it stays "destroyed"
                    // We'll kick off the "destroy" coroutine only if there is a non-zero length of time.
                    if (maxDelay > 0.0f)
                    {
                        StartCoroutine(ReplaceDamageChunkAfterTime(damageChunk, maxDelay));
                    }
                }
            }
            else
            {
                // No chunk matches this damage level, so the fill sprite tweens straight to the
                // target instead of waiting for a coroutine.
                TweenFillAmount.Begin(m_damageBarFillSprite.gameObject, m_damageBarTweenTime, m_fTargetDamageValue);            
            }
        }

        if (m_damageBarTweens != null)
        {
            for (int tweenIndex = 0; tweenIndex < m_damageBarTweens.Length; tweenIndex++)
            {
                UITweener tween   = m_damageBarTweens[tweenIndex];
                // Group 0 tweens replay on every hit, group 1 tweens stay enabled only while
                // bAboutToDie holds, and any other group only logs a warning.
                switch (tween.tweenGroup)
                {
                    case 0:
                        tween.enabled = true;
                        tween.Reset();
                        tween.Play(true);
                        break;

                    case 1:
                        tween.enabled = bAboutToDie;
                        break;

                    default:
                        Debug.LogWarning("Unrecognised Tween Group " + tween.gameObject);
                        break;
                }
            }
        }

        // The colour follows the target fill, e.g. a target of 0.667 gives a colour two thirds of
        // the way toward the full colour.
        Color targetColor = Color.Lerp(m_damageBarEmptyColour, m_damageBarFullColour, m_fTargetDamageValue);
        TweenColorPreserveAlpha.Begin(m_damageBarFillSprite.gameObject, m_damageBarTweenTime, targetColor);
	}

    /// <summary>
    /// Started once per chunk hit from SetDamage, with the longest tween length of that chunk as
    /// fSeconds.
    /// </summary>
    private IEnumerator ReplaceDamageChunkAfterTime(GameObject damageChunkObj, float fSeconds)
    {
        // Small delay to let the damage chunk expand
        yield return new WaitForSeconds(fSeconds);

        // Swap the damage chunk for the current damage fill providing the illusion the chunk was torn away
        m_damageBarFillSprite.fillAmount = m_fTargetDamageValue;
        // The chunk is hidden only after the fill has jumped, so no gap shows between the chunk
        // and the new fill.
        NGUITools.SetActive(damageChunkObj, false);
    }
}
