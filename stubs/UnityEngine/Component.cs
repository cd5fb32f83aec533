// Stand-in for the Unity engine: Component (a part of a GameObject, forwarding look-ups, messages
// and the old shortcuts to it) and Behaviour (a component that can be enabled or disabled).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;

		/// <summary>
		/// A destroyed component keeps m_gameObject, so gameObject and the look-ups below still
		/// answer here. Unity throws MissingReferenceException on such access.
		/// </summary>
		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.transform; } }
		internal override string GetName() { return m_gameObject != null ? m_gameObject.name : m_sName; }
		internal override void SetName(string s) { if (m_gameObject != null) m_gameObject.name = s; else m_sName = s; }
		public bool CompareTag(string sTag) { return m_gameObject.CompareTag(sTag); }

		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return m_gameObject.GetComponentsInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }

		public void SendMessage(string methodName) { m_gameObject.SendMessage(methodName); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { m_gameObject.BroadcastMessage(methodName, parameter, options); }

		public Rigidbody rigidbody { get { return m_gameObject.rigidbody; } }
		public Collider collider { get { return m_gameObject.collider; } }
		public Renderer renderer { get { return m_gameObject.renderer; } }
		public Animation animation { get { return m_gameObject.animation; } }
		public ParticleSystem particleSystem { get { return m_gameObject.particleSystem; } }

		internal override void DestroyNow()
		{
			if (m_bDestroyed) return;
			if (this is Transform) { Debug.LogError("Destroying the Transform component is not allowed"); return; }
			MonoBehaviour mb = this as MonoBehaviour;
			if (mb != null)
			{
				mb.Deactivate();
				mb.CallOnDestroy();
			}
			m_bDestroyed = true;
			if (m_gameObject != null) m_gameObject.m_components.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		internal bool m_bEnabled = true;

		public bool enabled
		{
			get { return m_bEnabled; }
			set
			{
				if (m_bEnabled == value) return;
				m_bEnabled = value;
				EnabledChanged();
			}
		}

		internal virtual void EnabledChanged() { }
	}
}
