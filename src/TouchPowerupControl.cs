using UnityEngine;

// Handles touch input for slider powerup selection.
[RequireComponent(typeof(TouchFollowControl))]
public class TouchPowerupControl : MonoBehaviour
{
	// Constants.
	private const int k_nMaxNumPassiveCarPowerups = 2;
	
	
	// Shared vars.
	public int m_nNumPowerupUses = 10;
	public float m_fPromptDisplayTime = 1.5f;
	
	
	// Cached references.
	private GameObject	m_gameObject;
	private TouchFollowControl	m_touchFollowControl;
	
	
	// Local vars.
	private bool m_bWhipGrabbed;		// The whip was grabbed in player control.
	
	private bool m_bWhipGrabbedFirstTime;	// The whip has been grabbed at least once.
	
	private CarPowerupActive		m_activeCarPowerup;
	
	private CarPowerupPassive[]		m_passiveCarPowerups;
	private GameObject[]			m_passiveCarPowerupObjects;
	
	private bool					m_bPromptShown;
	private float					m_fPromptTimer;
	
	// Public accessors.
	public CarPowerupActive ActiveCarPowerup { get { return m_activeCarPowerup; } }
	public CarPowerupPassive[] PassiveCarPowerups { get { return m_passiveCarPowerups; } }
	public GameObject[] PassiveCarPowerupObjects { get { return m_passiveCarPowerupObjects; } }
	
	
	// Enum instead of end-transition bool.
	public enum EFinishingStage
	 {
		k_eWaitForRelease,
		k_eWaitForTouch,
		k_eFinished
	 }
	
	private EFinishingStage		m_eFinishingStage = EFinishingStage.k_eFinished;
	
	
	// Initialise cached references.
	private void Awake()
	 {
		m_gameObject = gameObject;
		
		m_touchFollowControl = GetComponent<TouchFollowControl>();
	 }
	
	// Create powerups.
	private void Start()
	 {
		if(m_activeCarPowerup == null)
		 {
			CreateActivePowerup();
		 }
		
		if(m_passiveCarPowerups == null)
		 {
			CreatePassivePowerups();
		 }
	 }
	
	// Create the single active powerup.
	private void CreateActivePowerup()
	 {
		// If in race mode, the player is awarded the standard boost.
		if(ZalnoviaSingleton<GameManager>.Get.IsInRaceMode())
		 {
			m_activeCarPowerup = new CarPowerupBoost( m_gameObject, 1 );
		 }
		
		// TANK SHOT: the tank from the bonus drop fires shells.
		else if(GetComponent<CarPhysics>().VehicleType == CarPhysics.EVehicleType.k_eTank)
		 {
			m_activeCarPowerup = new CarPowerupTankShot( m_gameObject, m_nNumPowerupUses );
		 }
		
		// RAM.
		else if(ZalnoviaSingleton<GameManager>.Get.DoesPlayerHavePower( GameManager.EPowerType.k_eCarPowerupRam ))
		 {
			m_activeCarPowerup = new CarPowerupRam( m_gameObject, m_nNumPowerupUses );
		 }
		
		// BOOST.
		else if(ZalnoviaSingleton<GameManager>.Get.DoesPlayerHavePower( GameManager.EPowerType.k_eCarPowerupBoost ))
		 {
			m_activeCarPowerup = new CarPowerupBoost( m_gameObject, m_nNumPowerupUses );
		 }
		
		// STUNNER.
		else if(ZalnoviaSingleton<GameManager>.Get.DoesPlayerHavePower( GameManager.EPowerType.k_eCarPowerupStunner ))
		 {
			m_activeCarPowerup = new CarPowerupStunner( m_gameObject, m_nNumPowerupUses );
		 }
		
		// OIL SLICK.
		else if(ZalnoviaSingleton<GameManager>.Get.DoesPlayerHavePower( GameManager.EPowerType.k_eCarPowerupOilSlick ))
		 {
			m_activeCarPowerup = new CarPowerupOilSlick( m_gameObject, m_nNumPowerupUses );
		 }
		
		// SONIC BOOM.
		else if(ZalnoviaSingleton<GameManager>.Get.DoesPlayerHavePower( GameManager.EPowerType.k_eCarPowerupSonicBoom ))
		 {
			m_activeCarPowerup = new CarPowerupSonicBoom( m_gameObject, m_nNumPowerupUses );
		 }
		
		// If player has no single powerup, disable the power HUD.
		if(m_activeCarPowerup == null)
		 {
			if(LevelManager.IsValid && LevelManager.Get.GetIngameHUD() != null)
			 {
				LevelManager.Get.GetIngameHUD().SetPowerDisplayActive( false );
			 }
		 }
	 }
	
