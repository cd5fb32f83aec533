// Stand-in for the Unity engine: GameObject, a named holder of components with a Transform,
// active state, layer and tag, component look-up, messages and the old component shortcuts.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_bActiveSelf = true;
		internal bool m_bAsset;
		internal bool m_bDontDestroy;
		Transform m_transform;
		string m_sTag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			m_sName = name;
			m_bAsset = UnityPlayer.ms_nAssetBuild > 0;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			UnityPlayer.Register(this);
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any int is kept as the layer here. Unity accepts only layers 0 to 31.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted as a tag here, and null becomes "Untagged". Unity rejects a tag
		/// that is not defined in its tag manager.
		/// </summary>
		public string tag { get { return m_sTag; } set { m_sTag = value ?? "Untagged"; } }
		public bool CompareTag(string sTag) { return m_sTag == sTag; }

		// ---- active state ----
		public bool activeSelf { get { return m_bActiveSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				if (m_bDestroyed || !m_bActiveSelf) return false;
				Transform p = m_transform.m_parent;
				return p == null || p.m_gameObject.activeInHierarchy;
			}
		}
		public void SetActive(bool value)
		{
			if (value == m_bActiveSelf || m_bDestroyed) return;
			bool bWas = activeInHierarchy;
			m_bActiveSelf = value;
			if (bWas != activeInHierarchy) HierarchyActiveChanged(!bWas);
		}

		// Called on a GameObject (and recursively on its children that are active themselves) whose
		// activeInHierarchy has just changed.
		internal void HierarchyActiveChanged(bool bActive)
		{
			if (m_bAsset) return;
			foreach (Component c in m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null) continue;
				if (bActive) UnityPlayer.ActivateOrDefer(mb); else mb.Deactivate();
			}
			foreach (Transform t in m_transform.m_children.ToArray())
			{
				if (t.m_gameObject.m_bActiveSelf) t.m_gameObject.HierarchyActiveChanged(bActive);
			}
		}

		// ---- components ----
		public Component AddComponent(Type componentType) { return AddComponentInternal(componentType, true); }
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		internal Component AddComponentInternal(Type type, bool bRequire)
		{
			if (bRequire)
			{
				foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				{
					if (GetComponent(r.m_Type0) == null) AddComponentInternal(r.m_Type0, true);
				}
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = this;
			m_components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && !m_bAsset)
			{
				UnityPlayer.AddBehaviour(mb);
				if (activeInHierarchy) UnityPlayer.ActivateOrDefer(mb);
			}
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		// An array of the asked type (as the engine gives), so that callers may cast it to T[].
		static Component[] Typed(Type type, List<Component> list)
		{
			Component[] a = (Component[])Array.CreateInstance(typeof(Component).IsAssignableFrom(type) ? type : typeof(Component), list.Count);
			list.CopyTo(a);
			return a;
		}
		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in m_components) if (c is T) list.Add((T)(object)c);
			return list.ToArray();
		}

		internal void CollectInChildren(Type type, bool bIncludeInactive, List<Component> list, bool bFirstOnly)
		{
			if (!bIncludeInactive && !activeInHierarchy) return;
			foreach (Component c in m_components)
			{
				if (type.IsInstanceOfType(c)) { list.Add(c); if (bFirstOnly) return; }
			}
			foreach (Transform t in m_transform.m_children)
			{
				t.m_gameObject.CollectInChildren(type, bIncludeInactive, list, bFirstOnly);
				if (bFirstOnly && list.Count > 0) return;
			}
		}
		public Component GetComponentInChildren(Type type)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(type, false, list, true);
			return list.Count > 0 ? list[0] : null;
		}
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(type, includeInactive, list, false);
			return Typed(type, list);
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(typeof(T), includeInactive, list, false);
			return list.ConvertAll(c => (T)(object)c).ToArray();
		}
		public Component GetComponentInParent(Type type)
		{
			// This walk also returns a match on an inactive GameObject or parent. Unity's
			// GetComponentInParent skips inactive GameObjects by default.
			for (Transform t = m_transform; t != null; t = t.m_parent)
			{
				Component c = t.m_gameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}
		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		// ---- the old shortcuts ----
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		// ---- find ----
		public static GameObject Find(string name)
		{
			if (name.IndexOf('/') >= 0)
			{
				string sPath = name.TrimStart('/');
				int nSlash = sPath.IndexOf('/');
				string sRoot = nSlash < 0 ? sPath : sPath.Substring(0, nSlash);
				foreach (GameObject o in UnityPlayer.SceneObjects())
				{
					if (o.m_transform.m_parent != null || o.m_sName != sRoot || !o.activeInHierarchy) continue;
					if (nSlash < 0) return o;
					Transform t = o.m_transform.Find(sPath.Substring(nSlash + 1));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			foreach (GameObject o in UnityPlayer.SceneObjects()) if (o.m_sName == name && o.activeInHierarchy) return o;
			return null;
		}

		// ---- messages ----
		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			if (!BroadcastDeliver(methodName, parameter) && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
			}
		}

		bool BroadcastDeliver(string methodName, object value)
		{
			bool bAny = Deliver(methodName, value);
			foreach (Transform t in m_transform.m_children.ToArray()) bAny |= t.m_gameObject.BroadcastDeliver(methodName, value);
			return bAny;
		}

		// Calls the named method on every MonoBehaviour of this active GameObject; true if any had it.
		internal bool Deliver(string methodName, object value)
		{
			if (!activeInHierarchy) return false;
			bool bAny = false;
			foreach (Component c in m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_bDestroyed) continue;
				MethodInfo m = Lifecycle.FindMethod(mb.GetType(), methodName);
				if (m == null) continue;
				bAny = true;
				ParameterInfo[] ps = m.GetParameters();
				object[] args = ps.Length == 0 ? null : new object[] { value ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
				Lifecycle.Call(mb, m, args);
			}
			return bAny;
		}

		internal override void DestroyNow()
		{
			if (m_bDestroyed) return;
			if (activeInHierarchy) HierarchyActiveChanged(false);
			DestroyTree();
			m_transform.DetachFromParent();
		}

		void DestroyTree()
		{
			foreach (Transform t in m_transform.m_children.ToArray()) t.m_gameObject.DestroyTree();
			foreach (Component c in m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null) mb.CallOnDestroy();
				c.m_bDestroyed = true;
			}
			m_bDestroyed = true;
			UnityPlayer.Unregister(this);
		}
	}
}
