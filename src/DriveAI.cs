/*
 * Drives a car by computing throttle, steering and handbrake every unpaused frame and passing them
 * to the CarPhysics on the same object. The car is driven by a state machine: it drives toward
 * m_vDrivePoint, reverses for a while when stuck, and in the dying state hands the car to the
 * rigidbody and lets it settle before going idle. ChangeDriveState runs the exit logic of the old
 * state, then the enter logic of the new one, and only then stores the new state. The impact
 * fields are filled in by SetDyingState, OnCollisionDeath, OnStunnerDeath or OnFellToDeath before
 * the car enters dying, because the dying enter logic reads them.
 */
using UnityEngine;

[RequireComponent(typeof(CarPhysics))]
public class DriveAI : MonoBehaviour
{
	// constants for DriveAI
	const	float	k_fMinThrottleAngle				= 45.0f;
	/// <summary>
	/// Divisor that turns a signed angle in degrees into a -1..1 steer or a throttle cut, e.g. 22.5
	/// degrees gives 0.5.
	/// </summary>
	const	float	k_fMaxSteerAngle				= 45.0f;
	/// <summary>
	/// Squared distance, so the car must move more than 1 unit from the stuck anchor to count as
	/// moving.
	/// </summary>
	const	float	k_fStuckDistSqr					= 1.0f;
	
	/// <summary>
	/// Cutoff for the share of the relative speed that comes from this car's own motion; above it a
	/// front-to-front hit is ignored.
	/// </summary>
	const	float	k_fMaxImpactVelocityProportion	= 0.8f; 
	/// <summary>
	/// Relative speed at which impact strength reaches 1, e.g. a relative speed of 25 gives 0.5.
	/// </summary>
	const	float	k_fMaxImpactStrengthVelocity	= 50.0f; 
	const	float	k_fImpactStrengthForceScale		= 25.0f; 
	const	float	k_fImpactExplosionRadius		= 3.0f;
	const	float	k_fImpactExplosionDepth			= 1.0f;
	const	float	k_fImpactStrengthTorqueScale	= 10000.0f;
	
	const	float	k_fLoseControlDrag				= 1.0f;
	const	float	k_fLoseControlAngularDrag		= 1.0f;
	
	const	float	k_fTakedownDrag					= 1.0f;
	/// <summary>
	/// Drag used while a flipped, exploded or taken-down car is falling, so it drops almost
	/// unslowed.
	/// </summary>
	const	float	k_fTakedownFallingDrag			= 0.001f;
	const	float	k_fTakedownAngularDrag			= 1.0f;
	
	const	float	k_fLoseControlForceScale		= 25.0f;
	const	float	k_fLoseControlTorqueScale		= 15000.0f;
	/// <summary>
	/// Death timeout for spin and stunner kills, used in place of k_fDeathTime.
	/// </summary>
	const	float	k_fLoseControlTime				= 2.0f;
	/// <summary>
	/// Allowed gap between the car's height and the level drive height for the car to count as
	/// landed.
	/// </summary>
	const	float	k_fLandedMaxHeightDiff			= 0.5f;
	/// <summary>
	/// With 0, the settle deadline starts at the moment of entry, and Update pushes it to the
	/// current time while the car is still moving or off the ground.
	/// </summary>
	const	float	k_fSettleTime					= 0.0f;
	const	float	k_fDeathTime					= 5.0f;
	
	// enums used for DriveAI
	public enum EDriveState
	{
		k_eNone,
		k_eDriveToPoint,
		k_eReversing,
		k_eDying,
	};
	
	public enum EDyingState
	{
		k_eNone,
		k_eCarFlip,
		k_eCarSpin,
		k_ePowerupKill,
		k_eStunnerKill,
		/// <summary>
		/// Has no impulse branch when entered, so it only starts the settle and death timers.
		/// </summary>
		k_eFellToDeath,
		k_eTakedown,
	};	
	
