// Stand-in for the Unity engine: finds a script's message methods (Awake, Update, ... or any
// SendMessage name) by reflection at any access level through the type hierarchy, cached per type,
// and calls them the way the engine does (an exception is logged, an IEnumerator result is started
// as a coroutine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Lifecycle
	{
		internal sealed class Methods
		{
			public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnLevelWasLoaded;
		}

		static readonly Dictionary<Type, Methods> ms_methods = new Dictionary<Type, Methods>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> ms_found = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		internal static Methods Get(Type t)
		{
			Methods m;
			if (!ms_methods.TryGetValue(t, out m))
			{
				m = new Methods
				{
					Awake = FindMethod(t, "Awake"), OnEnable = FindMethod(t, "OnEnable"), Start = FindMethod(t, "Start"),
					Update = FindMethod(t, "Update"), LateUpdate = FindMethod(t, "LateUpdate"), FixedUpdate = FindMethod(t, "FixedUpdate"),
					OnDisable = FindMethod(t, "OnDisable"), OnDestroy = FindMethod(t, "OnDestroy"), OnLevelWasLoaded = FindMethod(t, "OnLevelWasLoaded"),
				};
				ms_methods[t] = m;
			}
			return m;
		}

		// The most derived method of that name taking no or one parameter, or null.
		internal static MethodInfo FindMethod(Type t, string sName)
		{
			Dictionary<string, MethodInfo> cache;
			if (!ms_found.TryGetValue(t, out cache)) ms_found[t] = cache = new Dictionary<string, MethodInfo>();
			MethodInfo found;
			if (cache.TryGetValue(sName, out found)) return found;
			for (Type s = t; s != null && s != typeof(MonoBehaviour); s = s.BaseType)
			{
				foreach (MethodInfo m in s.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == sName && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
					{
						if (found == null || m.GetParameters().Length == 1) found = m;
					}
				}
				if (found != null) break;
			}
			cache[sName] = found;
			return found;
		}

		internal static void Call(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			try
			{
				if (args == null && m.GetParameters().Length == 1) args = new object[] { DefaultOf(m.GetParameters()[0].ParameterType) };
				IEnumerator e = m.Invoke(mb, args) as IEnumerator;
				if (e != null && m.ReturnType == typeof(IEnumerator) && mb.gameObject.activeInHierarchy) UnityPlayer.StartCoroutine(mb, e);
			}
			catch (TargetInvocationException ex)
			{
				Debug.LogException(ex.InnerException ?? ex);
			}
			catch (ArgumentException ex)
			{
				Debug.LogException(ex);
			}
		}

		internal static object DefaultOf(Type t) { return t.IsValueType ? Activator.CreateInstance(t) : null; }
	}
}
