using UnityEngine;

// JoyPad-style control for iOS and Android.
[RequireComponent(typeof(TrajectoryPath))]
[RequireComponent(typeof(CarPhysics))]
public class TouchJoyPadControl : MonoBehaviour
{
	// Constants
	private const float k_fReverseZoneX = 0.1f;
	private const float k_fStickDiagonal = 0.707106f;
	private const float k_fMinThrottle = 0.0f;
	private const float k_fJoyPadToHeadingScale = 2.0f;
	
	// External parameters
	public float		m_fJoypadCentreX = 0.13f;					// Joypad X screen-centre, as a fraction of the screen-width.
	public float		m_fJoypadCentreY = 0.83f;					// Joypad Y screen-centre, as a fraction of the screen-height.
	public float		m_fJoypadRadius = 0.12f;					// Joypad radius, as a fraction of the screen width.
	public float		m_fThumbRadius = 0.06f;						// Thumb radius, as a fraction of the screen width.
	public float		m_fDeadZoneX = 0.1f;						// Dead-zone around X to apply no controls.
	public float		m_fDeadZoneY = 0.1f;						// Dead-zone around Y to apply no controls.
	public float		m_fMaxReverseSpeed = 5.0f;					// Maximum speed to allow the car to reverse.
	
	public Texture		m_joypadBackTexture;						// Background texture to display on screen
	public Texture		m_joypadThumbTexture;						// Thumb texture to display on screen
	
	public bool			m_bHeadingMode = true;						// If true, will target the joypad's direction as a heading; otherwise use intuitive controls.
	
	// Local class references
	private CarPhysics		m_carPhysics;
	private	TrajectoryPath	m_trajectoryPath;
	
	// Local object data
	private int			m_nThumbTouchId = -1;						// The touch ID in control of the thumb.
	
	private Vector2		m_vJoypadPosition;							// Joypad thumb position in joypad space.
	
	private bool		m_bThumbGrabbed;							// True if currently grabbing the thumb.
	
	private Vector2		m_vJoypadScreenCentre;						// Joypad screen coords.
	private Vector2		m_vJoypadHalfScreenSize;					// Joypad screen size.
	
	private	Vector2		m_vThumbScreenCentre;						// Thumb screen coords.
	private Vector2		m_vThumbHalfScreenSize;						// Thumb screen size.
	private	Rect		m_thumbScreenRect;							// Thumb screen rect.
	
	
	// Initialise component references.
	void Awake()
	 {
		m_carPhysics = (CarPhysics)transform.GetComponent<CarPhysics>();
		m_trajectoryPath = (TrajectoryPath)transform.GetComponent<TrajectoryPath>();
		
		m_vJoypadPosition = new Vector2( 0, 0 );
	 }
	
	// Initialise all children in hierarchy.
	void Start()
	 {
		// Initialise joypad screen coords.
		UpdateJoyPadScreenCoords();
	 }
	
	// Cache the original control values of the car physics script and set its control scheme to suit.
	void OnEnable()
	 {
		if(!m_carPhysics) return;
		
		// Recache the previous control scheme of the car
		m_carPhysics.RestoreSettings();
		m_carPhysics.m_bAngleBasedSteering = true;
		m_carPhysics.m_bProportionalSteering = true;
		
		m_trajectoryPath.m_eThrottleMode = TrajectoryPath.EThrottleMode.k_eTargetDistance;
		m_trajectoryPath.m_bDrawPath = false;
	 }
	
	// Restore the original control values of the car physic script that were there before becoming active.
	void OnDisable()
	 {
		if(!m_carPhysics) return;
		
		m_carPhysics.RestoreSettings();
	 }
	
