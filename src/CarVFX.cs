/*
 * Drives a car's visual effects from gameplay calls. Awake loads each configured effect from
 * Resources and parents it to the car, a wheel or a shared scene-root object. Start builds dark
 * copies of the body materials and, in race mode, loads the boost effect. Gameplay code then calls
 * Impact, Ram, EmitEngineEffects, Stun, the wheel-spark, skid-smoke, chassis and boost methods,
 * which play or stop those instances. The nested wrappers carry a use flag that turns calls on an
 * unavailable effect into no-ops. Supercop mode swaps shared body materials and records when it
 * began, and OnDisable stops the effects.
 */
using UnityEngine;

/**
 * Handles the VFX. Would be better named as the CarParticles script.
 * Place this on the same gameobject as the CarPhysics script
 */

public class CarVFX : MonoBehaviour
{
	/// <summary>
	/// Minimum seconds between impact effects: Impact ignores calls until Time.time passes the
	/// stored timeout.
	/// </summary>
	const float k_fImpactInterval = 1;
	const float k_fImpactParticleMaxDamage = 25.0f;
	const float k_fImpactParticleMinEmissionMin = 0; // emission from 0->25 based on damage
	const float k_fImpactParticleMinEmissionMax = 25;
	const float k_fImpactParticleMaxEmissionMin = 5; // emission from 5->25 based on damage
	const float k_fImpactParticleMaxEmissionMax = 25;
	const float k_fEngineSmokeSlowSpeed = 5.0f;
	const float k_fEngineSmokeEmitIntervalFast = 0.1f;
	const float k_fEngineSmokeEmitIntervalSlow = 0.5f;
	const float k_fEngineSmokeMaxEmission = 5.0f;
	const float k_fEngineSmokeMaxLowHealth = 0;

	/// <summary>
	/// Shared by every CarVFX instance. The first Awake creates it, and it becomes the parent of
	/// effects created without a parent object.
	/// </summary>
	private static GameObject m_sRootObject;
	public CarParticleSystem m_impactEffect;
	public CarEffect m_impactRingWave;
	public CarParticleSystem m_ramEffect;
	public CarParticleSystem m_engineSmoke;
	/// <summary>
	/// Last alpha written to the smoke start colour. EmitEngineEffects compares against it to skip
	/// repeated writes, and its initial 0 matches the default alpha there.
	/// </summary>
	private float m_fSmokeAlphaStrength;	// transparency for engine smoke
	/// <summary>
	/// Smoke alpha used when health is at or below one chunk but not under the fire threshold.
	/// </summary>
	private float m_fSmokeStrengthLastChunk = 1.0f;
	/// <summary>
	/// Smoke alpha used when health is above one chunk but at or below two chunks.
	/// </summary>
	private float m_fSmokeStrengthSecondChunk = 0.5f;
	public CarParticleSystem m_engineFire;
	public CarParticleSystem m_explosion;
	public CarParticleSystem m_stunner;
	public CarParticleSystem[] m_wheelSparks;
	public CarParticleSystem m_electrifiedChassisCharged;
	public CarParticleSystem m_electrifiedChassisCharging;

	/// <summary>
	/// Local Z offset of the engine smoke, fire and explosion. m_fEngineHeight is their Y offset,
	/// and the impact effect uses that height too.
	/// </summary>
	public float m_fEngineZ = 2.0f;
	public float m_fEngineHeight = 1.5f;
	/// <summary>
	/// Local Z offset of the ram effect, which Awake creates at zero height.
	/// </summary>
	public float m_fRamZ = -4.0f;
	public float m_fRamFlashHeight = 1.0f;
	public Color m_colour = Color.white;

	public string m_sDefaultSkidSmokePrefabName;
	public string m_sLowPowerSkidSmokePrefabName;
	private GameObject m_pSkidSmokeInstance = null;
	private ParticleSystem m_pSkidSmokeParticleSystemInstance = null;
	private ParticleSystem[] m_pSkidSmokeChildren = null;
	/// <summary>
	/// Set to false by the first EmitSkidSmoke call, which toggles the smoke object's active state
	/// once before playing it.
	/// </summary>
	private bool m_bSkidSmokeFirstPlay = true;

	public Material m_originalMaterial;
	public Material m_supercopMaterial;

