// Stand-in for the Unity engine: particle systems (ParticleSystem, and the older ParticleEmitter and
// ParticleAnimator). Nothing is simulated or drawn: they keep their settings and whether they play.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		bool m_bPlayed, m_bStopped;
		double m_dPlayStart;

		public bool playOnAwake = true;
		public bool loop = true;
		public bool enableEmission = true;
		public float duration = 5f;
		public float startLifetime = 5f;
		public float startRotation;
		public Color startColor = Color.white;
		public float playbackSpeed = 1f;

		// A system that does not loop stops playing once its duration and its particles' lifetime are over.
		public bool isPlaying { get { return Playing && (loop || time < duration + startLifetime); } }
		bool Playing { get { return !m_bStopped && (m_bPlayed || playOnAwake); } }
		public float time
		{
			get { return Playing ? (float)(Time.ms_dTime - m_dPlayStart) * playbackSpeed : 0f; }
			set { m_dPlayStart = Time.ms_dTime - value / (playbackSpeed > 0f ? playbackSpeed : 1f); }
		}

		// These act on the system and the systems of its children, as the engine's do by default.
		public void Play() { Each(p => { if (!p.isPlaying) { p.m_dPlayStart = Time.ms_dTime; p.m_bPlayed = true; p.m_bStopped = false; } }); }
		public void Stop() { Each(p => p.m_bStopped = true); }
		public void Clear() { }

		void Each(System.Action<ParticleSystem> action)
		{
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) action(p);
		}
	}

	public class ParticleEmitter : Component
	{
		public bool emit = true;
		public float minEmission = 50f, maxEmission = 50f;

		public void Emit() { }
		public void ClearParticles() { }
	}

	public class ParticleAnimator : Component
	{
		public Color[] colorAnimation = new Color[5];
	}
}
