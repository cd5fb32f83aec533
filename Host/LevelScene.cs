// The level that the front end's Play loads, and the prefabs that the game loads by name.
using UnityEngine;

static partial class Scenes
{
	static void BuildLevel()
	{
	}

	static void RegisterPrefabs()
	{
	}
}
