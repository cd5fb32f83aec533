/*
 * Drives a circular progress bar whose fill sprite shows a value counted in segments, with markers
 * splitting the circle into equal parts. Marker objects are built once from a Resources prefab, up
 * to the maximum count, and each one is pointed at the fill sprite. When no marker prefab name is
 * set, a prebaked sprite named by a base name plus the segment count is shown instead. SetValue
 * leaves the fill alone until SetNumSegments has set a nonzero count, and every count change
 * applies the stored value again.
 */
using UnityEngine;

[AddComponentMenu("Bandits UI/Circular Progress Bar")]
public class UICircularBar : MonoBehaviour
{
    public string m_segmentMarkerPrefabName;
    public UISprite m_preBakedSegmentSprite;
    public string m_sPreBakedSpriteName;
    public UISprite m_fillBarSprite;
    public int m_nMaxSegments = 10;
    public float m_fFillTime = 1.0f;

    private UICircleBarSegmentMarker[]  m_oSegmentMarkers;
    /// <summary>
    /// Measured in segments, not as a fraction, and kept even while the count is zero so a later
    /// count change can apply it.
    /// </summary>
    private float                       m_fValue = 0f;

    private int                         m_nNumSegments = 0;

    private UIZalnoviaRoot                 mRoot;

    void Awake()
    {
        // Markers exist from Awake onwards, but this SetValue changes nothing because the segment
        // count is still zero.
        CreateSegments(false);
        SetValue(m_fValue,false);
    }
    
    void Start()
    {
        if(!mRoot)
        {
            mRoot = NGUITools.FindInParents<UIZalnoviaRoot>(gameObject);
        }
    }

    /// <summary>
    /// The null check means markers are built on the first call only, so later calls just look up
    /// the root. Only calls with bDoCleanup set, as from SetNumSegments, tell the root that
    /// patching has finished.
    /// </summary>
    void CreateSegments( bool bDoCleanup )
    {
        if(!mRoot)
        {
            mRoot = NGUITools.FindInParents<UIZalnoviaRoot>(gameObject);
        }

        if(m_oSegmentMarkers == null)
        {
            if(m_nMaxSegments > 0)
            {
                if(!string.IsNullOrEmpty(m_segmentMarkerPrefabName))
                {
                    m_oSegmentMarkers = new UICircleBarSegmentMarker[m_nMaxSegments];

                    GameObject lineSpritePrefab = Resources.Load( m_segmentMarkerPrefabName, typeof(GameObject) ) as GameObject;
                    if(lineSpritePrefab != null)
                    {
                        for(int i = 0; i < m_nMaxSegments; ++i)
                        {
                            GameObject obj = NGUITools.AddChild(gameObject,lineSpritePrefab);
                            obj.name = "CircleBarSegmentMarker" + i;
                            Vector3 lp = obj.transform.localPosition;
                            lp.z = -1;
                            obj.transform.localPosition = lp;
                            NGUITools.SetActive(obj,true);

                            if(mRoot)
                            {
                                mRoot.PatchUpAtlasAndFontReferences(obj);
                            }

                            UICircleBarSegmentMarker segComponent = obj.GetComponent<UICircleBarSegmentMarker>();
                            // Markers are placed around the fill sprite's rectangle, not around
                            // this object.
                            segComponent.m_owningCircleBar = m_fillBarSprite;
                        
                            m_oSegmentMarkers[i] = segComponent;
                        }

                        if(mRoot && bDoCleanup)
                        {
                            mRoot.FinishedPatchingRefs();
                        }
                    }
                }
            }
        }
    }

    public void SetNumSegments( int numSegments, bool bAnimated )
    {
        if(numSegments > m_nMaxSegments)
        {
            Debug.LogWarning("Trying to set a Circular Bar's number of segments to more than its maximum. It'll look weird.");
        }

        if(m_nNumSegments != numSegments)
        {
            m_nNumSegments = numSegments;
            
            CreateSegments(true);

            if(m_oSegmentMarkers != null)
            {
                // For example, 4 segments give 90 degrees, so markers sit at 0, 90, 180 and 270,
                // and the markers past the count are hidden.
                float dAngle = 360.0f/m_nNumSegments;
                for(int i = 0; i < m_nMaxSegments; ++i)
                {
                    if(i < m_nNumSegments)
                    {
                        NGUITools.SetActive(m_oSegmentMarkers[i].gameObject, true);
                        m_oSegmentMarkers[i].SetSegmentAngle(i * dAngle);
                    }
                    else
                    {
                        NGUITools.SetActive(m_oSegmentMarkers[i].gameObject, false);
                    }
                }
            }
            else if(m_preBakedSegmentSprite != null)
            {
                // For example, six segments select the base name followed by "6".
                string spriteName = m_sPreBakedSpriteName + numSegments.ToString();
                m_preBakedSegmentSprite.spriteName = spriteName;
            }

            SetValue(m_fValue,bAnimated);
        }
    }

    public void SetValue( float newValue, bool bAnimated )
    {
        m_fValue = newValue;

        if(m_nNumSegments != 0)
        {
            // A value of 3 with 6 segments gives a fill of 0.5, half the circle.
            float normalisedValue = m_fValue/m_nNumSegments;

            // An inactive object gets the fill set at once instead of tweened.
            if(bAnimated && gameObject.activeInHierarchy)
            {
                TweenFillAmount.Begin(m_fillBarSprite.gameObject, m_fFillTime, normalisedValue );
            } 
            else 
            {
                m_fillBarSprite.fillAmount = normalisedValue;
            }
        }
    }

    public float GetValue()
    {
        return m_fValue;
    }
}