	// Create passive powerups, based on what power-ups the player has.
	private void CreatePassivePowerups()
	 {
		int nNumPowerups = 0;
		
		// Initialise up to the maximum number of passive powerups.
		m_passiveCarPowerups = new CarPowerupPassive[k_nMaxNumPassiveCarPowerups];
		m_passiveCarPowerupObjects = new GameObject[k_nMaxNumPassiveCarPowerups];
		
		// Electrified chassis.
		if(ZalnoviaSingleton<GameManager>.Get.DoesPlayerHavePower( GameManager.EPowerType.k_eElectrifiedChassis ))
		 {
			m_passiveCarPowerups[nNumPowerups] = m_gameObject.AddComponent<CarPowerupElectrifiedChassis>();
			m_passiveCarPowerupObjects[nNumPowerups] = null;
			
			// Done, advance index.
			nNumPowerups++;
		 }
		
		// Sonic Repulser.
		if(ZalnoviaSingleton<GameManager>.Get.DoesPlayerHavePower( GameManager.EPowerType.k_eSonicRepulser ))
		 {
			UnityEngine.Object objSonicRepulser = Resources.Load( "SonicRepulser" );
			
			// Create a child and attach the repulser behaviour, if the object was found.
			if(objSonicRepulser != null)
			 {
				GameObject repulser = Instantiate( objSonicRepulser ) as GameObject;
				if(repulser != null)
				 {
					repulser.transform.parent = transform;
					repulser.transform.localPosition = Vector3.zero;
					
					m_passiveCarPowerups[nNumPowerups] = repulser.GetComponent<CarPowerupRepulser>();
					m_passiveCarPowerupObjects[nNumPowerups] = repulser;
					
					// Done, advance index.
					nNumPowerups++;
				 }
			 }
		 }
	 }
	
