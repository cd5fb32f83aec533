/*
 * Keeps a segmented gauge and a number in step with the GameManager's WantedLevel and
 * MaxWantedLevel. Awake subscribes to both change events, caches the child tweens and the starting
 * colours of the optional sprites, then draws once without animation. OnEnable redraws the same
 * way, and OnDestroy unsubscribes. Each event runs RefreshDisplay, which sets the bar's segments
 * and value and picks either the max-level colours or the stored colours. When animated, a
 * coroutine waits the bar's fill time before it writes the label or replays the tweens, so the
 * number changes after the fill finishes.
 */
using System.Collections;
using UnityEngine;

///<summary>
/// Displays a wanted level using a circular gauge.
///</summary>
[AddComponentMenu("Bandits UI/Wanted Level Display")]
public class UIWantedLevelDisplay : MonoBehaviour
{
    /// <summary>
    /// Found lazily by the first RefreshDisplay through GetComponent on this object, and the bar's
    /// fill colour is stored at that moment.
    /// </summary>
    private UICircularBar   m_circularBar = null;

    public UILabel          m_label       = null;   // Label containing wanted number.
    /// <summary>
    /// When assigned, the new number is written here while it is hidden, and revealing it is left
    /// to the tweens replayed after the pause. When null, m_label itself is rewritten.
    /// </summary>
    public UILabel          m_newLabel    = null;   // New label to be used as a swap.
    public Color            m_maxWantedColour = new Color(1.0f, 0.0f, 0.0f, 1.0f);
    public Color            m_maxWantedBackgroundColour = new Color(0.5f, 0.0f, 0.0f, 1.0f);
    public UISprite         m_background = null;
    public UISprite         m_centreCircle = null;
    public UISprite         m_copBadgeLeft = null;
    public UISprite         m_copBadgeRight = null;
    /// <summary>
    /// Tweens on these two objects replay only when the two labels' texts differ, so the number
    /// swap animates only on a real change.
    /// </summary>
    public GameObject       m_labelTweens = null;
    public GameObject       m_newLabelTweens = null;

    /// <summary>
    /// Like the other originals below, this is captured before any max-level tint so the normal
    /// look can be restored. The bar's own colour is captured in RefreshDisplay.
    /// </summary>
    private Color           m_originalBarColour;
    private Color           m_originalLabelColour;
    private Color           m_originalBackgroundColour;
    private Color           m_originalCentreCircleColour;
    private Color           m_originalCopBadgeLeftColour;
    private Color           m_originalCopBadgeRightColour;

    UITweener[]             m_tweens;

    void Awake()
    {
        // Listen to events about changes to the wanted level and the max wanted level.
        ZalnoviaSingleton<GameManager>.Get.WantedLevelChanged += this.OnWantedLevelChanged;
        ZalnoviaSingleton<GameManager>.Get.MaxWantedLevelChanged += this.OnMaxWantedLevelChanged;
        
        // Collected once, so tweens added to the hierarchy later are never played or stopped.
        m_tweens = this.gameObject.GetComponentsInChildren<UITweener>();

        if (m_label == null)
        {
            m_label = gameObject.GetComponentInChildren<UILabel>();
        }

        this.StoreOptionalMaxWantedElementColours();
        this.RefreshDisplay(false);
    }
    void OnEnable() 
    {
        this.RefreshDisplay(false);
    }
    void OnDestroy()
    {
        // Unsubscribes only while the singleton still exists.
        if (ZalnoviaSingleton<GameManager>.Exists)
        {
            ZalnoviaSingleton<GameManager>.Get.WantedLevelChanged -= this.OnWantedLevelChanged;
            ZalnoviaSingleton<GameManager>.Get.MaxWantedLevelChanged -= this.OnMaxWantedLevelChanged;
        }
    }

    private void StoreOptionalMaxWantedElementColours()
    {
        
        if (m_background != null)
        {
            m_originalBackgroundColour = m_background.color;
        }
        if (m_centreCircle != null)
        {
            m_originalCentreCircleColour = m_centreCircle.color;
        }
        if (m_copBadgeLeft != null)
        {
            m_originalCopBadgeLeftColour = m_copBadgeLeft.color;
        }
        if (m_copBadgeRight != null)
        {
            m_originalCopBadgeRightColour = m_copBadgeRight.color;
        }
        if (m_label != null)
        {
            m_originalLabelColour = m_label.color;
        }
    }
    private void SetOptionalMaxWantedElementColours(bool isMaxWantedLevel)
    {
        if (m_background != null)
        {
            Color colour = isMaxWantedLevel ?
                    m_maxWantedBackgroundColour :
                    m_originalBackgroundColour;
            // Only RGB switches and alpha always keeps the stored value. For example, a background
            // at alpha 0.6 becomes (0.5, 0, 0, 0.6) at max level.
            colour.a = m_originalBackgroundColour.a;
            m_background.color = colour;
            
        }
        if (m_centreCircle != null)
        {
            Color colour = isMaxWantedLevel ?
                    m_maxWantedColour :
                    m_originalCentreCircleColour;
            colour.a = m_originalCentreCircleColour.a;
            m_centreCircle.color = colour;
        }
        if (m_copBadgeLeft != null)
        {
            Color colour = isMaxWantedLevel ?
                    m_maxWantedColour :
                    m_originalCopBadgeLeftColour;
            colour.a = m_originalCopBadgeLeftColour.a;
            m_copBadgeLeft.color = colour;
        }
        if (m_copBadgeRight != null)
        {
            Color colour = isMaxWantedLevel ?
                    m_maxWantedColour :
                    m_originalCopBadgeRightColour;
            colour.a = m_originalCopBadgeRightColour.a;
            m_copBadgeRight.color = colour;
        }
    }

