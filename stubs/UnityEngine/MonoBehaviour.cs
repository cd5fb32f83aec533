// Stand-in for the Unity engine: MonoBehaviour, the base of the game's scripts: lifecycle state
// (Awake, OnEnable, Start, OnDisable, OnDestroy), coroutines, Invoke and print.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_bAwoken, m_bLive, m_bStarted, m_bDestroyCalled;

		public bool useGUILayout { get; set; }

		public static void print(object message) { Debug.Log(message); }

		// The GameObject became active in the hierarchy (or this was added to an active one).
		internal void Activate()
		{
			if (m_bDestroyed || m_gameObject.m_bAsset) return;
			Lifecycle.Methods m = Lifecycle.Get(GetType());
			if (!m_bAwoken)
			{
				m_bAwoken = true;
				if (m.Awake != null) Lifecycle.Call(this, m.Awake, null);
			}
			if (m_bEnabled && !m_bLive && !m_bDestroyed && m_gameObject.activeInHierarchy)
			{
				m_bLive = true;
				if (m.OnEnable != null) Lifecycle.Call(this, m.OnEnable, null);
			}
		}

		// The GameObject became inactive in the hierarchy, or this is being destroyed.
		internal void Deactivate()
		{
			UnityPlayer.StopCoroutines(this, null);
			if (!m_bLive) return;
			m_bLive = false;
			Lifecycle.Methods m = Lifecycle.Get(GetType());
			if (m.OnDisable != null) Lifecycle.Call(this, m.OnDisable, null);
		}

		internal void CallOnDestroy()
		{
			Deactivate();
			if (!m_bAwoken || m_bDestroyCalled) return;
			m_bDestroyCalled = true;
			Lifecycle.Methods m = Lifecycle.Get(GetType());
			if (m.OnDestroy != null) Lifecycle.Call(this, m.OnDestroy, null);
		}

		internal override void EnabledChanged()
		{
			if (m_gameObject == null || m_gameObject.m_bAsset || !m_bAwoken || m_bDestroyed) return;
			Lifecycle.Methods m = Lifecycle.Get(GetType());
			if (m_bEnabled && !m_bLive && m_gameObject.activeInHierarchy)
			{
				m_bLive = true;
				if (m.OnEnable != null) Lifecycle.Call(this, m.OnEnable, null);
			}
			else if (!m_bEnabled && m_bLive)
			{
				m_bLive = false;
				if (m.OnDisable != null) Lifecycle.Call(this, m.OnDisable, null);
			}
		}

		// ---- coroutines ----
		public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutineNamed(routine, null); }
		public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Lifecycle.FindMethod(GetType(), methodName);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			IEnumerator e = m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { value }) as IEnumerator;
			return e == null ? null : StartCoroutineNamed(e, methodName);
		}
		Coroutine StartCoroutineNamed(IEnumerator routine, string sName)
		{
			if (m_gameObject == null || !m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return UnityPlayer.StartCoroutine(this, routine, sName);
		}
		public void StopCoroutine(string methodName) { UnityPlayer.StopCoroutines(this, c => c.m_sName == methodName); }
		public void StopCoroutine(IEnumerator routine) { UnityPlayer.StopCoroutines(this, c => c.m_routine == routine); }
		public void StopCoroutine(Coroutine routine) { UnityPlayer.StopCoroutines(this, c => c == routine); }
		public void StopAllCoroutines() { UnityPlayer.StopCoroutines(this, null); }

		// ---- Invoke ----
		public void Invoke(string methodName, float time) { UnityPlayer.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { UnityPlayer.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { UnityPlayer.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { UnityPlayer.CancelInvoke(this, methodName); }
		public bool IsInvoking() { return UnityPlayer.IsInvoking(this, null); }
		public bool IsInvoking(string methodName) { return UnityPlayer.IsInvoking(this, methodName); }
	}
}
