/*
 * Steers the car with a whip: a vector from the car to the tracked finger. Each frame it becomes a
 * path that ApplyControls converts into controls for CarPhysics. Update follows one finger by id,
 * optionally delaying it in slow motion, and calls ProcessTouch, which projects the touch to the
 * car's height and updates the whip vector and its angular speed. On lift, ReleaseWhip records the
 * time and picks a road-based target direction. The released whip keeps turning, damped or snapped
 * to that target, while throttle ramps down. An inactivity timeout decides whether a path is kept
 * and when the start pad shows.
 */
using UnityEngine;

[RequireComponent(typeof(CarPhysics))]
[RequireComponent(typeof(TrajectoryPath))]
public class TouchFollowControl : MonoBehaviour 
{
	private const float		k_fCarPhysicsWhipTurnSpeed		= 180.0f;
	private const float		k_fScreenInputTop				= 0.65f;
	/// <summary>
	/// Whip speeds are in degrees per second. A released whip keeps turning only above 45, measured
	/// speeds clamp to ±270, damping removes 180 per second, and each measurement moves the speed a
	/// quarter of the way toward it.
	/// </summary>
	private const float		k_fMinWhipVelocity				= 45.0f;
	private const float		k_fMaxWhipVelocity				= 270.0f;
	private const float		k_fWhipDamping					= 180.0f;
	private const float		k_fWhipVelocityLerp				= 0.25f;
	
	/// <summary>
	/// World distances: the whip is never shorter than 8, and touches within 1.5 of the car are
	/// ignored. A path is kept 5 seconds after the last touch. The behind and in-front values are
	/// the second argument to the reverse and forward path builders.
	/// </summary>
	private const float		k_fMinWhipLength				= 8.0f;
	private const float		k_fPathDistBehindCar			= 5.0f;
	private const float		k_fPathDistInFrontCar			= 3.0f;
	private const float		k_fMinTouchDistFromCar			= 1.5f;
	private const float		k_fInactivityWaitTime			= 5.0f;
	
	private const float		k_fJunctionSearchRadius			= 150.0f;
	private const float		k_fJunctionSearchAhead			= 4.0f;
	
	/// <summary>
	/// After release, throttle follows 1 - t² for one second. In slow motion, a new touch must be
	/// held 0.5 real-time seconds before it counts.
	/// </summary>
	private const float		k_fThrottleDownOnWhipReleaseTime= 1.0f;
	private const float		k_fTouchTapTimeThreshold		= 0.5f;
	
	private const string	k_sSheetTitle					= "Messages";
	
	public bool				m_bDrawPath						= true;
	public bool				m_bReverseControls				= true;
	public bool				m_bSpeedControl					= true;
	public bool				m_bWhipRoadSnapping				= true;
	public bool				m_bWhipGrabbing;
	public float			m_fTooCloseDistance				= 5.0f;
	public float			m_fTooCloseMessageTime			= 1.0f;
	
	public GameObject		m_oTouchStartPad;
	
	
	//=============
	// Private data
	//=============
	
	private Transform				m_transform;
	private CarPhysics				m_carPhysics;
	private TrajectoryPath			m_trajectoryPath;
	
	/// <summary>
	/// This is the real time after which a held slow-motion touch becomes valid, and 0 means none
	/// is pending. The finger id is -1 while no finger is tracked.
	/// </summary>
	private float					m_fValidateTouchTime			= 0.0f;
	private bool					m_bValidFirstTouch				= false;
	private int						m_nFollowFingerID				= -1;
	private float					m_fInactivityTimeout			= 0.0f;
	
	/// <summary>
	/// The whip vector is relative to the car, with its LookRotation kept alongside. The Prev pair
	/// holds last frame's values for the speed measurement, and the Target pair is the direction
	/// chosen on release.
	/// </summary>
	private bool					m_bWhipGrabbed					= false;
	private Vector3					m_vWhipVector;
	private Quaternion				m_qWhipRotation;
	private Vector3					m_vWhipPrevVector;
	private Quaternion				m_qWhipPrevRotation;
	private Vector3					m_vWhipTargetVector;
	private Quaternion				m_qWhipTargetRotation;
	/// <summary>
	/// Signed speed about world up, in degrees per second. On release its sign picks the side
	/// searched for a junction exit.
	/// </summary>
	private float					m_fWhipVelocity					= 0.0f;
	/// <summary>
	/// Real time of the last release. It stays 0 until the first release, which keeps the throttle
	/// ramp off.
	/// </summary>
	private float					m_fWhipReleaseTime				= 0.0f;
	