    // Updates the values being displayed by this widget. Uses a bar fill tween if bAnimated is true.
    private void RefreshDisplay(bool bAnimated)
    {
        int wantedLevel = ZalnoviaSingleton<GameManager>.Get.WantedLevel;
        int maxWantedLevel = ZalnoviaSingleton<GameManager>.Get.MaxWantedLevel;
        // Exact equality, so wanted 5 of max 5 turns red, but a level above the max would not.
        bool isMaxWantedLevel = wantedLevel == maxWantedLevel;

        this.SetOptionalMaxWantedElementColours(isMaxWantedLevel);

        if (!m_circularBar)
        {
            m_circularBar = this.gameObject.GetComponent<UICircularBar>();
            // Read straight after the lookup, before any tint is applied, so it holds the bar's
            // normal fill colour.
            if (m_circularBar)
            {
                m_originalBarColour = m_circularBar.m_fillBarSprite.color;
            }

            if (!m_circularBar)
            {
                Debug.LogWarning("Wanted Level Display doesn't have a circular bar");
            }
        }

        if (m_circularBar)
        {
            m_circularBar.SetNumSegments(maxWantedLevel, bAnimated);
            m_circularBar.SetValue(wantedLevel, bAnimated);
        }

        if(m_label)
        {
            if (m_newLabel != null)
            {
                m_newLabel.text = wantedLevel.ToString();
                m_newLabel.color = isMaxWantedLevel ? m_maxWantedColour : m_originalLabelColour;
                m_label.alpha = 1.0f;
                // m_label stays fully visible and the new text is hidden until the tweens run.
                m_newLabel.alpha = 0.0f;
            }

            Color barColour = isMaxWantedLevel ? m_maxWantedColour : m_originalBarColour;
            if (bAnimated)
            {
                // The max flag is fixed now, but the coroutine re-reads the level after the pause.
                this.StartCoroutine(this.UpdateLabelAfterPause(m_circularBar ? m_circularBar.m_fFillTime : 0.0f, isMaxWantedLevel));

                // Tween to new colour.
                if (m_circularBar)
                {
                    TweenColor.Begin(m_circularBar.m_fillBarSprite.gameObject, m_circularBar.m_fFillTime, barColour);
                }

                // Stops any tweens in mid-play, and the coroutine later resets and restarts them
                // from the beginning.
                foreach (var tween in m_tweens)
                {
                    tween.enabled = false;
                }
            }
            else
            {
                // The unanimated path applies the text, the label colour and the bar colour at
                // once, with no tweens.
                m_label.text = wantedLevel.ToString();
                m_label.color = isMaxWantedLevel ? m_maxWantedColour : m_originalLabelColour;
                if (m_circularBar)
                {
                    m_circularBar.m_fillBarSprite.color = barColour;
                }
            }
        }
    }

    private IEnumerator UpdateLabelAfterPause(float pause, bool isMaxWantedLevel)
    {
        yield return new WaitForSeconds(pause);

        // Re-read after the wait so the fallback label shows the latest level, even if it changed
        // during the pause.
        int wantedLevel = ZalnoviaSingleton<GameManager>.Get.WantedLevel;
        if (m_newLabel != null)
        {
            // Equal when, for example, only the max level changed. The label tweens are then
            // skipped.
            bool wantedLevelChanged = string.Compare(m_label.text, m_newLabel.text) != 0;

            //If a label has been swapped then play each tween individually
            foreach (UITweener tween in m_tweens)
            {
                // Tweens outside the two label tween objects always replay, while the label tweens
                // replay only when the number changed.
                if(wantedLevelChanged ||
                    (tween.gameObject != m_labelTweens && tween.gameObject != m_newLabelTweens))
                {
                    tween.Reset();
                    tween.Play(true);
                }
            }
        }
        else
        {
            //Default to old method if new label is not available
            m_label.text = wantedLevel.ToString();
            m_label.color = isMaxWantedLevel ? m_maxWantedColour : m_originalLabelColour;
        }
    }

    private void OnWantedLevelChanged(int wantedLevel)
    {
        // Animates only when active in the hierarchy, because Unity cannot start a coroutine on an
        // inactive object. Otherwise the display updates instantly.
        RefreshDisplay(gameObject.activeInHierarchy);
    }

    private void OnMaxWantedLevelChanged(int maxWantedLevel)
    {
        RefreshDisplay(gameObject.activeInHierarchy);
    }
}
