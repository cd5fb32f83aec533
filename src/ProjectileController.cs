/*
 * Launches a reusable projectile, either as a physics body pushed by one impulse or as a kinematic
 * body steered toward a target point, then plays impact effects and deactivates itself. The public
 * Fire methods store launch state and call Fire, which places the object, restarts the trail and
 * sets up the collider for the firing type. FixedUpdate then steers seeking shots on each physics
 * step. Collision and trigger callbacks call OnImpact, which stamps m_fTimeOfImpact; Update
 * deactivates the object two seconds after that stamp, and OnDisable clears all launch state so
 * the object can be fired again.
 */
using System.Collections;
using UnityEngine;

public class ProjectileController : MonoBehaviour
{
	/// <summary>
	/// Seconds between impact and deactivation; Update compares against the same 2-second value.
	/// </summary>
	const float k_fDelayedDisableTime = 2f;

	/// <summary>
	/// Height added to the target point so the reticule sits just above it.
	/// </summary>
	const float k_fTargetReticuleOffsetY = 0.25f;

	/// <summary>
	/// Distance to the target, in units, inside which seeking flight stops turning; FixedUpdate
	/// uses the same 0.5 value.
	/// </summary>
	const float k_fFlightCorrectionTolerance = 0.5f;

	/// <summary>
	/// Chooses how Fire sets up the rigidbody and collider, and whether FixedUpdate steers; k_eNone
	/// is the state left by OnDisable.
	/// </summary>
	public enum EFiringType
	{
		k_eNone,

		k_eImpulse,

		k_eSeeking
	}

	public string m_sTrailParticleName;

	public string m_sImpactParticleName;

	public string m_sTargetReticuleName;

	public float m_fTargetReticuleMinScale = 1f;

	public float m_fTargetReticuleMaxScale = 1f;

	public bool m_bDisableOnFirstImpact;

	public float m_fImpactRadius;

	private GameObject m_gameObject;

	private Rigidbody m_rigidBody;

	private Transform m_transform;

	private Collider m_collider;

	private GameObject m_trailObject;

	private ParticleSystem m_trailParticleSystem;

	private GameObject m_targetReticule;

	private EFiringType m_eFiringType;

	/// <summary>
	/// Shooter's transform; contacts with it never count as impacts.
	/// </summary>
	private Transform m_oFiringObject;

	private Vector3 m_vFiringTarget;

	private float m_fFiringTime;

	private float m_fImpulseForce;

	private float m_fSeekingMoveSpeed;

	private float m_fSeekingTurnSpeed;

	/// <summary>
	/// When above zero, seeking speed is recomputed so the projectile arrives this many seconds
	/// after launch; zero means constant speed.
	/// </summary>
	private float m_fSeekingImpactTime;

	/// <summary>
	/// Zero while in flight; set to Time.time on impact, which stops seeking and starts the
	/// deactivation countdown.
	/// </summary>
	private float m_fTimeOfImpact;

	/// <summary>
	/// Stays -1 when the cache is unavailable, and OnImpact then skips the particle effect.
	/// </summary>
	private int m_impactParticlePoolHashCode = -1;

	private void Awake()
	{
		m_gameObject = base.gameObject;
		m_rigidBody = GetComponent<Rigidbody>();
		m_transform = base.transform;
		m_collider = GetComponent<Collider>();
		// The trail is created once and parented at the local origin so it travels with the
		// projectile.
		if (!string.IsNullOrEmpty(m_sTrailParticleName))
		{
			GameObject gameObject = Resources.Load(m_sTrailParticleName) as GameObject;
			if ((bool)gameObject)
			{
				m_trailObject = Object.Instantiate(gameObject, Vector3.zero, Quaternion.identity) as GameObject;
				if ((bool)m_trailObject)
				{
					m_trailObject.transform.parent = base.transform;
					m_trailObject.transform.localPosition = Vector3.zero;
					m_trailObject.transform.localRotation = Quaternion.identity;
					m_trailParticleSystem = m_trailObject.GetComponent<ParticleSystem>();
				}
			}
		}
		if (!string.IsNullOrEmpty(m_sTargetReticuleName))
		{
			GameObject gameObject2 = Resources.Load(m_sTargetReticuleName) as GameObject;
			if ((bool)gameObject2)
			{
				m_targetReticule = Object.Instantiate(gameObject2, Vector3.zero, Quaternion.identity) as GameObject;
				if ((bool)m_targetReticule)
				{
					m_targetReticule.transform.parent = base.transform;
					m_targetReticule.transform.localPosition = Vector3.zero;
					m_targetReticule.transform.localRotation = Quaternion.identity;
				}
			}
		}
	}