	private GameObject m_gameObject;
	private CarPhysics m_carPhysics; // physics class this script belongs to
	private MeshRenderer[] m_meshRenderers;
	/// <summary>
	/// Time.time before which further Impact calls are ignored.
	/// </summary>
	private float m_fImpactTimeout = 0;
	/// <summary>
	/// Raised by ActivateWheelSpark each time a spark starts, and reset only in OnDisable.
	/// </summary>
	private int m_nNumWheelsSparking = 0;

	// Police light effect stuff
	private ParticleAnimator m_redLightAnimator;
	private ParticleAnimator m_blueLightAnimator;
	private Material m_originalDarkMaterial;
	private Material m_supercopDarkMaterial;

	// super cop effect
	private float m_fTimeSuperCopActive = 0.0f;	// 0 means not active

	// stunner
	private GameObject m_stunnerRingWave;

	/// <summary>
	/// Built in code by LoadBoost rather than set in the inspector. It stays null until LoadBoost
	/// runs, and until then EnableBoost does nothing.
	/// </summary>
	private CarParticleSystem m_boostVfx;

	public string m_boostVfxPrefab = "Nitro";
	/// <summary>
	/// Local Z of the boost effect. If it is left at 0 and the car has a capsule collider,
	/// LoadBoost sets it to minus half the capsule height, so a height of 4 gives -2.
	/// </summary>
	public float m_fBoostZ;


