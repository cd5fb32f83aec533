// The boot scene: what the game needs from its first frame, then the front end, loaded as the game
// loads levels.
using UnityEngine;

static partial class Scenes
{
	static void BuildBoot()
	{
	}
}
