/*
 * Runs a trigger zone for the live player car. On entry it activates the swap effect farthest from
 * the car. If m_bAlignPlayer is set, it also takes over the car and drives it kinematically onto
 * that effect's position and heading. AcquirePlayerControl makes the car kinematic and turns off
 * steering, driving, ground detection, buoyancy and the body config joint. FixedUpdate then moves
 * and turns the rigidbody each physics step, while Update watches for arrival, restores physics
 * and pushes the car forward. Control is handed back when the player leaves the trigger, and
 * OnPlaced hides all effects and barriers and rearms the zone.
 */
using UnityEngine;

public class VehicleSwapControllerListener : VehicleSwapListenerBase
{
	/// <summary>
	/// Compared with the squared horizontal distance, so arrival means within 0.5 units of the swap
	/// point (0.5 squared is 0.25).
	/// </summary>
	private const float k_fSwapPositionTolerance = 0.25f;
	/// <summary>
	/// Degrees; the heading counts as matched below this angle.
	/// </summary>
	private const float k_fSwapRotationTolerance = 2.5f;
	/// <summary>
	/// Multiplied by the car's mass in an impulse, so the push adds about 20 units per second of
	/// forward speed whatever the car weighs.
	/// </summary>
	private const float k_fBoostAwayStrength = 20f;
	private const float k_fProportionalSteeringScale = 6f;
	/// <summary>
	/// Turn rate in degrees per second is the remaining angle clamped to 45..90 and scaled by 6,
	/// giving 270 to 540.
	/// </summary>
	private const float k_fProportionalSteeringMinAngle = 45f;
	private const float k_fProportionalSteeringMaxAngle = 90f;
	/// <summary>
	/// When set, touching the trigger also takes over the car and aligns it with the swap point;
	/// otherwise only the effect and hint are shown.
	/// </summary>
	public bool m_bAlignPlayer = false;

	/// <summary>
	/// When triggered, the entry farthest from the player is shown and becomes the swap point; null
	/// entries are skipped.
	/// </summary>
	public GameObject[] m_oSwapEffects;
	/// <summary>
	/// Only the barrier nearest the player is shown, on exit or while the player is dead before
	/// triggering.
	/// </summary>
	public GameObject[] m_oSwapBarriers;

	/// <summary>
	/// Set by the first qualifying trigger contact and cleared only by OnPlaced.
	/// </summary>
	private bool m_bTriggered = false;

	/// <summary>
	/// Starts as this object's own transform and is replaced by the chosen effect's transform; its
	/// height is forced to the drive height.
	/// </summary>
	private Transform m_tSwapPointTransform;
	private GameObject m_oPlayer;
	/// <summary>
	/// Speed used by FixedUpdate to move the car; seeded from the car's speed on acquire and raised
	/// toward its top speed.
	/// </summary>
	private float m_fPlayerSpeed;
	private Buoyancy m_oPlayerBuoyancy;
	private Rigidbody m_oPlayerRigidbody;
	private CarPhysics m_oPlayerCarPhysics;
	/// <summary>
	/// Invincibility the car had before takeover, restored on release.
	/// </summary>
	private bool m_bPlayerInvincible;
	/// <summary>
	/// True from acquire until release, even after the car has reached the target.
	/// </summary>
	private bool m_bAcquiredPlayerControl;
	/// <summary>
	/// True only while the car is being steered toward the swap point; cleared on arrival so normal
	/// physics resumes while control is still held.
	/// </summary>
	private bool m_bMovingPlayerRigidbody;


	private void Awake()
	{
		this.m_tSwapPointTransform = base.transform;
		Vector3 pos = this.m_tSwapPointTransform.position;
		// Puts the default swap point at the drive height so the car is moved in the driving plane
		// rather than to the trigger's height.
		pos.y = LevelManager.GetDriveHeight(true);
		this.m_tSwapPointTransform.position = pos;
	}

