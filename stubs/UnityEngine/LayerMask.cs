// Stand-in for the Unity engine: LayerMask, here only the names of the 32 layers of the project's
// settings (the game's CollisionLayers numbers).
namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] ms_names =
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "", "", "",
			"Player", "PlayerOnly", "Collision", "Debris", "RoadNetwork", "Traffic", "Reflection", "Tile",
			"NGUI", "WaterObstacle", "Enemy", "CollisionOnly", "Approach", "ReflectionLit", "DamageablesOnly", "Prop",
			"AttackSlot", "TrafficOnly", "PropsOnly", "Skidmarks", "EnemyOnly", "NonPlayerVehicles", "PlayerNoCollision", "SpikeStrip"
		};

		public static string LayerToName(int layer) { return layer >= 0 && layer < ms_names.Length ? ms_names[layer] : ""; }
	}
}
