// Stand-in for the Unity engine: what Object.Instantiate does. A GameObject is cloned with its whole
// hierarchy and every component's serialized fields (public or [SerializeField] fields of the game's
// scripts, all fields of the engine's own components); references into the source hierarchy point
// to the clone's counterparts, arrays and lists are copied, [Serializable] class instances (and the
// engine's own plain data such as AnimationState) cloned.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Clone
	{
		static readonly MethodInfo ms_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
		const BindingFlags k_fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (src == null)
			{
				Object copy;
				if (original is Material) copy = new Material((Material)original);
				else
				{
					copy = (Object)ms_memberwiseClone.Invoke(original, null);
					copy.ResetIdentity();
					for (Type t = original.GetType(); t != typeof(Object); t = t.BaseType)
					{
						// Every non-constant field of a non-GameObject object is copied here,
						// private ones included. Unity's Instantiate copies only the serialized
						// fields.
						foreach (FieldInfo f in t.GetFields(k_fields)) if (!f.IsLiteral) f.SetValue(copy, CopyValue(f.GetValue(original), new Dictionary<Object, Object>(), 0));
					}
				}
				copy.m_sName = original.m_sName + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			UnityPlayer.BeginDefer();
			GameObject root;
			try
			{
				root = CloneTree(src, map);
				foreach (KeyValuePair<Object, Object> kv in new List<KeyValuePair<Object, Object>>(map))
				{
					if (kv.Key is Component && !(kv.Key is Transform)) CopyFields(kv.Key, kv.Value, map);
				}
				root.m_sName = src.m_sName + "(Clone)";
				root.transform.localPosition = position ?? src.transform.position;
				root.transform.localRotation = rotation ?? src.transform.rotation;
			}
			finally
			{
				UnityPlayer.EndDefer();
			}
			return original is GameObject ? root : map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.m_sName);
			go.m_bActiveSelf = src.m_bActiveSelf;
			go.layer = src.layer;
			go.tag = src.tag;
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.m_vLocalPosition = src.transform.m_vLocalPosition;
			go.transform.m_qLocalRotation = src.transform.m_qLocalRotation;
			go.transform.m_vLocalScale = src.transform.m_vLocalScale;
			foreach (Component c in src.m_components.ToArray())
			{
				if (!(c is Transform)) map[c] = go.AddComponentInternal(c.GetType(), false);
			}
			foreach (Transform t in src.transform.m_children.ToArray())
			{
				GameObject child = CloneTree(t.m_gameObject, map);
				child.transform.m_parent = go.transform;
				go.transform.m_children.Add(child.transform);
			}
			return go;
		}

		static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
		{
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				bool bEngine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(k_fields))
				{
					if (bEngine ? !f.IsLiteral && IsSerializableType(f.FieldType) : IsSerialized(f)) f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
				}
			}
			Behaviour b = src as Behaviour;
			if (b != null) ((Behaviour)dst).m_bEnabled = b.m_bEnabled;
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || f.IsLiteral) return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
			return IsSerializableType(f.FieldType);
		}

		static bool IsSerializableType(Type t)
		{
			// Every value type counts as serializable here, so any struct field is copied. Unity
			// serializes a custom struct only when it is marked [Serializable].
			if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
			if (t.Assembly == typeof(object).Assembly || typeof(Delegate).IsAssignableFrom(t)) return false;
			return t.Assembly == typeof(Object).Assembly || t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, int nDepth)
		{
			if (v == null) return null;
			Object o = v as Object;
			if (!ReferenceEquals(o, null))
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = v.GetType();
			if (t.IsValueType || v is string || nDepth > 7) return v;
			Array a = v as Array;
			if (a != null)
			{
				Array b = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) b.SetValue(CopyValue(a.GetValue(i), map, nDepth + 1), i);
				return b;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) list.Add(CopyValue(e, map, nDepth + 1));
				return list;
			}
			if (t.Assembly == typeof(object).Assembly || typeof(Delegate).IsAssignableFrom(t) || (t.Assembly != typeof(Object).Assembly && !t.IsDefined(typeof(SerializableAttribute), false))) return v;
			object c = ms_memberwiseClone.Invoke(v, null);
			for (Type s = t; s != null && s != typeof(object); s = s.BaseType)
			{
				foreach (FieldInfo f in s.GetFields(k_fields))
				{
					// Inside a copied class every writable field is copied, private ones included.
					// Unity copies only its public and [SerializeField] fields.
					if (!f.IsInitOnly && !f.IsLiteral) f.SetValue(c, CopyValue(f.GetValue(v), map, nDepth + 1));
				}
			}
			return c;
		}
	}
}