	private void Update()
	{
		if (this.m_bTriggered)
		{
			if (this.m_bAcquiredPlayerControl)
			{
				// While the car is held, the steering hint is hidden; it is written only when it
				// differs from the current state.
				if (LevelManager.Get.GetIngameHUD().GetSteeringHintState() != IngameHUD.SteeringHintState.k_eNone)
				{
					LevelManager.Get.GetIngameHUD().SetSteeringHintState(IngameHUD.SteeringHintState.k_eNone);
				}
				if (this.m_bMovingPlayerRigidbody)
				{
					bool positionMatches = false;
					bool rotationMatches = false;

					// Height is ignored so only horizontal distance counts toward arrival.
					Vector3 destination = this.m_tSwapPointTransform.position - this.m_oPlayerRigidbody.position;
					destination.y = 0f;
					if (destination.sqrMagnitude < k_fSwapPositionTolerance)
					{
						positionMatches = true;
					}

					Quaternion targetRotation = Quaternion.LookRotation(this.m_tSwapPointTransform.forward);
					float angleDiff = Quaternion.Angle(this.m_oPlayerRigidbody.rotation, targetRotation);
					if (Mathf.Abs(angleDiff) < k_fSwapRotationTolerance)
					{
						rotationMatches = true;
					}

					// On arrival, stop the kinematic drive and put back buoyancy, the joint and
					// rigidbody physics; steering and driving stay off until ReleasePlayerControl
					// runs on exit.
					if (positionMatches && rotationMatches)
					{
						this.m_bMovingPlayerRigidbody = false;
						if (this.m_oPlayerBuoyancy != null)
						{
							if (this.m_oPlayerBuoyancy.rigidbody != null && this.m_oPlayerBuoyancy.rigidbody.isKinematic)
							{
								this.m_oPlayerBuoyancy.rigidbody.isKinematic = false;
							}
							if (!this.m_oPlayerBuoyancy.enabled)
							{
								this.m_oPlayerBuoyancy.enabled = true;
							}
						}
						if(this.m_oPlayerCarPhysics != null)
						{
							this.m_oPlayerCarPhysics.AcquireBodyConfigJoint();
						}
						if(this.m_oPlayerRigidbody != null)
						{
							if (this.m_oPlayerRigidbody.isKinematic)
							{
								this.m_oPlayerRigidbody.isKinematic = false;
							}
							// Impulse of forward * 20 * mass; for a 1000 kg car that is 20000,
							// which changes velocity by 20 units per second.
							this.m_oPlayerRigidbody.AddForce(this.m_oPlayerRigidbody.transform.forward * k_fBoostAwayStrength * this.m_oPlayerRigidbody.mass, ForceMode.Impulse);
						}
					}
				}
			}
			else
			{
				// Triggered without takeover (m_bAlignPlayer false): show the normal steering
				// hint.
				if (LevelManager.Get.GetIngameHUD().GetSteeringHintState() != IngameHUD.SteeringHintState.k_eNormal)
				{
					LevelManager.Get.GetIngameHUD().SetSteeringHintState(IngameHUD.SteeringHintState.k_eNormal);
				}
			}
		}
		else // !this.m_bTriggered
		{
			// Before triggering, a dead player causes the nearest barrier to be activated every
			// frame.
			if (!LevelManager.IsPlayer1Alive())
			{
				this.EnableClosestBarrier();
			}
		}
	}

	private void FixedUpdate()
	{
		if (this.m_bAcquiredPlayerControl)
		{
			// A different CarPhysics from LevelManager means the cached references are stale.
			if (LevelManager.GetPlayer1CarPhysics() != this.m_oPlayerCarPhysics)
			{
				// The cached CarPhysics is no longer valid; assume the player was respawned.
				// Force the re-application of control so we get the newest data.
				float playerSpeed = this.m_fPlayerSpeed;
				// Release zeroes m_fPlayerSpeed and acquire reloads it from the new car, so the
				// old speed is saved and written back to keep the approach continuous.
				this.ReleasePlayerControl();
				this.AcquirePlayerControl();
				this.m_fPlayerSpeed = playerSpeed;
			}

			if (this.m_bMovingPlayerRigidbody)
			{
				// Keep the hidden local motion of the player transform from messing up the body config joints.
				// The rigidbody is used to control the player.
				this.m_oPlayerCarPhysics.MoveBodyConfigJointToOrigin();

				// Determine how fast the player is moving. Use CurveAcceleration to make it less jarring.
				float topSpeed = this.m_oPlayerCarPhysics.m_fTopSpeed;
				// Example: speed 10, top speed 30 and a curve acceleration of 4 give 14 this step;
				// the result never exceeds top speed.
				if (this.m_fPlayerSpeed < topSpeed)
				{
					float curveAccel = this.m_oPlayerCarPhysics.CalculateCurveAcceleration(this.m_fPlayerSpeed);
					this.m_fPlayerSpeed = Mathf.Min(this.m_fPlayerSpeed + curveAccel, topSpeed);
				}

				// Move the player towards the target.
				Vector3 destination = Vector3.MoveTowards(this.m_oPlayerRigidbody.position, this.m_tSwapPointTransform.position, this.m_fPlayerSpeed * Time.deltaTime);

				// Set the player's velocity so that other physics (like AILookahead) works properly.
				Vector3 faked = (destination - this.m_oPlayerRigidbody.position) / Time.deltaTime;
				this.m_oPlayerCarPhysics.FakeVelocity(faked);

				// Rotate the player towards the target direction.
				Quaternion targetRotation = Quaternion.LookRotation(this.m_tSwapPointTransform.forward);
				float angleDiff = Quaternion.Angle(this.m_oPlayerRigidbody.rotation, targetRotation);
				// Example: 20 degrees clamps to 45, giving 270 degrees per second, and 120 degrees
				// clamps to 90, giving 540; at a 0.02 s step that is 5.4 or 10.8 degrees.
				float anglePrediction = Mathf.Clamp(Mathf.Abs(angleDiff), k_fProportionalSteeringMinAngle, k_fProportionalSteeringMaxAngle) * k_fProportionalSteeringScale;

				// Inside FixedUpdate, Time.deltaTime is the fixed step, so the rates above are per
				// second.
				Quaternion rotation = Quaternion.RotateTowards(this.m_oPlayerRigidbody.rotation, targetRotation, anglePrediction * Time.deltaTime);

				// Move the player.
				this.m_oPlayerRigidbody.MovePosition(destination);
				this.m_oPlayerRigidbody.MoveRotation(rotation);
			}
		}
	}