	private void Start()
	{
		if (ParticleSystemCache.IsValid)
		{
			m_impactParticlePoolHashCode = ParticleSystemCache.Get.GetPoolHashCode(m_sImpactParticleName);
		}
		if ((bool)m_targetReticule)
		{
			// The reticule is moved up to the projectile's parent so it stays at the target point
			// instead of flying with the projectile.
			m_targetReticule.transform.parent = base.transform.parent;
		}
	}

	private void Update()
	{
		// After impact the reticule is no longer placed; deactivating the object then triggers
		// OnDisable.
		if (m_fTimeOfImpact > 0f)
		{
			if (Time.time > m_fTimeOfImpact + 2f)
			{
				m_gameObject.SetActive(false);
			}
		}
		else if ((bool)m_targetReticule && m_targetReticule.activeSelf)
		{
			PositionAndScaleTargetReticule();
		}
	}

	private void FixedUpdate()
	{
		// Only seeking shots that have not hit are moved here; impulse shots are left to the
		// physics engine.
		if (m_eFiringType == EFiringType.k_eSeeking && !(m_fTimeOfImpact > 0f))
		{
			Vector3 vToTarget = m_vFiringTarget - m_transform.position;
			float fDistance = vToTarget.magnitude;
			float fSpeed = m_fSeekingMoveSpeed;
			if (m_fSeekingImpactTime > 0f)
			{
				float fImpactTime = m_fFiringTime + m_fSeekingImpactTime;
				if (fImpactTime > Time.time)
				{
					// Speed is recomputed on every step so the remaining distance is covered by
					// the deadline. For example, fired at 10 s with an impact time of 2 s, at 11 s
					// with 8 units left the speed becomes 8 / 1 = 8. Once the deadline has passed,
					// the configured move speed is used.
					fSpeed = fDistance / (fImpactTime - Time.time);
				}
			}
			// Beyond 0.5 units, the heading turns toward the target by at most turn speed times
			// deltaTime degrees, and the move follows the new heading; within it, the projectile
			// holds its current heading.
			if (fDistance > 0.5f)
			{
				Quaternion qToTarget = Quaternion.LookRotation(vToTarget);
				Quaternion qTurned = Quaternion.RotateTowards(m_transform.rotation, qToTarget, m_fSeekingTurnSpeed * Time.deltaTime);
				m_rigidBody.MoveRotation(qTurned);
				m_rigidBody.MovePosition(m_transform.position + qTurned * Vector3.forward * (fSpeed * Time.deltaTime));
			}
			else
			{
				m_rigidBody.MovePosition(m_transform.position + m_transform.forward * (fSpeed * Time.deltaTime));
			}
		}
	}

