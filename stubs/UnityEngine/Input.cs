// Stand-in for the Unity engine: Input. Touches and keys come from a queue that the host (or a test)
// fills through UnityPlayer.QueueTouch/Tap/PressKey; each frame takes its part. The first touch also
// acts as mouse button 0, as on a phone.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Touch
	{
		internal int m_nFingerId;
		internal Vector2 m_vPosition;
		internal TouchPhase m_ePhase;

		public int fingerId { get { return m_nFingerId; } }
		public Vector2 position { get { return m_vPosition; } }
		public TouchPhase phase { get { return m_ePhase; } }
	}

	public static class Input
	{
		static readonly List<Touch> ms_queue = new List<Touch>();
		static readonly List<Touch> ms_touches = new List<Touch>();
		static readonly List<KeyValuePair<KeyCode, int>> ms_keyQueue = new List<KeyValuePair<KeyCode, int>>();
		static readonly Dictionary<KeyCode, int> ms_held = new Dictionary<KeyCode, int>();
		static readonly HashSet<KeyCode> ms_down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> ms_up = new HashSet<KeyCode>();

		/// <summary>
		/// Stored but never read here, so every queued finger is reported; Unity with
		/// multiTouchEnabled false reports only one touch.
		/// </summary>
		public static bool multiTouchEnabled { get; set; }

		public static Touch[] touches { get { return ms_touches.ToArray(); } }
		public static int touchCount { get { return ms_touches.Count; } }
		public static Touch GetTouch(int index) { return ms_touches[index]; }

		public static Vector3 mousePosition { get; private set; }
		/// <summary>
		/// Only button 0 answers here, from the first touch; Unity also reports the right and
		/// middle mouse buttons.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && ms_touches.Count > 0; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && ms_touches.Count > 0 && ms_touches[0].phase == TouchPhase.Began; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && ms_touches.Count > 0 && (ms_touches[0].phase == TouchPhase.Ended || ms_touches[0].phase == TouchPhase.Canceled); }

		public static bool GetKey(KeyCode key) { return ms_held.ContainsKey(key); }
		public static bool GetKeyDown(KeyCode key) { return ms_down.Contains(key); }
		/// <summary>
		/// A name that is not a key gives KeyCode.None here, so the result is false, where Unity
		/// throws an ArgumentException.
		/// </summary>
		public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }

		// "Horizontal": arrows left/right or A/D; "Vertical": arrows up/down or W/S. No smoothing.
		public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }
		public static float GetAxisRaw(string axisName)
		{
			switch (axisName)
			{
				case "Horizontal": return Axis(KeyCode.RightArrow, KeyCode.D) - Axis(KeyCode.LeftArrow, KeyCode.A);
				case "Vertical": return Axis(KeyCode.UpArrow, KeyCode.W) - Axis(KeyCode.DownArrow, KeyCode.S);
			}
			// Any other axis name gives 0 here, where Unity throws an ArgumentException for an
			// axis that is not set up.
			return 0f;
		}
		static float Axis(KeyCode a, KeyCode b) { return GetKey(a) || GetKey(b) ? 1f : 0f; }

		public static KeyCode KeyFromName(string name)
		{
			KeyCode key;
			string s = name.Trim();
			if (s.Length == 1 && char.IsDigit(s[0])) s = "Alpha" + s;
			if (s == "left" || s == "right" || s == "up" || s == "down") s += "Arrow";
			if (s == "enter") s = "Return";
			return Enum.TryParse(s.Replace(" ", ""), true, out key) ? key : KeyCode.None;
		}

		internal static void Queue(int nFingerId, Vector2 vPosition, TouchPhase ePhase)
		{
			Touch t = new Touch();
			t.m_nFingerId = nFingerId;
			t.m_vPosition = vPosition;
			t.m_ePhase = ePhase;
			ms_queue.Add(t);
		}
		internal static void QueueKey(KeyCode key, int nFrames) { ms_keyQueue.Add(new KeyValuePair<KeyCode, int>(key, Math.Max(1, nFrames))); }

		internal static void BeginFrame()
		{
			ms_touches.RemoveAll(t => t.m_ePhase == TouchPhase.Ended || t.m_ePhase == TouchPhase.Canceled);
			for (int i = 0; i < ms_touches.Count; i++)
			{
				Touch t = ms_touches[i];
				t.m_ePhase = TouchPhase.Stationary;
				ms_touches[i] = t;
			}
			HashSet<int> moved = new HashSet<int>();
			for (int q = 0; q < ms_queue.Count; q++)
			{
				Touch e = ms_queue[q];
				if (!moved.Add(e.m_nFingerId)) continue;
				ms_queue.RemoveAt(q--);
				int i = ms_touches.FindIndex(t => t.m_nFingerId == e.m_nFingerId);
				if (i < 0) ms_touches.Add(e);
				else ms_touches[i] = e;
			}
			if (ms_touches.Count > 0) mousePosition = new Vector3(ms_touches[0].position.x, ms_touches[0].position.y, 0f);

			ms_down.Clear();
			ms_up.Clear();
			foreach (KeyCode k in new List<KeyCode>(ms_held.Keys))
			{
				if (--ms_held[k] <= 0) { ms_held.Remove(k); ms_up.Add(k); }
			}
			for (int q = 0; q < ms_keyQueue.Count; q++)
			{
				KeyCode k = ms_keyQueue[q].Key;
				if (ms_held.ContainsKey(k) || ms_up.Contains(k)) continue;
				ms_held[k] = ms_keyQueue[q].Value;
				ms_down.Add(k);
				ms_keyQueue.RemoveAt(q--);
			}
		}

		internal static void Reset()
		{
			ms_queue.Clear();
			ms_touches.Clear();
			ms_keyQueue.Clear();
			ms_held.Clear();
			ms_down.Clear();
			ms_up.Clear();
			mousePosition = Vector3.zero;
		}
	}
}
