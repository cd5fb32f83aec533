/*
 * Named layer numbers, the same as CollisionLayers.
 */
public class Layers
{
	public const int Player = CollisionLayers.k_nPlayer;
}