	private Vector2					m_lastTouchScreenPoint;
	private Vector3					m_lastTouchWorldPoint;
	/// <summary>
	/// Seconds the finger has stayed too close. The warning shows once this reaches
	/// m_fTooCloseMessageTime, and is cleared only if it was shown.
	/// </summary>
	private	float					m_fTooCloseTime					= 0.0f;
	private string					m_tooClosePrompt				= null;
	
	private IngameHUD				m_hud							= null;
	
	
	#region MonoBehaviour
	void Awake()
	{
		m_transform = transform;
		m_carPhysics = GetComponent<CarPhysics>();
		m_trajectoryPath = GetComponent<TrajectoryPath>();
		
		m_hud = LevelManager.Get.GetIngameHUD();
		
		SetActiveTouchStartPad(false);
		
		m_fTooCloseTime = 0.0f;
		m_tooClosePrompt = ZalnoviaCore.Localise("TUTORIAL_FINGERTOOCLOSE", k_sSheetTitle);
	}
	
	void OnEnable()
	{
		if( !m_carPhysics ) return;
		
		m_carPhysics.RestoreSettings();
	    m_carPhysics.m_bAngleBasedSteering = true;
	    m_carPhysics.m_bProportionalSteering = true;
		
		// The resting whip is m_fMaxThrottlePathLength long, pointing behind the car with reverse
		// controls and ahead otherwise, with no angular speed.
		if( m_bReverseControls )
			m_vWhipVector = -m_transform.forward * m_trajectoryPath.m_fMaxThrottlePathLength;
		else
			m_vWhipVector = m_transform.forward * m_trajectoryPath.m_fMaxThrottlePathLength;
		m_qWhipRotation = Quaternion.LookRotation(m_vWhipVector, Vector3.up);
		m_fWhipVelocity = 0.0f;
		
		if( m_bSpeedControl )
		{
			m_trajectoryPath.m_eThrottleMode = TrajectoryPath.EThrottleMode.k_eTargetDistance;
		}
		else
		{
			m_trajectoryPath.m_eThrottleMode = TrajectoryPath.EThrottleMode.k_eFullThrottle;
		}
		m_trajectoryPath.m_bAnimatePath = true;
		m_trajectoryPath.m_bDrawPath = true;
		
		SetActiveTouchStartPad(true);
	}
	
	void OnDisable()
	{
		if( !m_carPhysics ) return;
				
		m_carPhysics.RestoreSettings();
		
		SetActiveTouchStartPad(false);
		
		// Clears finger tracking and whip state so a later enable starts ungrabbed. The last
		// screen point resets to the bottom middle of the screen.
		m_fValidateTouchTime = 0.0f;
		m_bValidFirstTouch = false;
		m_nFollowFingerID = -1;
		
		m_bWhipGrabbed = false;
		m_fWhipReleaseTime = 0.0f;
		
		m_fInactivityTimeout = 0.0f;
		
		m_lastTouchScreenPoint = new Vector3(Screen.width*0.5f, 0.0f, 0.0f);
		m_lastTouchWorldPoint = Vector3.zero;
	}
	
