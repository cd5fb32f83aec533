// Stand-in for the Unity engine: animation (Animation with its AnimationStates, AnimationClip,
// Animator). Nothing is posed: states keep their settings, and their time runs on with the game
// time while they play, so that a clip that does not loop ends after its length.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length = 1f;
		public float frameRate = 30f;
		public WrapMode wrapMode;
	}

	public class AnimationState
	{
		internal Animation m_animation;
		internal bool m_bEnabled;
		double m_dStart;
		float m_fSpeed = 1f;

		public string name;
		public AnimationClip clip;
		public float weight = 1f;
		public int layer;
		public WrapMode wrapMode;
		public AnimationBlendMode blendMode;

		public float length { get { return clip != null ? clip.length : 0f; } }
		public bool enabled { get { return m_bEnabled; } set { if (value && !m_bEnabled) m_dStart = Time.ms_dTime; m_bEnabled = value; } }
		public float speed { get { return m_fSpeed; } set { float t = time; m_fSpeed = value; time = t; } }
		public float time
		{
			get { return m_bEnabled ? (float)(Time.ms_dTime - m_dStart) * m_fSpeed : 0f; }
			set { m_dStart = Time.ms_dTime - (m_fSpeed != 0f ? value / m_fSpeed : 0f); }
		}
		public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }

		internal bool IsPlaying
		{
			get
			{
				WrapMode w = wrapMode != WrapMode.Default ? wrapMode : m_animation.wrapMode;
				return m_bEnabled && (w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever || Mathf.Abs(time) < length);
			}
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		internal List<AnimationState> m_states = new List<AnimationState>();
		AnimationClip m_clip;

		public bool playAutomatically = true;
		public WrapMode wrapMode;
		public bool animatePhysics;

		public AnimationClip clip { get { return m_clip; } set { m_clip = value; if (value != null && this[value.name] == null) AddClip(value, value.name); } }
		public AnimationState this[string name] { get { return m_states.Find(s => s.name == name); } }
		public IEnumerator GetEnumerator() { return m_states.ToArray().GetEnumerator(); }
		public int GetClipCount() { return m_states.Count; }
		public AnimationClip GetClip(string name) { AnimationState s = this[name]; return s != null ? s.clip : null; }

		public void AddClip(AnimationClip clip, string newName)
		{
			RemoveClip(newName);
			m_states.Add(new AnimationState { m_animation = this, name = newName, clip = clip, wrapMode = clip != null ? clip.wrapMode : WrapMode.Default });
		}
		public void RemoveClip(string clipName) { m_states.RemoveAll(s => s.name == clipName); }

		public bool isPlaying { get { return m_states.Exists(s => s.IsPlaying); } }
		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.IsPlaying; }

		public bool Play() { return m_clip != null && Play(m_clip.name); }
		public bool Play(PlayMode mode) { return Play(); }
		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
		public bool Play(string animation, PlayMode mode)
		{
			AnimationState s = this[animation];
			if (s == null) return false;
			foreach (AnimationState o in m_states) if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) o.m_bEnabled = false;
			s.enabled = true;
			s.time = 0f;
			return true;
		}
		public void CrossFade(string animation) { Play(animation); }
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
		public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation, mode); }
		public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f) { AnimationState s = this[animation]; if (s != null) { s.enabled = true; s.weight = targetWeight; } }
		public void Stop() { foreach (AnimationState s in m_states) s.m_bEnabled = false; }
		public void Stop(string name) { AnimationState s = this[name]; if (s != null) s.m_bEnabled = false; }
		public void Rewind() { foreach (AnimationState s in m_states) s.time = 0f; }
		public void Rewind(string name) { AnimationState s = this[name]; if (s != null) s.time = 0f; }
		public void Sample() { }
	}

	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum AnimationBlendMode { Blend = 0, Additive = 1 }

	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> m_parameters = new Dictionary<string, object>();
		public float speed = 1f;
		public bool applyRootMotion;

		T Get<T>(string name) { object v; return m_parameters.TryGetValue(name, out v) ? (T)v : default(T); }
		public void SetBool(string name, bool value) { m_parameters[name] = value; }
		public bool GetBool(string name) { return Get<bool>(name); }
		public void SetFloat(string name, float value) { m_parameters[name] = value; }
		public float GetFloat(string name) { return Get<float>(name); }
		public void SetInteger(string name, int value) { m_parameters[name] = value; }
		public int GetInteger(string name) { return Get<int>(name); }
		public void SetTrigger(string name) { m_parameters[name] = true; }
		public void ResetTrigger(string name) { m_parameters.Remove(name); }
		public void Play(string stateName) { m_parameters["__state"] = stateName; }
	}
}
