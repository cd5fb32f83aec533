/*
 * Base of the game's one-instance components. Get finds the live instance, or creates one on a
 * new GameObject that survives level loads. Exists says whether one is live without creating it.
 */
using UnityEngine;

public class ZalnoviaSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	static T ms_instance;

	public static T Get
	{
		get
		{
			if (ms_instance == null)
			{
				ms_instance = (T)FindObjectOfType(typeof(T));
				if (ms_instance == null)
				{
					Create();
				}
			}
			return ms_instance;
		}
	}

	public static bool Exists
	{
		get
		{
			if (ms_instance == null)
			{
				ms_instance = (T)FindObjectOfType(typeof(T));
			}
			return ms_instance != null;
		}
	}

	public static T Create()
	{
		if (Exists)
		{
			return ms_instance;
		}
		GameObject oObject = new GameObject(typeof(T).Name);
		DontDestroyOnLoad(oObject);
		ms_instance = oObject.AddComponent<T>();
		return ms_instance;
	}
}
