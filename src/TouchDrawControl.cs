/*
 * Lets the player draw a route for the car. A touch or held mouse button is projected onto the
 * horizontal plane at the car's height. The first contact starts a new TrajectoryPath from the
 * car, and later frames append points to it. Each frame ApplyControls asks the path for throttle,
 * steering and handbrake and passes them to CarPhysics. With m_bDynamicControls the drawn shape is
 * shifted so that it starts at the car.
 */
using UnityEngine;

[RequireComponent(typeof(CarPhysics))]
[RequireComponent(typeof(TrajectoryPath))]
public class TouchDrawControl : MonoBehaviour 
{
	private const float		k_fCarPhysicsTurnSpeed		= 360.0f;
	
	public	bool			m_bDynamicControls;
	
	private CarPhysics m_carPhysics;
	private TrajectoryPath m_trajectoryPath;
	private Vector3 m_vOrigin;
	#region MonoBehaviour
	void Awake()
	{
		m_carPhysics = transform.GetComponent<CarPhysics>();
		m_trajectoryPath = transform.GetComponent<TrajectoryPath>();
	}
	
	void OnEnable()
	{
		// Settings are written after RestoreSettings so they replace what it leaves, and OnDisable
		// calls RestoreSettings again.
		if( !m_carPhysics ) return;
		
		m_carPhysics.RestoreSettings();
		m_carPhysics.m_fMaximumTurn = k_fCarPhysicsTurnSpeed;
		m_carPhysics.m_fMinimumTurn = k_fCarPhysicsTurnSpeed;
	    m_carPhysics.m_bAngleBasedSteering = true; 			//<-- very important!
	    m_carPhysics.m_bProportionalSteering = true;
		m_trajectoryPath.m_eThrottleMode = TrajectoryPath.EThrottleMode.k_eFullThrottle;
		m_trajectoryPath.m_bDrawPath = true;
	}
	
	void OnDisable()
	{
		if( !m_carPhysics ) return;
				
		m_carPhysics.RestoreSettings();
	}
	
	void Update()
	{
		if( Time.timeScale == 0f ) return;
		
		if( Input.touchCount > 0 )
		{
			Touch[] touchArray = Input.touches;
			int nTouches = Input.touchCount;
			for( int i=0; i<nTouches; ++i )
			{
				Touch touch = touchArray[i];
				if( touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled )
				{
					ProcessTouch( touch.position, touch.phase == TouchPhase.Began );
				}
			}
		}
		else if( Input.GetMouseButton(0) )
		{
			ProcessTouch( Input.mousePosition, Input.GetMouseButtonDown(0) );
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
	
		// EatPath is called on the path before the controls are read from it each frame.
		m_trajectoryPath.EatPath();
		m_trajectoryPath.GetControlsToFollowPath( out fThrottle, out fSteering, out bHandbrake, false, false );
		
		m_carPhysics.SetControls( fThrottle, fSteering, bHandbrake );
	}
	
	void ProcessTouch( Vector2 vTouch, bool bFirstTouch )
	{
		Vector3 vTouchPoint;
		Vector3 vCarToTouch;
		Vector3 vCarToTouchDir;
		float fDistFromCar;
		float fTouchPointY;
		
		// Casts a ray from the camera through the touch at the near plane and moves along it until
		// it reaches the car's height. With near-plane y 10, car y 0 and ray direction y -0.5, the
		// distance is 20, which lowers y by exactly 10.
		vTouchPoint		= LevelManager.GetCamera().ScreenToWorldPoint( new Vector3(vTouch.x, vTouch.y, LevelManager.GetCamera().nearClipPlane) );
		vCarToTouch		= vTouchPoint-LevelManager.GetCameraTransform().position;
		vCarToTouchDir	= vCarToTouch.normalized;
		
		// A horizontal ray never reaches that plane and would divide by zero below, so such a
		// touch is dropped.
		if (vCarToTouchDir.y == 0.0f)
			return;

		fTouchPointY	= vTouchPoint.y;
		
		fDistFromCar	= (fTouchPointY - transform.position.y) / Mathf.Abs(vCarToTouchDir.y);
		vCarToTouchDir	*= fDistFromCar;
		vTouchPoint		+= vCarToTouchDir;
		
		if( m_bDynamicControls )
		{
			// The first contact sets the origin, so it maps onto the car itself. With origin
			// (10,0,5), a later touch at (12,0,5) and the car at (0,0,0), the point becomes
			// (2,0,0).
			if( bFirstTouch )
				m_vOrigin = vTouchPoint;
			
			vTouchPoint = transform.position + (vTouchPoint - m_vOrigin);
		}
		
		// Began, or the mouse pressed this frame, restarts the path. Every other held frame,
		// including stationary touches, appends a point.
		if( bFirstTouch )
		{
			m_trajectoryPath.NewPathFromCar( vTouchPoint, 0.0f );
		}
		else
		{
			m_trajectoryPath.AddPathPoint(vTouchPoint);
		}
	}
}