	// Awake
	void Awake()
	{
		// Only the first car creates the root, and later cars reuse it. It sits at the world
		// origin with no rotation, so effects parented to it keep world coordinates.
		if (m_sRootObject == null)
		{
			m_sRootObject = new GameObject("CarVFXParticles");
			m_sRootObject.transform.position = Vector3.zero;
			m_sRootObject.transform.rotation = Quaternion.identity;
		}

		m_gameObject = gameObject;
		// CarPhysics must be on this object, because the spark set-up and Start read its wheel and
		// flash-controller arrays.
		m_carPhysics = GetComponent<CarPhysics>();
		m_meshRenderers = GetComponentsInChildren<MeshRenderer>();
		// Layer 8 is treated as the player's car, and this flag gates the power-based choices
		// below.
		bool bIsPlayerCar = m_gameObject.layer == 8; // hacky way to find out if this is the players car

		// set up particle systems
		m_impactEffect.Create(m_gameObject, 0, m_fEngineHeight, 0); // determine prefab by version platform config
		m_impactRingWave.Create();
		m_ramEffect.Create(m_gameObject, 0, 0, m_fRamZ);

		m_engineSmoke.Create(m_gameObject, 0.0f, m_fEngineHeight, m_fEngineZ, true); // determine white or black smoke by version platform config
		m_engineFire.Create(m_gameObject, 0.0f, m_fEngineHeight, m_fEngineZ); // determine prefab by version platform config

		m_explosion.Create(m_gameObject, 0.0f, m_fEngineHeight, m_fEngineZ); // determine prefab by version platform config

		m_stunner.Create(m_gameObject);
		// Create clears m_bUse when its prefab cannot be loaded, so this check must come after it.
		// GetChild searches only direct children.
		if (m_stunner.m_bUse)
			m_stunnerRingWave = m_stunner.GetChild("RingWave");

		// hacky way to make the spark effect work - no particles for the player
		bool bHasSparks = !m_carPhysics.m_bImmuneToSpikeStrips;
		// Cars immune to spike strips get no sparks. The player's car also gets none when the
		// player owns the run-flat tyres power.
		if ((bHasSparks) && (bIsPlayerCar))
		{
			if (GameManager.Get.DoesPlayerHavePower(GameManager.EPowerType.k_eRunFlatTyres))
				bHasSparks = false;
		}

		if (bHasSparks)
		{
			int nNumFront = m_carPhysics.m_tFrontWheels.Length;
			int nNumRear = m_carPhysics.m_tRearWheels.Length;
			// Front wheels take the first spark slots and rear wheels the rest, capped by the slot
			// count. For example, with 2 front wheels, 2 rear wheels and 3 slots, slots 0-1 go to
			// the front wheels, slot 2 to the first rear wheel, and the second rear wheel gets
			// none.
			int nNumWheels = Mathf.Min(m_wheelSparks.Length, (nNumFront + nNumRear));
			for (int i = 0; i < nNumWheels; i++)
			{
				Transform wheel;
				if (i < nNumFront)
				{
					wheel = m_carPhysics.m_tFrontWheels[i];
				}
				else
				{
					wheel = m_carPhysics.m_tRearWheels[i - nNumFront];
				}

				// Sparks attach to the wheel's parent object at zero offset.
				m_wheelSparks[i].Create(wheel.parent.gameObject);
			}
		}
		else
		{
			// Clearing m_bUse turns every later Play or Stop on these slots into a no-op.
			for (int i = 0; i < m_wheelSparks.Length; i++)
			{
				m_wheelSparks[i].m_bUse = false;
			}
		}

		// On the player's car, the chassis effects are created only when the player owns the
		// electrified chassis power, and are switched off otherwise.
		if (bIsPlayerCar)
		{
			if (GameManager.Get.DoesPlayerHavePower(GameManager.EPowerType.k_eElectrifiedChassis))
			{
				m_electrifiedChassisCharged.Create(m_gameObject);
				m_electrifiedChassisCharging.Create(m_gameObject);
			}
			else
			{
				m_electrifiedChassisCharged.m_bUse = false;
				m_electrifiedChassisCharging.m_bUse = false;
			}
		}

		string prefabName = m_sDefaultSkidSmokePrefabName;
		// A PlatformPowerIndex of 0 selects the low-power prefab when one is named. Otherwise the
		// default name is kept, the same rule CarParticleSystem.Create applies.
		if (GameManager.PlatformPowerIndex == 0 && !string.IsNullOrEmpty(m_sLowPowerSkidSmokePrefabName))
		{
			prefabName = m_sLowPowerSkidSmokePrefabName;
		}

		// load skid smoke effect
		if (!string.IsNullOrEmpty(prefabName))
		{
			// The offset is reapplied as a local position after parenting, so the smoke sits 2.2
			// up and 2.5 back in the car's own space.
			Vector3 offset = new Vector3(0, 2.2f, -2.5f);
			GameObject prefab = Resources.Load(prefabName) as GameObject;
			if (prefab != null)
			{
				m_pSkidSmokeInstance = Instantiate(prefab, transform.position + offset, Quaternion.identity) as GameObject;
				m_pSkidSmokeInstance.transform.parent = transform;
				m_pSkidSmokeInstance.transform.localPosition = offset;
				m_pSkidSmokeInstance.transform.localRotation = Quaternion.identity;
				m_pSkidSmokeParticleSystemInstance = m_pSkidSmokeInstance.GetComponent<ParticleSystem>();
				// Includes inactive children and, as with any GetComponentsInChildren call, the
				// root system itself.
				m_pSkidSmokeChildren = m_pSkidSmokeParticleSystemInstance.GetComponentsInChildren<ParticleSystem>(true);
				if (m_pSkidSmokeChildren != null)
				{
					foreach(ParticleSystem psChild in m_pSkidSmokeChildren)
					{
						psChild.enableEmission = false;
					}
				}
				// Emission starts off. EmitSkidSmoke and StopSkidSmoke switch it on the root and
				// all children together.
				m_pSkidSmokeParticleSystemInstance.enableEmission = false;
			}
		}

		// check if this is a police car
		ParticleAnimator[] particleAnimators = GetComponentsInChildren<ParticleAnimator>();
		// Animators are matched by object name, and if several share a name the last one found
		// wins. Both stay null on cars without these objects, and SetLightColour then does
		// nothing.
		foreach(ParticleAnimator pa in particleAnimators)
		{
			if (pa.gameObject.name == "ParticleRed")
				m_redLightAnimator = pa;
			else if (pa.gameObject.name == "ParticleBlue")
				m_blueLightAnimator = pa;
		}

		// Grab the original material from the object in the scene with the bdy flash controller
		if (m_originalMaterial == null)
		{
			// Consulted only when no material was set in the inspector, and only the first flash
			// controller's renderer is used.
			FlashController[] flashControllers = GetComponentsInChildren<FlashController>();
			if (flashControllers != null && flashControllers.Length > 0)
			{
				MeshRenderer mr = flashControllers[0].gameObject.GetComponent<MeshRenderer>();
				if (mr != null)
				{
					m_originalMaterial = mr.sharedMaterial;
				}
			}
		}
	}