	/// <summary>
	/// Holds the CarPhysics enabled flag from Awake, because the dying states disable CarPhysics
	/// and the exit from dying puts this value back.
	/// </summary>
	bool m_bIsCarPhysicsEnabled = true;
	
	// public variables for DriveAI
	public	bool		m_bFullThrottleMode;
	/// <summary>
	/// While m_fBackoffTimer lies in the future, throttle is capped at m_fBackoffThrottle.
	/// </summary>
	public	float		m_fBackoffTime					= 1.0f;
	public	float		m_fBackoffThrottle				= 0.5f;
	public	float		m_fBoostTime					= 1.0f;
	/// <summary>
	/// Replaces any computed throttle while the boost timer runs, and can be above 1.
	/// </summary>
	public	float		m_fBoostThrottle				= 1.5f;
	public	float		m_fFullThrottleDistance			= 10.0f;
	public	float		m_fFullThrottleThrottle			= 1.0f;
	/// <summary>
	/// These four steering values are copied into CarPhysics only in Awake, so later edits here do
	/// not reach it.
	/// </summary>
	public	bool		m_bProportionalSteering			= true;
	public	float		m_fProportionalSteeringScale	= 6.0f;
	public	float		m_fProportionalSteeringMinAngle	= 30.0f;
	public	float		m_fProportionalSteeringMaxAngle	= 180.0f;
	public	float		m_fMinHandbrakeSpeed			= 10.0f;
	public	float		m_fMinHandbrakeAngle			= 45.0f;
	public	bool		m_bReversingEnabled				= true;
	/// <summary>
	/// Seconds the car may stay within 1 unit of its stuck anchor before it starts reversing.
	/// </summary>
	public	float		m_fStuckReverseTime				= 2.0f;
	public	float		m_fReverseTime					= 1.0f;
	/// <summary>
	/// Minimum normalised impact strength, from 0 to 1, that turns a front-to-front hit into a
	/// takedown.
	/// </summary>
	public	float		m_fTakedownSensitivity			= 0.5f;
	public	float		m_fCarFlipImpactStrength		= 0.75f;
	public	float		m_fCarSpinImpactStrength		= 0.75f;
	public	float		m_fStunKillImpactStrength		= 0.75f;
	public	float		m_fPowerupKillImpactStrength	= 0.75f;
	/// <summary>
	/// Distance behind the car, against the death direction, at which a stun or explosion impact
	/// point is placed.
	/// </summary>
	public	float		m_fStunPointOfImpactOffset		= 1.5f;
	
	// cached components for DriveAI
	Transform			m_transform;
	Rigidbody			m_rigidbody;
	GameObject			m_gameObject;
	CarPhysics			m_carPhysics;
	
	// runtime variables for DriveAI
	EDriveState			m_eDriveState;
	EDyingState			m_eDyingState;
	/// <summary>
	/// Anchor position for stuck detection; it only moves once the car gets more than 1 unit away
	/// from it.
	/// </summary>
	Vector3				m_vStuckPoint;
	float				m_fStuckTimer;
	float				m_fReverseTimer;
	float				m_fBackoffTimer;
	float				m_fBoostTimer;
	float				m_fImpactStrength;
	GameObject			m_oImpactObject;
	Vector3				m_vImpactPoint;
	float				m_fSettleTimer;
	float				m_fDeathTimer;
	
	// public access to variables for DriveAI
	[System.NonSerialized] public	Vector3		m_vDrivePoint;
	[System.NonSerialized] public	bool		m_bOverrideThrottle;
	/// <summary>
	/// When m_bOverrideThrottle is set, this replaces the computed throttle in the drive-to-point
	/// state.
	/// </summary>
	[System.NonSerialized] public	float		m_fOverrideThrottle;	// -1 to 1

