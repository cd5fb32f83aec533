/*
 * Layer numbers the attack slot listeners sort their overlaps by (terrain, spike strips and the
 * enemy vehicles that can block a slot); the same numbers as CollisionLayers.
 */
public class GameLayers
{
	public const int TERRAIN_NUM = CollisionLayers.k_nCollision;
	public const int SPIKES_NUM = CollisionLayers.k_nSpikeStrip;
	public const int VEHICLE_NUM = CollisionLayers.k_nEnemy;
}