	// Update the powerup from input.
	private void Update()
	 {
		// Skip this if paused.
		if(Time.timeScale == 0.0f)
		 {
			return;
		 }
		
		// If suspended by a cutscene, do not accept any input or update hit bounds, or display anything - just end the powerup silently.
		if(LevelManager.Get.IsCutsceneControlling( m_gameObject ))
		 {
			DisableHudElements();
			return;
		 }
		
		// If there's an active powerup, iterate as normal.
		if(m_activeCarPowerup != null)
		 {
			// If powerup has any uses left.
			if(m_activeCarPowerup.NumPowerupUsesRemaining > 0)
			 {
				// Update prompt-text.
				UpdateActivePowerupPrompt();
				
				// Update targeting.
				m_activeCarPowerup.UpdateTargeting();
				
				// Whip grabbed check: whether to start or end targeting.
				// Whip is still grabbed, do nothing.
				if(m_touchFollowControl.WhipGrabbed)
				 {
					// If the whip was previously not grabbed, try ending the targeting to cancel targeting or end the powerup.
					if(!m_bWhipGrabbed)
					 {
						m_bWhipGrabbed = true;
						
						// This will either cancel the targeting or end the powerup.
						TryEndActivePowerup();
						
						// Whip has now been grabbed for the first time.
						if(!m_bWhipGrabbedFirstTime)
						 {
							m_bWhipGrabbedFirstTime = true;
						 }
						
						// Always end the finishing stage if grabbing, so the powerup doesn't lock after a release and re-grab during gui transition.
						if(m_eFinishingStage != EFinishingStage.k_eFinished)
						 {
							m_eFinishingStage = EFinishingStage.k_eFinished;
						 }
					 }
				 }
				 
				// Grabbed to a released state.
				else if(m_bWhipGrabbed)
				 {
					m_bWhipGrabbed = false;
					TryStartActivePowerup();
				 }
				 
				// Whip has been grabbed before, and whip is not grabbed, so check for a cancel press or powerup use press.
				else if(m_bWhipGrabbedFirstTime)
				 {
					// If already selecting.
					if(m_activeCarPowerup.IsSelecting)
					 {
						// If in slow-motion, check for cast press and cancel when complete.
						if(LevelManager.Get.IsInSlowMotion)
						 {
							// Ending stage is standard.
							if(m_activeCarPowerup.IsFinished())
							 {
								if(m_eFinishingStage == EFinishingStage.k_eWaitForRelease)
								 {
									// If no touches are in progress, move to the next stage.
									if(m_activeCarPowerup.NumTouches == 0)
									 {
										m_eFinishingStage = EFinishingStage.k_eWaitForTouch;
									 }
								 }
								 
								// Wait for the next touch.
								else if(m_eFinishingStage == EFinishingStage.k_eWaitForTouch)
								 {
									if(m_activeCarPowerup.NumTouches > 0)
									 {
										m_eFinishingStage = EFinishingStage.k_eFinished;
										
										// End the power-up.
										TryEndActivePowerup();
									 }
								 }
								 
								// Else assume stage is "finished" and begin waiting for release.
								else
								 {
									m_eFinishingStage = EFinishingStage.k_eWaitForRelease;
								 }
							 }
						 }
						
						// Else try ending the powerup, without canceling but applying effects.
						else
						 {
							TryEndActivePowerup();
						 }
					 }
					 
					// If not currently targeting, but have valid targets, check to see if a press or swipe has occurred.
					// If in slow-motion, ignore it.
					else if(!LevelManager.Get.IsInSlowMotion && m_activeCarPowerup.NumValidTargets > 0)
					 {
						CarPowerupActive.ETargetType eTargetType = m_activeCarPowerup.GetTargetType();
						
						// If type is attacker, begin any targeting at the first press inside control.
						// Don't use secondary targetting or slomo-mode can be activated accidentally.
						if(eTargetType == CarPowerupActive.ETargetType.k_eAttacker)
						 {
							TryStartActivePowerup();
						 }
					 }
				 }
			 }
			
			// If no uses remaining, clear the prompt.
			else if(m_bPromptShown)
			 {
				if(LevelManager.Get.GetIngameHUD() != null)
				 {
					LevelManager.Get.GetIngameHUD().SetWarningText( null );
				 }
				
				m_bPromptShown = false;
			 }
		 }
	 }
	
	
	// Disable all hit-region bounds elements so they don't display in the cinematics at the end of a race.
	private void OnDisable()
	 {
		DisableHudElements();
	 }
	
	
	// Initiate active power UP.
	private void TryStartActivePowerup()
	 {
		// Begin Targeting.
		m_activeCarPowerup.StartTargeting();
		
		// Slow-motion.
		if(m_activeCarPowerup.IsSelecting)
		 {
			LevelManager.Get.DoSlowMotion( false, false );
		 }
	 }
	
	// Fire the powerup and stop any slow-motion effects.
	private void TryEndActivePowerup()
	 {
		if(m_activeCarPowerup.IsSelecting)
		 {
			// If user has released with a valid target, apply it.
			m_activeCarPowerup.EndTargeting();
		 }
		
		
		// Finish in slow-motion.
		if(LevelManager.Get.IsInSlowMotion)
		 {
			LevelManager.Get.EndSlowMotion( true );
		 }
	 }
	