	// init for DriveAI
	void Awake()
	{
		// cache components for faster access
		m_transform			= transform;
		m_rigidbody			= rigidbody;
		m_gameObject		= gameObject;
		m_carPhysics		= m_transform.GetComponent<CarPhysics>();
		// If the lookup fails, setup stops here, and any later use of m_carPhysics will fail.
		if(m_carPhysics == null)
		{
			Debug.Log("ERROR: " + name + " has no CarPhysics script so cannot move - please add it now.");
			return;
		}

		m_bIsCarPhysicsEnabled = m_carPhysics.enabled;
		
		// set up car physics
		m_carPhysics.m_bAngleBasedSteering			= true;
		m_carPhysics.m_bProportionalSteering		= m_bProportionalSteering;
		m_carPhysics.m_fProportionalSteeringScale	= m_fProportionalSteeringScale;
		m_carPhysics.m_fProportionalSteeringMinAngle	= m_fProportionalSteeringMinAngle;
		m_carPhysics.m_fProportionalSteeringMaxAngle	= m_fProportionalSteeringMaxAngle;

		// init runtime variables
		m_vStuckPoint = m_transform.position;
	}

	// update for drive AI
	void Update()
	{
		// While paused or under cutscene control, the stuck deadline keeps moving forward so that
		// time does not count as being stuck, and no controls are sent.
		if(Time.timeScale == 0.0f
		 || LevelManager.Get.IsCutsceneControlling(m_gameObject))
		{
			m_fStuckTimer = Time.time + m_fStuckReverseTime;
			return;
		}
		
		// In local space z is the forward speed, which the handbrake test uses.
		Vector3	vLocalVelocity			= m_transform.InverseTransformDirection(m_rigidbody.velocity);
	
		// update ai according to state
		
		float	fThrottle				= 0.0f;
		float	fSteer					= 0.0f;
		bool	bHandbrake				= false;
		
		switch(m_eDriveState)
		{
			case EDriveState.k_eDriveToPoint:
			{
				Vector3	vTargetDir		= m_vDrivePoint - m_transform.position;
						vTargetDir.y	= 0.0f;
                // if target is too close, make it look at forward vector
                if(vTargetDir.sqrMagnitude < 1)
                {
                    // Within 1 unit of the target, the car's own forward is used, so the angle is
                    // near 0 and LookRotation never gets a zero vector.
                    vTargetDir = m_transform.forward;
                }
                Quaternion	qLookOriginal	= m_transform.rotation;
				Quaternion	qLookAt			= Quaternion.LookRotation(vTargetDir, Vector3.up);
				// Quaternion.Angle is unsigned, from 0 to 180; the y of the cross product gives
				// the side, so a target to the right comes out positive and one to the left
				// negative.
				float 		fAngle 			= Quaternion.Angle(qLookOriginal, qLookAt);
				float		fCross			= Vector3.Cross(m_transform.forward, vTargetDir).y;
				if(fCross < 0.0f)
					fAngle = -fAngle;
					
				float	fSteerAngle = 0.0f;
				
				if(m_carPhysics.m_bAngleBasedSteering)
				{
					fSteerAngle	= fAngle;
					fSteer		= fSteerAngle;
				}
				else
				{
					// Without angle-based steering, the angle is normalised, e.g. 90 degrees
					// clamps to a full steer of 1.
					fSteer = Mathf.Clamp(fAngle / k_fMaxSteerAngle, -1.0f, 1.0f);
				}					

				if(m_bOverrideThrottle)
				{
					fThrottle = m_fOverrideThrottle;

					// Off screen, an overridden throttle is cut by up to half as the angle grows,
					// e.g. 90 degrees gives (90-10)/170 = 0.47, so the throttle is multiplied by
					// about 0.76.
					if(!m_carPhysics.IsOnScreen && m_carPhysics.m_bAngleBasedSteering)
					{
						float	k_fMaxThrottleAngle		= 170.0f;
						
		                float	throttle = Mathf.Max(Mathf.Abs(fAngle) - 10.0f, 0.0f);
						
						fThrottle *= 1.0f - 0.5f * (throttle / k_fMaxThrottleAngle);
					}
				}
				else
				{
					// The distance test uses the flattened target vector and compares squared
					// values.
					if(m_bFullThrottleMode
					&& vTargetDir.sqrMagnitude > m_fFullThrottleDistance * m_fFullThrottleDistance)
					{
						fThrottle = m_fFullThrottleThrottle;
					}
					else if(m_carPhysics.m_bAngleBasedSteering)
					{
						// 1.1 minus the angle share: 0 degrees clamps to 1, 22.5 degrees gives
						// 0.6, and 45 degrees or more gives the floor of 0.1.
						fThrottle = Mathf.Clamp(1.1f - Mathf.Abs(fSteerAngle / k_fMaxSteerAngle), 0.1f, 1.0f);				
					}
					else
					{
						fThrottle = Mathf.Clamp(1.1f - Mathf.Abs(fSteer), 0.1f, 1.0f);
					}
					
					if(m_fBackoffTimer > Time.time)
					{
						fThrottle = Mathf.Min(fThrottle, m_fBackoffThrottle);	
					}
					
					// Checked after the backoff cap, so a boost overrides it.
					if(m_fBoostTimer > Time.time)
					{
						fThrottle = m_fBoostThrottle;
					}
				}
											
				// The handbrake is used only for a sharp turn while moving forward faster than
				// m_fMinHandbrakeSpeed.
				if(Mathf.Abs(fAngle) > m_fMinHandbrakeAngle
				&& vLocalVelocity.z > m_fMinHandbrakeSpeed)
				{
					bHandbrake = true;
				}
				
				if(m_bReversingEnabled)
				{
					// Moving more than 1 unit resets both the anchor and the deadline, so only a
					// long stay near one spot triggers reversing.
					Vector3 vMainStuckPoint = m_transform.position - m_vStuckPoint;
					if(vMainStuckPoint.sqrMagnitude > k_fStuckDistSqr)
					{
						m_vStuckPoint	= m_transform.position;
						m_fStuckTimer	= Time.time + m_fStuckReverseTime;
					}
					
					if(Time.time > m_fStuckTimer)
						ChangeDriveState(EDriveState.k_eReversing);
				}

				// A dead car goes to the none state, which halts it through CarPhysics.
				if (m_carPhysics.GetHealth() <= 0)
					ChangeDriveState(EDriveState.k_eNone);
				
				break;
			}
	
			case EDriveState.k_eReversing:
			{
				// Reverses at full throttle with no steering until the reverse deadline passes,
				// then drives again.
				fThrottle = -1.0f;
				if(Time.time > m_fReverseTimer)
					ChangeDriveState(EDriveState.k_eDriveToPoint);
				break;
			}

			case EDriveState.k_eDying:
			{
				float fDriveHeight = LevelManager.GetDriveHeight(m_carPhysics.IsLandVehicle);
				// Any height gap or a speed above 1 keeps pushing the settle deadline to now.
				if(Mathf.Abs(m_transform.position.y - fDriveHeight) > k_fLandedMaxHeightDiff
				|| m_rigidbody.velocity.sqrMagnitude > 1.0f)
				{
					m_fSettleTimer = Time.time;
				}
				
				switch(m_eDyingState)
				{
					case EDyingState.k_eCarFlip:
					case EDyingState.k_ePowerupKill:
					case EDyingState.k_eTakedown:
						// Drag is lowered only while moving down and is not raised again until the
						// exit from dying restores settings.
						if(m_rigidbody.velocity.y < 0.0f)
						{
							m_rigidbody.drag = k_fTakedownFallingDrag;
						}
						break;
				}
				
				// Dying ends on the first check where the car has stayed settled since the last
				// reset, or when the death timeout passes.
				if(Time.time > m_fSettleTimer
				|| Time.time > m_fDeathTimer)
					ChangeDriveState(EDriveState.k_eNone);
				
				break;
			}
		}
		
		// update car physics
		m_carPhysics.SetControls(fThrottle, fSteer, bHandbrake);
	}

