/*
 * Plays a cutscene made of child Animation components, making a list of actors (camera, player
 * car, props, vehicles, cops) follow animated locator objects. Play calls OnStart to find or spawn
 * each actor's GameObject, rewinds and starts every animation, then enables the component. Each
 * frame, Update copies locator poses onto the actors, fakes rigidbody velocities and sets the
 * camera's field of view. When every animation has stopped, Update calls Stop and then OnFinish,
 * which gives the player car back to physics. Disabling the component destroys the spawned cop and
 * prop clones.
 */
using UnityEngine;

public class Cutscene : MonoBehaviour
{
	/// <summary>
	/// One cutscene participant; if m_oGameObject is left empty in the inspector, OnStart fills it
	/// according to m_eActorType.
	/// </summary>
	[System.Serializable]
	public class Actor
	{
		public EActorType m_eActorType;

		public Object m_oPrefab;
		public GameObject m_oGameObject;

		/// <summary>
		/// The actor follows this locator's pose, and OnStart reads the Animation on the locator's
		/// parent; for a camera, the metadata locator's z scale sets the field of view.
		/// </summary>
		public GameObject m_oTransformLocator;
		public GameObject m_oMetaDataLocator;

		/// <summary>
		/// Update honours this only for props and cops, once their own animation stops.
		/// </summary>
		public bool m_bDestroyOnEnd;

		[System.NonSerialized]
		public Vector3 m_vLastPos;
		[System.NonSerialized]
		public Animation m_animation;
		[System.NonSerialized]
		public bool m_bPlaying;
	};

	[System.Serializable]
	public class Sound
	{
		public AudioClip m_audioClip;
		public float m_fVolume;
	};

	/// <summary>
	/// When set, the camera actor is offset by the camera script's target position each frame.
	/// </summary>
	public bool m_bCameraRelative = false;
	public Actor[] m_actors;
	public Sound[] m_sounds;

	AudioSource m_audioSource;
	/// <summary>
	/// Skip clears this around its forced Update, so the jump in time does not turn into a huge
	/// velocity.
	/// </summary>
	bool m_bComputeVelocities = true;

	public enum EActorType
	{
		k_eTransformOnly,
		k_eCamera,
		k_ePlayer,
		k_eProp,
		k_eVehicle,
		k_eCop
	};

	public enum EPlaybackState
	{
		k_eStopped,
		k_ePlaying
	};

	EPlaybackState m_ePlaybackState;

	/// <summary>
	/// GetComponentsInChildren includes this object's own Animation, so the event animation can
	/// also appear in this array.
	/// </summary>
	Animation[] m_motionAnimations;
	Animation m_eventAnimation;

	/// <summary>
	/// Set by OnStart, so OnDisable destroys clones only after a cutscene has been started.
	/// </summary>
	bool m_bStarted;

    /// <summary>
    /// These feed the vertical FOV formula 2·atan(aperture / (2·focal)); e.g. a z scale of 35 gives
    /// a zoom of 0.035 and about 37.9 degrees.
    /// </summary>
    private const float k_fMayaFocalLengthScale = 0.001f;
    private const float k_fMayaApertureVSize = 0.024002999f;


    void Awake()
	{
		m_motionAnimations = GetComponentsInChildren<Animation>();
		if (m_motionAnimations == null || m_motionAnimations.Length == 0)
		{
			Debug.LogError("Cutscene " + name + " has no animations so cannot play.");
			return;
		}

		m_eventAnimation = GetComponent<Animation>();

		m_bStarted = false;
		// Keeps Update from running until Play enables the component.
		enabled = false;
	}

