using UnityEngine;

[AddComponentMenu("NGUI/ZalnoviaExtensions/Circle Bar Segment Marker")]
public class UICircleBarSegmentMarker : MonoBehaviour
{
    public UIWidget m_owningCircleBar;
    public float m_offsetRadius; // Which to offset segment markers in, using the radius 

    Transform mTrans;
    Rect mRect = new Rect();
    UIZalnoviaRoot mRoot;

    private float mAngle = 0.0f;

    private UIWidget[] m_widgets;

    UIZalnoviaRoot root
    {
        get
        {
            if ( mRoot == null )
            {
                mRoot = NGUITools.FindInParents<UIZalnoviaRoot>(gameObject);
            }
            return mRoot;
        }
    }
    
    void Awake ()
    {
        mTrans = transform;
        mRect = new Rect();
    }

    void Start ()
    {
        m_widgets = gameObject.GetComponentsInChildren<UIWidget>();
    }
    
    public void Update()
    {
        UpdateAnchor(mAngle);
    }

    public void SetSegmentAngle( float angle )
    {
        mAngle = angle;
        mTrans.eulerAngles = new Vector3(0,0,angle);
        UpdateAnchor(angle);
        if(m_widgets != null)
        {
            foreach( UIWidget w in m_widgets)
            {
                w.MarkAsChangedLite();
                if(w.panel != null)
                {
                    w.panel.WidgetChanged(w);
                }
            }
        }

        m_widgets = gameObject.GetComponentsInChildren<UIWidget>();
    }

    /// <summary>
    /// Places this marker around the centre of the owning circle bar at the given angle, offset by the radius.
    /// </summary>

    public void UpdateAnchor( float angle)
    {
        if(m_owningCircleBar == null)
        {
            Debug.LogWarning("Circle bar segment marker doesn't know which circle bar it belongs to!",gameObject);
            return;
        }

        //--------------------------------------------------------------------------------

        Transform circleBarTransform = m_owningCircleBar.cachedTransform;
        Vector3   circleBarScale     = circleBarTransform.localScale;
        Vector3   circleBarPosition  = circleBarTransform.localPosition;
        Vector3   circleBarDimensions = (Vector3)m_owningCircleBar.relativeSize;
        Vector3   circleBarPivotOffset = (Vector3) m_owningCircleBar.pivotOffset;

        //--------------------------------------------------------------------------------
        // NGUI's calculation is broken when texture sizes don't match the circle bar sizes.
        // Recalculating the size here.
        //--------------------------------------------------------------------------------

        circleBarPivotOffset.y--;
        circleBarPivotOffset.x *= (m_owningCircleBar.relativeSize.x * circleBarScale.x);
        circleBarPivotOffset.y *= (m_owningCircleBar.relativeSize.y * circleBarScale.y);

        mRect.x = circleBarPosition.x + circleBarPivotOffset.x;
        mRect.y = circleBarPosition.y + circleBarPivotOffset.y;
        mRect.width = circleBarDimensions.x * circleBarScale.x;
        mRect.height = circleBarDimensions.y * circleBarScale.y;

        float cx = (mRect.xMin + mRect.xMax) * 0.5f;
        float cy = (mRect.yMin + mRect.yMax) * 0.5f;

        Vector3 anchorScreenSpace = new Vector3(cx, cy,0.0f);

        //--------------------------------------------------------------------------------

        float canvasModifier = root.customElementScale;

        Quaternion rot = Quaternion.AngleAxis( angle, Vector3.forward);
        Vector3 axis = new Vector3(0,m_offsetRadius * canvasModifier,0);
        Vector3 offset = rot * axis;
        anchorScreenSpace.x += offset.x;
        anchorScreenSpace.y += offset.y;

        // Since scale is sometimes float, rounding is necessary. Without rounding there is a
        // chance of getting two equidistant verts instead of one, which in turn results in NaNs.
        anchorScreenSpace.x = Mathf.Round(anchorScreenSpace.x);
        anchorScreenSpace.y = Mathf.Round(anchorScreenSpace.y);

        // Since coordinates are screen coordinates... but our rectangle might have its own transformation..
        Transform parent = m_owningCircleBar.cachedTransform.parent;        
        if (parent != null)
        {
            anchorScreenSpace = parent.TransformPoint( anchorScreenSpace );
        }

        // Canvas objects can have a Z offset, so we need to keep our Z intact here.
        // Otherwise labels and paper doll were getting clipped.
        anchorScreenSpace.z = mTrans.position.z;

        if (mTrans.position != anchorScreenSpace)
        {
            mTrans.position = anchorScreenSpace;
        }
    }
}