	// change the state of DriveAI
	public void ChangeDriveState(EDriveState eNewDriveState)
	{
		// exit current state
		switch(m_eDriveState)
		{
			case EDriveState.k_eDriveToPoint:
				break;

			case EDriveState.k_eReversing:
				break;

			case EDriveState.k_eDying:
			{
				m_carPhysics.RestoreSettings();
				// Done after RestoreSettings so the car regains the enabled state it had in Awake.
				m_carPhysics.enabled = m_bIsCarPhysicsEnabled; // ensure car physics is re-enabled if disabled during death
				
				switch(m_eDyingState)
				{
					case EDyingState.k_eCarSpin:
					case EDyingState.k_eStunnerKill:
						// Keeps the current forward and rebuilds the rotation with world up,
						// undoing roll.
						m_transform.rotation = Quaternion.LookRotation(m_transform.forward, Vector3.up);
						break;
											
					case EDyingState.k_eTakedown:
					    // Reset position so the AI cop wont stuck under ground
					    float fTakedownDriveHeight = LevelManager.GetDriveHeight(m_carPhysics.IsLandVehicle); 
					    // Puts the car back at drive height, then levels its forward onto the
					    // ground plane so only yaw remains.
					    m_transform.position = new Vector3(m_transform.position.x, fTakedownDriveHeight, m_transform.position.z);
					    m_transform.rotation = Quaternion.LookRotation(m_transform.forward, Vector3.up);
					    
					    // Limit rotation to Y
					    Vector3 vTakedownRotation = m_transform.forward;
					    vTakedownRotation.y = 0.0f;
					    m_transform.rotation = Quaternion.LookRotation(vTakedownRotation, Vector3.up);
					    LevelManager.GetCameraScript().m_fTargetFOV = LevelManager.GetCameraScript().m_fDefaultFOV;
						break;
				}
				
				// Cleared on every exit from dying, which is why OnFellToDeath sets its dying
				// state only after leaving.
				m_eDyingState = EDyingState.k_eNone;
				break;
			}			
		}
		
		// enter new state
		switch(eNewDriveState)
		{
			case EDriveState.k_eNone:
			{
				m_carPhysics.Halt();
				break;
			}

			case EDriveState.k_eDriveToPoint:
			{
				// Gives a fresh stuck deadline so time spent reversing or dying does not trigger
				// an immediate reverse.
				m_fStuckTimer = Time.time + m_fStuckReverseTime;
				break;
			}

			case EDriveState.k_eReversing:
			{
				m_fReverseTimer = Time.time + m_fReverseTime;
				break;
			}

			case EDriveState.k_eDying:
			{
				float fDeathTimeScale = k_fDeathTime;
				m_fSettleTimer = Time.time + k_fSettleTime;
				
				switch(m_eDyingState)
				{
					
					case EDyingState.k_eCarFlip:
						m_rigidbody.drag		= k_fLoseControlDrag;
						m_rigidbody.angularDrag	= k_fLoseControlAngularDrag;
						// Unfreezes all axes and disables CarPhysics so the rigidbody alone moves
						// the car.
						m_rigidbody.constraints	= RigidbodyConstraints.None;
						m_carPhysics.enabled	= false;
						
						float fForceYOffset = Mathf.Min(collider.bounds.size.x, collider.bounds.size.z);
						// Pushes the force point away from the impact by the smaller horizontal
						// size of the collider, so the upward impulse also tips the car over.
						Vector3 vForcePoint = m_vImpactPoint + ((m_transform.position - m_vImpactPoint).normalized * fForceYOffset);
						
						// The impulse is scaled by mass, so the speed change is independent of
						// mass, e.g. strength 0.75 gives about 18.75 units per second upward.
						m_rigidbody.AddForceAtPosition(Vector3.up * m_fImpactStrength * k_fImpactStrengthForceScale * m_rigidbody.mass, vForcePoint, ForceMode.Impulse);
						break;
	
					case EDyingState.k_eCarSpin:
						m_rigidbody.drag		= k_fLoseControlDrag;
						m_rigidbody.angularDrag	= k_fLoseControlAngularDrag;
						// Only the Y rotation is unfrozen, so the car spins flat instead of
						// tumbling.
						m_rigidbody.constraints &= ~RigidbodyConstraints.FreezeRotationY;
						m_carPhysics.enabled	= false;
												
						Vector3 vLoseControlForceDir = (m_transform.position - m_vImpactPoint).normalized;
	
						m_rigidbody.AddForce(	vLoseControlForceDir * m_fImpactStrength * k_fLoseControlForceScale * m_rigidbody.mass, ForceMode.Impulse);
	
						// Scaling by 1 plus the angular drag, i.e. 2, offsets the drag just set.
						m_rigidbody.AddTorque(	Vector3.up * m_fImpactStrength * k_fLoseControlTorqueScale * (1.0f + m_rigidbody.angularDrag) * m_rigidbody.mass,
												ForceMode.Impulse);
						
						fDeathTimeScale			= k_fLoseControlTime;
											
						break;
		
					case EDyingState.k_ePowerupKill:
						m_rigidbody.drag		= k_fLoseControlDrag;
						m_rigidbody.angularDrag	= k_fLoseControlAngularDrag;
						m_rigidbody.constraints	= RigidbodyConstraints.None;
						m_carPhysics.enabled	= false;
						
						m_rigidbody.AddExplosionForce(	m_fImpactStrength * k_fImpactStrengthForceScale * m_rigidbody.mass,
														m_vImpactPoint,
														k_fImpactExplosionRadius,
														k_fImpactExplosionDepth,
														ForceMode.Impulse);
						
						Vector3 toTargetDir					= (m_vImpactPoint - m_transform.position).normalized;
						// The spin axis is horizontal and at right angles to the impact direction,
						// so the car rolls away from the impact point.
						Vector3 spinDir						= Vector3.Cross(toTargetDir, Vector3.up);
						m_rigidbody.AddTorque(	spinDir * m_fImpactStrength * k_fImpactStrengthTorqueScale * (1.0f + m_rigidbody.angularDrag) * m_rigidbody.mass,
												ForceMode.Impulse);
	
						break;
						
					case EDyingState.k_eStunnerKill:
						m_rigidbody.drag		= k_fLoseControlDrag;
						m_rigidbody.angularDrag	= k_fLoseControlAngularDrag;
						m_rigidbody.constraints &= ~RigidbodyConstraints.FreezeRotationY;
						m_carPhysics.enabled	= false;
						
						Vector3 vStunnerForceDir= (m_transform.position - m_vImpactPoint).normalized;
	
						m_rigidbody.AddForce(	vStunnerForceDir * m_fImpactStrength * k_fLoseControlForceScale * m_rigidbody.mass, ForceMode.Impulse);
	
						m_rigidbody.AddTorque(	Vector3.up * m_fImpactStrength * k_fLoseControlTorqueScale * (1.0f + m_rigidbody.angularDrag) * m_rigidbody.mass,
												ForceMode.Impulse);
						
						fDeathTimeScale			= k_fLoseControlTime;
											
						break;
		
					case EDyingState.k_eTakedown:
						m_rigidbody.drag		= k_fTakedownDrag;
						m_rigidbody.angularDrag	= k_fTakedownAngularDrag;
						m_rigidbody.constraints	= RigidbodyConstraints.None;
						m_carPhysics.enabled	= false;
						
						m_rigidbody.AddExplosionForce(	m_fImpactStrength * k_fImpactStrengthForceScale * m_rigidbody.mass,
														m_vImpactPoint,
														k_fImpactExplosionRadius,
														k_fImpactExplosionDepth,
														ForceMode.Impulse);
						
						Vector3 vToTargetDirection	= (m_vImpactPoint - m_transform.position).normalized;
						Vector3 vSpinDirection		= Vector3.Cross(vToTargetDirection, Vector3.up);
						m_rigidbody.AddTorque(	vSpinDirection * m_fImpactStrength * k_fImpactStrengthTorqueScale * (1.0f + m_rigidbody.angularDrag) * m_rigidbody.mass,
												ForceMode.Impulse);
												
						// slow motion and notifications
						bool bIsImpactReceiverPlayer = LevelManager.Get.IsAPlayer(m_oImpactObject);
						
						// you get slow motion if either of you were a player
						if(LevelManager.Get.IsAPlayer(m_gameObject) || bIsImpactReceiverPlayer)
						{
							LevelManager.Get.DoSlowMotion(true, false);
						}
						
						// combat notifications - only for when the player is making the arrest
						if(bIsImpactReceiverPlayer)
						{
							LevelManager.Get.ScoreTakedown(m_gameObject);
						}
						break;
					
				}

				// The state field is written after this, so every enter branch still sees the old
				// state in m_eDriveState.
				m_fDeathTimer = Time.time + fDeathTimeScale;
				break;
			}			
		}

		// update state
		m_eDriveState = eNewDriveState;
	}
	
