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
}
