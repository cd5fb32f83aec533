// The scenes and prefabs that the game loads by name, built in code in their plainest form: only
// the objects and inspector values that the game's code does not make itself. Art is blank.
using UnityEngine;

public static partial class Scenes
{
	public static void Register()
	{
		UnityPlayer.RegisterScene("Boot", BuildBoot);
		UnityPlayer.RegisterScene("FrontEnd", BuildFrontEnd);
		UnityPlayer.RegisterScene("ForestMountainMaster", BuildLevel);
		RegisterPrefabs();
	}

	// Scene building helpers.
	static GameObject Node(GameObject parent, string sName)
	{
		GameObject go = new GameObject(sName);
		if (parent != null)
		{
			go.transform.parent = parent.transform;
		}
		return go;
	}

	static T Add<T>(GameObject parent, string sName) where T : Component
	{
		return Node(parent, sName).AddComponent<T>();
	}

	static UILabel Label(GameObject parent, string sName, string sText)
	{
		UILabel label = Add<UILabel>(parent, sName);
		label.text = sText;
		return label;
	}

	static UISprite Sprite(GameObject parent, string sName, string sSpriteName)
	{
		UISprite sprite = Add<UISprite>(parent, sName);
		sprite.spriteName = sSpriteName;
		return sprite;
	}

	// A button; a text (even empty) gives it a child label, named after it.
	static GameObject Button(GameObject parent, string sName, string sText)
	{
		GameObject button = Node(parent, sName);
		if (sText != null)
		{
			Label(button, sName + "Label", sText);
		}
		return button;
	}
}
