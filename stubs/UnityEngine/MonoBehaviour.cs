// Stand-in for the Unity engine: MonoBehaviour, the base of the game's scripts: lifecycle state
// (Awake, OnEnable, Start, OnDisable, OnDestroy) and coroutines.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_bAwoken, m_bLive, m_bStarted, m_bDestroyCalled;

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
			UnityPlayer.StopCoroutines(this);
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
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (m_gameObject == null || !m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return UnityPlayer.StartCoroutine(this, routine);
		}
	}
}
