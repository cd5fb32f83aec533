// Stand-in for the Unity engine: audio (AudioSource, AudioClip, AudioListener). No sound is made:
// a source keeps its settings and whether it plays (a clip that does not loop ends after its length).
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; set; } = 1f;
		public int frequency { get; set; } = 44100;
		public int channels { get; set; } = 1;
		public int samples { get { return (int)(length * frequency); } }
		public bool isReadyToPlay { get { return true; } }
	}

	public class AudioSource : Behaviour
	{
		bool m_bPlaying;
		double m_dPlayStart;

		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;
		public bool playOnAwake = true;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public float panLevel = 1f;
		public float dopplerLevel = 1f;
		public float spread;
		public int priority = 128;
		public bool ignoreListenerVolume;
		public bool bypassEffects;
		public AudioRolloffMode rolloffMode;
		internal int m_nOneShots;
		internal AudioClip m_lastOneShot;

		public bool isPlaying { get { return m_bPlaying && (loop || clip == null || time < clip.length); } }
		public float time
		{
			get { return m_bPlaying ? (float)(Time.ms_dRealtime - m_dPlayStart) * Mathf.Abs(pitch) : 0f; }
			set { m_dPlayStart = Time.ms_dRealtime - value; }
		}

		public void Play() { m_bPlaying = true; m_dPlayStart = Time.ms_dRealtime; }
		public void Play(ulong delay) { Play(); }
		public void PlayDelayed(float delay) { Play(); m_dPlayStart += delay; }
		public void Stop() { m_bPlaying = false; }
		public void Pause() { m_bPlaying = false; }
		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
		public void PlayOneShot(AudioClip clip, float volumeScale) { m_nOneShots++; m_lastOneShot = clip; }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
	}

	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}
}