	// Start
	void Start()
	{
		// Each dark variant is a copy of its material using the level's dark shader. It stays null
		// when the level has no such shader or the source material is missing.
		if (m_originalMaterial != null && LevelManager.Get.m_darkCarShader != null)
		{
			m_originalDarkMaterial = new Material(m_originalMaterial);
			m_originalDarkMaterial.name += "Dark";
			m_originalDarkMaterial.shader = LevelManager.Get.m_darkCarShader;
		}

		if (m_supercopMaterial != null && LevelManager.Get.m_darkCarShader != null)
		{
			m_supercopDarkMaterial = new Material(m_supercopMaterial);
			m_supercopDarkMaterial.name += "Dark";
			m_supercopDarkMaterial.shader = LevelManager.Get.m_darkCarShader;
		}

		// Picks the supercop dark material if SetSupercopActive already switched the mode on
		// before Start ran.
		foreach(var controller in m_carPhysics.FlashControllers)
		{
			if (m_fTimeSuperCopActive > 0)
				controller.SetDarkMaterial(m_supercopDarkMaterial);
			else
				controller.SetDarkMaterial(m_originalDarkMaterial);
		}

		// The boost effect is created only in race mode.
		if (GameManager.Get.IsInRaceMode())
		{
			LoadBoost();
		}
	}


	// disable all VFX
	void OnDisable()
	{
		// Stops every effect, and wrappers with m_bUse false ignore the call. The spark counter is
		// reset so NumWheelsSparking counts from zero after re-enabling.
		m_impactEffect.Stop();
		m_impactRingWave.Stop();
		m_ramEffect.Stop();
		m_engineSmoke.Stop();
		m_engineFire.Stop();
		m_explosion.Stop();
		m_stunner.Stop();
		for (int i = 0; i < m_wheelSparks.Length; i++)
		{
			m_wheelSparks[i].Stop();
		}
		m_nNumWheelsSparking = 0;
		m_electrifiedChassisCharged.Stop();
		m_electrifiedChassisCharging.Stop();
		if (m_pSkidSmokeParticleSystemInstance != null)
		{
			m_pSkidSmokeParticleSystemInstance.enableEmission = false;
			if (m_pSkidSmokeChildren != null)
			{
				foreach(ParticleSystem psChild in m_pSkidSmokeChildren)
				{
					psChild.enableEmission = false;
				}
			}
		}
	}



	// Trigger an impact effect
	public void Impact(bool bDoRingWave, Vector3 vContactPoint, Vector3 vContactNormal)
	{
		// Rate limit: with an interval of 1, an impact at t=3.2 blocks others until t=4.2. Ignored
		// calls do not extend the window.
		if (Time.time < m_fImpactTimeout)
			return;

		// Passing true clears and restarts the burst even if the previous one is still playing.
		m_impactEffect.Play(true);

		if (bDoRingWave)
		{
			// The ring faces along the contact normal, with world up as the roll reference.
			Quaternion rotation = Quaternion.LookRotation(vContactNormal, Vector3.up);
			m_impactRingWave.Emit(ref vContactPoint, ref rotation);
		}

		m_fImpactTimeout = Time.time + k_fImpactInterval;
	}


	// Trigger a ram trail effect
	public void Ram(Vector3 vRamTarget)
	{
		// calculate angle of particles based on authorial angle
		Vector3 vTargetDir = vRamTarget - transform.position;
		// The direction is flattened to the ground plane, so height differences do not change the
		// angle.
		vTargetDir.y = 0;
		float fAngleFromForward = Vector3.Angle(vTargetDir, Vector3.forward);
		// Vector3.Angle is unsigned (0-180), so targets on the negative world X side get a
		// negative angle. For a target due left, 90 becomes -90, and adding 45 gives -45 degrees.
		if (Vector3.Dot(vTargetDir, Vector3.right) < 0)
		{
			fAngleFromForward = -fAngleFromForward;
		}
		fAngleFromForward += 45.0f;

		m_ramEffect.SetStartRotation(fAngleFromForward);
		// The effect moves to the car and is aimed straight at the target. This direction is not
		// flattened, so vertical difference counts here.
		m_ramEffect.Play(transform.position, Quaternion.LookRotation(vRamTarget - transform.position));
	}