	/// <summary>
	/// Enter and stay both route here so a player already inside when the zone is rearmed still
	/// triggers it.
	/// </summary>
	private void OnTriggerEnter(Collider trigger)
	{
		this.OnProcessTrigger(trigger);
	}

	private void OnTriggerStay(Collider trigger)
	{
		this.OnProcessTrigger(trigger);
	}

	private void OnProcessTrigger(Collider trigger)
	{
		if (this.m_bTriggered)
		{
			return;
		}
		// Only the living player's own object counts; other colliders are ignored.
		if (LevelManager.IsPlayer1Alive() && trigger.gameObject == LevelManager.GetPlayer1())
		{
			this.m_bTriggered = true;
			this.EnableFurthestEffect();
			if (this.m_bAlignPlayer)
			{
				this.AcquirePlayerControl();
			}
		}
	}

	/// <summary>
	/// Leaving hands control back and shows the nearest barrier, even if the zone never triggered.
	/// </summary>
	private void OnTriggerExit(Collider trigger)
	{
		if (trigger.gameObject == LevelManager.GetPlayer1())
		{
			if (this.m_bAcquiredPlayerControl)
			{
				this.ReleasePlayerControl();
			}
			this.EnableClosestBarrier();
		}
	}

	private void EnableFurthestEffect()
	{
		Vector3 playerPosition = LevelManager.GetPlayer1().transform.position;
		// Starts at 0 with a strict greater-than, so ties keep the first farthest effect and an
		// effect at zero distance is never chosen; with no non-null effects nothing is activated
		// and the swap point is unchanged.
		float distanceSqr = 0f;
		int index = -1;
		for (int i = 0, count = this.m_oSwapEffects.Length; i < count; ++i)
		{
			GameObject effect = this.m_oSwapEffects[i];
			if (effect != null)
			{
				float effectSqr = AIUtilities.GetXZDistanceSqrBetweenPoints(playerPosition, effect.transform.position);
				if (effectSqr > distanceSqr)
				{
					distanceSqr = effectSqr;
					index = i;
				}
			}
		}
		if (index != -1)
		{
			this.m_oSwapEffects[index].SetActive(true);
			// The chosen effect's own transform becomes the target, and its y is moved to the
			// drive height.
			this.m_tSwapPointTransform = this.m_oSwapEffects[index].transform;
			Vector3 pos = this.m_tSwapPointTransform.position;
			pos.y = LevelManager.GetDriveHeight(true);
			this.m_tSwapPointTransform.position = pos;
		}
	}

	private void EnableClosestBarrier()
	{
		Vector3 playerPosition = LevelManager.GetPlayer1().transform.position;
		// Strict less-than keeps the first of equally close barriers; with no non-null barriers
		// nothing is shown.
		float distanceSqr = float.MaxValue;
		int index = -1;
		for (int i = 0, count = this.m_oSwapBarriers.Length; i < count; ++i)
		{
			GameObject barrier = this.m_oSwapBarriers[i];
			if (barrier != null)
			{
				float barrierSqr = AIUtilities.GetXZDistanceSqrBetweenPoints(playerPosition, barrier.transform.position);
				if (barrierSqr < distanceSqr)
				{
					distanceSqr = barrierSqr;
					index = i;
				}
			}
		}
		if (index != -1)
		{
			this.m_oSwapBarriers[index].SetActive(true);
		}
	}