	// Properly update powerup from high-level state.
	private void UpdateActivePowerupPrompt()
	 {
		if(LevelManager.IsValid)
		 {
			if(!m_bPromptShown)
			 {
				if(LevelManager.Get.IsAPlayer( m_gameObject ) && LevelManager.State == LevelManager.ELevelState.k_eWaitToPlay)
				 {
					// Show the powerup prompt if this is the first time user sees it.
					string strPrefsID = m_activeCarPowerup.GetHudPromptPrefsString();
					if(!string.IsNullOrEmpty( strPrefsID ))
					 {
						int nPrefsValue = ZalnoviaPlayerPrefs.GetInt( strPrefsID, 0 );
						if(nPrefsValue == 0)
						 {
							string strHudPromptName = m_activeCarPowerup.GetHudPromptStringName();
							if(!string.IsNullOrEmpty( strPrefsID ))
							 {
								string strPrompt = ZalnoviaCore.Localise( strHudPromptName, "Messages" );
								
								if(LevelManager.Get.GetIngameHUD() != null)
								 {
									LevelManager.Get.GetIngameHUD().SetWarningText( strPrompt );
								 }
								
								m_fPromptTimer = Time.time + m_fPromptDisplayTime;
							 }
							
							// This prompt has now been displayed, so set prefs to prevent from being displayed again.
							ZalnoviaPlayerPrefs.SetInt( strPrefsID, 1 );
						 }
					 }
					
					m_bPromptShown = true;
				 }
			 }
			else if(m_fPromptTimer > 0.0f && Time.time >= m_fPromptTimer)
			 {
				if(LevelManager.Get.GetIngameHUD() != null)
				 {
					LevelManager.Get.GetIngameHUD().SetWarningText( null );
				 }
				
				m_fPromptTimer = 0.0f;
			 }
		 }
	 }
	
	
	// Disable all HUD elements.
	private void DisableHudElements()
	 {
		// Deactivate all regions.
		if(m_activeCarPowerup != null)
		 {
			m_activeCarPowerup.DeactivateHitIcons();
			m_activeCarPowerup.DeactivateTargetIcons();
		 }
	 }
	
	
	// Ensure the car's powerups are initialised.
	public void EnsurePowerupsExist()
	 {
		if(m_activeCarPowerup == null)
		 {
			CreateActivePowerup();
		 }
		
		if(m_passiveCarPowerups == null)
		 {
			CreatePassivePowerups();
		 }
	 }
	
	
	// Transfer the other car's unused powerups, where powerup types match.
	public void TransferFrom( GameObject other )
	 {
		TouchPowerupControl otherTouchPowerupControl = other.GetComponent<TouchPowerupControl>();
		if(otherTouchPowerupControl != null)
		 {
			// Transfer active within powerup component (not to be confused with active bonus).
			if(m_activeCarPowerup != null)
			 {
				CarPowerupActive otherActiveCarPowerup = otherTouchPowerupControl.ActiveCarPowerup;
				if(otherActiveCarPowerup != null)
				 {
					m_activeCarPowerup.TransferFrom( otherActiveCarPowerup );
				 }
			 }
			
			
			// Transfer passives.
			for(int i=0;i<k_nMaxNumPassiveCarPowerups;i++)
			 {
				CarPowerupPassive torchPassiveCarPowerup = m_passiveCarPowerups[i];
				if(torchPassiveCarPowerup != null)
				 {
					CarPowerupPassive otherPassiveCarPowerup = otherTouchPowerupControl.PassiveCarPowerups[i];
					if(otherPassiveCarPowerup != null)
					 {
						torchPassiveCarPowerup.TransferFrom( otherPassiveCarPowerup );
					 }
				 }
			 }
		 }
	 }
	
	// Get the passive powerup of the specified type.
	public CarPowerupPassive GetPassivePowerupOfType( System.Type type )
	 {
		if(m_passiveCarPowerups != null)
		 {
			for(int i=0; i<m_passiveCarPowerups.Length; i++)
			 {
			 	CarPowerupPassive powerup = m_passiveCarPowerups[i];
			 	
			 	if(powerup != null && powerup.GetType() == type)
			 	 {
			 		return powerup;
			 	 }
			 }
		 }
		
		return null;
	 }
}
