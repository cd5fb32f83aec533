// The level's debug object: the FPS counter (on in a debug build when GameManager's debug GUI
// setting is on), the texture and object breakdowns (keys T and O), the log spammer (its inspector
// switch off, as a spammer left on buries the log) and the ram and stun effects (keys space and S).
using UnityEngine;

public static partial class Scenes
{
	static void DebugTools()
	{
		GameObject tools = new GameObject("DebugTools");
		tools.AddComponent<DebugGUI>();
		tools.AddComponent<DebugMetrics>();
		tools.AddComponent<DebugSpam>().UseSpammer = false;
		DebugPlayVFX vfx = tools.AddComponent<DebugPlayVFX>();
		vfx.oParticleSystemRam = Effect("RamEffect");
		vfx.oParticleSystemStun = Effect("StunEffect");
	}

	// An attacker prefab's debug record of its states and navigation; the attackers' prefabs (cop
	// cars and choppers, which AttackAIManager loads by name) each call this.
	static void AttackerDebug(GameObject attacker)
	{
		attacker.AddComponent<AttackAIDebug>();
	}

	// A particle effect prefab; art is blank.
	static GameObject Effect(string sName)
	{
		return UnityPlayer.BuildAsset(() =>
		{
			GameObject effect = new GameObject(sName);
			effect.AddComponent<ParticleSystem>();
			return effect;
		});
	}
}