	// sets dying info variables
	public void SetDyingState(EDyingState eDyingState, float fImpactStrength, GameObject oImpactObject, Vector3 vImpactPoint)
	{
		m_eDyingState		= eDyingState;
		m_fImpactStrength	= fImpactStrength;
		m_oImpactObject		= oImpactObject;
		m_vImpactPoint		= vImpactPoint;
		
		// Called after the fields are stored, since the dying enter logic reads strength, object
		// and point.
		ChangeDriveState(EDriveState.k_eDying);
	}
	
	// drive state
	public EDriveState	DriveState
	{
		get { return m_eDriveState; }
	}

	// dying state
	public EDyingState	DyingState
	{
		get { return m_eDyingState; }
	}
	
	// reversing enabled
	public bool ReversingEnabled
	{
		get { return m_bReversingEnabled; }
		set { m_bReversingEnabled = value; }
	}

	// the other object that caused the impact
	public GameObject	ImpactObject
	{
		get { return m_oImpactObject; }
	}
	
	// the point of the impact
	public Vector3	ImpactPoint
	{
		get { return m_vImpactPoint; }
	}
	
	// called when the player has done a takedown on this car
	public void OnCollisionDeath(CarPhysics.CollisionData collisionData)
	{
		// Ignores hits on idle, already dying or player cars, and any hit while scoring is not
		// allowed.
		if(m_eDriveState != EDriveState.k_eNone
		&& m_eDriveState != EDriveState.k_eDying
		&& LevelManager.Get.CanScore()
		&& !LevelManager.Get.IsAPlayer(m_gameObject))
		{
			float			fImpactStrength	= 0.0f;
			EDyingState		eDyingState		= EDyingState.k_eNone;
			
			if(collisionData.m_eCollisionTarget == CarPhysics.ECollisionTarget.k_ePlayerCar
			|| collisionData.m_eCollisionTarget == CarPhysics.ECollisionTarget.k_eEnemyCar)
			{				
				// Hits from the other vehicle's rear never kill this car.
				if(collisionData.m_eOtherVehicleCollisionSide != CarPhysics.ECollisionSide.k_eRear)
				{
					if(collisionData.m_oOtherVehicleCarPhysics.VehicleType == CarPhysics.EVehicleType.k_eTank)
					{
						fImpactStrength = m_fCarFlipImpactStrength;
						eDyingState		= EDyingState.k_eCarFlip;
					}
					else if(collisionData.m_bOtherVehicleRamHit)
					{
						fImpactStrength = m_fPowerupKillImpactStrength;
						eDyingState		= EDyingState.k_ePowerupKill;
					}
					else if(collisionData.m_eCollisionSide == CarPhysics.ECollisionSide.k_eFront
					     && collisionData.m_eOtherVehicleCollisionSide == CarPhysics.ECollisionSide.k_eFront)
					{
						Vector3 vRelativeVelocity   = -m_rigidbody.velocity;
						// Share of the relative speed along the collision's relative-velocity
						// direction that comes from this car's own motion; e.g. 18 out of 20 gives
						// 0.9, which is over the 0.8 cutoff, so the hit is ignored.
						float   fVelocityProportion = Vector3.Dot(vRelativeVelocity, collisionData.m_vRelativeVelocityNormalised) / collisionData.m_fRelativeSpeed;

						// ignore if cop is accelerating into collision (probably reached a wall)
						if(fVelocityProportion > k_fMaxImpactVelocityProportion)
						{
							return;
						}
					    
						// E.g. a relative speed of 30 gives 0.6, which passes the default 0.5
						// sensitivity; 20 gives 0.4, and the car survives.
						fImpactStrength = Mathf.Clamp01(collisionData.m_fRelativeSpeed / k_fMaxImpactStrengthVelocity);
						if(fImpactStrength >= m_fTakedownSensitivity)
						{
							collisionData.m_oOtherVehicleCarPhysics.DoTakedownRecoil(collisionData.m_oCollision);
							eDyingState = EDyingState.k_eTakedown;
						}
					}
				}
			} else if (collisionData.m_bCollisionHeadOnHit)
			{
				fImpactStrength			= m_fCarFlipImpactStrength;
				eDyingState				= EDyingState.k_eCarFlip;
			}
			
			if(eDyingState != EDyingState.k_eNone)
			{
				m_eDyingState		= eDyingState;
				m_fImpactStrength	= fImpactStrength;
				m_oImpactObject		= collisionData.m_oCollision.gameObject;
				// Uses the first contact point as the impact point.
				m_vImpactPoint		= collisionData.m_oCollision.contacts[0].point;
				
				ChangeDriveState(EDriveState.k_eDying);
				ZalnoviaSingleton<AudioManager>.Get.TriggerCommentary("CopSmash", false);
			}
		}
	}
	