	// orientate and scale and emit
	public void EmitEngineEffects(float fHealth, float fHealthChunk, float fFireThreshold, bool bFellIntoWater, bool bAllowFire = true, bool bAllowSmoke = true)
	{
		// pick which effect we're showing
		bool bFire = false;
		// Health bands are checked in order. Water shows nothing; below fFireThreshold gives fire;
		// at most one chunk gives last-chunk smoke; at most two chunks gives second-chunk smoke;
		// above that shows nothing. For example, with a chunk of 20 and a threshold of 5: health 3
		// gives fire, 15 strong smoke, 30 faint smoke and 50 nothing.
		bool bSmoke = true;
		float fAlpha = 0.0f;

		if (bFellIntoWater)
		{
			// ensure no VFX!
			bSmoke = false;
		}
		else if (fHealth < fFireThreshold)
		{
			bFire = true;

		}
		else if (fHealth <= fHealthChunk)
		{
			// smoke last chunk
			fAlpha = m_fSmokeStrengthLastChunk;
		}
		else if (fHealth <= (fHealthChunk * 2))
		{
			// smoke second chunk
			fAlpha = m_fSmokeStrengthSecondChunk;
		}
		else
		{
			// ensure no VFX!
			bSmoke = false;
		}

		// Fire takes priority over smoke. If fire is picked but bAllowFire is false, bSmoke is
		// still true, so the smoke branch runs with fAlpha still 0.
		if (bAllowFire && bFire)
		{
			if (m_engineSmoke.IsPlaying)
				m_engineSmoke.Stop();
			// Plays only when the effect is not already playing, because Play(true) clears and
			// restarts it each time.
			if (!m_engineFire.IsPlaying)
				m_engineFire.Play(true);
		}
		else if (bAllowSmoke && bSmoke)
		{
			// do the smoke
			if (m_engineFire.IsPlaying)
				m_engineFire.Stop();
			// The alpha is written only when it changes. It goes to the root and to the children
			// that Create cached, since the engine smoke is created with caching on.
			if (fAlpha != m_fSmokeAlphaStrength)
			{
				m_engineSmoke.SetStartColorAlpha(fAlpha);
				m_fSmokeAlphaStrength = fAlpha;
			}

			if (!m_engineSmoke.IsPlaying)
				m_engineSmoke.Play(true);
		}
		else
		{
			if (m_engineSmoke.IsPlaying)
				m_engineSmoke.Stop();
			if (m_engineFire.IsPlaying)
				m_engineFire.Stop();
		}
	}


	public void Explode()
	{
		m_explosion.Play(true);
	}


	public void Stun(bool bPlayRingWave = true)
	{
		// The ring-wave child is toggled before playing, so a stun can show with or without it.
		if (m_stunnerRingWave != null)
			m_stunnerRingWave.SetActive(bPlayRingWave);
		m_stunner.Play(true);
	}


	public void ActivateWheelSpark(int nWheelIndex)
	{
		int nNumWheelEmitters = m_wheelSparks.Length;
		// Indexes at or past the slot count, unused slots and sparks already playing are ignored,
		// so the counter rises only on a real start.
		if ((nWheelIndex < nNumWheelEmitters) &&
			(m_wheelSparks[nWheelIndex].m_bUse) &&
			(!m_wheelSparks[nWheelIndex].IsPlaying))
		{
			m_wheelSparks[nWheelIndex].Play(true);
			m_nNumWheelsSparking++;
		}
	}


	public int NumWheelsSparking
	{
		get { return m_nNumWheelsSparking; }
	}


	public void EnableElectrifiedChassisCharged(bool enable)
	{
		// Play or Stop runs only on a state change, so repeated calls with the same value do not
		// restart the effect.
		if (enable)
		{
			if (!m_electrifiedChassisCharged.IsPlaying)
			{
				m_electrifiedChassisCharged.Play(true);
			}
		}
		else
		{
			if (m_electrifiedChassisCharged.IsPlaying)
			{
				m_electrifiedChassisCharged.Stop();
			}
		}
	}


	/// <summary>
	/// Same rule as EnableElectrifiedChassisCharged: the effect restarts only when switched from
	/// off to on.
	/// </summary>
	public void EnableElectrifiedChassisCharging(bool enable)
	{
		if (enable)
		{
			if (!m_electrifiedChassisCharging.IsPlaying)
			{
				m_electrifiedChassisCharging.Play(true);
			}
		}
		else
		{
			if (m_electrifiedChassisCharging.IsPlaying)
			{
				m_electrifiedChassisCharging.Stop();
			}
		}
	}