	void Update()
	{
		UpdateTouchStartPad();
		
		// While paused or under cutscene control, the whip is reset to its resting direction and
		// the tracked finger dropped. A finger held through this must lift and touch again, and no
		// mesh update or controls happen this frame.
		if ( Time.timeScale == 0.0f || LevelManager.Get.IsCutsceneControlling(gameObject) )
		{
			if( m_bReverseControls )
				m_vWhipVector = -m_transform.forward * m_trajectoryPath.m_fMaxThrottlePathLength;
			else
				m_vWhipVector = m_transform.forward * m_trajectoryPath.m_fMaxThrottlePathLength;
				
			m_qWhipRotation = Quaternion.LookRotation(m_vWhipVector, Vector3.up);
			
			m_fValidateTouchTime = 0.0f;
			m_bValidFirstTouch = false;
			m_nFollowFingerID = -1;
			return;
		}
		
		if ( Input.touchCount > 0 )
		{
			Touch[] touchArray = Input.touches;
			int nTouches = Input.touchCount;
			for (int i=0; i<nTouches; ++i)
			{
				Touch touch = touchArray[i];
				// Once a finger is tracked, every other finger is ignored until that one ends.
				if( m_nFollowFingerID >= 0 )
				{
					if( touch.fingerId == m_nFollowFingerID ) // must use the same finger we first touched with
					{
						if( touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled )
						{
							if( m_bValidFirstTouch ) // valid first touch
							{
								ProcessTouch( touch.position, false );
							}
							else if( m_fValidateTouchTime > 0.0f && LevelManager.RealTime > m_fValidateTouchTime ) // validate touch time
							{
								// The delayed touch is handled as a first touch, so the whip jumps
								// to the finger with zero speed.
								m_bValidFirstTouch = true;
								m_fValidateTouchTime = 0.0f;
								ProcessTouch( touch.position, true );
							}
						}
						else // end
						{
							// With another finger still down the release below never runs, so let go here.
							if( m_bWhipGrabbed && nTouches > 1 )
							{
								ReleaseWhip();
							}
							m_fValidateTouchTime = 0.0f;
							m_bValidFirstTouch = false;
							m_nFollowFingerID = -1;
						}
					}
				}
				else if( touch.phase == TouchPhase.Began )
				{
					if( touch.position.y/Screen.height < k_fScreenInputTop ) // add a top area where you cannot apply controls to the car, so you can press the HUD without affecting the car
					{
						if( LevelManager.Get.IsInSlowMotion ) // force the player to not immediately hit the whip, but instead wait a bit, to ensure target is in valid position before grabbing the whip
						{
							m_nFollowFingerID = touch.fingerId;
							m_fValidateTouchTime = LevelManager.RealTime + k_fTouchTapTimeThreshold;
						}
						else
						{
							m_bValidFirstTouch = true;
							m_fValidateTouchTime = 0.0f;
							m_nFollowFingerID = touch.fingerId;
							ProcessTouch( touch.position, true );
						}
					}
				}
			}
		}
		else // release
		{
			// With no touches at all, a grabbed whip is released and all tracking is reset.
			if( m_bWhipGrabbed )
			{
				ReleaseWhip();
			}
			
			if( m_fTooCloseTime >= m_fTooCloseMessageTime )
			{
				m_hud.SetWarningText(null);
			}
			
			m_fValidateTouchTime = 0.0f;
			m_bValidFirstTouch = false;
			m_nFollowFingerID = -1;
			m_fTooCloseTime = 0.0f;
		}
		
		// The released whip turns by its speed times deltaTime each frame; 90 degrees per second
		// at 0.02 s is 1.8 degrees. At 45 or below it stops turning but keeps its speed value.
		if( !m_bWhipGrabbed ) // whip released
		{
			if( Mathf.Abs(m_fWhipVelocity) > k_fMinWhipVelocity )
			{
				m_vWhipVector = Quaternion.Euler( 0, m_fWhipVelocity * Time.deltaTime, 0) * m_vWhipVector;
				m_qWhipRotation = Quaternion.LookRotation(m_vWhipVector, Vector3.up);
				
				if( m_bWhipRoadSnapping )
				{
					// The angle from target to current direction is signed by their cross
					// product's y so it can be compared with the speed's sign. When the signs
					// match, the whip jumps straight to the target. Otherwise it jumps once the
					// remaining angle is smaller than this frame's step. No damping is applied
					// while snapping is on.
					float fAngleDiff = Quaternion.Angle(m_qWhipTargetRotation, m_qWhipRotation);
					float s = Vector3.Cross( m_vWhipTargetVector, m_vWhipVector ).y;
					if (s < 0.0f)
						fAngleDiff = -fAngleDiff;
					
					if (Mathf.Sign(fAngleDiff) != Mathf.Sign(m_fWhipVelocity))
					{
						if (Mathf.Abs(fAngleDiff) < Mathf.Abs(m_fWhipVelocity * Time.deltaTime))
						{
							m_vWhipVector = m_vWhipTargetVector * m_vWhipVector.magnitude;
							m_fWhipVelocity = 0.0f;
						}
					}
					else
					{
						m_vWhipVector = m_vWhipTargetVector * m_vWhipVector.magnitude;
						m_fWhipVelocity = 0.0f;
					}
				}
				else
				{
					// Without snapping, the speed decays by 180 per second toward zero and is
					// clamped so it never changes sign. For example, 270 reaches 45 after 1.25 s.
					if( m_fWhipVelocity > 0.0f )
					{
						m_fWhipVelocity -= k_fWhipDamping * Time.deltaTime;
						m_fWhipVelocity = Mathf.Max( 0.0f, m_fWhipVelocity );
					}
					else
					{
						m_fWhipVelocity += k_fWhipDamping * Time.deltaTime;
						m_fWhipVelocity = Mathf.Min( 0.0f, m_fWhipVelocity );
					}
				}
			}
			
			// The path is rebuilt from the whip until the inactivity timeout passes, then cleared.
			if( LevelManager.RealTime <= m_fInactivityTimeout )
			{
				if( m_bReverseControls )
				{
					m_trajectoryPath.NewBezierPathToCar( m_transform.position + m_vWhipVector, k_fPathDistBehindCar );
				}
				else
				{
					m_trajectoryPath.NewBezierPathFromCar( m_transform.position + m_vWhipVector, k_fPathDistInFrontCar );
				}
			}
			else
			{
				m_trajectoryPath.ClearPath();
			}
			
			// Throttle mode k_eNone is what lets ApplyControls run its release throttle ramp.
			m_trajectoryPath.m_eThrottleMode = TrajectoryPath.EThrottleMode.k_eNone;
			m_trajectoryPath.m_bAnimatePath = false;
			m_trajectoryPath.m_bDrawPath = false;
			
			m_carPhysics.m_fMaximumTurn = k_fCarPhysicsWhipTurnSpeed;
			m_carPhysics.m_fMinimumTurn = k_fCarPhysicsWhipTurnSpeed;
		}
		else
		{
			// While grabbed, drawing follows m_bDrawPath. UpdateMesh runs in both cases before
			// controls are applied.
			m_trajectoryPath.m_bDrawPath = m_bDrawPath;
		}
		
		m_trajectoryPath.UpdateMesh();
		
		ApplyControls();
	}
	#endregion
	
