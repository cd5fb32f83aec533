/*
 * The layers traffic reacts to while playing, as an enum of the layer numbers of CollisionLayers.
 */
public enum PLAYING_LAYERS
{
	DEBRIS = CollisionLayers.k_nDebris,
	ROAD = CollisionLayers.k_nRoadNetwork,
	TRAFFIC = CollisionLayers.k_nTraffic,
	POWERUPS = CollisionLayers.k_nDamageablesOnly,
	POLICE_ROAD_BQ = CollisionLayers.k_nTrafficOnly,
}