	private void AcquirePlayerControl()
	{
		this.m_oPlayer = LevelManager.GetPlayer1();
		// The car is moved to layer 30 for the takeover; ReleasePlayerControl sets layer 8.
		this.m_oPlayer.layer = 30;

		this.m_oPlayerRigidbody = this.m_oPlayer.rigidbody;
		// Kinematic so that MovePosition and MoveRotation in FixedUpdate drive the car without
		// forces or gravity.
		if (this.m_oPlayerRigidbody != null && !this.m_oPlayerRigidbody.isKinematic)
		{
			this.m_oPlayerRigidbody.isKinematic = true;
		}

		this.m_oPlayerCarPhysics = LevelManager.GetPlayer1CarPhysics();
		if (this.m_oPlayerCarPhysics != null)
		{
			this.m_fPlayerSpeed = this.m_oPlayerCarPhysics.m_fSpeed;
			// Remember invincibility before forcing it on, so release can restore it.
			this.m_bPlayerInvincible = this.m_oPlayerCarPhysics.Invincible;
			this.m_oPlayerCarPhysics.CanSteer = false;
			this.m_oPlayerCarPhysics.CanDrive = false;
			this.m_oPlayerCarPhysics.Invincible = true;
			this.m_oPlayerCarPhysics.ReleaseBodyConfigJoint();
			this.m_oPlayerCarPhysics.GroundDetectionEnabled = false;
		}

		// Buoyancy is looked up among the children and disabled along with its rigidbody's
		// physics.
		this.m_oPlayerBuoyancy = this.m_oPlayer.GetComponentInChildren<Buoyancy>();
		if(this.m_oPlayerBuoyancy != null)
		{
			if (this.m_oPlayerBuoyancy.rigidbody != null && !this.m_oPlayerBuoyancy.rigidbody.isKinematic)
			{
				this.m_oPlayerBuoyancy.rigidbody.isKinematic = true;
			}
			this.m_oPlayerBuoyancy.enabled = false;
		}

		// Both flags are set last; FixedUpdate starts moving the car on the next physics step.
		this.m_bAcquiredPlayerControl = true;
		this.m_bMovingPlayerRigidbody = true;
	}

	private void ReleasePlayerControl()
	{
		// Sets layer 8 regardless of the layer the car had before acquire.
		this.m_oPlayer.layer = 8;
		if (this.m_oPlayerRigidbody != null)
		{
			if (this.m_oPlayerRigidbody.isKinematic)
			{
				this.m_oPlayerRigidbody.isKinematic = false;
			}
			this.m_oPlayerRigidbody = null;
		}
		if(this.m_oPlayerCarPhysics != null)
		{
			this.m_oPlayerCarPhysics.CanSteer = true;
			this.m_oPlayerCarPhysics.CanDrive = true;
			// Restores the invincibility saved by AcquirePlayerControl.
			this.m_oPlayerCarPhysics.Invincible = this.m_bPlayerInvincible;
			this.m_oPlayerCarPhysics.AcquireBodyConfigJoint();
			this.m_oPlayerCarPhysics.GroundDetectionEnabled = true;
			this.m_oPlayerCarPhysics = null;
		}
		if(this.m_oPlayerBuoyancy != null)
		{
			if (this.m_oPlayerBuoyancy.rigidbody != null && this.m_oPlayerBuoyancy.rigidbody.isKinematic)
			{
				this.m_oPlayerBuoyancy.rigidbody.isKinematic = false;
			}
			this.m_oPlayerBuoyancy.enabled = true;
			this.m_oPlayerBuoyancy = null;
		}

		this.m_oPlayer = null;
		// Cached references and flags are cleared so a later acquire reads fresh values.
		this.m_fPlayerSpeed = 0f;
		this.m_bPlayerInvincible = false;
		this.m_bAcquiredPlayerControl = false;
		this.m_bMovingPlayerRigidbody = false;
	}

	/// <summary>
	/// Rearms the zone: hides every effect and barrier, releases any held car and clears the
	/// triggered flag.
	/// </summary>
	public override void OnPlaced()
	{
		for (int i = 0, count = this.m_oSwapEffects.Length; i < count; ++i)
		{
			GameObject effect = this.m_oSwapEffects[i];
			if (effect != null && effect.activeSelf)
			{
				effect.SetActive(false);
			}
		}
		for (int i = 0, count = this.m_oSwapBarriers.Length; i < count; ++i)
		{
			GameObject barrier = this.m_oSwapBarriers[i];
			if (barrier != null && barrier.activeSelf)
			{
				barrier.SetActive(false);
			}
		}
		if (this.m_bAcquiredPlayerControl)
		{
			this.ReleasePlayerControl();
		}
		this.m_bTriggered = false;
	}

	/// <summary>
	/// Read-only view of whether the zone has fired since the last OnPlaced.
	/// </summary>
	public bool Triggered
	{
		get { return this.m_bTriggered; }
	}
}