	void Update()
	{
		switch (m_ePlaybackState)
		{
			case EPlaybackState.k_eStopped:
				break;

			case EPlaybackState.k_ePlaying:

				foreach (Actor actor in m_actors)
				{
					// An actor whose own animation has ended stops being driven; only props and
					// cops marked for destruction are destroyed, after their pooled particles are
					// returned.
					if (actor.m_bPlaying && actor.m_animation != null && !actor.m_animation.isPlaying)
					{
						actor.m_bPlaying = false;

						if (actor.m_bDestroyOnEnd)
						{
							if (actor.m_eActorType == EActorType.k_eProp || actor.m_eActorType == EActorType.k_eCop)
							{
								if (ParticleSystemCache.IsValid)
								{
									ParticleSystemCache.Get.ReleasePoolParticles(actor.m_oGameObject, false);
								}
								Destroy(actor.m_oGameObject);
								actor.m_oGameObject = null;
							}
						}
					}
					if (actor.m_oGameObject && actor.m_bPlaying)
					{
						if (actor.m_oTransformLocator)
						{
							if (actor.m_oGameObject.rigidbody != null)
							{
								// Compute velocity
								Vector3 vel = Vector3.zero;
								// Needs a previous sample and a positive deltaTime; this avoids a
								// division by zero and a jump from the origin.
								if (m_bComputeVelocities && actor.m_vLastPos.sqrMagnitude > 0.0f && Time.deltaTime > 0.0f)
								{
									Vector3 diff = actor.m_oTransformLocator.transform.position - actor.m_vLastPos;
									vel = diff / Time.deltaTime;
								}

								if (actor.m_eActorType == EActorType.k_ePlayer)
								{
									// Smooth out velocity
									CarPhysics carPhys = actor.m_oGameObject.GetComponent<CarPhysics>();
									float speed = vel.magnitude;
									// Speeds between 0.01 and 10 are scaled up to exactly 10, e.g.
									// 4 becomes 4 × 2.5 = 10; near-zero and faster speeds are kept
									// as they are.
									if (speed > 0.01f && speed < 10.0f)
										vel *= 10.0f / speed;

									carPhys.FakeVelocity(vel);
									carPhys.SetControls(1.0f, 0.0f, false);
								}
								else if (actor.m_eActorType == EActorType.k_eVehicle)
								{
									CarSound carSound = actor.m_oGameObject.GetComponent<CarSound>();
									if (carSound != null)
									{
										// CarSound gets the velocity in the locator's local space,
										// not in world space.
										Vector3 actorvel = actor.m_oTransformLocator.transform.InverseTransformDirection(vel);
										carSound.FakeVelocity(actorvel);
									}
								}
								else
								{
									actor.m_oGameObject.rigidbody.velocity = vel;
								}
								// Recorded before the transform copy, but both use the same
								// locator position, so the next frame's difference covers exactly
								// one frame of movement.
								actor.m_vLastPos = actor.m_oTransformLocator.transform.position;
							}

							actor.m_oGameObject.transform.position = actor.m_oTransformLocator.transform.position;
							actor.m_oGameObject.transform.rotation = actor.m_oTransformLocator.transform.rotation;
						}
						if (actor.m_eActorType == EActorType.k_eCamera)
						{
							// The offset is added after the position copy, which resets the
							// position each frame, so the offset does not build up.
							if (m_bCameraRelative && LevelManager.GetCameraScript().Target != null)
							{
								actor.m_oGameObject.transform.position += LevelManager.GetCameraScript().Target.position;
							}
							// Faces the camera opposite to the locator's forward axis while
							// keeping the locator's up.
							actor.m_oGameObject.transform.rotation = Quaternion.LookRotation(-actor.m_oTransformLocator.transform.forward, actor.m_oTransformLocator.transform.up);

							if (actor.m_oMetaDataLocator)
							{
								Camera cam = actor.m_oGameObject.camera;
								float zoom = actor.m_oMetaDataLocator.transform.lossyScale.z * k_fMayaFocalLengthScale;
								float fFOV = 2.0f * Mathf.Atan(k_fMayaApertureVSize / (2.0f * zoom)) * 57.29578f;
								cam.fieldOfView = fFOV;
							}
						}
					}
				}

				// The cutscene ends only when every motion animation and the event animation have
				// stopped; Stop runs before OnFinish hands the player back.
				bool bAnimsFinished = true;
				foreach (Animation anim in m_motionAnimations)
				{
					bAnimsFinished = bAnimsFinished && !anim.isPlaying;
				}

				if (bAnimsFinished)
				{
					if (m_eventAnimation == null || !m_eventAnimation.isPlaying)
					{
						Stop();
						OnFinish();
					}
				}
				break;
		}
	}

	void PlaySoundEvent(int nAudioClipIndex)
	{
		// An index past the array or an empty clip slot is ignored; m_audioSource exists only
		// after OnStart.
		if (m_sounds.Length <= nAudioClipIndex || m_sounds[nAudioClipIndex].m_audioClip == null)
		{
			return;
		}

		m_audioSource.PlayOneShot(m_sounds[nAudioClipIndex].m_audioClip, 1.0f);
	}