	public void EmitSkidSmoke()
	{
		if (m_pSkidSmokeParticleSystemInstance)
		{
			// On the first call only, the object is deactivated and reactivated before playing.
			if (m_bSkidSmokeFirstPlay)
			{
				m_pSkidSmokeParticleSystemInstance.gameObject.SetActive(false);
				m_pSkidSmokeParticleSystemInstance.gameObject.SetActive(true);
				m_bSkidSmokeFirstPlay = false;
			}
			if (!m_pSkidSmokeParticleSystemInstance.isPlaying)
			{
				m_pSkidSmokeParticleSystemInstance.Play();
			}
			// Emission is toggled rather than the system being stopped, so live particles finish
			// while new ones stop. The root and its children switch together.
			if (!m_pSkidSmokeParticleSystemInstance.enableEmission)
			{
				m_pSkidSmokeParticleSystemInstance.enableEmission = true;
				foreach(ParticleSystem psChild in m_pSkidSmokeChildren)
				{
					psChild.enableEmission = true;
				}
			}
		}
	}


	public void StopSkidSmoke()
	{
		// Acts only while the root is emitting, using the root's flag as the state of the whole
		// group.
		if (m_pSkidSmokeParticleSystemInstance && m_pSkidSmokeParticleSystemInstance.enableEmission)
		{
			m_pSkidSmokeParticleSystemInstance.enableEmission = false;
			foreach(ParticleSystem psChild in m_pSkidSmokeChildren)
			{
				psChild.enableEmission = false;
			}
		}
	}

	public void SetLightColour(bool bRed)
	{
		// This based on original car design where red and blue particle effects for lights were combined into one script. 
		// Under current specs for Flashing Lights, a separate script is created and the mesh material + texture are changed
		if (m_redLightAnimator && m_blueLightAnimator)
		{
			// Copies one animator's colour animation onto the other, so both lights show the same
			// colour.
			if (bRed)
			{
				m_blueLightAnimator.colorAnimation = m_redLightAnimator.colorAnimation;
			}
			else
			{
				m_redLightAnimator.colorAnimation = m_blueLightAnimator.colorAnimation;
			}
		}
	}


	public void SetSupercopActive(bool bActive)
	{
		bool bCurrentlyActive = (m_fTimeSuperCopActive > 0);

		// Returns early when either material is missing or the state would not change, so a
		// repeated activation does not reset the recorded start time.
		if (m_originalMaterial == null || m_supercopMaterial == null || bCurrentlyActive == bActive)
			return;

		int num = m_meshRenderers.Length;
		for (int i = 0; i < num; i++)
		{
			MeshRenderer renderer = m_meshRenderers[i];
			if (renderer != null)
			{
				// The sharedMaterials getter returns a copy of the array, so the edited array must
				// be assigned back. Shared materials avoid creating per-renderer material
				// instances.
				Material[] materials = renderer.sharedMaterials;
				int num2 = materials.Length;
				for (int j = 0; j < num2; j++)
				{
					// Slots holding either material are swapped, so the change works in both
					// directions and leaves other materials alone.
					if (materials[j] == m_originalMaterial || materials[j] == m_supercopMaterial)
					{
						if (bActive)
							materials[j] = m_supercopMaterial;
						else
							materials[j] = m_originalMaterial;
					}
				}
				renderer.sharedMaterials = materials;
			}
		}

		var count = m_carPhysics.FlashControllers.Length;
		for (int i = 0; i < count; i++)
		{
			var controller = m_carPhysics.FlashControllers[i];
			if (controller != null)
			{
				controller.SetDarkMaterial(bActive ? m_supercopDarkMaterial : m_originalDarkMaterial);
			}
		}

		// A nonzero time marks the mode as active, and IsSuperCopActive and the early-return check
		// both read it.
		m_fTimeSuperCopActive = bActive ? Time.time : 0;
	}


	public float TimeSuperCopActive
	{
		get { return m_fTimeSuperCopActive; }
	}


	public bool IsSuperCopActive
	{
		get { return (m_fTimeSuperCopActive > 0); }
	}


	/// <summary>
	/// Inspector-configured wrapper around a particle prefab loaded by name from Resources. When
	/// m_bUse is false, each member returns without acting, and IsPlaying reports false.
	/// </summary>
	[System.Serializable]
	public class CarParticleSystem
	{
		public bool m_bUse;
		public string m_sDefaultPrefabName;
		public string m_sLowPowerPrefabName;
		GameObject m_oInstance;
		private ParticleSystem m_particleSystem;
		private ParticleSystem[] m_particleSystemChildren;