	void ApplyControls()
	{
		float fThrottle								= 0f;
		float fSteering								= 0f;
		bool bHandbrake								= false;
		
		if( Time.timeScale == 0.0f || LevelManager.Get.IsCutsceneControlling(gameObject) )
			return;
			
		// Auto-acceleration keeps pushing the inactivity timeout forward, so the path is not
		// cleared while it is on.
		if( m_trajectoryPath.m_bAutoAccelerate )
		{
			m_fInactivityTimeout = LevelManager.RealTime + k_fInactivityWaitTime;
		}
	
		if( LevelManager.RealTime <= m_fInactivityTimeout )
		{
			if( m_bReverseControls )
			{
				m_trajectoryPath.NewBezierPathToCar( m_transform.position + m_vWhipVector, k_fPathDistBehindCar );
			}
			else
			{
				m_trajectoryPath.NewBezierPathFromCar( m_transform.position + m_vWhipVector, k_fPathDistInFrontCar );
			}
		}
		else
		{
			m_trajectoryPath.ClearPath();
		}
		
		// The release ramp below overrides the path's throttle only in mode k_eNone, and only
		// after at least one release.
		m_trajectoryPath.GetControlsToFollowPath( out fThrottle, out fSteering, out bHandbrake, true, m_bReverseControls );
		
		if (m_trajectoryPath.m_eThrottleMode == TrajectoryPath.EThrottleMode.k_eNone && m_fWhipReleaseTime > 0.0f)
		{
			// check if boost is selecting
			bool bSkip = false;
			TouchPowerupControl		touchPowerupControl;
			
			touchPowerupControl = GetComponent<TouchPowerupControl>();
			// The cast to Object makes the test use Unity's null comparison, which also treats a
			// destroyed component as null.
			if ((Object)touchPowerupControl != (Object)null)
			{
				CarPowerupActive	ActiveCarPowerup;
				
				ActiveCarPowerup = touchPowerupControl.ActiveCarPowerup;
				if (Object.ReferenceEquals(ActiveCarPowerup, null) == false)
				{
					if (ActiveCarPowerup.IsSelecting == true)
					{
						if (ActiveCarPowerup.GetType() == typeof(CarPowerupBoost))
						{
							// While a boost powerup is selecting, throttle is held at 1 and the
							// release time moves to now, so the ramp restarts when selection ends.
							bSkip = true;
							m_fWhipReleaseTime = LevelManager.RealTime;
						}
					}
				}
			}
			
			if (bSkip == false)
			{
				// t counts real seconds since release; throttle is 1 - t², so 0.75 at t=0.5. From
				// t=1 on, the path's own throttle stands.
				float t = LevelManager.RealTime - m_fWhipReleaseTime;
				if( t < k_fThrottleDownOnWhipReleaseTime)
				{
					// ease-in out
					float ts = t*t;
					float ts1 = k_fThrottleDownOnWhipReleaseTime;
					ts1 *= ts1;
					fThrottle = 1.0f - ts1*ts;
				}
			}
			else
			{
				fThrottle = 1.0f;
			}
		}
		
		m_carPhysics.SetControls( fThrottle, fSteering, bHandbrake );
	}
	
