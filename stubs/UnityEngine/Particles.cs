// Stand-in for the Unity engine: particle systems (ParticleSystem, and the older ParticleEmitter and
// ParticleAnimator). Nothing is simulated or drawn: they keep their settings, whether they play, and
// how many particles were emitted.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		bool m_bPlaying = true;
		bool m_bPaused;
		double m_dPlayStart;
		int m_nParticleCount;

		public bool loop = true;
		public bool playOnAwake = true;
		public bool enableEmission = true;
		public float emissionRate = 10f;
		public float duration = 5f;
		public float startDelay;
		public float startLifetime = 5f;
		public float startSpeed = 5f;
		public float startSize = 1f;
		public float startRotation;
		public Color startColor = Color.white;
		public float gravityModifier;
		public float playbackSpeed = 1f;
		public int maxParticles = 1000;
		public ParticleSystemSimulationSpace simulationSpace;

		// A system that does not loop stops playing once its duration and its particles' lifetime are over.
		public bool isPlaying { get { return m_bPlaying && !m_bPaused && (loop || time < duration + startLifetime); } }
		public bool isPaused { get { return m_bPaused; } }
		public bool isStopped { get { return !isPlaying && !m_bPaused; } }
		public int particleCount { get { return m_nParticleCount; } }
		public float time
		{
			get { return m_bPlaying ? (float)(Time.ms_dTime - m_dPlayStart) * playbackSpeed : 0f; }
			set { m_dPlayStart = Time.ms_dTime - value / (playbackSpeed > 0f ? playbackSpeed : 1f); }
		}

		public void Play() { Play(true); }
		public void Play(bool withChildren) { Each(withChildren, p => { if (!p.m_bPlaying || p.m_bPaused) { if (!p.m_bPaused) p.m_dPlayStart = Time.ms_dTime; p.m_bPlaying = true; p.m_bPaused = false; } }); }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { Each(withChildren, p => { p.m_bPlaying = false; p.m_bPaused = false; }); }
		public void Pause() { Pause(true); }
		public void Pause(bool withChildren) { Each(withChildren, p => p.m_bPaused = true); }
		public void Clear() { Clear(true); }
		public void Clear(bool withChildren) { Each(withChildren, p => p.m_nParticleCount = 0); }
		public bool IsAlive() { return IsAlive(true); }
		public bool IsAlive(bool withChildren) { bool b = false; Each(withChildren, p => b |= p.isPlaying || p.m_nParticleCount > 0); return b; }
		public void Emit(int count) { m_nParticleCount = Mathf.Min(maxParticles, m_nParticleCount + count); }
		public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color) { Emit(1); }
		public void Simulate(float t) { }

		void Each(bool withChildren, System.Action<ParticleSystem> action)
		{
			if (!withChildren) { action(this); return; }
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) action(p);
		}
	}

	public enum ParticleSystemSimulationSpace { Local = 0, World = 1 }

	public struct Particle
	{
		public Vector3 position;
		public Vector3 velocity;
		public float energy;
		public float startEnergy;
		public float size;
		public float rotation;
		public float angularVelocity;
		public Color color;
	}

	public class ParticleEmitter : Component
	{
		int m_nParticleCount;

		public bool enabled = true;
		public bool emit = true;
		public float minSize = 0.1f, maxSize = 0.1f;
		public float minEnergy = 3f, maxEnergy = 3f;
		public float minEmission = 50f, maxEmission = 50f;
		public float emitterVelocityScale = 0.05f;
		public Vector3 worldVelocity, localVelocity, rndVelocity;
		public bool useWorldSpace = true;

		public int particleCount { get { return m_nParticleCount; } }
		public Particle[] particles { get { return new Particle[m_nParticleCount]; } set { m_nParticleCount = value == null ? 0 : value.Length; } }
		public void Emit() { Emit(Mathf.RoundToInt((minEmission + maxEmission) * 0.5f)); }
		public void Emit(int count) { m_nParticleCount += count; }
		public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color) { Emit(1); }
		public void ClearParticles() { m_nParticleCount = 0; }
	}

	public class ParticleAnimator : Component
	{
		public bool doesAnimateColor = true;
		public Color[] colorAnimation = new Color[5];
		public Vector3 worldRotationAxis, localRotationAxis, rndForce, force;
		public float sizeGrow;
		public float damping = 1f;
		public bool autodestruct;
	}
}
