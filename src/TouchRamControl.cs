using UnityEngine;

// Provides ram control input when touched on the left-hand side of the screen.
[RequireComponent(typeof(CarSound))]
[RequireComponent(typeof(CarPhysics))]
public class TouchRamControl : MonoBehaviour
{
	// Constants
	private const float		k_fTouchTapTime = 0.65f;			// Maximum number of seconds between tapping twice to perform a ram.
	
	
	// External parameters
	public float		m_fRamStrength = 50.0f;				// Amount of force to hit away cars.
	public float		m_fCoolDownTime = 5.0f;				// Time in seconds between each ram usage.
	public float		m_fRamProximity = 50.0f;			// How close is the nearest ram-able car for the ram to occur?
	
	public bool m_bLeftSideOfScreenActive = true;			// If the left-side of the screen can be used to ram cars (left-hand drive racing game).
	public bool m_bRightSideOfScreenActive = true;			// If the right-side of the screen can be used to ram cars (right-hand drive racing game).
	
	// Local class references
	private CarPhysics		m_carPhysics;
	private CarSound		m_carSound;
	private CarVFX			m_carVFX;
	
	// Local object data
	private float		m_fCoolDownTimer = 0.0f;
	private int		m_nFirstFingerID = -1;
	
	// Ram-tap data
	private int			m_nTapCount;						// Number of times the user has recorded a tap.
	private float		m_fTouchTime;						// Amount of game time elapsed since the finger first touched.
	
	// Initialise
	void Awake()
	 {
		m_carPhysics = (CarPhysics)GetComponent<CarPhysics>();
		m_carSound = (CarSound)GetComponent<CarSound>();
		m_carVFX = (CarVFX)GetComponent<CarVFX>();
	 }
	
	// Initialise all children in hierarchy.
	void Start()
	 {

	 }
	
	// Manage ram controls.
	void Update()
	 {
		// Do not register touches if HUD is disabled.
		if(!LevelManager.Get.IsHUDWanted()) return;
		
		// Check for dodgy cutscene shit
		if(Time.timeScale == 0.0f || LevelManager.Get.IsCutsceneControlling( gameObject )) return;
		
		// Iterate through touches.
		if(Input.touchCount > 0)
		 {
			Touch[] touches = Input.touches;
			int nCurrentTouchCount = Input.touchCount;
			
			// To avoid painful ram bugs caused by touches interleaving, if there are ever more than one touch in progress we can auto-cancel a double-tap ram, and always ignore a ram request also.  Interleaved touches on different fingers could otherwise trigger false rams.
			if(nCurrentTouchCount > 1)
			 {
				m_fTouchTime = 0.0f;
				m_nTapCount = 0;
			 }
			
			for(int i=0;i<nCurrentTouchCount;i++)
			 {
				Touch touch = touches[i];
				
				// If touch is down, iterate double-taps.
				if((touch.position.x < Screen.width * 0.5f && m_bLeftSideOfScreenActive) ||
					(touch.position.x > Screen.width * 0.5f && m_bRightSideOfScreenActive))
				 {
					// If this is the first time the user has pressed a finger, then ram and tap registration.
					if(m_nFirstFingerID >= 0)
					 {
						if(touch.fingerId == m_nFirstFingerID)
						 {
							// Reset tap if timer expired.
							if(m_fTouchTime > 0.0f && LevelManager.RealTime > m_fTouchTime + k_fTouchTapTime)
							 {
								m_fTouchTime = 0.0f;
								m_nTapCount = 0;
							 }
							
							// Clear first finger ID if touch ended, so that registration restarts.
							if(touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
							 {
								m_nFirstFingerID = -1;
							 }
						 }
						
						// Else this is a new secondary finger of a multi-touch, so attempt immediate ram (bypass double-tap), and  always reset double-tap.
						else if(touch.phase == TouchPhase.Began)
						 {
							AttemptRam();
						 }
					 }
					
					// This is the first finger to make a ram attempt (as allows tap time to elapse), so have to double-tap check, or raise ram request if invalid.
					else
					 {
						m_nFirstFingerID = touch.fingerId;
						
						// If touch just began, do a double-tap registration.
						if(touch.phase == TouchPhase.Began)
						 {
							// Ignore new taps if already been set up.
							if(m_nTapCount > 0)
							 {
								// If ram request time not exceeded, raise the ram request.
								if(LevelManager.RealTime < m_fTouchTime + k_fTouchTapTime)
								 {
									m_fTouchTime = 0.0f;
									m_nTapCount = 0;
									
									AttemptRam();
								 }
								 
								// Ram request not ready yet, restart tap count & timings.
								else
								 {
									m_fTouchTime = LevelManager.RealTime;
									m_nTapCount = 1;
								 }
							 }
							else
							 {
								m_fTouchTime = LevelManager.RealTime;
								m_nTapCount = 1;
							 }
						 }
					 }
				 }
			 }
		 }
		
		// Reset tap if timer expired and no touches.
		else if(m_fTouchTime > 0.0f && LevelManager.RealTime > m_fTouchTime + k_fTouchTapTime)
		 {
			m_fTouchTime = 0.0f;
			m_nTapCount = 0;
		 }
		
		// DEBUG controlls for ram functions.
		if(Input.GetKeyDown( "space" ) && m_bLeftSideOfScreenActive)
		 {
			AttemptRam();
		 }
	 }
	
	// Try to initiate a ram.
	void AttemptRam()
	 {
		if(Time.time > m_fCoolDownTimer)
		 {
			GameObject	target = FindRamTarget();
			
			m_carPhysics.DoRam( target, m_fRamStrength, false );

			if(m_carSound != null)
			 {
				m_carSound.Ram();
			 }
			 
			if(m_carVFX != null && target != null)
			 {
				m_carVFX.Ram( target.transform.position );
			 }
			
			m_fCoolDownTimer = Time.time + m_fCoolDownTime;
		 }
	 }
	
	// Ram a Car
	public GameObject FindRamTarget()
	 {
		GameObject target = LevelManager.Get.GetClosestAttacker( transform.position, m_fRamProximity );
		
		// Ensure car targeted is in front of the player's car.
		if(target != null)
		 {
			Vector3	vTargetDir = target.transform.position - transform.position;
			
			float	fDot = Vector3.Dot( transform.forward, vTargetDir.normalized );
			if(fDot > 0.0f)
			 {
				return target;
			 }
		 }
		
		return null;
	 }

	public float ChargeAmount
	 {
		get
		 {
			float timeDiff = m_fCoolDownTimer - Time.time;
			
			float charge = 1.0f - timeDiff /  m_fCoolDownTime;
			
			return Mathf.Clamp01(charge);
		 }
	 }
}
