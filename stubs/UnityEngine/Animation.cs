// Stand-in for the Unity engine: animation (Animation with its AnimationStates, AnimationClip,
// Animator). Nothing is posed: states keep their settings, and their time runs on with the game
// time while they play, so that a clip that does not loop ends after its length.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity's WrapMode, this enum has no Once or Clamp member, which is 1 in Unity.
	/// </summary>
	public class AnimationClip : Object
	{
		public float length = 1f;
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
		public WrapMode wrapMode;

		public float length { get { return clip != null ? clip.length : 0f; } }
		public bool enabled { get { return m_bEnabled; } set { if (value && !m_bEnabled) m_dStart = Time.ms_dTime; m_bEnabled = value; } }
		public float speed { get { return m_fSpeed; } set { float t = time; m_fSpeed = value; time = t; } }
		public float time
		{
			get { return m_bEnabled ? (float)(Time.ms_dTime - m_dStart) * m_fSpeed : 0f; }
			set { m_dStart = Time.ms_dTime - (m_fSpeed != 0f ? value / m_fSpeed : 0f); }
		}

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

		public WrapMode wrapMode;

		public AnimationClip clip { get { return m_clip; } set { m_clip = value; if (value != null && this[value.name] == null) AddClip(value, value.name); } }
		public AnimationState this[string name] { get { return m_states.Find(s => s.name == name); } }
		public IEnumerator GetEnumerator() { return m_states.ToArray().GetEnumerator(); }

		public void AddClip(AnimationClip clip, string newName)
		{
			RemoveClip(newName);
			m_states.Add(new AnimationState { m_animation = this, name = newName, clip = clip, wrapMode = clip != null ? clip.wrapMode : WrapMode.Default });
		}
		public void RemoveClip(string clipName) { m_states.RemoveAll(s => s.name == clipName); }

		public bool isPlaying { get { return m_states.Exists(s => s.IsPlaying); } }

		public bool Play()
		{
			AnimationState s = m_clip != null ? this[m_clip.name] : null;
			if (s == null) return false;
			foreach (AnimationState o in m_states) o.m_bEnabled = false;
			s.enabled = true;
			s.time = 0f;
			return true;
		}
		public void Stop() { foreach (AnimationState s in m_states) s.m_bEnabled = false; }
		public void Rewind() { foreach (AnimationState s in m_states) s.time = 0f; }
		/// <summary>
		/// Sample does nothing in this stub. Unity's Animation.Sample poses the object at once from
		/// the current times of the enabled states.
		/// </summary>
		public void Sample() { }
	}

	public enum WrapMode { Default = 0, Loop = 2, PingPong = 4, ClampForever = 8 }

	public class Animator : Behaviour { }
}
