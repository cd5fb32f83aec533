/*
 * Plays the game's sound effects and the commentator's lines as Fabric events (through
 * FabricWrapper), and the menu music on its own audio source. Effects play at a world position on a
 * small ring of emitter objects, commentary is held back for a while after the last line unless
 * forced, and music can be faded out. The clips and default parameters per sound type are
 * inspector values, for the sources that the game plays itself (VehicleDamageController). Effects
 * and commentary stay quiet while the player has the sound turned off.
 */
using UnityEngine;
using System.Collections;

public class AudioManager : ZalnoviaSingleton<AudioManager>
{
	public enum SoundType
	{
		k_eNone,
		k_eImpactSmall,
		k_eImpactMedium,
		k_eImpactLarge,
		k_eExplode,
		k_eSonicBoom,
		k_eChopperMissile,
		k_eOilSlick,
		k_eCount
	}

	[System.Serializable]
	public class SoundParams
	{
		public float m_fVolume = 1.0f;
		public float m_fMaxRandomPitchShift = 0.1f;
		public float m_fFalloffMin = 10.0f;
		public float m_fFalloffMax = 200.0f;
	}

	const string k_sEffectEventPrefix = "SFX/";
	const string k_sCommentaryEventPrefix = "Commentary/";
	const int k_nNumEmitters = 8;

	/// <summary>
	/// Indexed by SoundType.
	/// </summary>
	public AudioClip[] m_soundClips = new AudioClip[(int)SoundType.k_eCount];
	public SoundParams[] m_soundParams = new SoundParams[(int)SoundType.k_eCount];
	public AudioClip m_menuMusic;
	public float m_fCommentaryInterval = 4.0f;
	public float m_fMusicVolume = 1.0f;
	public float m_fMusicFadeTime = 1.5f;

	GameObject[] m_emitters = null;
	int m_nNextEmitter = 0;
	float m_fNextCommentaryTime = 0.0f;
	AudioSource m_musicSource = null;
	float m_fMusicVolumeScale = 1.0f;
	int m_nMusicFadeID = 0;

	public float MusicVolumeScale
	{
		get { return m_fMusicVolumeScale; }
		set
		{
			m_fMusicVolumeScale = value;
			if (m_musicSource != null)
			{
				m_musicSource.volume = m_fMusicVolume * m_fMusicVolumeScale;
			}
		}
	}

	public SoundParams GetDefaultParams(SoundType eType)
	{
		SoundParams oParams = m_soundParams[(int)eType];
		if (oParams == null)
		{
			oParams = m_soundParams[(int)eType] = new SoundParams();
		}
		return oParams;
	}

	public AudioClip GetSound(SoundType eType)
	{
		return m_soundClips[(int)eType];
	}

	public void PlaySound3d(SoundType eType, Vector3 vPosition, float fDelay = 0.0f)
	{
		if (eType == SoundType.k_eNone || !ZalnoviaSingleton<GameManager>.Get.IsSoundOn)
		{
			return;
		}
		if (m_emitters == null)
		{
			m_emitters = new GameObject[k_nNumEmitters];
			for (int i = 0; i < k_nNumEmitters; ++i)
			{
				m_emitters[i] = new GameObject("SoundEmitter" + i);
				m_emitters[i].transform.parent = transform;
			}
		}
		GameObject oEmitter = m_emitters[m_nNextEmitter];
		m_nNextEmitter = (m_nNextEmitter + 1) % k_nNumEmitters;
		oEmitter.transform.position = vPosition;
		string sEvent = k_sEffectEventPrefix + eType.ToString().Substring(3);
		if (fDelay > 0.0f)
		{
			StartCoroutine(PostEventDelayed(sEvent, oEmitter, fDelay));
		}
		else
		{
			FabricWrapper.EventManager.PostEvent(sEvent, oEmitter);
		}
	}

	IEnumerator PostEventDelayed(string sEvent, GameObject oEmitter, float fDelay)
	{
		yield return new WaitForSeconds(fDelay);
		FabricWrapper.EventManager.PostEvent(sEvent, oEmitter);
	}

	/// <summary>
	/// Plays the commentator's line for sName. Unless forced, a line within m_fCommentaryInterval
	/// of the last one is skipped, so frequent events (the boat's line is asked for every frame)
	/// do not talk over each other.
	/// </summary>
	public void TriggerCommentary(string sName, bool bForce = false)
	{
		if (!ZalnoviaSingleton<GameManager>.Get.IsSoundOn || (!bForce && Time.time < m_fNextCommentaryTime))
		{
			return;
		}
		FabricWrapper.EventManager.PostEvent(k_sCommentaryEventPrefix + sName, gameObject);
		m_fNextCommentaryTime = Time.time + m_fCommentaryInterval;
	}

	public void PlayMenuMusic()
	{
		++m_nMusicFadeID;
		if (m_musicSource == null)
		{
			m_musicSource = gameObject.AddComponent<AudioSource>();
			m_musicSource.loop = true;
			m_musicSource.playOnAwake = false;
		}
		MusicVolumeScale = m_fMusicVolumeScale;
		if (!m_musicSource.isPlaying || m_musicSource.clip != m_menuMusic)
		{
			m_musicSource.clip = m_menuMusic;
			m_musicSource.Play();
		}
	}

	public void StopMusic()
	{
		++m_nMusicFadeID;
		if (m_musicSource != null)
		{
			m_musicSource.Stop();
		}
	}

	public void FadeOutMusic()
	{
		if (m_musicSource != null && m_musicSource.isPlaying)
		{
			StartCoroutine(FadeOutMusicCoroutine(++m_nMusicFadeID));
		}
	}

	IEnumerator FadeOutMusicCoroutine(int nFadeID)
	{
		float fStartScale = m_fMusicVolumeScale;
		for (float fTime = 0.0f; fTime < m_fMusicFadeTime; fTime += Time.deltaTime)
		{
			if (nFadeID != m_nMusicFadeID)
			{
				yield break;
			}
			MusicVolumeScale = fStartScale * (1.0f - fTime / m_fMusicFadeTime);
			yield return null;
		}
		if (nFadeID == m_nMusicFadeID)
		{
			StopMusic();
			m_fMusicVolumeScale = fStartScale;
		}
	}
}