	void OnStart()
	{
		// The cop prefab depends on the wanted level and is loaded once per start from Resources.
		string szCopObject = (GameManager.Get.IsMaxWantedLevel) ? "SuperAgencyDestructibleIntro" : "SedanPoliceDestructibleIntro";
		GameObject copPrefab = Resources.Load(szCopObject) as GameObject;

		// Clone all our actors
		foreach (Actor actor in m_actors)
		{
			// Assigned objects are kept; otherwise a camera with no prefab uses the level camera,
			// a player uses player 1, a cop is spawned from the loaded prefab, and anything else
			// is spawned from its own prefab, or stays null if it has none.
			if (actor.m_oGameObject == null)
			{
				if (actor.m_eActorType == EActorType.k_eCamera && actor.m_oPrefab == null)
				{
					actor.m_oGameObject = LevelManager.GetCamera().gameObject;
				}
				else if (actor.m_eActorType == EActorType.k_ePlayer)
				{
					actor.m_oGameObject = LevelManager.GetPlayer1();
				}
				else if (actor.m_eActorType == EActorType.k_eCop)
				{
					actor.m_oGameObject = Instantiate(copPrefab) as GameObject;
				}
				else if (actor.m_oPrefab != null)
				{
					actor.m_oGameObject = Instantiate(actor.m_oPrefab) as GameObject;
				}
			}

			// While the cutscene drives it, the player car is made kinematic and invincible, its
			// velocity is zeroed and its controls are reset; OnFinish undoes this.
			if (actor.m_eActorType == EActorType.k_ePlayer)
			{
				Rigidbody rb = actor.m_oGameObject.rigidbody;
				if (rb != null)
				{
					rb.isKinematic = true;
				}
				CarPhysics carPhys = actor.m_oGameObject.GetComponent<CarPhysics>();
				if (carPhys != null)
				{
					carPhys.Invincible = true;
					carPhys.FakeVelocity(Vector3.zero);
					carPhys.SetControls(0.0f, 0.0f, false);
				}
				CarSound carSound = actor.m_oGameObject.GetComponent<CarSound>();
				carSound.SmoothRPM = true;
			}

			if (actor.m_eActorType == EActorType.k_eVehicle)
			{
				CarSound carSound = actor.m_oGameObject.GetComponent<CarSound>();
				if (carSound != null)
				{
					carSound.StartEngine();
				}
			}

			// Find animation component on our transform locator's parent
			if (actor.m_oTransformLocator != null)
			{
				actor.m_animation = actor.m_oTransformLocator.transform.parent.GetComponent<Animation>();

				// The camera is snapped to its locator at once, so the first frame does not show
				// its old pose.
				if (actor.m_eActorType == EActorType.k_eCamera)
				{
					actor.m_oGameObject.transform.position = actor.m_oTransformLocator.transform.position;
					actor.m_oGameObject.transform.rotation = actor.m_oTransformLocator.transform.rotation;
				}
			}

			actor.m_bPlaying = true;
		}

		// The AudioSource is added once and reused on later plays.
		if (m_audioSource == null)
			m_audioSource = gameObject.AddComponent<AudioSource>();
		m_audioSource.loop = false;
		m_audioSource.playOnAwake = false;
		m_audioSource.Stop();

		m_bStarted = true;
	}

	void OnFinish()
	{
		foreach (Actor actor in m_actors)
		{
			if (actor.m_eActorType == EActorType.k_ePlayer)
			{
				Rigidbody rb = actor.m_oGameObject.rigidbody;
				rb.isKinematic = false;
				CarPhysics carPhys = actor.m_oGameObject.GetComponent<CarPhysics>();
				carPhys.Invincible = false;
				carPhys.SetControls(0.0f, 0.0f, false);
				CarSound carSound = actor.m_oGameObject.GetComponent<CarSound>();
				carSound.SmoothRPM = false;
				// Clearing this makes the next OnStart fetch the player again.
				actor.m_oGameObject = null;
			}
		}
	}

	void OnDisable()
	{
		if (m_bStarted)
		{
			// Destroy our clones
			foreach (Actor actor in m_actors)
			{
				if (actor.m_oGameObject != null)
				{
					// Only cops and props spawned from a prefab are destroyed; the player,
					// vehicles and level camera survive.
					if (actor.m_eActorType == EActorType.k_eCop ||
						(actor.m_eActorType == EActorType.k_eProp && actor.m_oPrefab != null))
					{
						if (ParticleSystemCache.IsValid)
						{
							ParticleSystemCache.Get.ReleasePoolParticles(actor.m_oGameObject, false);
						}
						Destroy(actor.m_oGameObject);
						actor.m_oGameObject = null;
					}
				}
			}

			m_bStarted = false;
		}
	}

	public void Play()
	{
		// OnStart must run first so actors exist before animations start; the immediate Update and
		// camera LateUpdate place everything at the first frame's pose in this same frame.
		OnStart();

		foreach (Animation anim in m_motionAnimations)
		{
			anim.Rewind();
			anim.Play();
		}

		if (m_eventAnimation != null)
		{
			m_eventAnimation.Rewind();
			m_eventAnimation.Play();
		}

		m_ePlaybackState = EPlaybackState.k_ePlaying;
		enabled = true;
		Update();
		LevelManager.GetCameraScript().LateUpdate();
	}

	public void Resume()
	{
		// Continues from the current animation times, with no rewind and no OnStart; enabled is
		// left as it is.
		foreach (Animation anim in m_motionAnimations)
		{
			anim.Play();
		}

		if (m_eventAnimation != null)
		{
			m_eventAnimation.Play();
		}

		m_ePlaybackState = EPlaybackState.k_ePlaying;
	}

