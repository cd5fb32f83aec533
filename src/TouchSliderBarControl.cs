using UnityEngine;

// Touch KartGame car input control, virtual analog with pov-relative circle.
[RequireComponent(typeof(CarPhysics))]
[RequireComponent(typeof(TrajectoryPath))]
public class TouchSliderBarControl : MonoBehaviour
{
	// Constants
	private const float	k_fCarPhysicsTurnSpeed = 360.0f;		// Turn rate of car at maximum heading from the point below the car.
	
	
	// HUD to access sliderbar texture information.
	public GUISkin m_hudGUISkin;
	
	
	// External parameters
	public bool m_bReverseControls = true;		// If true, will reverse the control stick and the pov will follow it.
	public float		m_fSliderWidth = 0.8f;					// Width of the slider bar, as a fraction of the screen width.
	public float		m_fSliderHeight = 0.1f;					// Height of the slider bar, as a fraction of the screen height.
	public float		m_fSliderButtonWidth = 0.05f;			// Width of the slider button, as a fraction of the screen width.
	public float		m_fSliderButtonHeight = 0.05f;			// Height of the slider button, as a fraction of the screen height.
	
	public float		m_fSliderPointDistance = 20.0f;			// Distance in world-units to place target point out from the car along the POV vector.
	
	
	// Local class references
	private CarPhysics		m_carPhysics;
	private TrajectoryPath	m_trajectoryPath;
	
	private Camera			m_camera;
	
	
	// Local object data
	private float		m_fSliderPosition = 0.5f;				// Position between 0 and 1 of the slider.
	
	private bool		m_bGrabbedButton;							// True if currently grabbing the button.
	
	
	// Initialise component references.
	void Awake()
	 {
		m_carPhysics = (CarPhysics)transform.GetComponent<CarPhysics>();
		m_trajectoryPath = (TrajectoryPath)transform.GetComponent<TrajectoryPath>();
		
		m_camera = FindObjectOfType( typeof( Camera ) ) as Camera;
	 }
	
	// Cache the original control values of the car physics script and set its control scheme to suit.
	void OnEnable()
	 {
		if(!m_carPhysics) return;
		
		// Recache the previous control scheme of the car
		m_carPhysics.RestoreSettings();
		m_carPhysics.m_bAngleBasedSteering = true;
		m_carPhysics.m_bProportionalSteering = true;
		
		m_trajectoryPath.m_bDrawPath = true;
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
		// Reset position if no time scale.
		if(Time.timeScale == 0.0f)
		 {
			m_fSliderPosition = 0.5f;
			
			return;
		 }
		
		// Slide bar rect.
		float fSliderLeft = (Screen.width - Screen.width * m_fSliderWidth) * 0.5f;
		
		// Slider button rect.
		Vector2 vSliderButtonCentre = new Vector2( fSliderLeft + Screen.width * m_fSliderWidth * m_fSliderPosition, Screen.height * m_fSliderHeight );
		Vector2 vSliderButtonHalfSize = new Vector2( Screen.width * m_fSliderButtonWidth*0.5f, Screen.height * m_fSliderButtonHeight*0.5f );
		
		// Process touches, and if any are valid, do nothing further.
		if(Input.touchCount > 0)
		 {
			Touch[] touches = Input.touches;
			
			int nNumTouches = Input.touchCount;
			for(int i=0;i<nNumTouches;i++)
			 {
				Touch touch = touches[i];
				
				// If the touch has just ended, ignore it.
				if(touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) continue;
				
				// If touch is not placed inside a button, grounds for resetting.
				ProcessTouch( touch.position, fSliderLeft, ref vSliderButtonCentre, ref vSliderButtonHalfSize );
			 }
		 }
		else if(Input.GetMouseButton(0))
		 {
			ProcessTouch( Input.mousePosition, fSliderLeft, ref vSliderButtonCentre, ref vSliderButtonHalfSize );
		 }
		else if(Input.GetAxis( "Horizontal" ) != 0.0f)
		 {
			m_fSliderPosition = (Input.GetAxis( "Horizontal" ) + 1.0f)*0.5f;
			m_bGrabbedButton = true;
		 }
		
		// Fake a press in when no horizontalr, and a vertical is held (space press).
		else if(Input.GetAxis( "Vertical" ) > 0.0f)
		 {
			m_fSliderPosition = 0.5f;
			m_bGrabbedButton = true;
		 }
		 
		// Otherwise release button.
		else
		 {
			// Reset central slider position and ungrab.
			m_fSliderPosition = 0.5f;
			m_bGrabbedButton = false;
		 }
		
		// Use generic code for car control.
		ApplyControls();
	 }
	
	// Apply joypad data to car controls.
	void ApplyControls()
	 {
		float fDesiredThrottle = 0.0f;
		float	fDesiredSteering = 0.0f;
		bool	bHandbrake = false;
		
		// Do not apply joypad controls if in pause menu or on game over.
		if(Time.timeScale == 0.0f || LevelManager.Get.IsCutsceneControlling( gameObject ))
		 {
			return;
		 }
		
		// Calculate positions based on units from the car along vector from camera to car, with the throttle value, right or left from car position by throttle-distance.
		if(m_bGrabbedButton)
		 {
			// Project the car's POV vector to point straight on the horizontal plane.
			Vector3 vCamDir = -m_camera.transform.up;
			vCamDir.y = 0.0f;
			vCamDir.Normalize();
			
			// Work out the angle from the horizontal using the throttle value.
			float	fAngle = (m_bReverseControls) ? -m_fSliderPosition * k_fCarPhysicsTurnSpeed : m_fSliderPosition * k_fCarPhysicsTurnSpeed;
			
			// Calculate the rotation; limits apply on the gui's sliderbar.
			Quaternion	rotation = Quaternion.AngleAxis( fAngle, Vector3.up );
			
			// Rotate the animation by the calculated angle and offset by a number of world-units to give the point ahead in world-space.
			Vector3	vDir = rotation * vCamDir;
			
			// Offset by units from car.
			Vector3	vPos = transform.position;
			vPos += vDir * m_fSliderPointDistance;
			
			// Override the car path with a single bezier path.
			m_trajectoryPath.NewBezierPathFromCar( vPos, 0.0f );
		 }
		
		// Follow the path as usual.
		m_trajectoryPath.GetControlsToFollowPath( out fDesiredThrottle, out fDesiredSteering, out bHandbrake, true, false );
		
		
		// Apply calculated action to car.
		m_carPhysics.SetControls( fDesiredThrottle, fDesiredSteering, bHandbrake );
	 }
	
	// Update active button information based on incoming touch.
	void ProcessTouch( Vector2 vTouch, float fSliderLeft, ref Vector2 vSliderCentre, ref Vector2 vHalfButtonSize )
	 {
		// If user is not grabbing joypad, check for new grabbing.
		if(!m_bGrabbedButton)
		 {
			if(vTouch.x > vSliderCentre.x - vHalfButtonSize.x && vTouch.x < vSliderCentre.x + vHalfButtonSize.x &&
				vTouch.y > vSliderCentre.y - vHalfButtonSize.y && vTouch.y < vSliderCentre.y + vHalfButtonSize.y)
			 {
				m_bGrabbedButton = true;
			 }
		 }
		
		// If is already grabbing thumb, use it's position.
		else
		 {
			m_fSliderPosition = Mathf.Clamp01( (vTouch.x - fSliderLeft) / (Screen.width * m_fSliderWidth) );
		 }
	 }
}
