// The front end scene.
using UnityEngine;

static partial class Scenes
{
	static void BuildFrontEnd()
	{
	}
}
