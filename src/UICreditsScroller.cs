using UnityEngine;

/// <summary>
/// Attach this script to a UIPanel.
/// </summary>

[AddComponentMenu("Bandits UI/Credits Scroller")]
public class UICreditsScroller : MonoBehaviour
{
    public GameObject   m_creditsRoot;
    public UILabel      m_textLabel;

    private UIPanel     m_panel;

    public float        m_fPixelsPerSecond = 10.0f;

    void Awake()
    {
    }

    void Start()
    {

    }

    void OnEnable()
    {
        SetUpScroll();
    }

    public void SetUpScroll()
    {
        if(m_panel == null)
        {
            m_panel = GetComponent<UIPanel>();

            if(m_panel == null)
            {
                Debug.LogError("Credits Scroller isn't on a Panel");
            }
        }

        if(m_textLabel != null)
        {
            if(string.IsNullOrEmpty(m_textLabel.text))
            {
                m_textLabel.text = ZalnoviaCore.Localise("CREDITS_TEXT","Credits");
            }
        }
        else
        {
            Debug.LogError("Credits Scroller doesn't have a text label");
        }

        float panelMinY = m_panel.clipRange.w;

        // Move our scroll to the start position, half a panel height below the centre.
        transform.localPosition = new Vector3(0, -panelMinY * 0.5f, 0 );

        // Calculate how long we will take to move the total scrolling distance. This is the text height plus 
        // one and a half panel heights, so that we start with it all below the panel, and scroll until its all above the panel.
        Bounds textBounds = NGUIMath.CalculateRelativeWidgetBounds(transform);
        float totalScrollDist = textBounds.size.y + panelMinY * 1.5f;

        float totalScrollTime = totalScrollDist / m_fPixelsPerSecond;
        Vector3 endPos = transform.localPosition + new Vector3(0, totalScrollDist, 0);

        TweenPosition.Begin(gameObject,totalScrollTime, endPos);

        // We want to turn off the scroll after it has finished.
        StartCoroutine(DoSomethingAtEndOfCredits(totalScrollTime));
    }

    System.Collections.IEnumerator DoSomethingAtEndOfCredits(float credisDuration)
    {
        yield return new WaitForSeconds(credisDuration);

        NGUITools.SetActive(m_creditsRoot,false);
    }


    void Update()
    {
    }
}