		// create
		public void Create(GameObject oParent = null, float fLocalOffsetX = 0, float fLocalOffsetY = 0, float fLocalOffsetZ = 0, bool bCacheParticleSystemChildren = false)
		{
			if (m_bUse == false)
				return;

			string prefabName = m_sDefaultPrefabName;
			if (GameManager.PlatformPowerIndex == 0 && !string.IsNullOrEmpty(m_sLowPowerPrefabName))
			{
				prefabName = m_sLowPowerPrefabName;
			}

			// A missing prefab switches the wrapper off, so later calls become no-ops.
			GameObject prefab = Resources.Load(prefabName) as GameObject;
			if (prefab == null)
			{
				m_bUse = false;
				return;
			}
			// The instance is parented to oParent with a local offset and no local rotation, or
			// else to the shared root.
			m_oInstance = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;

			if (oParent != null)
			{
				m_oInstance.transform.parent = oParent.transform;
				m_oInstance.transform.localRotation = Quaternion.identity;
				Vector3 localPosition = new Vector3(fLocalOffsetX, fLocalOffsetY, fLocalOffsetZ);
				m_oInstance.transform.localPosition = localPosition;
			}
			else
			{
				m_oInstance.transform.parent = m_sRootObject.transform;
			}
			m_oInstance.name = prefabName + oParent.name;

			// cache our VFX component for quick access later
			m_particleSystem = m_oInstance.GetComponent<ParticleSystem>();
			// Children are cached only on request for SetStartColorAlpha. The cached array
			// includes the root system itself.
			if (m_particleSystem != null && bCacheParticleSystemChildren)
			{
				m_particleSystemChildren = m_particleSystem.GetComponentsInChildren<ParticleSystem>();
			}

		}


		// Play at position and rotation
		public void Play(Vector3 position, Quaternion rotation, bool bClear = false)
		{
			if (m_bUse == false)
				return;

			if (bClear)
				m_particleSystem.Clear();

			// Places the instance in world space before playing, and any parent still moves it
			// afterwards.
			m_oInstance.transform.position = position;
			m_oInstance.transform.rotation = rotation;
			m_particleSystem.Play();
		}
		

		// Play
		public void Play(bool bClear = false)
		{
			if (m_bUse == false)
				return;

			// Clearing also toggles the object's active state before Play.
			if (bClear)
			{
				m_particleSystem.Clear();
				m_particleSystem.gameObject.SetActive(false);
				m_particleSystem.gameObject.SetActive(true);
			}
			m_particleSystem.Play();
		}


		// Stop
		public void Stop()
		{
			if (m_bUse == false)
				return;

			// Stops, clears and rewinds time, so the next Play starts with no leftover particles.
			if (m_particleSystem != null)
			{
				m_particleSystem.Stop();
				m_particleSystem.Clear();
				m_particleSystem.time = 0;
			}
		}


		// Is it emitting?
		public bool IsPlaying
		{
			get
			{
				if (m_bUse == false)
					return false;

				return m_particleSystem.isPlaying;
			}
		}


		// Set the random Z start rotation of ram effect
		public void SetStartRotation(float fStartRotation)
		{
			if (m_bUse == false)
				return;

			// startRotation takes radians, so the degree value is converted: -45 becomes about
			// -0.785.
			m_particleSystem.startRotation = fStartRotation * Mathf.Deg2Rad;
		}


		// Set the alpha of this object and all children
		public void SetStartColorAlpha(float fAlpha)
		{
			if (m_bUse == false)
				return;

			Color c = m_particleSystem.startColor;
			c.a = fAlpha;
			m_particleSystem.startColor = c;

			if (null != m_particleSystemChildren)
			{
				int num = m_particleSystemChildren.Length;
				for (int i = 0; i < num; i++)
				{
					ParticleSystem p = m_particleSystemChildren[i];
					c = p.startColor;
					c.a = fAlpha;
					p.startColor = c;
				}
			}
		}


		// return the first child with the given name (not recurisve)
		public GameObject GetChild(string childName)
		{
			if (m_bUse == false)
				return null;

			// Checks only direct children, and returns null when none match or the wrapper is
			// unused.
			Transform t = m_oInstance.transform;
			int nNumChildren = t.childCount;
			for (int i = 0; i < nNumChildren; i++)
			{
				Transform child = t.GetChild(i);
				if (child.name == childName)
					return child.gameObject;
			}
			return null;
		}
	}

