/*
 * Drives a CarPhysics with four on-screen direction buttons. Each Update clears the pressed flags
 * and sets them from active touches, else from the held left mouse button, else from the Vertical
 * and Horizontal axes. ApplyControls then turns the flags into throttle and steering. Button
 * positions and size are fractions of the screen, so the hit areas scale with resolution.
 */
using UnityEngine;

[RequireComponent(typeof(CarPhysics))]
[RequireComponent(typeof(TrajectoryPath))]
public class TouchDPadControl : MonoBehaviour 
{
	public Texture	m_dPadUpTexture;
	public Texture	m_dPadDownTexture;
	public Texture	m_dPadLeftTexture;
	public Texture	m_dPadRightTexture;
	public float	m_fDPadButtonSize			= 0.17f;
	public float	m_fDPadButtonMovement		= 0.01f;
	
	public Vector2	m_vDPadUpPosition			= new Vector2(0.68f,0.75f);
	public Vector2	m_vDPadDownPosition			= new Vector2(0.83f,0.75f);
	public Vector2	m_vDPadLeftPosition			= new Vector2(0.02f,0.75f);
	public Vector2	m_vDPadRightPosition		= new Vector2(0.17f,0.75f);
	
	private CarPhysics m_carPhysics;
	private TrajectoryPath m_trajectoryPath;
	private bool m_bUpPressed;
	private bool m_bDownPressed;
	private bool m_bLeftPressed;
	private bool m_bRightPressed;
	#region MonoBehaviour
	void Awake()
	{
		m_carPhysics = transform.GetComponent<CarPhysics>();
		m_trajectoryPath = transform.GetComponent<TrajectoryPath>();
		Input.multiTouchEnabled = true;
	}
	
	void OnEnable()
	{
		// Returns without changing settings when Awake found no CarPhysics. RestoreSettings runs
		// before the two flags are written, so the written values are the ones left in place.
		if( !m_carPhysics ) return;
		
		m_carPhysics.RestoreSettings();
	    m_carPhysics.m_bAngleBasedSteering = false;
		m_trajectoryPath.m_bDrawPath = false;
	}
	
	void OnDisable()
	{
		if( !m_carPhysics ) return;
				
		m_carPhysics.RestoreSettings();
	}
	
	void Update()
	{
		// The flags are cleared every frame, so a button counts only while something holds it this
		// frame. With time scale zero the method stops here and sends no controls that frame.
		m_bUpPressed = false;
		m_bDownPressed = false;
		m_bLeftPressed = false;
		m_bRightPressed = false;
		
		if( Time.timeScale == 0f ) return;
		
		// Touch input takes priority over the mouse, and the axes are read only when neither is
		// active.
		if( Input.touchCount > 0 )
		{
			Touch[] touchArray = Input.touches;
			int nTouches = Input.touchCount;
			for( int i=0; i<nTouches; ++i )
			{
				Touch touch = touchArray[i];
				if( touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled )
				{
					ProcessTouch( touch.position );
				}
			}
		}
		else if( Input.GetMouseButton(0) )
		{
			ProcessTouch( Input.mousePosition );
		}
		else
		{
			if( Input.GetAxis("Vertical") > 0f ) 	m_bUpPressed = true;
			if( Input.GetAxis("Vertical") < 0f ) 	m_bDownPressed = true;
			if( Input.GetAxis("Horizontal") < 0f )	m_bLeftPressed = true;
			if( Input.GetAxis("Horizontal") > 0f ) 	m_bRightPressed = true;
		}
		
		ApplyControls();
	}
	#endregion
	
	void ApplyControls()
	{
		float fThrottle				= 0f;
		float fSteering				= 0f;
		bool bHandbrake				= false;
		
		if( Time.timeScale == 0f || LevelManager.Get.IsCutsceneControlling(gameObject) )
			return;
	
		// Opposite buttons cancel, so up and down together give throttle 0. Handbrake is never
		// set.
		if( m_bUpPressed ) fThrottle++;
		if( m_bDownPressed ) fThrottle--;
		if( m_bLeftPressed ) fSteering--;
		if( m_bRightPressed ) fSteering++;
		
		fSteering = Mathf.Clamp(fSteering, -1f, 1f);
		fThrottle = Mathf.Clamp(fThrottle, -1f, 1f);
		
		m_carPhysics.SetControls( fThrottle, fSteering, bHandbrake );
	}
	
	void ProcessTouch( Vector2 vTouch )
	{
		// Touch and mouse y counts up from the bottom of the screen, but the rectangles are laid
		// out from the top, so y is flipped first. On a 1000-pixel-high screen, y=200 becomes 800.
		vTouch.y = (float)Screen.height - vTouch.y;
		Rect rectUp;
		Rect rectDown;
		Rect rectLeft;
		Rect rectRight;
		
		// Width and height both use the button size times the screen width, so each hit area is
		// square in pixels. On a 1000-wide screen the left button covers x 20 to 190.
		rectUp = new Rect(m_vDPadUpPosition.x*Screen.width, m_vDPadUpPosition.y*Screen.height, m_fDPadButtonSize*Screen.width, m_fDPadButtonSize*Screen.width);
		rectDown = new Rect(m_vDPadDownPosition.x*Screen.width, m_vDPadDownPosition.y*Screen.height, m_fDPadButtonSize*Screen.width, m_fDPadButtonSize*Screen.width);
		rectLeft = new Rect(m_vDPadLeftPosition.x*Screen.width, m_vDPadLeftPosition.y*Screen.height, m_fDPadButtonSize*Screen.width, m_fDPadButtonSize*Screen.width);
		rectRight = new Rect(m_vDPadRightPosition.x*Screen.width, m_vDPadRightPosition.y*Screen.height, m_fDPadButtonSize*Screen.width, m_fDPadButtonSize*Screen.width);
		
		// The else-if chain lets one touch press at most one button, checked up, down, left,
		// right. Pressing several buttons needs several fingers.
		if( rectUp.Contains(vTouch) ) m_bUpPressed = true;
		else if( rectDown.Contains(vTouch) ) m_bDownPressed = true;
		else if( rectLeft.Contains(vTouch) ) m_bLeftPressed = true;
		else if( rectRight.Contains(vTouch) ) m_bRightPressed = true;
	}

}