	void ProcessTouch( Vector2 vTouch, bool bFirstTouch )
	{
		Vector3 vTouchPoint;
		Vector3 vCarToTouch;
		Vector3 vCarToTouchDir;
		float fDistFromCar;
		float fTouchPointY;
		
		// Projects the touch to the car's height along the camera ray, as a drawn route does, and
		// drops horizontal rays.
		vTouchPoint		= LevelManager.GetCamera().ScreenToWorldPoint( new Vector3(vTouch.x, vTouch.y, LevelManager.GetCamera().nearClipPlane) );
		vCarToTouch		= vTouchPoint-LevelManager.GetCameraTransform().position;
		vCarToTouchDir	= vCarToTouch.normalized;
		
		if (vCarToTouchDir.y == 0.0f)
			return;
		
		fTouchPointY	= vTouchPoint.y;
		
		fDistFromCar	= (fTouchPointY - transform.position.y) / Mathf.Abs(vCarToTouchDir.y);
		vCarToTouchDir	*= fDistFromCar;
		vTouchPoint		+= vCarToTouchDir;
		
		// The sign of the cross product's y tells which side of the line through the car, along
		// the camera's flattened right axis, the point lies on. On one side the path is cleared
		// and the touch ignored, leaving the last touch points and the timeout unchanged.
		if (m_trajectoryPath.m_fSteeringScale > 1.0f)
		{
			// see if the point is to the left side of the camera, clear touch if it is
			Vector3 right = LevelManager.GetCameraTransform().right;
			right.y=0.0f;
			Vector3 d = vTouchPoint-m_transform.position;
			Vector3 c = Vector3.Cross(right, d);
			if(c.y < 0)
			{
				m_trajectoryPath.ClearPath();
				return;
			}
		}
		
		m_lastTouchScreenPoint = vTouch;
		m_lastTouchWorldPoint = vTouchPoint;
		
		Vector3 carToTouchPoint = vTouchPoint - m_transform.position;
		float distFromCar = carToTouchPoint.sqrMagnitude;
		// Squared distances avoid a square root: 25 for the warning and 2.25 for ignoring the
		// touch. The warning timer also counts inside the 1.5 radius, since that check comes
		// later.
		if (distFromCar < (m_fTooCloseDistance * m_fTooCloseDistance))
		{
			m_fTooCloseTime += Time.deltaTime;
			if( m_fTooCloseTime >= m_fTooCloseMessageTime )
			{
				m_hud.SetWarningText(m_tooClosePrompt);
			}
		}
		else
		{
			if( m_fTooCloseTime >= m_fTooCloseMessageTime )
			{
				m_hud.SetWarningText(null);
			}
			m_fTooCloseTime = 0.0f;
		}
		// is the touch point within the minimum whip radius, or too close to car - show nothing
		if (distFromCar < k_fMinTouchDistFromCar*k_fMinTouchDistFromCar)
		{
			m_trajectoryPath.ClearPath();		// no trajectory or whip effect
			return;
		}
		
		// grab whip
		if( !m_bWhipGrabbed )
		{
			// With m_bWhipGrabbing off, any touch reaching here grabs the whip. With it on, the
			// touch must be within 8 world units of the whip tip, compared squared against 64.
			Vector3 vToTipOfWhip = vTouchPoint - (m_transform.position + m_vWhipVector);
			if (!m_bWhipGrabbing || vToTipOfWhip.sqrMagnitude <= 8.0f * 8.0f) // if touch actually hits whip grab it, pixel size of whip tip
				m_bWhipGrabbed = true;
		}
		
		// calculate new whip vector
		if( m_bWhipGrabbed )
		{
			if( bFirstTouch ) // clear whip velocity
			{
				// A first touch sets the whip straight to the finger and zeroes its speed, so no
				// spin carries over from an earlier grab. Vectors shorter than 8 are stretched to
				// 8 in the same direction.
				m_vWhipVector = vTouchPoint - m_transform.position;
				if (m_vWhipVector.sqrMagnitude < k_fMinWhipLength*k_fMinWhipLength)
				{
					m_vWhipVector = m_vWhipVector.normalized * k_fMinWhipLength;
				}
				m_vWhipPrevVector = m_vWhipVector;
				m_qWhipPrevRotation = m_qWhipRotation = Quaternion.LookRotation(m_vWhipVector, Vector3.up);
				m_fWhipVelocity = 0f;
			}
			else // calculate velocity of whip
			{
				m_vWhipPrevVector = m_vWhipVector;
				m_qWhipPrevRotation = m_qWhipRotation;
				m_vWhipVector = vTouchPoint - m_transform.position;
				if (m_vWhipVector.sqrMagnitude < k_fMinWhipLength*k_fMinWhipLength)
				{
					m_vWhipVector = m_vWhipVector.normalized * k_fMinWhipLength;
				}
				m_qWhipRotation = Quaternion.LookRotation(m_vWhipVector, Vector3.up);
				// Speed is the signed angle change divided by deltaTime, clamped and smoothed. For
				// example, 3 degrees in 0.02 s is 150, and from 0 the stored speed becomes 37.5.
				float fAngle = Quaternion.Angle(m_qWhipPrevRotation, m_qWhipRotation);
				float s = Vector3.Cross( m_vWhipPrevVector, m_vWhipVector ).y;
				if (s<0)
					fAngle = -fAngle;
				
				float fWhipVelocity = Mathf.Clamp( fAngle/Time.deltaTime, -k_fMaxWhipVelocity, k_fMaxWhipVelocity );				
				m_fWhipVelocity = Mathf.Lerp( m_fWhipVelocity, fWhipVelocity, k_fWhipVelocityLerp );
			}
			
			if( m_bReverseControls )
			{
				m_trajectoryPath.NewBezierPathToCar( m_transform.position + m_vWhipVector, k_fPathDistBehindCar );
			}
			else
			{
				m_trajectoryPath.NewBezierPathFromCar( m_transform.position + m_vWhipVector, k_fPathDistInFrontCar );
			}
			
			// RestoreSettings runs before full throttle and path animation are set for dragging,
			// which replaces the 180 turn limits written while released.
			m_carPhysics.RestoreSettings();
			m_trajectoryPath.m_eThrottleMode = TrajectoryPath.EThrottleMode.k_eFullThrottle;
			m_trajectoryPath.m_bAnimatePath = true;
		}
		
		// Reached by every touch past the 1.5 radius, whether or not it grabbed the whip.
		m_fInactivityTimeout = LevelManager.RealTime + k_fInactivityWaitTime;
	}
	
