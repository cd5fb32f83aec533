/*
 * Makes a scenery prop react to being struck by a vehicle. On the first qualifying hit it
 * activates prebuilt effect objects, fires their emitters and a sound, and then either hides
 * itself or turns toward the impact. Awake instantiates one inactive object per destroy prefab
 * beside the prop, so these objects exist before any hit. SetObjectActive lets other code switch
 * the prop and its spawned objects on or off, and Restore returns the prop to its unhit state.
 */
using UnityEngine;

public class PropController : MonoBehaviour
{
	public GameObject[] m_oDestroyPrefabs;

	public Vector3 m_vPositionOffset;

	public Vector3 m_vRotationAngles;

	public AudioClip m_destroySound;

	public bool m_bDestroySoundLoop;

	public bool m_bEmitOnce = true;

	public bool m_bHideOriginalObject = true;

	public bool m_bOrientToVelocity = true;

	public bool m_bShowScoreText = true;

	public float m_fDestroyVolume = 1f;

	private Transform m_transform;

	private Collider m_collider;

	private Rigidbody m_rigidbody;

	private Renderer[] m_renderers;

	/// <summary>
	/// Initial renderer states, so SetObjectActive never shows renderers that started out disabled.
	/// </summary>
	private bool[] m_orgRendererStatus;

	private bool m_bHasBeenHit;

	private GameObject[] m_oDestroyObjects;

	private ParticleEmitter[] m_destroyEmitters;

	private AudioSource[] m_audioSources;

	private bool m_bHasBeenHitByPlayer;

	public bool HasBeenHit
	{
		get
		{
			return m_bHasBeenHit;
		}
	}

	private void Awake()
	{
		m_transform = base.transform;
		m_collider = GetComponent<Collider>();
		m_rigidbody = GetComponent<Rigidbody>();
		m_renderers = GetComponentsInChildren<Renderer>();
		m_orgRendererStatus = new bool[m_renderers.Length];
		for (int i = 0; i < m_orgRendererStatus.Length; i++)
		{
			m_orgRendererStatus[i] = m_renderers[i].enabled;
		}
		m_oDestroyObjects = new GameObject[m_oDestroyPrefabs.Length];
		// These arrays run parallel to m_oDestroyPrefabs; a slot stays null where there is no
		// emitter or sound.
		m_destroyEmitters = new ParticleEmitter[m_oDestroyPrefabs.Length];
		m_audioSources = new AudioSource[m_oDestroyPrefabs.Length];
		if (m_oDestroyPrefabs.Length <= 0)
		{
			return;
		}
		for (int j = 0; j < m_oDestroyPrefabs.Length; j++)
		{
			m_oDestroyObjects[j] = Object.Instantiate(m_oDestroyPrefabs[j], m_transform.position + m_vPositionOffset, m_transform.rotation) as GameObject;
			if ((bool)m_oDestroyObjects[j])
			{
				// They are parented to the prop's parent, not the prop, so hiding the prop does
				// not hide its effects.
				m_oDestroyObjects[j].transform.parent = m_transform.parent;
				m_oDestroyObjects[j].name = m_oDestroyPrefabs[j].name + "_" + base.name;
				m_destroyEmitters[j] = m_oDestroyObjects[j].GetComponent<ParticleEmitter>();
				// Emission is halved when GameManager.PlatformPowerIndex is 0.
				if (m_destroyEmitters[j] != null && GameManager.PlatformPowerIndex == 0)
				{
					m_destroyEmitters[j].minEmission *= 0.5f;
					m_destroyEmitters[j].maxEmission *= 0.5f;
				}
				// Only the first spawned object carries the destroy sound.
				if ((bool)m_destroySound && j == 0)
				{
					m_audioSources[j] = m_oDestroyObjects[j].AddComponent<AudioSource>();
					m_audioSources[j].loop = m_bDestroySoundLoop;
					m_audioSources[j].playOnAwake = false;
					m_audioSources[j].clip = m_destroySound;
					m_audioSources[j].volume = m_fDestroyVolume;
					m_audioSources[j].minDistance = 30f;
					m_audioSources[j].maxDistance = 60f;
				}
			}
			m_oDestroyObjects[j].SetActive(false);
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		// Collisions are handled the same way as trigger entries.
		OnTriggerEnter(collision.collider);
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other.gameObject == null)
		{
			return;
		}
		CarPhysics component = other.gameObject.GetComponent<CarPhysics>();
		TrafficAI component2 = other.gameObject.GetComponent<TrafficAI>();
		// Only objects with CarPhysics or TrafficAI, or tagged "Enemy Vehicle", count as hits.
		if (null == (Object)component && null == (Object)component2 && !other.gameObject.CompareTag("Enemy Vehicle"))
		{
			return;
		}
		if (!m_bHasBeenHit)
		{
			// Effects face the prop's position plus the hitter's velocity; a velocity of (0,0,10)
			// aims them at a point 10 units ahead along Z.
			Vector3 vector = m_transform.position;
			if ((Object)other != (Object)null && other.attachedRigidbody != null)
			{
				vector = m_transform.position + other.attachedRigidbody.velocity;
			}
			for (int i = 0; i < m_oDestroyObjects.Length; i++)
			{
				if ((bool)m_oDestroyObjects[i])
				{
					m_oDestroyObjects[i].SetActive(true);
					m_oDestroyObjects[i].transform.position = m_transform.position + m_vPositionOffset;
					m_oDestroyObjects[i].transform.LookAt(vector);
					if (m_destroyEmitters[i] != null)
					{
						// Emit-once fires a single burst; otherwise emission continues until
						// Restore turns it off.
						if (m_bEmitOnce)
						{
							m_destroyEmitters[i].Emit();
						}
						else
						{
							m_destroyEmitters[i].emit = true;
						}
					}
					if (m_audioSources[i] != null)
					{
						m_audioSources[i].Play();
					}
				}
			}
			if (m_bHideOriginalObject)
			{
				base.gameObject.SetActive(false);
			}
			else
			{
				if (m_bOrientToVelocity)
				{
					m_transform.LookAt(vector);
				}
				if (m_vRotationAngles.sqrMagnitude > 0f)
				{
					m_transform.rotation = Quaternion.Euler(m_transform.localEulerAngles + m_vRotationAngles);
				}
			}
		}
		// The flag is set on every qualifying hit, but effects play only on the first.
		m_bHasBeenHit = true;
		if (!m_bHasBeenHitByPlayer && LevelManager.Get.IsAPlayer(other.gameObject))
		{
			m_bHasBeenHitByPlayer = true;
		}
	}

