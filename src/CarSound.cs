/*
 * A vehicle's sounds: the engine loop (an instance of the engine prefab that follows the car, its
 * pitch rising with the speed through the gears), the tyre skid loop and the ram hit. The speed
 * comes from the rigidbody, or from FakeVelocity while something else moves a kinematic car. An
 * engine marked DontUnloadEngine outlives its car and is picked up by the next car using the same
 * engine prefab. The engine is silent while its car is hidden (a vehicle swapped out), so one engine
 * plays across a swap.
 */
using UnityEngine;

public class CarSound : MonoBehaviour
{
	const int k_nNumGears = 4;
	const float k_fRPMSmoothing = 3.0f;

	public GameObject m_enginePrefab;
	public AudioClip m_skidClip;
	public AudioClip m_ramClip;
	public float m_fTopSpeed = 30.0f;
	public float m_fIdlePitch = 0.7f;
	public float m_fMaxPitch = 1.6f;

	static GameObject ms_oKeptEngine;
	static GameObject ms_oKeptEnginePrefab;

	Transform m_transform;
	Rigidbody m_rigidbody;
	GameObject m_oEngine;
	AudioSource m_engineSource;
	AudioSource m_skidSource;
	AudioSource m_ramSource;
	Vector3 m_vFakeVelocity;
	bool m_bSmoothRPM;
	bool m_bDontUnloadEngine;

	void Awake()
	{
		m_transform = transform;
		m_rigidbody = rigidbody;

		m_skidSource = gameObject.AddComponent<AudioSource>();
		m_skidSource.clip = m_skidClip;
		m_skidSource.loop = true;
		m_skidSource.playOnAwake = false;

		m_ramSource = gameObject.AddComponent<AudioSource>();
		m_ramSource.playOnAwake = false;
	}

	void Start()
	{
		StartEngine();
	}

	public void StartEngine()
	{
		if (m_oEngine == null && m_enginePrefab != null)
		{
			if (ms_oKeptEngine != null && ms_oKeptEnginePrefab == m_enginePrefab)
			{
				m_oEngine = ms_oKeptEngine;
			}
			else
			{
				m_oEngine = Instantiate(m_enginePrefab, m_transform.position, Quaternion.identity) as GameObject;
			}
			ms_oKeptEngine = null;
			m_engineSource = m_oEngine.GetComponent<AudioSource>();
		}

		if (m_engineSource != null)
		{
			m_engineSource.loop = true;
			m_engineSource.pitch = m_fIdlePitch;
			m_engineSource.Play();
		}
	}

	void OnEnable()
	{
		if (m_engineSource != null)
		{
			m_engineSource.Play();
		}
	}

	void OnDisable()
	{
		if (m_engineSource != null)
		{
			m_engineSource.Stop();
		}
	}

	void Update()
	{
		if (m_oEngine == null)
		{
			return;
		}
		m_oEngine.transform.position = m_transform.position;

		if (m_engineSource != null)
		{
			// The pitch climbs through each gear and drops back at the change.
			Vector3 vLocalVelocity = (m_rigidbody == null || m_rigidbody.isKinematic) ? m_vFakeVelocity : m_transform.InverseTransformDirection(m_rigidbody.velocity);
			float fSpeedFraction = Mathf.Clamp01(Mathf.Abs(vLocalVelocity.z) / m_fTopSpeed);
			float fGear = Mathf.Min(fSpeedFraction * k_nNumGears, k_nNumGears - 0.001f);
			float fGearRPM = (fGear - Mathf.Floor(fGear)) * 0.5f + fSpeedFraction * 0.5f;
			float fPitch = Mathf.Lerp(m_fIdlePitch, m_fMaxPitch, fGearRPM);

			m_engineSource.pitch = m_bSmoothRPM ? Mathf.Lerp(m_engineSource.pitch, fPitch, Mathf.Clamp01(k_fRPMSmoothing * Time.deltaTime)) : fPitch;
		}
	}

	void OnDestroy()
	{
		if (m_oEngine != null)
		{
			if (m_bDontUnloadEngine)
			{
				ms_oKeptEngine = m_oEngine;
				ms_oKeptEnginePrefab = m_enginePrefab;
			}
			else
			{
				Destroy(m_oEngine);
			}
		}
	}

	public void Skid(bool bSkidding, float fIntensity)
	{
		if (bSkidding && m_skidClip != null)
		{
			m_skidSource.volume = Mathf.Clamp01(fIntensity);
			if (!m_skidSource.isPlaying)
			{
				m_skidSource.Play();
			}
		}
		else if (m_skidSource.isPlaying)
		{
			m_skidSource.Stop();
		}
	}

	public void Ram()
	{
		if (m_ramClip != null)
		{
			m_ramSource.PlayOneShot(m_ramClip, 1.0f);
		}
	}

	// Local velocity to drive the engine with while the car is moved kinematically.
	public void FakeVelocity(Vector3 vLocalVelocity)
	{
		m_vFakeVelocity = vLocalVelocity;
	}

	public bool SmoothRPM
	{
		set { m_bSmoothRPM = value; }
	}

	public bool DontUnloadEngine
	{
		set { m_bDontUnloadEngine = value; }
	}
}