	// Update the car's controls according to UI input.
	void Update()
	 {
		// Update screen coords in case user changed resolution.
		UpdateJoyPadScreenCoords();
		
		// Do not apply controls after game over.
		if(Time.timeScale == 0.0f || LevelManager.Get.IsCutsceneControlling( gameObject ))
		 {
			// Clear the joystick's position.
			m_vJoypadPosition.x = m_vJoypadPosition.y = 0.0f;
			
			return;
		 }
		
		// Update joypad position
		// Iterate through all touches.
		if(Input.touchCount > 0)
		 {
			Touch[] touches = Input.touches;
			
			// Apply buttons based on touches.
			for(int i=0;i<Input.touchCount;i++)
			 {
				Touch touch = touches[i];
				
				// If the touch has just ended, ignore it.
				if(touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
				 {
					// Release the thumb if its controlling touch has ended.
					if(m_bThumbGrabbed && touch.fingerId == m_nThumbTouchId)
					 {
						m_bThumbGrabbed = false;
						m_vJoypadPosition.x = m_vJoypadPosition.y = 0.0f;
					 }
					continue;
				 }
				
				// Process the touch against the thumb.
				ProcessTouch( touch.fingerId, touch.position );
			 }
		 }
		else if(Input.GetMouseButton(0))
		 {
			ProcessTouch( 0, Input.mousePosition );
		 }
		 
		// For DEBUG purposes, allow arrow-keys to mimic joypad.
		else
		 {
			m_vJoypadPosition.x = Input.GetAxis( "Horizontal" );
			m_vJoypadPosition.y = Input.GetAxis( "Vertical" );
			
			// Normalise any non-zero direction.
			if(m_vJoypadPosition.x !=0.0f || m_vJoypadPosition.y != 0.0f)
			 {
				m_vJoypadPosition = m_vJoypadPosition.normalized;
			 }
			
			m_bThumbGrabbed = false;
		 }
		
		// Apply deadzones.
		m_vJoypadPosition.x = Mathf.Max( Mathf.Abs( m_vJoypadPosition.x )-m_fDeadZoneX, 0.0f ) / (1.0f-m_fDeadZoneX) * Mathf.Sign( m_vJoypadPosition.x );
		m_vJoypadPosition.y = Mathf.Max( Mathf.Abs( m_vJoypadPosition.y )-m_fDeadZoneY, 0.0f ) / (1.0f-m_fDeadZoneY) * Mathf.Sign( m_vJoypadPosition.y );
		
		
		// Use joypad co-ords to control car.
		ApplyControls();
	 }
	
	// Apply joypad data to car controls.
	void ApplyControls()
	 {
		float fDesiredThrottle = 0.0f;
		float	fDesiredSteering = 0.0f;
		bool	bHandbrake = false;
		
		// Do not apply joypay controls if in pause menu or on game over.
		if(Time.timeScale == 0.0f || LevelManager.Get.IsCutsceneControlling( gameObject ))
		 {
			return;
		 }
		
		// If using heading mode, create a path via trajectory path component.
		if(m_bHeadingMode)
		 {
			// Magnitude.
			float fMag = m_vJoypadPosition.magnitude;
			
			// Rotate the image for the heading calc.
			Vector3 vUp = LevelManager.GetCameraTransform().up;
			vUp.y = 0.0f;
			vUp.Normalize();
			
			Vector3 vRight = LevelManager.GetCameraTransform().right;
			vRight.y = 0.0f;
			vRight.Normalize();
			
			Vector3 vDesiredHeading = vRight*m_vJoypadPosition.x + vUp*m_vJoypadPosition.y;
			
			// Scale by the car's throttle distance.
			vDesiredHeading = vDesiredHeading.normalized * fMag * m_trajectoryPath.m_fMaxThrottlePathLength * k_fJoyPadToHeadingScale;
			
			// Override the car path with a single bezier path.
			m_trajectoryPath.NewBezierPathFromCar( transform.position + vDesiredHeading, 0.0f );
			
			// Follow the path as usual.
			m_trajectoryPath.GetControlsToFollowPath( out fDesiredThrottle, out fDesiredSteering, out bHandbrake, true, false );
		 }
		else
		 {
			// Apply steering as acceleration about the Y axis.
			fDesiredSteering = Mathf.Clamp( m_vJoypadPosition.x, -1.0f, 1.0f );
			
			// Thumb grabbed, so constant forwards.
			if(m_bThumbGrabbed)
			 {
				fDesiredThrottle = 1.0f;
			 }
			
			// Check to see if car is braking on a boundary.
			if(Mathf.Abs( fDesiredSteering ) < k_fReverseZoneX && m_vJoypadPosition.y < -m_fDeadZoneY)
			 {
				// Ensure the car can't boost beyond the maximum reverse speed, by scaling throttle accordingly.
				if(transform.InverseTransformDirection( rigidbody.velocity ).z > -m_fMaxReverseSpeed)
				 {
					fDesiredThrottle = -fDesiredThrottle;
				 }
			 }
		 }
	
		// Apply calculated action to car.
		m_carPhysics.SetControls( fDesiredThrottle, fDesiredSteering, bHandbrake );
	 }
	
	// Calculate screen coordinates for thumb to validate touches.
	void UpdateJoyPadScreenCoords()
	 {
		m_vJoypadScreenCentre.x = Screen.width * m_fJoypadCentreX;
		m_vJoypadScreenCentre.y = Screen.height * m_fJoypadCentreY;
		
		m_vJoypadHalfScreenSize.x = Screen.width * m_fJoypadRadius;
		m_vJoypadHalfScreenSize.y = Screen.width * m_fJoypadRadius;	// LANDSCAPE SHARED so that the joystick will remain circular
		
		
		// Thumb coords.
		m_vThumbScreenCentre.x = m_vJoypadScreenCentre.x + m_vJoypadPosition.x * m_vJoypadHalfScreenSize.x;
		m_vThumbScreenCentre.y = m_vJoypadScreenCentre.y - m_vJoypadPosition.y * m_vJoypadHalfScreenSize.y;
		
		m_vThumbHalfScreenSize.x = Screen.width * m_fThumbRadius;
		m_vThumbHalfScreenSize.y = Screen.width * m_fThumbRadius;		// LANDSCAPE SHARED
		
		// Update the thumb screen rect.
		m_thumbScreenRect.x = m_vThumbScreenCentre.x - m_vThumbHalfScreenSize.x;
		m_thumbScreenRect.y = m_vThumbScreenCentre.y - m_vThumbHalfScreenSize.y;
		m_thumbScreenRect.width = m_vThumbHalfScreenSize.x * 2.0f;
		m_thumbScreenRect.height = m_vThumbHalfScreenSize.y * 2.0f;
	 }
	
	// Update active button information based on incoming touch.
	void ProcessTouch( int nTouchId, Vector2 vTouch )
	 {
		// Convert touch to screen space (origin at top).
		vTouch.y = Screen.height - vTouch.y;
		
		// If user is not grabbing joypad, check for new grabbing.
		if(!m_bThumbGrabbed)
		 {
			if(m_thumbScreenRect.Contains( vTouch ))
			 {
				m_bThumbGrabbed = true;
				m_nThumbTouchId = nTouchId;
			 }
		 }
		// If is already grabbing thumb, use it's position.
		else if(m_nThumbTouchId == nTouchId)
		 {
			m_vJoypadPosition = vTouch - m_vJoypadScreenCentre;
			
			// Divide into -1 to 1 coords in each axis.
			m_vJoypadPosition.x /= m_vJoypadHalfScreenSize.x;
			m_vJoypadPosition.y /= m_vJoypadHalfScreenSize.y;
	
			// If magnitude is greater than 1, clamp to circular boundary.
			float	fMag = m_vJoypadPosition.magnitude;
			if(fMag > 1.0f)
			 {
				m_vJoypadPosition /= fMag;
			 }
	
			// Flip the y coord.
			m_vJoypadPosition.y = -m_vJoypadPosition.y;
		 }
	 }
}