	private void ReleaseWhip()
	{
		m_bWhipGrabbed = false;
		m_fWhipReleaseTime = LevelManager.RealTime;
		DetermineWhipTargetVector();
	}

	private void DetermineWhipTargetVector()
	{
		// The default target is straight behind the car. A junction within 150 units may replace
		// it with a road direction, and the result is flipped when reverse controls are on.
		m_vWhipTargetVector = -m_transform.forward;
		
		RoadAIJunction	closestJunction;
		closestJunction = LevelManager.Get.GetClosestJunction(m_transform.position, k_fJunctionSearchRadius);
		if (closestJunction != null)
		{
			// The point 4 units ahead is inside the junction here. The exit is looked up toward
			// the car's right for positive whip speed and toward its left otherwise.
			// bAtJoinOrSplit then picks the road's forward or its reverse.
			if (closestJunction.IsPointWithin(m_transform.position + m_transform.forward * k_fJunctionSearchAhead) == true)
			{
				// OK, we are in a junction - but are we driving towards or away from the exit?
				
				// what exit are we heading for?
				Vector3 vDir = m_fWhipVelocity > 0.0f ? m_transform.right : -m_transform.right;
				bool bAtJoinOrSplit;
				RoadAISection targetRoad = closestJunction.GetExitRoadFacing(vDir, out bAtJoinOrSplit, -1.0f);
				if (targetRoad != null)
				{
					if (bAtJoinOrSplit)
						m_vWhipTargetVector = targetRoad.transform.forward;
					else
						m_vWhipTargetVector = -targetRoad.transform.forward;
				}
			}
			else
			{
				Vector3 nearestPointOnLine;
				RoadAISection closestRoad;
				closestRoad = closestJunction.GetClosestRoad(m_transform.position, out nearestPointOnLine);
				if (closestRoad != null)
				{
					// OK, we are at one of the exits, work out if we are going up or down this road
					bool bDrivingOnWrongSide = !closestRoad.GetDriveDirection(m_transform.forward);
					if (bDrivingOnWrongSide == true)
						m_vWhipTargetVector = closestRoad.transform.forward;
					else
						m_vWhipTargetVector = -closestRoad.transform.forward;
				}
			}
		}
		
		if (m_bReverseControls == true)
			m_vWhipTargetVector *= -1.0f;
			
		m_qWhipTargetRotation = Quaternion.LookRotation(m_vWhipTargetVector, Vector3.up);
	}
	