	// called when the player stuns this car
	public void OnStunnerDeath(CarPhysics.EDeathType eDeathType, Vector3 vDeathDirectionNormalised)
	{
		if(m_eDriveState != EDriveState.k_eNone
		&& m_eDriveState != EDriveState.k_eDying)
		{
			m_fImpactStrength		= m_fStunKillImpactStrength;
			m_oImpactObject			= LevelManager.GetPlayer1();
			// The point sits behind the car along the death direction, so the push from the impact
			// point follows that direction.
			m_vImpactPoint			= m_transform.position - vDeathDirectionNormalised * m_fStunPointOfImpactOffset;

			// For any other death type the dying state stays at its cleared value of none, so
			// dying gets no impulse branch.
			if(eDeathType == CarPhysics.EDeathType.k_eStun)
			{
				m_eDyingState 		= EDyingState.k_eStunnerKill;
			}
			else if(eDeathType == CarPhysics.EDeathType.k_eExplode)
			{
				m_eDyingState		= EDyingState.k_ePowerupKill;
			}
			
			ChangeDriveState(EDriveState.k_eDying);
			ZalnoviaSingleton<AudioManager>.Get.TriggerCommentary("CopSmash", false);
		}
	}
	
	// called when the vehicle has fallen too low and needs to be destroyed
	public void OnFellToDeath()
	{
		// leave the current dying state first, as its exit logic clears the dying state
		if(m_eDriveState == EDriveState.k_eDying)
			ChangeDriveState(EDriveState.k_eDriveToPoint);
		// Fell-to-death adds no forces and does not disable CarPhysics; only the settle and death
		// timers end it.
		m_eDyingState = EDyingState.k_eFellToDeath;
		ChangeDriveState(EDriveState.k_eDying);
	}
}
