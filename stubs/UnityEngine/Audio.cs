// Stand-in for the Unity engine: audio (AudioSource, AudioClip, AudioListener). No sound is made:
// a source keeps its settings and whether it plays (a clip that does not loop ends after its length).
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; set; } = 1f;
	}

	public class AudioSource : Behaviour
	{
		bool m_bPlaying;
		double m_dPlayStart;

		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool playOnAwake = true;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		internal int m_nOneShots;
		internal AudioClip m_lastOneShot;

		public bool isPlaying { get { return m_bPlaying && (loop || clip == null || time < clip.length); } }
		public float time
		{
			get { return m_bPlaying ? (float)(Time.ms_dRealtime - m_dPlayStart) * Mathf.Abs(pitch) : 0f; }
			set { m_dPlayStart = Time.ms_dRealtime - value; }
		}

		public void Play() { m_bPlaying = true; m_dPlayStart = Time.ms_dRealtime; }
		public void Stop() { m_bPlaying = false; }
		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
		public void PlayOneShot(AudioClip clip, float volumeScale) { m_nOneShots++; m_lastOneShot = clip; }
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}
}