	/// <summary>
	/// Wrapper around a legacy emitter and animator prefab set directly in the inspector. Create
	/// switches the wrapper off when the prefab is unset. Continuous emission is turned off, so
	/// particles appear only on Emit calls.
	/// </summary>
	[System.Serializable]
	public class CarEffect
	{
		public bool m_bUse;
		public GameObject m_oPrefab; // must have emitter and animator component
		[System.NonSerialized] public GameObject m_oInstance;
		[System.NonSerialized] public ParticleEmitter m_emitter;
		[System.NonSerialized] public ParticleAnimator m_animator;

		// create
		public void Create(GameObject oParent = null, float fLocalOffsetX = 0, float fLocalOffsetY = 0, float fLocalOffsetZ = 0)
		{
			if (m_bUse == false || m_oPrefab == null)
			{
				m_bUse = false;
				return;
			}

			m_oInstance = GameObject.Instantiate(m_oPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			if (oParent != null)
			{
				m_oInstance.transform.parent = oParent.transform;
				m_oInstance.transform.localRotation = Quaternion.identity;
				Vector3 localPosition = new Vector3(fLocalOffsetX, fLocalOffsetY, fLocalOffsetZ);
				m_oInstance.transform.localPosition = localPosition;
			}
			else
			{
				m_oInstance.transform.parent = m_sRootObject.transform;
			}

			// cache our VFX component for quick access later
			m_emitter = m_oInstance.GetComponent<ParticleEmitter>();
			m_animator = m_oInstance.GetComponent<ParticleAnimator>();
			m_emitter.emit = false;
		}

		
		// Emit
		public void Emit(ref Vector3 vPosition, ref Quaternion qSprayDir, float fMinEmission = -1, float fMaxEmission = -1, bool bClear = false)
		{
			if (m_bUse == false)
				return;

			if (bClear)
				m_emitter.ClearParticles();

			m_oInstance.transform.position = vPosition;
			m_oInstance.transform.rotation = qSprayDir;

			// Negative arguments, such as the default -1, keep the emitter's current limits.
			// Non-negative ones overwrite them, and those values stay for later emits.
			if (fMinEmission >= 0)
				m_emitter.minEmission = fMinEmission;
			if (fMaxEmission >= 0)
				m_emitter.maxEmission = fMaxEmission;

			m_emitter.Emit();
		}


		// Emit
		public void Emit(bool bClear = false)
		{
			if (m_bUse == false)
				return;

			if (bClear)
				m_emitter.ClearParticles();
			m_emitter.Emit();
		}


		// Stop
		public void Stop()
		{
			if (m_bUse == false)
				return;

			// Clears live particles and turns continuous emission off.
			if (m_emitter != null)
			{
				m_emitter.ClearParticles();
				m_emitter.emit = false;
			}
		}


		// Is it emitting?
		public bool IsEmitting
		{
			get
			{
				// Reports the continuous emit flag, which Create and Stop set to false. One-shot
				// Emit calls do not change it.
				if (m_emitter != null)
					return m_emitter.emit;
				return false;
			}
		}
	}


	public void LoadBoost()
	{
		if (!string.IsNullOrEmpty(m_boostVfxPrefab))
		{
			// Reads the collider on this object. A missing or non-capsule collider leaves
			// m_fBoostZ as configured.
			CapsuleCollider capsule = collider as CapsuleCollider;
			if (capsule != null && m_fBoostZ == 0) 
			{
				m_fBoostZ = -capsule.height * 0.5f;
			}

			m_boostVfx = new CarParticleSystem();
			m_boostVfx.m_sDefaultPrefabName = m_boostVfxPrefab;
			m_boostVfx.m_bUse = true;
			// Only the default prefab name is set, so no low-power variant is chosen for boost.
			m_boostVfx.Create(gameObject, 0, 0, m_fBoostZ); // cache you should only have a few in the scene at once.
		}
	}

	public void EnableBoost(bool bEnable)
	{
		// Acts only when the requested state differs from the actual playing state: Play(true)
		// restarts the effect, and Stop clears it.
		if (m_boostVfx != null && m_boostVfx.IsPlaying != bEnable)
		{
			if (bEnable)
				m_boostVfx.Play(true);
			else
				m_boostVfx.Stop();
		}
	}
}
