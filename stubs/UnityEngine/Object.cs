// Stand-in for the Unity engine: Object, the base of everything the engine owns (name, identity,
// Instantiate, Destroy, Find). A destroyed object compares equal to null and is false as a bool.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int ms_nNextId;
		int m_nId = ++ms_nNextId;
		internal bool m_bDestroyed;
		internal string m_sName = "";

		public string name { get { return GetName(); } set { SetName(value); } }
		internal virtual string GetName() { return m_sName; }
		internal virtual void SetName(string s) { m_sName = s; }

		internal void ResetIdentity() { m_nId = ++ms_nNextId; m_bDestroyed = false; }
		public override int GetHashCode() { return m_nId; }
		public override bool Equals(object o) { Object other = o as Object; if (o != null && ReferenceEquals(other, null)) return false; return this == other; }
		/// <summary>
		/// This gives the short type name, as "Cube (GameObject)", where Unity gives the full one,
		/// as "Cube (UnityEngine.GameObject)".
		/// </summary>
		public override string ToString() { return m_sName + " (" + GetType().Name + ")"; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_bDestroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool bA = IsNull(a), bB = IsNull(b);
			if (bA || bB) return bA && bB;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		// ---- Instantiate ----
		public static Object Instantiate(Object original) { return Clone.Instantiate(original, null, null); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Clone.Instantiate(original, null, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone.Instantiate(original, position, rotation); }

		// ---- Destroy ----
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (obj == null) return;
			UnityPlayer.QueueDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		/// <summary>
		/// This stub ignores allowDestroyingAssets, while Unity refuses to destroy an asset unless
		/// it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (obj == null) return;
			obj.DestroyNow();
		}

		internal virtual void DestroyNow() { m_bDestroyed = true; }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject o = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			if (o != null) o.transform.root.gameObject.m_bDontDestroy = true;
		}

		// ---- Find ----
		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in UnityPlayer.FindActive(type)) return o;
			return null;
		}
		public static Object[] FindObjectsOfType(Type type) { return UnityPlayer.TypedArray(type, UnityPlayer.FindActive(type)); }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in UnityPlayer.FindActive(typeof(T))) list.Add((T)o);
			return list.ToArray();
		}
	}
}
