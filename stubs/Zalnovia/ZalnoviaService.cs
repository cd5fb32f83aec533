// Stand-in support for the Zalnovia services (social, store, ads, analytics): the live instance of
// a service, made on a new GameObject that survives level loads when there is none, the same way
// the game's ZalnoviaSingleton<T>.Get finds or makes it, so both reach the same component.
using UnityEngine;

static class ZalnoviaService
{
	internal static T Find<T>() where T : MonoBehaviour
	{
		T instance = (T)Object.FindObjectOfType(typeof(T));
		if (instance == null)
		{
			GameObject go = new GameObject(typeof(T).Name);
			Object.DontDestroyOnLoad(go);
			instance = go.AddComponent<T>();
		}
		return instance;
	}
}