	private void OnDisable()
	{
		// Resets every launch field so the next Fire call starts clean; a zero m_fTimeOfImpact
		// lets seeking and the reticule run again.
		m_eFiringType = EFiringType.k_eNone;
		m_oFiringObject = null;
		m_vFiringTarget = Vector3.zero;
		m_fFiringTime = 0f;
		m_fImpulseForce = 0f;
		m_fSeekingMoveSpeed = 0f;
		m_fSeekingTurnSpeed = 0f;
		m_fSeekingImpactTime = 0f;
		m_fTimeOfImpact = 0f;
		// The trail is stopped, cleared and rewound so old particles do not reappear at the next
		// launch point.
		if ((bool)m_trailParticleSystem && m_trailParticleSystem.isPlaying)
		{
			m_trailParticleSystem.Stop();
			m_trailParticleSystem.Clear();
			m_trailParticleSystem.time = 0f;
		}
		if ((bool)m_targetReticule && m_targetReticule.activeSelf)
		{
			m_targetReticule.SetActive(false);
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		GameObject gameObject = collision.gameObject;
		// Apart from the shooter, any collision counts when m_bDisableOnFirstImpact is set;
		// otherwise only layer 10 does. The first contact point is used as the impact position.
		if (!(gameObject.transform == m_oFiringObject) && (m_bDisableOnFirstImpact || gameObject.layer == 10))
		{
			OnImpact(collision.contacts[0].point);
		}
	}

	private void OnTriggerEnter(Collider trigger)
	{
		GameObject gameObject = trigger.gameObject;
		if (!(gameObject.transform == m_oFiringObject))
		{
			int layer = gameObject.layer;
			// Layer 10 always counts as an impact; the other listed layers count only when
			// m_bDisableOnFirstImpact is set.
			bool bHitsSolid = layer == 10 || layer == 13 || layer == 8 || layer == 18 || layer == 23;
			if (m_bDisableOnFirstImpact && bHitsSolid || layer == 10)
			{
				// Triggers give no contact points, so the impact position is the point on this
				// collider's bounds nearest the other object's origin.
				OnImpact(m_collider.ClosestPointOnBounds(gameObject.transform.position));
			}
		}
	}

	private void OnImpact(Vector3 vImpactPosition)
	{
		bool bExpandCollider = false;
		if (ParticleSystemCache.IsValid && m_impactParticlePoolHashCode != -1)
		{
			ParticleSystemCache.Get.Play(m_impactParticlePoolHashCode, null, vImpactPosition, Quaternion.identity);
		}
		AudioManager.Get.PlaySound3d(AudioManager.SoundType.k_eExplode, vImpactPosition, 0f);
		// With a positive impact radius and a sphere collider, the collider grows to that radius
		// so objects within it can overlap, and DelayedColliderDisable turns it off afterwards.
		if (m_fImpactRadius > 0f)
		{
			SphereCollider sphereCollider = m_collider as SphereCollider;
			if ((bool)sphereCollider)
			{
				sphereCollider.radius = m_fImpactRadius;
				bExpandCollider = true;
			}
		}
		if (bExpandCollider)
		{
			StartCoroutine(DelayedColliderDisable());
		}
		else
		{
			m_collider.enabled = true;
		}
		if ((bool)m_targetReticule && m_targetReticule.activeSelf)
		{
			m_targetReticule.SetActive(false);
		}
		if ((bool)m_trailParticleSystem)
		{
			// Emission stops but the system keeps playing, so existing trail particles fade out;
			// OnDisable stops the system fully.
			m_trailParticleSystem.enableEmission = false;
		}
		// Impulse shots are dynamic bodies and must be halted here; seeking shots are kinematic
		// and stop because FixedUpdate checks m_fTimeOfImpact.
		if (m_eFiringType == EFiringType.k_eImpulse)
		{
			m_rigidBody.angularVelocity = Vector3.zero;
			m_rigidBody.velocity = Vector3.zero;
		}
		m_fTimeOfImpact = Time.time;
	}

	/// <summary>
	/// Keeps the enlarged collider enabled until the end of the current frame, then disables it.
	/// </summary>
	private IEnumerator DelayedColliderDisable()
	{
		yield return new WaitForEndOfFrame();
		m_collider.enabled = false;
	}

	/// <summary>
	/// Pins the reticule above the target with a fixed world facing. For timed seeking it shrinks
	/// from max to min scale over the flight: with max 2, min 1 and a 2 s impact time, at 1 s
	/// elapsed t = 0.5 and the scale is 1.5. The Y scale stays at 1.
	/// </summary>
	private void PositionAndScaleTargetReticule()
	{
		Vector3 vector = new Vector3(0f, k_fTargetReticuleOffsetY, 0f);
		m_targetReticule.transform.position = m_vFiringTarget + vector;
		m_targetReticule.transform.rotation = Quaternion.LookRotation(Vector3.forward);
		if (m_eFiringType == EFiringType.k_eSeeking && m_fSeekingImpactTime > 0f)
		{
			// The clamp holds the scale at the minimum once the impact time has passed.
			float fSeekTime = Mathf.Min(Time.time - m_fFiringTime, m_fSeekingImpactTime);
			float fScale = Mathf.Lerp(m_fTargetReticuleMaxScale, m_fTargetReticuleMinScale, fSeekTime / m_fSeekingImpactTime);
			m_targetReticule.transform.localScale = new Vector3(fScale, 1f, fScale);
		}
	}

	/// <summary>
	/// Shared by the three public launch methods, which must set the firing type and target fields
	/// before calling it.
	/// </summary>
	private void Fire(Vector3 vLaunchPosition, Quaternion qLaunchRotation)
	{
		m_transform.position = vLaunchPosition;
		m_transform.rotation = qLaunchRotation;
		if ((bool)m_trailParticleSystem)
		{
			if (!m_trailParticleSystem.isPlaying)
			{
				// Toggling the trail object off and on resets it before playing.
				m_trailObject.gameObject.SetActive(false);
				m_trailObject.gameObject.SetActive(true);
				m_trailParticleSystem.Play();
			}
			if (!m_trailParticleSystem.enableEmission)
			{
				m_trailParticleSystem.enableEmission = true;
			}
		}
		switch (m_eFiringType)
		{
		case EFiringType.k_eImpulse:
			// Impulse shots use a solid collider and ignore the shooter's collider, so a firing
			// object is required here. Multiplying the force by mass makes the acceleration
			// independent of the rigidbody's mass.
			m_collider.isTrigger = false;
			Physics.IgnoreCollision(m_collider, m_oFiringObject.GetComponent<Collider>());
			m_rigidBody.AddForce(m_transform.forward * m_fImpulseForce * m_rigidBody.mass);
			break;
		case EFiringType.k_eSeeking:
			// Seeking shots are moved kinematically in FixedUpdate, so hits arrive as triggers
			// through OnTriggerEnter.
			m_collider.isTrigger = true;
			if ((bool)m_targetReticule)
			{
				PositionAndScaleTargetReticule();
				if (!m_targetReticule.activeSelf)
				{
					m_targetReticule.SetActive(true);
				}
			}
			break;
		}
	}

	/// <summary>
	/// Makes the rigidbody dynamic so the impulse from Fire can move it.
	/// </summary>
	public void FireWithImpulse(Transform tFiringObject, Vector3 vLaunchPosition, Quaternion qLaunchRotation, float fLaunchForce)
	{
		m_eFiringType = EFiringType.k_eImpulse;
		m_oFiringObject = tFiringObject;
		m_fFiringTime = Time.time;
		m_fImpulseForce = fLaunchForce;
		if (m_rigidBody.isKinematic)
		{
			m_rigidBody.isKinematic = false;
		}
		Fire(vLaunchPosition, qLaunchRotation);
	}

	/// <summary>
	/// Constant-speed seeking; the rigidbody is made kinematic so that FixedUpdate's MovePosition
	/// and MoveRotation drive it.
	/// </summary>
	public void FireWithSeeking(Transform tFiringObject, Vector3 vLaunchPosition, Quaternion qLaunchRotation, Vector3 vLaunchTarget, float fSeekingMoveSpeed, float fSeekingTurnSpeed)
	{
		m_eFiringType = EFiringType.k_eSeeking;
		m_oFiringObject = tFiringObject;
		m_vFiringTarget = vLaunchTarget;
		m_fFiringTime = Time.time;
		m_fSeekingMoveSpeed = fSeekingMoveSpeed;
		m_fSeekingTurnSpeed = fSeekingTurnSpeed;
		if (!m_rigidBody.isKinematic)
		{
			m_rigidBody.isKinematic = true;
		}
		Fire(vLaunchPosition, qLaunchRotation);
	}

	/// <summary>
	/// A positive fSeekingImpactTime turns on deadline-based speed in FixedUpdate and reticule
	/// shrinking.
	/// </summary>
	public void FireWithTimedSeeking(Transform tFiringObject, Vector3 vLaunchPosition, Quaternion qLaunchRotation, Vector3 vLaunchTarget, float fSeekingMoveSpeed, float fSeekingTurnSpeed, float fSeekingImpactTime)
	{
		m_eFiringType = EFiringType.k_eSeeking;
		m_oFiringObject = tFiringObject;
		m_vFiringTarget = vLaunchTarget;
		m_fFiringTime = Time.time;
		m_fSeekingMoveSpeed = fSeekingMoveSpeed;
		m_fSeekingTurnSpeed = fSeekingTurnSpeed;
		m_fSeekingImpactTime = fSeekingImpactTime;
		if (!m_rigidBody.isKinematic)
		{
			m_rigidBody.isKinematic = true;
		}
		Fire(vLaunchPosition, qLaunchRotation);
	}

	public bool DisableOnFirstImpact
	{
		get
		{
			return m_bDisableOnFirstImpact;
		}
		set
		{
			m_bDisableOnFirstImpact = value;
		}
	}
}
