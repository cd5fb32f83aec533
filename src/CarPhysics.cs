/*
 * A vehicle driven on its Rigidbody: whatever controls it (the player's touch controls, DriveAI,
 * ChopperAI, cutscenes) calls SetControls with a throttle (-1 to 1; the AI's boosts go above 1)
 * and a steer, either -1 to 1 or, with angle-based steering, the signed angle in degrees to the
 * wanted heading (positive is right).
 * The forward speed moves toward throttle x top speed along an acceleration curve that reaches top
 * speed in its acceleration time (a boost swaps in its own top speed and time); the turn rate goes
 * from the maximum turn when slow to the minimum turn above m_fMaxSpeedToTurn, or follows the angle
 * with proportional steering; sideways sliding is damped by the grip.
 * Land vehicles drive while their GroundDetector children are on a drivable surface and fall once
 * off it for a moment; falling too far kills them. A blocker across the road holds them back. Health is 100, lost a chunk a hit (hits by a
 * ramming or fast vehicle, head-on crashes into the scenery or a prop too strong to break,
 * projectiles, a spike strip once); at none the vehicle explodes. Every collision is recorded as
 * LastCollisionData and handed to DriveAI, which decides whether an AI car dies of it. The
 * settings that controls and deaths change are backed up in Start and put back by RestoreSettings.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class CarPhysics : MonoBehaviour
{
	public const int k_nMaxHealth = 100;

	const float k_fMPHPerMetrePerSecond = 2.23694f;
	const float k_fReverseSpeedScale = 0.5f;
	const float k_fCoastDecelerationScale = 0.5f;
	const float k_fBrakeDecelerationScale = 2.0f;
	const float k_fHandbrakeGripScale = 0.3f;
	const float k_fSpikeStripTopSpeedScale = 0.6f;
	const float k_fSkidLateralSpeed = 3.0f;
	const float k_fSkidLateralSpeedRange = 7.0f;
	const float k_fStationarySpeed = 1.0f;
	const float k_fGroundGraceTime = 0.25f;
	const float k_fFallDeathDepth = 10.0f;
	const float k_fRamTime = 0.75f;
	const float k_fTakedownRecoilSpeed = 5.0f;
	const float k_fOnScreenMargin = 0.05f;
	const float k_fWheelSteerAngle = 30.0f;

	public enum EVehicleType
	{
		k_eCar,
		k_eTank,
		k_eChopper,
		k_eBoat,
	}

	public enum EDeathType
	{
		k_eNone,
		k_eExplode,
		k_eStun,
	}

	public enum ECollisionSide
	{
		k_eNone,
		k_eFront,
		k_eRear,
		k_eLeftOrRight,
	}

	public enum ECollisionTarget
	{
		k_eNone,
		k_ePlayerCar,
		k_eEnemyCar,
		k_eTrafficCar,
		k_eRoadBlockCar,
	}

	// What the last collision was with and what it did.
	public class CollisionData
	{
		public Collision m_oCollision;
		public GameObject m_oCollisionGameObject;
		public ECollisionTarget m_eCollisionTarget = ECollisionTarget.k_eNone;
		public ECollisionSide m_eCollisionSide = ECollisionSide.k_eNone;
		public CarPhysics m_oOtherVehicleCarPhysics;
		public ECollisionSide m_eOtherVehicleCollisionSide = ECollisionSide.k_eNone;
		public bool m_bOtherVehicleRamHit;
		public bool m_bCollisionHeadOnHit;
		public float m_fRelativeSpeed;
		public Vector3 m_vRelativeVelocityNormalised;
		public int m_nDamageReceived;
	}

	public EVehicleType m_eVehicleType = EVehicleType.k_eCar;

	// speed (metres per second)
	public float m_fTopSpeed = 30.0f;
	public float m_fTopSpeedAccelTime = 4.0f;
	public float m_fBoostTopSpeed = 45.0f;
	public float m_fBoostTopSpeedAccelTime = 2.0f;

	// steering (degrees per second)
	public bool m_bAngleBasedSteering = true;
	public bool m_bProportionalSteering = true;
	public float m_fMaximumTurn = 360.0f;
	public float m_fMinimumTurn = 180.0f;
	public float m_fMaxSpeedToTurn = 15.0f;
	public float m_fProportionalSteeringScale = 6.0f;
	public float m_fProportionalSteeringMinAngle = 30.0f;
	public float m_fProportionalSteeringMaxAngle = 180.0f;

	// grip: x scales the sideways grip, z the rolling slow-down when coasting
	public float m_fGrip = 8.0f;
	public Vector3 m_vFrictionMultiplier = Vector3.one;

	// damage
	public int m_nNumHealthChunks = 4;
	public float m_fDamageImpactSpeed = 15.0f;
	public float m_fFireHealthThreshold = 1.0f;
	public bool m_bImmuneToSpikeStrips = false;

	// parts
	public Transform[] m_tFrontWheels = new Transform[0];
	public Transform[] m_tRearWheels = new Transform[0];
	public Joint m_bodyConfigJoint;

	Transform m_transform;
	Rigidbody m_rigidbody;
	DriveAI m_driveAI;
	CarVFX m_carVFX;
	CarSound m_carSound;
	GroundDetector[] m_groundDetectors;
	FlashController[] m_flashControllers;
	Vector3 m_vBodyLocalPosition;
	Quaternion m_qBodyLocalRotation;
	float m_fWheelSpin;
	int[] m_nSkidmarkIndices;

	// controls
	float m_fThrottle;
	float m_fSteer;
	bool m_bHandbrake;
	bool m_bCanDrive = true;
	bool m_bCanSteer = true;

	// state
	[System.NonSerialized] public float m_fSpeed;
	Vector3 m_vFakeVelocity;
	float m_fBoostEndTime;
	float m_fTractionPenalty;
	float m_fTractionPenaltyEndTime;
	bool m_bGroundDetectionEnabled = true;
	bool m_bNudgeGroundDetection;
	bool m_bUseGravity;
	float m_fOffGroundTime;
	float m_fStationaryStartTime = -1.0f;
	bool m_bIsOnScreen = true;
	float m_fOffScreenStartTime;

	// health and death
	int m_nHealth = k_nMaxHealth;
	bool m_bIsAlive = true;
	bool m_bInvincible;
	bool m_bTakenSpikeStripDamage;
	GameObject m_oLastProjectile;
	int m_nLastProjectileFrame;
	float m_fTimeOfDeath;
	Vector3 m_vDeathDirection;
	bool m_bFellToDeath;
	bool m_bFellIntoWater;
	bool m_bFlippedAtDeath;
	Vector3 m_vSafeDeathPosition;
	Quaternion m_qSafeDeathRotation = Quaternion.identity;

	// ram
	GameObject m_oRamTarget;
	float m_fRamEndTime;
	bool m_bLastRamDamageDealt;
	bool m_bPowerupRam;

	CollisionData m_lastCollisionData = new CollisionData();

	// settings backup
	bool m_bValidSettingsBackup;
	float m_fBackupTopSpeed;
	float m_fBackupTopSpeedAccelTime;
	bool m_bBackupAngleBasedSteering;
	bool m_bBackupProportionalSteering;
	float m_fBackupMaximumTurn;
	float m_fBackupMinimumTurn;
	float m_fBackupProportionalSteeringScale;
	Vector3 m_vBackupFrictionMultiplier;
	float m_fBackupDrag;
	float m_fBackupAngularDrag;
	RigidbodyConstraints m_eBackupConstraints;

	void Awake()
	{
		m_transform = transform;
		m_rigidbody = rigidbody;
		m_bUseGravity = m_rigidbody.useGravity;
		m_carVFX = GetComponent<CarVFX>();
		m_carSound = GetComponent<CarSound>();
		m_flashControllers = GetComponentsInChildren<FlashController>();
		m_groundDetectors = GetComponentsInChildren<GroundDetector>();
		m_nSkidmarkIndices = new int[m_tRearWheels.Length];

		// The detectors the wheels sit in are wheels; the front ones steer.
		for (int i = 0; i < m_groundDetectors.Length; ++i)
		{
			Transform tDetector = m_groundDetectors[i].transform;
			for (int j = 0; j < m_tFrontWheels.Length + m_tRearWheels.Length; ++j)
			{
				Transform tWheel = (j < m_tFrontWheels.Length) ? m_tFrontWheels[j] : m_tRearWheels[j - m_tFrontWheels.Length];
				if (tWheel != null && (tWheel == tDetector || tWheel.parent == tDetector))
				{
					m_groundDetectors[i].IsWheel = true;
					m_groundDetectors[i].IsSteeringWheel = (j < m_tFrontWheels.Length);
				}
			}
		}

		if (m_bodyConfigJoint != null)
		{
			m_vBodyLocalPosition = m_bodyConfigJoint.transform.localPosition;
			m_qBodyLocalRotation = m_bodyConfigJoint.transform.localRotation;
		}

		m_vSafeDeathPosition = m_transform.position;
		m_qSafeDeathRotation = m_transform.rotation;
	}

	void Start()
	{
		m_driveAI = GetComponent<DriveAI>();
		BackupSettings();
	}

	// Whatever moves the vehicle while this is off (e.g. DriveAI's death throes) has gravity back; a
	// halted one stays where it stopped, as on the road.
	void OnDisable()
	{
		m_rigidbody.useGravity = m_bUseGravity && m_rigidbody.velocity != Vector3.zero;
	}

	#region Settings

	void BackupSettings()
	{
		m_fBackupTopSpeed = m_fTopSpeed;
		m_fBackupTopSpeedAccelTime = m_fTopSpeedAccelTime;
		m_bBackupAngleBasedSteering = m_bAngleBasedSteering;
		m_bBackupProportionalSteering = m_bProportionalSteering;
		m_fBackupMaximumTurn = m_fMaximumTurn;
		m_fBackupMinimumTurn = m_fMinimumTurn;
		m_fBackupProportionalSteeringScale = m_fProportionalSteeringScale;
		m_vBackupFrictionMultiplier = m_vFrictionMultiplier;
		m_fBackupDrag = m_rigidbody.drag;
		m_fBackupAngularDrag = m_rigidbody.angularDrag;
		m_eBackupConstraints = m_rigidbody.constraints;
		m_bValidSettingsBackup = true;
	}

	// Puts back the settings as they were at Start (nothing before then).
	public void RestoreSettings()
	{
		if (!m_bValidSettingsBackup)
		{
			return;
		}
		m_fTopSpeed = m_fBackupTopSpeed;
		m_fTopSpeedAccelTime = m_fBackupTopSpeedAccelTime;
		m_bAngleBasedSteering = m_bBackupAngleBasedSteering;
		m_bProportionalSteering = m_bBackupProportionalSteering;
		m_fMaximumTurn = m_fBackupMaximumTurn;
		m_fMinimumTurn = m_fBackupMinimumTurn;
		m_fProportionalSteeringScale = m_fBackupProportionalSteeringScale;
		m_vFrictionMultiplier = m_vBackupFrictionMultiplier;
		m_rigidbody.drag = m_fBackupDrag;
		m_rigidbody.angularDrag = m_fBackupAngularDrag;
		m_rigidbody.constraints = m_eBackupConstraints;
	}

	public bool ValidSettingsBackup
	{
		get { return m_bValidSettingsBackup; }
	}

	#endregion

	#region Controls

	public void SetControls(float fThrottle, float fSteer, bool bHandbrake)
	{
		m_fThrottle = Mathf.Max(fThrottle, -1.0f);
		m_fSteer = fSteer;
		m_bHandbrake = bHandbrake;
	}

	public float GetThrottle()
	{
		return m_fThrottle;
	}

	public bool CanDrive
	{
		get { return m_bCanDrive; }
		set { m_bCanDrive = value; }
	}

	public bool CanSteer
	{
		get { return m_bCanSteer; }
		set { m_bCanSteer = value; }
	}

	public float TopSpeedMPH
	{
		get { return m_fTopSpeed * k_fMPHPerMetrePerSecond; }
		set { m_fTopSpeed = value / k_fMPHPerMetrePerSecond; }
	}

	// Sets the top speed and makes it the one RestoreSettings goes back to.
	public void OverrideTopSpeedMPH(float fTopSpeedMPH)
	{
		TopSpeedMPH = fTopSpeedMPH;
		m_fBackupTopSpeed = m_fTopSpeed;
	}

	public float TopSpeedAccelTime
	{
		get { return m_fTopSpeedAccelTime; }
		set { m_fTopSpeedAccelTime = value; }
	}

	public float ProportionalSteeringScale
	{
		get { return m_fProportionalSteeringScale; }
		set { m_fProportionalSteeringScale = value; }
	}

	// The speed gained in one step from fSpeed toward the top speed.
	public float CalculateCurveAcceleration(float fSpeed)
	{
		return CalculateCurveAcceleration(fSpeed, m_fTopSpeed, m_fTopSpeedAccelTime);
	}

	// Speed follows v = top * (1 - (1 - t/T)^2): quick off the line, easing into top speed at time T.
	float CalculateCurveAcceleration(float fSpeed, float fTopSpeed, float fAccelTime)
	{
		float fRate = fTopSpeed / Mathf.Max(fAccelTime, 0.01f);
		float fRemaining = Mathf.Clamp01(1.0f - fSpeed / Mathf.Max(fTopSpeed, 0.01f));
		return Mathf.Max(2.0f * fRate * Mathf.Sqrt(fRemaining), 0.1f * fRate) * Time.fixedDeltaTime;
	}

	public void EnableBoost(float fDuration)
	{
		m_fBoostEndTime = Time.time + fDuration;
	}

	public bool IsBoosting
	{
		get { return Time.time < m_fBoostEndTime; }
	}

	public float BoostTimeRemaining
	{
		get { return Mathf.Max(m_fBoostEndTime - Time.time, 0.0f); }
	}

	// Takes away fPenalty (0 to 1) of the wheels' grip on the road for fDuration seconds.
	public void ApplyTractionPenalty(float fPenalty, float fDuration)
	{
		m_fTractionPenalty = Mathf.Clamp01(fPenalty);
		m_fTractionPenaltyEndTime = Time.time + fDuration;
	}

	public void Halt()
	{
		m_fThrottle = 0.0f;
		m_fSteer = 0.0f;
		m_bHandbrake = false;
		m_fSpeed = 0.0f;
		m_fBoostEndTime = 0.0f;
		m_vFakeVelocity = Vector3.zero;
		if (!m_rigidbody.isKinematic)
		{
			m_rigidbody.velocity = Vector3.zero;
			m_rigidbody.angularVelocity = Vector3.zero;
		}
	}

	// The velocity of a car moved kinematically by something else (a cutscene, a vehicle swap).
	public void FakeVelocity(Vector3 vVelocity)
	{
		m_vFakeVelocity = vVelocity;
		m_fSpeed = m_transform.InverseTransformDirection(vVelocity).z;
		if (m_carSound != null)
		{
			m_carSound.FakeVelocity(m_transform.InverseTransformDirection(vVelocity));
		}
	}

	#endregion

	#region Driving

	void FixedUpdate()
	{
		if (m_rigidbody.isKinematic)
		{
			m_fSpeed = m_transform.InverseTransformDirection(m_vFakeVelocity).z;
			return;
		}

		float fDeltaTime = Time.fixedDeltaTime;
		bool bGrounded = UpdateGroundDetection(fDeltaTime);

		Vector3 vVelocity = m_rigidbody.velocity;
		Vector3 vLocalVelocity = m_transform.InverseTransformDirection(vVelocity);
		float fForward = vLocalVelocity.z;
		float fLateral = vLocalVelocity.x;
		float fVertical = vVelocity.y;

		if (IsLandVehicle)
		{
			// Held on the road while grounded; gravity takes over once off it.
			m_rigidbody.useGravity = bGrounded ? false : m_bUseGravity;
			if (bGrounded)
			{
				fVertical = 0.0f;
			}
		}

		if (bGrounded)
		{
			float fTraction = (Time.time < m_fTractionPenaltyEndTime) ? 1.0f - m_fTractionPenalty : 1.0f;
			float fThrottle = (m_bIsAlive && m_bCanDrive) ? (IsBoosting ? 1.0f : m_fThrottle) : 0.0f;
			fForward = UpdateForwardSpeed(fForward, fThrottle, fTraction, fDeltaTime);

			float fGrip = m_fGrip * m_vFrictionMultiplier.x * Mathf.Max(fTraction, 0.1f) * (m_bHandbrake ? k_fHandbrakeGripScale : 1.0f);
			fLateral *= Mathf.Max(1.0f - fGrip * fDeltaTime, 0.0f);
			UpdateSkid(fLateral, fForward);

			Quaternion qRotation = m_rigidbody.rotation;
			if (m_bIsAlive && m_bCanSteer)
			{
				qRotation = qRotation * Quaternion.Euler(0.0f, CalculateYaw(fForward, fDeltaTime), 0.0f);
				m_rigidbody.MoveRotation(qRotation);
			}
			m_rigidbody.angularVelocity = Vector3.zero;
			m_rigidbody.velocity = qRotation * new Vector3(fLateral, 0.0f, fForward) + Vector3.up * fVertical;

			if (m_bIsAlive)
			{
				m_vSafeDeathPosition = m_transform.position;
				m_qSafeDeathRotation = Quaternion.Euler(0.0f, m_transform.eulerAngles.y, 0.0f);
			}
		}

		m_fSpeed = fForward;

		// Fallen off the road and too far down.
		if (m_bIsAlive && IsLandVehicle && !bGrounded && m_transform.position.y < m_vSafeDeathPosition.y - k_fFallDeathDepth)
		{
			m_bFellToDeath = true;
			Kill(EDeathType.k_eNone);
			if (m_driveAI != null)
			{
				m_driveAI.OnFellToDeath();
			}
		}
	}

	float UpdateForwardSpeed(float fForward, float fThrottle, float fTraction, float fDeltaTime)
	{
		bool bBoosting = IsBoosting;
		float fTopSpeed = bBoosting ? m_fBoostTopSpeed : m_fTopSpeed;
		float fAccelTime = bBoosting ? m_fBoostTopSpeedAccelTime : m_fTopSpeedAccelTime;
		if (m_bTakenSpikeStripDamage)
		{
			fTopSpeed *= k_fSpikeStripTopSpeedScale;
		}

		float fTarget = fThrottle * fTopSpeed * ((fThrottle < 0.0f) ? k_fReverseSpeedScale : 1.0f);
		float fStep;
		if (Mathf.Abs(fTarget) > Mathf.Abs(fForward) && fTarget * fForward >= 0.0f)
		{
			// speeding up, as far as the wheels grip
			fStep = CalculateCurveAcceleration(Mathf.Abs(fForward), fTopSpeed, fAccelTime) * fTraction;
		}
		else
		{
			// braking against the motion, or rolling down to the wanted speed
			bool bBraking = m_bHandbrake || fThrottle * fForward < 0.0f;
			float fScale = bBraking ? k_fBrakeDecelerationScale : k_fCoastDecelerationScale * m_vFrictionMultiplier.z;
			fStep = fScale * m_fTopSpeed / Mathf.Max(m_fTopSpeedAccelTime, 0.01f) * fDeltaTime;
		}
		return Mathf.MoveTowards(fForward, fTarget, fStep);
	}

	// The heading change for this step, in degrees (positive turns right).
	float CalculateYaw(float fForward, float fDeltaTime)
	{
		float fTurnRate = Mathf.Lerp(m_fMaximumTurn, m_fMinimumTurn, Mathf.Clamp01(Mathf.Abs(fForward) / Mathf.Max(m_fMaxSpeedToTurn, 0.01f)));
		if (!m_bAngleBasedSteering)
		{
			return Mathf.Clamp(m_fSteer, -1.0f, 1.0f) * fTurnRate * fDeltaTime * ((fForward < 0.0f) ? -1.0f : 1.0f);
		}

		float fAngle = Mathf.Clamp(m_fSteer, -180.0f, 180.0f);
		if (m_bProportionalSteering)
		{
			fTurnRate = Mathf.Min(fTurnRate, Mathf.Clamp(Mathf.Abs(fAngle), m_fProportionalSteeringMinAngle, m_fProportionalSteeringMaxAngle) * m_fProportionalSteeringScale);
		}
		// The angle turned is taken off what is left, so steps before the next SetControls do not overshoot.
		float fYaw = Mathf.Sign(fAngle) * Mathf.Min(fTurnRate * fDeltaTime, Mathf.Abs(fAngle));
		m_fSteer = fAngle - fYaw;
		return fYaw;
	}

	void UpdateSkid(float fLateral, float fForward)
	{
		float fIntensity = Mathf.Clamp01((Mathf.Abs(fLateral) - k_fSkidLateralSpeed) / k_fSkidLateralSpeedRange);
		bool bSkidding = m_bIsAlive && fIntensity > 0.0f;
		if (m_carSound != null)
		{
			m_carSound.Skid(bSkidding, fIntensity);
		}
		if (m_carVFX != null)
		{
			if (bSkidding)
			{
				m_carVFX.EmitSkidSmoke();
			}
			else
			{
				m_carVFX.StopSkidSmoke();
			}
		}
		for (int i = 0; i < m_tRearWheels.Length; ++i)
		{
			if (bSkidding && SkidmarksManager.IsValid && m_tRearWheels[i] != null)
			{
				m_nSkidmarkIndices[i] = SkidmarksManager.Get.AddSkidMark(m_tRearWheels[i].position, Vector3.up, fIntensity, m_nSkidmarkIndices[i]);
			}
			else
			{
				m_nSkidmarkIndices[i] = -1;
			}
		}
	}

	void Update()
	{
		// wheels roll with the speed and the front ones show the steer
		m_fWheelSpin = (m_fWheelSpin + m_fSpeed / 0.4f * Mathf.Rad2Deg * Time.deltaTime) % 360.0f;
		float fWheelYaw = m_bAngleBasedSteering ? Mathf.Clamp(m_fSteer, -k_fWheelSteerAngle, k_fWheelSteerAngle) : Mathf.Clamp(m_fSteer, -1.0f, 1.0f) * k_fWheelSteerAngle;
		for (int i = 0; i < m_tFrontWheels.Length; ++i)
		{
			m_tFrontWheels[i].localRotation = Quaternion.Euler(0.0f, fWheelYaw, 0.0f) * Quaternion.Euler(m_fWheelSpin, 0.0f, 0.0f);
		}
		for (int i = 0; i < m_tRearWheels.Length; ++i)
		{
			m_tRearWheels[i].localRotation = Quaternion.Euler(m_fWheelSpin, 0.0f, 0.0f);
		}

		// stationary and on screen timers
		bool bStationary = Velocity.sqrMagnitude < k_fStationarySpeed * k_fStationarySpeed;
		if (!bStationary)
		{
			m_fStationaryStartTime = -1.0f;
		}
		else if (m_fStationaryStartTime < 0.0f)
		{
			m_fStationaryStartTime = Time.time;
		}

		Camera oCamera = LevelManager.IsValid ? LevelManager.GetCamera() : null;
		if (oCamera == null)
		{
			oCamera = Camera.main;
		}
		bool bWasOnScreen = m_bIsOnScreen;
		if (oCamera != null)
		{
			Vector3 vViewport = oCamera.WorldToViewportPoint(m_transform.position);
			m_bIsOnScreen = vViewport.z > 0.0f
				&& vViewport.x > -k_fOnScreenMargin && vViewport.x < 1.0f + k_fOnScreenMargin
				&& vViewport.y > -k_fOnScreenMargin && vViewport.y < 1.0f + k_fOnScreenMargin;
		}
		if (bWasOnScreen && !m_bIsOnScreen)
		{
			m_fOffScreenStartTime = Time.time;
		}

		if (m_carVFX != null)
		{
			m_carVFX.EmitEngineEffects(m_nHealth, GetHealthChunk(), m_fFireHealthThreshold, m_bFellIntoWater);
			m_carVFX.EnableBoost(IsBoosting);
		}
	}

	Vector3 Velocity
	{
		get { return m_rigidbody.isKinematic ? m_vFakeVelocity : m_rigidbody.velocity; }
	}

	public bool IsStationary
	{
		get { return m_fStationaryStartTime >= 0.0f; }
	}

	public float TimeStationary
	{
		get { return IsStationary ? Time.time - m_fStationaryStartTime : 0.0f; }
	}

	public bool IsOnScreen
	{
		get { return m_bIsOnScreen; }
	}

	public bool IsOffScreen
	{
		get { return !m_bIsOnScreen; }
	}

	public float TimeOffScreen
	{
		get { return m_bIsOnScreen ? 0.0f : Time.time - m_fOffScreenStartTime; }
	}

	public EVehicleType VehicleType
	{
		get { return m_eVehicleType; }
	}

	public bool IsLandVehicle
	{
		get { return m_eVehicleType == EVehicleType.k_eCar || m_eVehicleType == EVehicleType.k_eTank; }
	}

	public bool IsAirVehicle
	{
		get { return m_eVehicleType == EVehicleType.k_eChopper; }
	}

	public FlashController[] FlashControllers
	{
		get { return m_flashControllers; }
	}

	#endregion

	#region Ground detection

	// Grounded while a detector is on a drivable surface, or for a moment after; always when
	// ground detection is off, the vehicle is no land vehicle, or it has no detectors.
	bool UpdateGroundDetection(float fDeltaTime)
	{
		if (m_bNudgeGroundDetection)
		{
			m_bNudgeGroundDetection = false;
			ResetGroundDetectors();
		}

		bool bOnSurface = !m_bGroundDetectionEnabled || !IsLandVehicle || m_groundDetectors.Length == 0;
		for (int i = 0; i < m_groundDetectors.Length && !bOnSurface; ++i)
		{
			bOnSurface = m_groundDetectors[i].OnDrivableSurface;
		}

		m_fOffGroundTime = bOnSurface ? 0.0f : m_fOffGroundTime + fDeltaTime;
		return m_fOffGroundTime <= k_fGroundGraceTime;
	}

	// Starts the detectors (as the vehicle now has them) over.
	public void ResetGroundDetectors()
	{
		m_groundDetectors = GetComponentsInChildren<GroundDetector>();
		for (int i = 0; i < m_groundDetectors.Length; ++i)
		{
			m_groundDetectors[i].ResetOverlaps();
		}
		m_fOffGroundTime = 0.0f;
	}

	public bool GroundDetectionEnabled
	{
		get { return m_bGroundDetectionEnabled; }
		set
		{
			m_bGroundDetectionEnabled = value;
			m_fOffGroundTime = 0.0f;
		}
	}

	// Set to have the detectors start over (with a moment's grace) at the next step.
	public bool NudgeGroundDetection
	{
		get { return m_bNudgeGroundDetection; }
		set { m_bNudgeGroundDetection = value; }
	}

	#endregion

	#region Body config joint

	// Lets the body hang off the chassis on its joint again.
	public void AcquireBodyConfigJoint()
	{
		if (m_bodyConfigJoint != null)
		{
			MoveBodyConfigJointToOrigin();
			m_bodyConfigJoint.rigidbody.isKinematic = false;
			m_bodyConfigJoint.connectedBody = m_rigidbody;
		}
	}

	// Frees the body from the chassis and holds it still relative to the car.
	public void ReleaseBodyConfigJoint()
	{
		if (m_bodyConfigJoint != null)
		{
			m_bodyConfigJoint.connectedBody = null;
			m_bodyConfigJoint.rigidbody.isKinematic = true;
		}
	}

	public void MoveBodyConfigJointToOrigin()
	{
		if (m_bodyConfigJoint != null)
		{
			m_bodyConfigJoint.transform.localPosition = m_vBodyLocalPosition;
			m_bodyConfigJoint.transform.localRotation = m_qBodyLocalRotation;
		}
	}

	#endregion

	#region Ram

	// Lunges at the target (straight ahead without one); the first hit on it while ramming takes
	// a health chunk from it and, for the ram power, counts a cop car rammed.
	public void DoRam(GameObject oTarget, float fStrength, bool bPowerup = false)
	{
		Vector3 vDirection = m_transform.forward;
		if (oTarget != null)
		{
			vDirection = oTarget.transform.position - m_transform.position;
			vDirection.y = 0.0f;
			vDirection.Normalize();
		}
		m_oRamTarget = oTarget;
		m_fRamEndTime = Time.time + k_fRamTime;
		m_bLastRamDamageDealt = false;
		m_bPowerupRam = bPowerup;
		m_rigidbody.AddForce(vDirection * fStrength * m_rigidbody.mass, ForceMode.Impulse);
	}

	public void ClearRam()
	{
		m_oRamTarget = null;
		m_fRamEndTime = 0.0f;
	}

	public bool IsCurrentRamTarget(GameObject oTarget)
	{
		return oTarget != null && oTarget == m_oRamTarget && Time.time < m_fRamEndTime;
	}

	public bool LastRamDamageDealt
	{
		get { return m_bLastRamDamageDealt; }
	}

	// Knocks this car back from a car it has just taken down.
	public void DoTakedownRecoil(Collision collision)
	{
		Vector3 vAway = m_transform.position - collision.contacts[0].point;
		vAway.y = 0.0f;
		m_rigidbody.AddForce(vAway.normalized * k_fTakedownRecoilSpeed * m_rigidbody.mass, ForceMode.Impulse);
	}

	#endregion

	#region Collisions and damage

	void OnCollisionEnter(Collision collision)
	{
		GameObject oOther = collision.gameObject;
		OnCollisionStay(collision);
		if (CollisionUtilities.IsProjectileCollision(oOther))
		{
			TakeDamage(GetHealthChunk(), collision.relativeVelocity);
			return;
		}

		CollisionData data = m_lastCollisionData;
		Vector3 vContactPoint = collision.contacts[0].point;
		data.m_oCollision = collision;
		data.m_oCollisionGameObject = oOther;
		data.m_fRelativeSpeed = collision.relativeVelocity.magnitude;
		data.m_vRelativeVelocityNormalised = collision.relativeVelocity.normalized;
		data.m_eCollisionSide = GetCollisionSide(vContactPoint);
		data.m_oOtherVehicleCarPhysics = oOther.GetComponent<CarPhysics>();
		data.m_eOtherVehicleCollisionSide = ECollisionSide.k_eNone;
		data.m_bOtherVehicleRamHit = false;
		data.m_eCollisionTarget = ECollisionTarget.k_eNone;

		bool bDamaging = false;
		CarPhysics other = data.m_oOtherVehicleCarPhysics;
		if (other != null)
		{
			data.m_eCollisionTarget = (oOther.layer == CollisionLayers.k_nPlayer) ? ECollisionTarget.k_ePlayerCar : ECollisionTarget.k_eEnemyCar;
			data.m_eOtherVehicleCollisionSide = other.GetCollisionSide(vContactPoint);
			data.m_bOtherVehicleRamHit = other.IsCurrentRamTarget(gameObject);
			// A ram is dealt, not taken: the rammer is not hurt hitting its target.
			bDamaging = !IsCurrentRamTarget(oOther) && (data.m_fRelativeSpeed >= m_fDamageImpactSpeed || (data.m_bOtherVehicleRamHit && !other.m_bLastRamDamageDealt));
			if (data.m_bOtherVehicleRamHit)
			{
				if (other.m_bPowerupRam && !other.m_bLastRamDamageDealt)
				{
					ZalnoviaPlayerPrefs.SetInt("CopCarsRammed", ZalnoviaPlayerPrefs.GetInt("CopCarsRammed", 0) + 1);
				}
				other.m_bLastRamDamageDealt = true;
			}
		}
		else if (oOther.GetComponent<TrafficAI>() != null)
		{
			data.m_eCollisionTarget = ECollisionTarget.k_eTrafficCar;
		}
		else if (oOther.GetComponent<VehicleDamageController>() != null)
		{
			data.m_eCollisionTarget = ECollisionTarget.k_eRoadBlockCar;
		}

		// Head on into the scenery, or into a prop too strong for this vehicle to break.
		PropDamageController oProp = oOther.GetComponent<PropDamageController>();
		data.m_bCollisionHeadOnHit = data.m_eCollisionTarget == ECollisionTarget.k_eNone
			&& (oOther.layer == CollisionLayers.k_nCollision || (oProp != null && oProp.Unbreakable && !oProp.TemporarilyWeakend))
			&& data.m_eCollisionSide == ECollisionSide.k_eFront
			&& data.m_fRelativeSpeed >= m_fDamageImpactSpeed;
		bDamaging |= data.m_bCollisionHeadOnHit;

		data.m_nDamageReceived = bDamaging ? TakeDamage(GetHealthChunk(), collision.relativeVelocity) : 0;
		if (data.m_nDamageReceived > 0 && m_carVFX != null)
		{
			m_carVFX.Impact(true, vContactPoint, collision.contacts[0].normal);
		}

		if (m_driveAI != null)
		{
			bool bWasDying = m_driveAI.DriveState == DriveAI.EDriveState.k_eDying;
			m_driveAI.OnCollisionDeath(data);
			// A crash that sends it to its death throes (a takedown, a flip) wrecks it; one already in
			// them (spinning off an oil slick) is left to its AI, which may blow it up.
			if (!bWasDying && m_driveAI.DriveState == DriveAI.EDriveState.k_eDying)
			{
				Kill(EDeathType.k_eNone);
			}
		}
	}

	// A blocker across the road (the track closing an exit) holds the vehicle back as its solid
	// collider does: the motion into it is taken off and the vehicle set back out of it.
	void OnCollisionStay(Collision collision)
	{
		if (collision.gameObject.GetComponent<Blocker>() == null || m_rigidbody.isKinematic)
		{
			return;
		}
		Vector3 vNormal = collision.contacts[0].normal;
		Vector3 vAxis = Vector3.Scale(vNormal, vNormal);
		Bounds mine = collider.bounds, other = collision.collider.bounds;
		float fDepth = Mathf.Min(Vector3.Dot(mine.max, vAxis), Vector3.Dot(other.max, vAxis)) - Mathf.Max(Vector3.Dot(mine.min, vAxis), Vector3.Dot(other.min, vAxis));
		m_rigidbody.position += vNormal * Mathf.Max(fDepth, 0.0f);
		m_rigidbody.velocity -= vNormal * Mathf.Min(Vector3.Dot(m_rigidbody.velocity, vNormal), 0.0f);
	}

	void OnTriggerEnter(Collider trigger)
	{
		GameObject oOther = trigger.gameObject;
		if (CollisionUtilities.IsProjectileCollision(oOther))
		{
			// A blast reaches the body and each wheel at once: it hurts once.
			if (oOther != m_oLastProjectile || Time.frameCount != m_nLastProjectileFrame)
			{
				m_oLastProjectile = oOther;
				m_nLastProjectileFrame = Time.frameCount;
				TakeDamage(GetHealthChunk(), m_transform.position - oOther.transform.position);
			}
		}
		else if (oOther.layer == CollisionLayers.k_nSpikeStrip && !m_bTakenSpikeStripDamage && !m_bImmuneToSpikeStrips && m_bIsAlive && IsLandVehicle)
		{
			// Burst tyres: a chunk of health, and slower from now on.
			m_bTakenSpikeStripDamage = true;
			TakeDamage(GetHealthChunk(), m_transform.forward);
			if (m_carVFX != null)
			{
				for (int i = 0; i < m_tFrontWheels.Length + m_tRearWheels.Length; ++i)
				{
					m_carVFX.ActivateWheelSpark(i);
				}
			}
		}
	}

	// Which side of this vehicle a world point is on, judged by its length and width.
	ECollisionSide GetCollisionSide(Vector3 vWorldPoint)
	{
		Vector3 vLocal = m_transform.InverseTransformPoint(vWorldPoint);
		Vector3 vHalfSize = (collider != null) ? collider.bounds.extents : Vector3.one;
		float fHalfWidth = Mathf.Max(vHalfSize.x, 0.01f);
		float fHalfLength = Mathf.Max(vHalfSize.z, 0.01f);
		if (Mathf.Abs(vLocal.z) / fHalfLength > Mathf.Abs(vLocal.x) / fHalfWidth)
		{
			return (vLocal.z > 0.0f) ? ECollisionSide.k_eFront : ECollisionSide.k_eRear;
		}
		return ECollisionSide.k_eLeftOrRight;
	}

	// Takes the damage unless invincible or dead; explodes at no health. Returns the damage taken.
	int TakeDamage(int nDamage, Vector3 vDirection)
	{
		if (m_bInvincible || !m_bIsAlive)
		{
			return 0;
		}
		m_nHealth = Mathf.Max(m_nHealth - nDamage, 0);
		if (m_nHealth == 0)
		{
			m_vDeathDirection = vDirection.normalized;
			Kill(EDeathType.k_eExplode);
		}
		return nDamage;
	}

	public CollisionData LastCollisionData
	{
		get { return m_lastCollisionData; }
	}

	public int GetHealth()
	{
		return m_nHealth;
	}

	public int GetHealthChunk()
	{
		return k_nMaxHealth / Mathf.Max(m_nNumHealthChunks, 1);
	}

	public bool Invincible
	{
		get { return m_bInvincible; }
		set { m_bInvincible = value; }
	}

	public bool TakenSpikeStripDamage
	{
		get { return m_bTakenSpikeStripDamage; }
	}

	#endregion

	#region Death and revival

	// Stunned from the given direction: AI cars spin out.
	public void DoStunned(Vector3 vDirection)
	{
		m_vDeathDirection = vDirection.normalized;
		Kill(EDeathType.k_eStun);
	}

	public void Kill(EDeathType eDeathType)
	{
		if (!m_bIsAlive)
		{
			return;
		}
		m_bIsAlive = false;
		m_nHealth = 0;
		m_fTimeOfDeath = Time.time;
		m_bFlippedAtDeath = Vector3.Dot(m_transform.up, Vector3.up) < 0.5f;
		m_fThrottle = 0.0f;
		m_fBoostEndTime = 0.0f;
		ClearRam();

		if (m_carVFX != null)
		{
			if (eDeathType == EDeathType.k_eExplode)
			{
				m_carVFX.Explode();
			}
			else if (eDeathType == EDeathType.k_eStun)
			{
				m_carVFX.Stun();
			}
		}

		if (m_driveAI != null && eDeathType != EDeathType.k_eNone)
		{
			m_driveAI.OnStunnerDeath(eDeathType, m_vDeathDirection);
		}
	}

	public void Revive(int nHealth)
	{
		m_bIsAlive = true;
		m_nHealth = Mathf.Clamp(nHealth, 1, k_nMaxHealth);
		m_bFellToDeath = false;
		m_bFellIntoWater = false;
		m_bFlippedAtDeath = false;
		m_bTakenSpikeStripDamage = false;
		m_fTractionPenaltyEndTime = 0.0f;
		m_fOffGroundTime = 0.0f;
		ClearRam();
	}

	public bool IsAlive
	{
		get { return m_bIsAlive; }
	}

	public float TimeOfDeath
	{
		get { return m_fTimeOfDeath; }
	}

	public bool FellToDeath
	{
		get { return m_bFellToDeath; }
	}

	public bool FellIntoWater
	{
		get { return m_bFellIntoWater; }
		set { m_bFellIntoWater = value; }
	}

	public bool FlippedAtDeath
	{
		get { return m_bFlippedAtDeath; }
	}

	// Where (and facing how) the vehicle last stood safely on the road.
	public Vector3 SafeDeathPosition
	{
		get { return m_vSafeDeathPosition; }
	}

	public Quaternion SafeDeathRotation
	{
		get { return m_qSafeDeathRotation; }
	}

	#endregion
}