	public void SetObjectActive(bool bActive)
	{
		// A hit prop that hides itself stays hidden when reactivated. The collider state acts as
		// the change check, so repeated calls do nothing.
		if (!bActive || !m_bHasBeenHit || !m_bHideOriginalObject)
		{
			if (m_collider.enabled != bActive)
			{
				m_collider.enabled = bActive;
				if ((bool)m_rigidbody)
				{
					m_rigidbody.isKinematic = !bActive;
					m_rigidbody.detectCollisions = bActive;
				}
				for (int i = 0; i < m_renderers.Length; i++)
				{
					m_renderers[i].enabled = m_orgRendererStatus[i] && bActive;
				}
			}
		}
		// Spawned effect objects follow the active state only after a hit.
		if (!m_bHasBeenHit)
		{
			return;
		}
		for (int j = 0; j < m_oDestroyObjects.Length; j++)
		{
			if ((bool)m_oDestroyObjects[j])
			{
				m_oDestroyObjects[j].SetActive(bActive);
			}
		}
	}

	/// <summary>
	/// Stops continuous emitters and sounds and hides the effect objects. The hit flag is cleared
	/// before SetObjectActive(true) so that the original object is shown again.
	/// </summary>
	public void Restore()
	{
		base.gameObject.SetActive(true);
		for (int i = 0; i < m_oDestroyObjects.Length; i++)
		{
			if (m_destroyEmitters[i] != null && !m_bEmitOnce)
			{
				m_destroyEmitters[i].emit = false;
			}
			if (m_audioSources[i] != null)
			{
				m_audioSources[i].Stop();
			}
			if ((bool)m_oDestroyObjects[i])
			{
				m_oDestroyObjects[i].SetActive(false);
			}
		}
		m_bHasBeenHit = false;
		SetObjectActive(true);
	}
}
