// Stand-in for the Unity engine: UnityPlayer plays the Unity player's part for the host program and
// the tests: the registries of scenes and resources, the objects alive, and the frame loop
// (fixed steps, Update, coroutines, LateUpdate, culling, end of frame, destroys, level loads).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class UnityPlayer
	{
		sealed class PendingLoad
		{
			public int m_nLevel;
			public bool m_bAdditive;
			public AsyncOperation m_op;
		}

		internal static int ms_nAssetBuild;
		static int ms_nDefer;
		static readonly List<MonoBehaviour> ms_deferred = new List<MonoBehaviour>();
		static readonly List<GameObject> ms_objects = new List<GameObject>();
		static readonly List<MonoBehaviour> ms_behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> ms_coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, double>> ms_destroys = new List<KeyValuePair<Object, double>>();
		static readonly List<PendingLoad> ms_loads = new List<PendingLoad>();
		internal static readonly List<KeyValuePair<string, Action>> ms_scenes = new List<KeyValuePair<string, Action>>();
		static readonly Dictionary<string, Func<Object>> ms_resourceBuilders = new Dictionary<string, Func<Object>>();
		internal static readonly Dictionary<string, Object> ms_resources = new Dictionary<string, Object>();
		static bool ms_bEndOfFrame;

		// ---- host API ----

		// Destroys every object and clears the registries, time, input and physics state.
		public static void Reset()
		{
			foreach (GameObject o in ms_objects.ToArray())
			{
				foreach (Component c in o.m_components) c.m_bDestroyed = true;
				o.m_bDestroyed = true;
			}
			foreach (Object o in ms_resources.Values) o.m_bDestroyed = true;
			ms_objects.Clear();
			ms_behaviours.Clear();
			ms_coroutines.Clear();
			ms_destroys.Clear();
			ms_loads.Clear();
			ms_deferred.Clear();
			ms_scenes.Clear();
			ms_resourceBuilders.Clear();
			ms_resources.Clear();
			ms_nDefer = ms_nAssetBuild = 0;
			Time.Reset();
			Input.Reset();
			Application.Reset();
			Physics.ResetState();
			Random.seed = 0;
		}

		public static void Run(int frames)
		{
			for (int i = 0; i < frames; i++) Step();
		}

		// One frame.
		public static void Step()
		{
			ms_behaviours.RemoveAll(b => b.m_bDestroyed);
			ms_objects.RemoveAll(o => o.m_bDestroyed);
			Time.BeginFrame();
			Input.BeginFrame();
			RunStarts();
			double dMaxFixed = Time.ms_dTime - Time.maximumDeltaTime;
			if (Time.ms_dFixedTime < dMaxFixed) Time.ms_dFixedTime = dMaxFixed;
			while (Time.ms_dFixedTime + Time.fixedDeltaTime <= Time.ms_dTime + 1e-6)
			{
				Time.ms_dFixedTime += Time.fixedDeltaTime;
				Time.ms_bInFixedStep = true;
				try
				{
					foreach (MonoBehaviour mb in Snapshot()) if (Ticks(mb)) Call(mb, Lifecycle.Get(mb.GetType()).FixedUpdate);
					Physics.Simulate(Time.fixedDeltaTime);
					ResumeCoroutines(c => c.m_wait is WaitForFixedUpdate);
				}
				finally
				{
					Time.ms_bInFixedStep = false;
				}
				RunStarts();
			}
			RunStarts();
			foreach (MonoBehaviour mb in Snapshot()) if (Ticks(mb)) Call(mb, Lifecycle.Get(mb.GetType()).Update);
			ResumeCoroutines(IsDueAfterUpdate);
			foreach (MonoBehaviour mb in Snapshot()) if (Ticks(mb)) Call(mb, Lifecycle.Get(mb.GetType()).LateUpdate);
			Renderer.Cull();
			ms_bEndOfFrame = true;
			ResumeCoroutines(c => c.m_wait is WaitForEndOfFrame && c.m_nFrame <= Time.ms_nFrameCount);
			ms_bEndOfFrame = false;
			RunDestroys();
			RunLoads();
		}

		public static void RegisterScene(string name, Action build) { ms_scenes.Add(new KeyValuePair<string, Action>(name, build)); }

		public static void RegisterResource(string path, Func<Object> build) { ms_resourceBuilders[path] = build; }

		// Runs build with Awake/OnEnable of the components it adds held back until it ends, as a
		// scene load does: the values set on the components are in place before they wake.
		public static void Build(Action build)
		{
			ms_nDefer++;
			try { build(); }
			finally { if (--ms_nDefer == 0) FlushDeferred(); }
		}

		// Builds a prefab asset: GameObjects made by build are not in the scene and have no lifecycle
		// until instantiated.
		public static T BuildAsset<T>(Func<T> build) where T : Object
		{
			ms_nAssetBuild++;
			try { return build(); }
			finally { ms_nAssetBuild--; }
		}

		// Every GameObject of the scene (not the assets), active or not, in creation order.
		public static IEnumerable<GameObject> SceneObjects()
		{
			foreach (GameObject o in ms_objects.ToArray()) if (!o.m_bDestroyed && !o.m_bAsset) yield return o;
		}

		// The first GameObject of the scene with that name, active or not (a path "a/b" is followed from a root).
		public static GameObject FindObject(string name)
		{
			GameObject found = GameObject.Find(name);
			if (found != null) return found;
			foreach (GameObject o in SceneObjects())
			{
				if (o.name == name) return o;
				if (o.transform.parent == null && name.StartsWith(o.name + "/"))
				{
					Transform t = o.transform.Find(name.Substring(o.name.Length + 1));
					if (t != null) return t.gameObject;
				}
			}
			return null;
		}

		// Input for the coming frames: one event per finger is taken each frame, in order; a finger
		// that began or moved stays down (Stationary) until an Ended or Canceled event for it.
		public static void QueueTouch(int fingerId, float x, float y, TouchPhase phase) { Input.Queue(fingerId, new Vector2(x, y), phase); }
		// A tap: the finger goes down in the next frame and up in the one after.
		public static void Tap(float x, float y)
		{
			QueueTouch(0, x, y, TouchPhase.Began);
			QueueTouch(0, x, y, TouchPhase.Ended);
		}
		// The key goes down in the next frame and is held for the given number of frames.
		public static void PressKey(KeyCode key, int frames = 1) { Input.QueueKey(key, frames); }

		// ---- objects ----
		internal static void Register(GameObject o) { ms_objects.Add(o); }
		internal static void Unregister(GameObject o) { }
		internal static void AddBehaviour(MonoBehaviour mb) { ms_behaviours.Add(mb); }

		internal static void ActivateOrDefer(MonoBehaviour mb)
		{
			if (ms_nDefer > 0) ms_deferred.Add(mb);
			else mb.Activate();
		}
		internal static void BeginDefer() { ms_nDefer++; }
		internal static void EndDefer() { if (--ms_nDefer == 0) FlushDeferred(); }
		static void FlushDeferred()
		{
			MonoBehaviour[] list = ms_deferred.ToArray();
			ms_deferred.Clear();
			foreach (MonoBehaviour mb in list)
			{
				if (!mb.m_bDestroyed && mb.gameObject.activeInHierarchy) mb.Activate();
			}
		}

		internal static IEnumerable<Object> FindActive(Type type)
		{
			foreach (GameObject o in ms_objects.ToArray())
			{
				if (o.m_bDestroyed || o.m_bAsset || !o.activeInHierarchy) continue;
				if (type.IsInstanceOfType(o)) { yield return o; continue; }
				foreach (Component c in o.m_components.ToArray()) if (type.IsInstanceOfType(c)) yield return c;
			}
		}

		internal static IEnumerable<Object> FindAll(Type type)
		{
			foreach (GameObject o in ms_objects.ToArray())
			{
				if (o.m_bDestroyed) continue;
				if (type.IsInstanceOfType(o)) { yield return o; continue; }
				foreach (Component c in o.m_components.ToArray()) if (type.IsInstanceOfType(c)) yield return c;
			}
			foreach (Object o in ms_resources.Values) if (!(o is GameObject) && type.IsInstanceOfType(o) && o) yield return o;
		}

		// An array of the asked type (as the engine gives), so that callers may cast it to T[].
		internal static Object[] TypedArray(Type type, IEnumerable<Object> items)
		{
			List<Object> list = new List<Object>(items);
			Object[] a = (Object[])Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), list.Count);
			for (int i = 0; i < list.Count; i++) a[i] = list[i];
			return a;
		}

		static MonoBehaviour[] Snapshot() { return ms_behaviours.ToArray(); }
		static bool Ticks(MonoBehaviour mb) { return mb.m_bLive && mb.m_bStarted && !mb.m_bDestroyed; }
		static void Call(MonoBehaviour mb, MethodInfo m) { if (m != null) Lifecycle.Call(mb, m, null); }

		static void RunStarts()
		{
			foreach (MonoBehaviour mb in Snapshot())
			{
				if (mb.m_bLive && !mb.m_bStarted && !mb.m_bDestroyed)
				{
					mb.m_bStarted = true;
					Call(mb, Lifecycle.Get(mb.GetType()).Start);
				}
			}
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { m_owner = owner, m_routine = routine };
			ms_coroutines.Add(c);
			Advance(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in ms_coroutines.ToArray())
			{
				if (c.m_owner == (object)owner) Finish(c, false);
			}
		}

		static void Finish(Coroutine c, bool bResumeParent)
		{
			c.m_bDone = true;
			ms_coroutines.Remove(c);
			if (bResumeParent && c.m_parent != null && !c.m_parent.m_bDone && c.m_parent.m_wait == c) Advance(c.m_parent);
		}

		// Runs the routine up to its next yield and notes what it waits on.
		static void Advance(Coroutine c)
		{
			bool bMoved;
			try
			{
				bMoved = c.m_routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				bMoved = false;
			}
			if (c.m_bDone) return;
			if (!bMoved || c.m_owner.m_bDestroyed) { Finish(c, true); return; }
			object y = c.m_routine.Current;
			c.m_nFrame = Time.ms_nFrameCount;
			if (y is IEnumerator) y = StartCoroutine(c.m_owner, (IEnumerator)y);
			Coroutine child = y as Coroutine;
			if (child != null && !child.m_bDone) child.m_parent = c;
			WaitForSeconds w = y as WaitForSeconds;
			if (w != null) c.m_dResumeTime = Time.ms_dTime + w.m_fSeconds;
			if (y is WaitForEndOfFrame && ms_bEndOfFrame) c.m_nFrame++;
			c.m_wait = y;
		}

		static bool IsDueAfterUpdate(Coroutine c)
		{
			if (c.m_nFrame >= Time.ms_nFrameCount) return false;
			object y = c.m_wait;
			if (y is WaitForEndOfFrame || y is WaitForFixedUpdate) return false;
			if (y is WaitForSeconds) return Time.ms_dTime + 1e-6 >= c.m_dResumeTime;
			if (y is Coroutine) return ((Coroutine)y).m_bDone;
			if (y is AsyncOperation) return ((AsyncOperation)y).isDone;
			return true;
		}

		static void ResumeCoroutines(Predicate<Coroutine> due)
		{
			foreach (Coroutine c in ms_coroutines.ToArray())
			{
				if (c.m_bDone) continue;
				if (c.m_owner.m_bDestroyed) { Finish(c, false); continue; }
				if (due(c)) Advance(c);
			}
		}

		// ---- destroy ----
		internal static void QueueDestroy(Object o, float fDelay)
		{
			ms_destroys.Add(new KeyValuePair<Object, double>(o, Time.ms_dTime + Math.Max(0f, fDelay)));
		}
		static void RunDestroys()
		{
			foreach (KeyValuePair<Object, double> d in ms_destroys.ToArray())
			{
				if (d.Value > Time.ms_dTime + 1e-6) continue;
				ms_destroys.Remove(d);
				if (d.Key) d.Key.DestroyNow();
			}
		}

		// ---- levels ----
		internal static int SceneIndex(string name)
		{
			return ms_scenes.FindIndex(s => s.Key == name);
		}
		internal static AsyncOperation QueueLoad(int nLevel, bool bAdditive)
		{
			if (nLevel < 0 || nLevel >= ms_scenes.Count)
			{
				Debug.LogError("Level '" + nLevel + "' couldn't be loaded because it has not been added to the build settings.");
				return new AsyncOperation(true);
			}
			AsyncOperation op = new AsyncOperation(false);
			ms_loads.Add(new PendingLoad { m_nLevel = nLevel, m_bAdditive = bAdditive, m_op = op });
			return op;
		}
		static void RunLoads()
		{
			while (ms_loads.Count > 0)
			{
				PendingLoad l = ms_loads[0];
				ms_loads.RemoveAt(0);
				if (!l.m_bAdditive)
				{
					foreach (GameObject o in SceneObjects())
					{
						if (o.transform.parent == null && !o.m_bDontDestroy && !o.m_bDestroyed) o.DestroyNow();
					}
					Application.ms_nLoadedLevel = l.m_nLevel;
					Time.ms_dLevelLoadTime = Time.ms_dTime;
				}
				Build(ms_scenes[l.m_nLevel].Value);
				l.m_op.m_bDone = true;
				if (!l.m_bAdditive)
				{
					foreach (MonoBehaviour mb in Snapshot())
					{
						MethodInfo m = Lifecycle.Get(mb.GetType()).OnLevelWasLoaded;
						if (m != null && mb.m_bLive) Lifecycle.Call(mb, m, new object[] { l.m_nLevel });
					}
				}
			}
		}

		// ---- resources ----
		internal static Object LoadResource(string path)
		{
			Object o;
			if (ms_resources.TryGetValue(path, out o)) return o;
			Func<Object> build;
			if (!ms_resourceBuilders.TryGetValue(path, out build)) return null;
			o = BuildAsset(build);
			ms_resources[path] = o;
			return o;
		}
		internal static void CacheResource(string path, Object o) { ms_resources[path] = o; }
	}
}
