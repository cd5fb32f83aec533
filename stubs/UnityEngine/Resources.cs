// Stand-in for the Unity engine: Resources. Load builds a registered resource once (see
// UnityPlayer.RegisterResource); a path not registered falls back to a text file shipped with the
// game (<base>/Resources/<path>.txt) given as a TextAsset; otherwise null and an error in the log.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			Object o = UnityPlayer.LoadResource(path);
			if (o == null)
			{
				string sFile = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
				if (File.Exists(sFile))
				{
					TextAsset text = new TextAsset(File.ReadAllText(sFile));
					text.name = Path.GetFileName(path);
					UnityPlayer.CacheResource(path, text);
					o = text;
				}
			}
			if (o == null)
			{
				Debug.LogError("Resources.Load: nothing at '" + path + "'");
				return null;
			}
			if (systemTypeInstance.IsInstanceOfType(o)) return o;
			GameObject go = o as GameObject;
			if (go != null && typeof(Component).IsAssignableFrom(systemTypeInstance)) return go.GetComponent(systemTypeInstance);
			return null;
		}

		public static Object[] FindObjectsOfTypeAll(Type type) { return UnityPlayer.TypedArray(type, UnityPlayer.FindAll(type)); }

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(true); }
	}

	public class TextAsset : Object
	{
		readonly string m_sText;
		public TextAsset(string text) { m_sText = text; }
		public string text { get { return m_sText; } }
	}

	public class ScriptableObject : Object { }
}