	private void SetActiveTouchStartPad(bool bActive)
	{
		// Skips SetActive when no pad is assigned or nothing would change.
		if( m_oTouchStartPad == null ) return;
		
		if( m_oTouchStartPad.activeSelf == bActive ) return;
		
		m_oTouchStartPad.SetActive( bActive );
	}
	
	private void UpdateTouchStartPad()
	{
		if( m_oTouchStartPad == null ) return;

		// The pad shows only when the HUD is wanted, the timeout has passed and the car is alive.
		// It is turned about the vertical to face the camera, and the dist test avoids dividing by
		// zero when the camera is straight above it.
		SetActiveTouchStartPad( LevelManager.Get.IsHUDWanted() && LevelManager.RealTime > m_fInactivityTimeout && m_carPhysics.IsAlive );
		
		Vector3 toCamera = LevelManager.GetCameraTransform().position - m_oTouchStartPad.transform.position;
		toCamera.y = 0;
		float dist = toCamera.magnitude;
		if( dist > 0 )
		{
			toCamera /= dist;
			m_oTouchStartPad.transform.rotation = Quaternion.LookRotation(toCamera, Vector3.up);
		}
	}
	
	/// <summary>
	/// ValidFirstTouch, FollowFingerID and InactivityTimeout can be set from outside, which changes
	/// the tracking and timeout state that Update relies on.
	/// </summary>
	public bool ValidFirstTouch
	{
		get { return m_bValidFirstTouch; }
		set { m_bValidFirstTouch = value; }
	}
	
	public int FollowFingerID
	{
		get { return m_nFollowFingerID; }
		set { m_nFollowFingerID = value; }
	}
	
	public float InactivityTimeout
	{
		get { return m_fInactivityTimeout; }
		set { m_fInactivityTimeout = value; }
	}
	
	public bool WhipGrabbed
	{
		get { return m_bWhipGrabbed; }
	}
	
	public Vector2 LastTouchScreenPoint
	{
		get {return m_lastTouchScreenPoint;}
	}
	
	public Vector3 LastTouchWorldPoint
	{
		get {return m_lastTouchWorldPoint;}
	}
	
}
