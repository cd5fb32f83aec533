// Stand-in for the NGUI user-interface library: NGUITools, helpers for activating objects, finding
// components up the hierarchy, adding children, switching tweens, playing UI sounds and setting
// textures by resource name.
using UnityEngine;

public static class NGUITools
{
	public static void SetActive(GameObject go, bool state)
	{
		if (go != null)
		{
			go.SetActive(state);
		}
	}

	public static bool GetActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	// The first T on go or one of its parents.
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null)
		{
			return null;
		}
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null)
			{
				return comp;
			}
		}
		return null;
	}

	// A copy of prefab placed under parent at its origin, on the parent's layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	// Switches the tweens on go on or off.
	public static void EnableTween(GameObject go, bool bEnable)
	{
		if (go != null)
		{
			foreach (UITweener tween in go.GetComponents<UITweener>())
			{
				tween.enabled = bEnable;
			}
		}
	}

	// Switches the alpha tweens (a pulsing highlight) on go and below on or off; switched off, their
	// widgets are left at fAlpha.
	public static void EnableAlphaTween(GameObject go, bool bEnable, float fAlpha)
	{
		if (go != null)
		{
			foreach (TweenAlpha tween in go.GetComponentsInChildren<TweenAlpha>(true))
			{
				tween.enabled = bEnable;
				if (!bEnable)
				{
					tween.alpha = fAlpha;
				}
			}
		}
	}

	// Plays the clip once on the audio listener's object (or the main camera's).
	public static AudioSource PlaySound(AudioClip clip)
	{
		if (clip == null)
		{
			return null;
		}
		AudioListener listener = Object.FindObjectOfType(typeof(AudioListener)) as AudioListener;
		GameObject go = (listener != null) ? listener.gameObject : (Camera.main != null ? Camera.main.gameObject : null);
		if (go == null)
		{
			return null;
		}
		AudioSource source = go.GetComponent<AudioSource>();
		if (source == null)
		{
			source = go.AddComponent<AudioSource>();
		}
		source.PlayOneShot(clip);
		return source;
	}

	// Loads the texture of that resource name into the UI texture (none for an empty name).
	public static void SetTextureByName(UITexture tex, string sName)
	{
		if (tex != null)
		{
			tex.mainTexture = string.IsNullOrEmpty(sName) ? null : Resources.Load(sName, typeof(Texture)) as Texture;
		}
	}
}
