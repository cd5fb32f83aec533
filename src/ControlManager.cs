/*
 * Keeps one touch control component active at a time on this object, chosen by
 * GameManager.EControlType. Awake fills a lookup array indexed by the enum value, and two pairs of
 * types share one component: kFollow and kPush both map to TouchFollowControl, and kDraw and
 * kGesture both map to TouchDrawControl. SelectControlType turns every found control off, sets the
 * shared component's flags for the chosen type, enables it and records its index. The other
 * methods adjust the draw path or the joy pad side, or hand out a control, and all of them read
 * the array Awake builds, so Awake must run first.
 */
using UnityEngine;

[RequireComponent(typeof(TouchJoyPadControl))]
[RequireComponent(typeof(TouchFollowControl))]

public class ControlManager : MonoBehaviour
{
    /// <summary>
    /// Indexed by the integer value of GameManager.EControlType. A slot is null where GetComponent
    /// found no such component, since only the joy pad and follow controls are required.
    /// </summary>
    MonoBehaviour [] m_controls;

    /// <summary>
    /// Stays -1 until SelectControlType succeeds, so CurrentControlType returns null before then.
    /// </summary>
    int m_nCurrentControlType;

    public MonoBehaviour CurrentControlType
    {
        get { return m_nCurrentControlType != -1 ? m_controls[m_nCurrentControlType] : null; }
    }

    void Awake ()
    {
        m_controls = new MonoBehaviour[7];

        m_controls[(int)GameManager.EControlType.kDPad] = GetComponent<TouchDPadControl>();
        m_controls[(int)GameManager.EControlType.kJoyStick] = GetComponent<TouchJoyPadControl>();
        m_controls[(int)GameManager.EControlType.kTilt] = GetComponent<TouchSliderBarControl>();
        m_controls[(int)GameManager.EControlType.kFollow] = GetComponent<TouchFollowControl>();
        m_controls[(int)GameManager.EControlType.kPush] = GetComponent<TouchFollowControl>();
        m_controls[(int)GameManager.EControlType.kDraw] = GetComponent<TouchDrawControl>();
        m_controls[(int)GameManager.EControlType.kGesture] = GetComponent<TouchDrawControl>();

        m_nCurrentControlType = -1;
    }

    public void SelectControlType(GameManager.EControlType eControlType, bool bRamControlLeft = true, bool bRamControlRight = true)
    {
        // disable all controls
        for (int i = 0; i < m_controls.Length; ++i)
        {
            // Switching each present control on and then off makes Unity run its OnEnable and then
            // its OnDisable, even for one that was already off, and leaves each one disabled.
            if (m_controls[i])
            {
                m_controls[i].enabled = true;
                m_controls[i].enabled = false;
            }
        }

        // enable the specified control

        int nID = (int)eControlType;
        
        // An unavailable type returns here, leaving every found control disabled and the previous
        // index untouched.
        if (m_controls[nID] == null)
        {
            return;
        }
        
        // Because the pairs share one component, their flags are rewritten on every selection; for
        // example, selecting kPush after kFollow switches the same TouchFollowControl to reversed
        // with speed control off.
        switch (eControlType)
        {
            case GameManager.EControlType.kFollow:
                var followControl = (m_controls[(int)eControlType] as TouchFollowControl);
                followControl.m_bReverseControls = false;
                followControl.m_bSpeedControl = true;
                break;
            case GameManager.EControlType.kPush:
                var pushControl = (m_controls[(int)eControlType] as TouchFollowControl);
                pushControl.m_bReverseControls = true;
                pushControl.m_bSpeedControl = false;
                break;
            case GameManager.EControlType.kDraw:
                (m_controls[(int)eControlType] as TouchDrawControl).m_bDynamicControls = false;
                break;
            case GameManager.EControlType.kGesture:
                (m_controls[(int)eControlType] as TouchDrawControl).m_bDynamicControls = true;
                break;
        }

        m_controls[nID].enabled = true;
        m_nCurrentControlType = nID;

        // ram control
        TouchRamControl ramControl = GetComponent<TouchRamControl>();
        // The ram control is optional, and the side flags are applied only when it is present.
        if (ramControl)
        {
            ramControl.m_bLeftSideOfScreenActive = bRamControlLeft;
            ramControl.m_bRightSideOfScreenActive = bRamControlRight;
        }
    }

    public void SetDrawPath(bool bDrawPathOn, bool bAutoAccelerate = false)
    {
        // set the steering value for the draw path
        if (m_controls[(int)GameManager.EControlType.kFollow])
        {
            // set steering value on draw path
            TrajectoryPath drawPath = GetComponent<TrajectoryPath>();
            if (drawPath)
            {
                // The steering scale is 2 while the draw path is on and 1 while it is off. Nothing
                // changes unless both the follow control and a TrajectoryPath are on this object.
                drawPath.m_fSteeringScale = bDrawPathOn ? 2.0f : 1.0f;
                drawPath.m_bAutoAccelerate = bAutoAccelerate;
            }
        }
    }

    public void SetJoyPadOnLeft(bool bIsJoyPadOnLeft)
    {
        // if the joy pad control is requested, we can flip it
        if (m_controls[(int)GameManager.EControlType.kJoyStick])
        {
            var control = (m_controls[(int)GameManager.EControlType.kJoyStick] as TouchJoyPadControl);
            // The centre is mirrored across the screen middle only when its current side differs
            // from the requested one, so repeated calls with the same value leave it alone. For
            // example, 0.2 with a right-side request becomes 0.8, and a second identical call
            // keeps 0.8.
            bool bIsDefaultloyPadOnLeft = control.m_fJoypadCentreX < 0.5f;
            if (bIsJoyPadOnLeft != bIsDefaultloyPadOnLeft)
            {
                control.m_fJoypadCentreX = 1.0f - control.m_fJoypadCentreX;
            }
        }
    }

    public MonoBehaviour GetControl(GameManager.EControlType eControlType)
    {
        // May return null for a missing component, and kFollow and kPush return the same instance.
        return m_controls[(int)eControlType];
    }
}