	public void Stop()
	{
		foreach (Animation anim in m_motionAnimations)
		{
			anim.Stop();
		}

		if (m_eventAnimation != null)
		{
			m_eventAnimation.Stop();
		}

		// Reset velocity
		foreach (Actor actor in m_actors)
		{
			// Zeroes the motion of non-kinematic driven rigidbodies and resets m_vLastPos, so a
			// later computed velocity starts from the current position.
			if (actor.m_oGameObject != null && actor.m_oTransformLocator != null && actor.m_oGameObject.rigidbody != null && !actor.m_oGameObject.rigidbody.isKinematic)
			{
				actor.m_oGameObject.rigidbody.velocity = Vector3.zero;
				actor.m_oGameObject.rigidbody.angularVelocity = Vector3.zero;
				actor.m_vLastPos = actor.m_oTransformLocator.transform.position;
			}
		}

		m_ePlaybackState = EPlaybackState.k_eStopped;
	}

	public void Skip(float fTimeFromEnd = 0.0f)
	{
		// E.g. a duration of 12 with fTimeFromEnd 2 sets each state to 10, clamped to the state's
		// length, so a 6-second clip is set to 6.
		float fCutTime = GetDuration() - fTimeFromEnd;

		foreach (Animation anim in m_motionAnimations)
		{
			foreach (AnimationState animState in anim)
			{
				animState.time = Mathf.Min(fCutTime, animState.length);
			}
			anim.Sample();
		}

		if (m_eventAnimation != null)
		{
			foreach (AnimationState animState in m_eventAnimation)
			{
				animState.time = Mathf.Min(fCutTime, animState.length);
			}
			m_eventAnimation.Sample();
		}

		// HACK
		m_bComputeVelocities = false;
		Update();
		m_bComputeVelocities = true;

		// HACK - Camera gets its last position otherwise
		LevelManager.GetCameraScript().LateUpdate();
	}

	/// <summary>
	/// Also true before the first Play, since the state starts as stopped.
	/// </summary>
	public bool IsFinished()
	{
		return (m_ePlaybackState == EPlaybackState.k_eStopped);
	}

	public bool IsPlaying()
	{
		return (m_ePlaybackState == EPlaybackState.k_ePlaying);
	}

	public float GetDuration()
	{
		// The longest state across all animations, or 0 if there are none.
		float fMaxTime = 0.0f;

		foreach (Animation anim in m_motionAnimations)
		{
			foreach (AnimationState animState in anim)
			{
				if (animState.length > fMaxTime)
				{
					fMaxTime = animState.length;
				}
			}
		}

		if (m_eventAnimation != null)
		{
			foreach (AnimationState animState in m_eventAnimation)
			{
				if (animState.length > fMaxTime)
				{
					fMaxTime = animState.length;
				}
			}
		}

		return fMaxTime;
	}

	public float GetTimeFromEnd()
	{
		if (m_ePlaybackState == EPlaybackState.k_eStopped)
		{
			return 0.0f;
		}

		// The largest remaining time among animations still playing, e.g. a clip of length 8 at
		// time 5 leaves 3.
		float fMaxTime = 0.0f;

		foreach (Animation anim in m_motionAnimations)
		{
			if (anim.isPlaying)
			{
				foreach (AnimationState animState in anim)
				{
					float fTime = animState.length - animState.time;
					if (fTime > fMaxTime)
					{
						fMaxTime = fTime;
					}
				}
			}
		}

		if (m_eventAnimation != null && m_eventAnimation.isPlaying)
		{
			foreach (AnimationState animState in m_eventAnimation)
			{
				float fTime = animState.length - animState.time;
				if (fTime > fMaxTime)
				{
					fMaxTime = fTime;
				}
			}
		}

		return fMaxTime;
	}

	public bool IsControlling(GameObject oObject)
	{
		if (oObject == null)
		{
			return false;
		}

		foreach (Actor actor in m_actors)
		{
			GameObject oActorGameObject = actor.m_oGameObject;
			if (actor != null && oActorGameObject == oObject)
			{
				return true;
			}
			// Also matches when oObject is the direct parent of an actor's object.
			if (actor != null && oActorGameObject != null && oActorGameObject.transform.parent != null && oActorGameObject.transform.parent.gameObject == oObject)
			{
				return true;
			}
		}

		return false;
	}

	public bool SwitchObject(GameObject oOldObject, GameObject oNewObject)
	{
		if (oOldObject == null || oNewObject == null)
		{
			return false;
		}

		// Only the first matching actor is replaced.
		foreach (Actor actor in m_actors)
		{
			if (actor != null && actor.m_oGameObject == oOldObject)
			{
				actor.m_oGameObject = oNewObject;
				return true;
			}
		}

		return false;
	}
};
