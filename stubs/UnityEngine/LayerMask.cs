// Stand-in for the Unity engine: LayerMask (a bit mask of the 32 layers) and the layer names of the
// project's settings (the game's CollisionLayers numbers).
namespace UnityEngine
{
	public struct LayerMask
	{
		int m_nMask;
		public int value { get { return m_nMask; } set { m_nMask = value; } }
		public static implicit operator int(LayerMask mask) { return mask.m_nMask; }
		public static implicit operator LayerMask(int n) { LayerMask m = new LayerMask(); m.m_nMask = n; return m; }

		static readonly string[] ms_names =
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "", "", "",
			"Player", "PlayerOnly", "Collision", "Debris", "RoadNetwork", "Traffic", "Reflection", "Tile",
			"NGUI", "WaterObstacle", "Enemy", "CollisionOnly", "Approach", "ReflectionLit", "DamageablesOnly", "Prop",
			"AttackSlot", "TrafficOnly", "PropsOnly", "Skidmarks", "EnemyOnly", "NonPlayerVehicles", "PlayerNoCollision", "SpikeStrip"
		};

		public static string LayerToName(int layer) { return layer >= 0 && layer < ms_names.Length ? ms_names[layer] : ""; }
		public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : System.Array.IndexOf(ms_names, layerName); }
	}
}
