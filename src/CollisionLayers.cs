/// <summary>
/// Named integer layer indices, each within the 0 to 31 range Unity allows for GameObject.layer.
/// Code such as CollisionUtilities and WaterSplashController compares an object's layer against
/// these values, so changing a number here must match the project's layer setup, or those checks
/// will test the wrong layer.
/// </summary>
public class CollisionLayers
{
    public const int k_nDefault = 0;
    public const int k_nIgnoreRaycast = 2;
    public const int k_nPlayer = 8;
    public const int k_nPlayerOnly = 9;
    public const int k_nCollision = 10;
    public const int k_nDebris = 11;
    public const int k_nRoadNetwork = 12;
    public const int k_nTraffic = 13;
    public const int k_nReflection = 14;
    public const int k_nTile = 15;
    public const int k_nNGUI = 16;
    public const int k_nWaterObstacle = 17;
    public const int k_nEnemy = 18;
    public const int k_nCollisionOnly = 19;
    public const int k_nApproach = 20;
    public const int k_nReflectionLit = 21;
    public const int k_nDamageablesOnly = 22;
    public const int k_nProp = 23;
    public const int k_nAttackSlot = 24;
    public const int k_nTrafficOnly = 25;
    public const int k_nPropsOnly = 26;
    public const int k_nSkidmarks = 27;
    public const int k_nEnemyOnly = 28;
    public const int k_nNonPlayerVehicles = 29;
    public const int k_nPlayerNoCollision = 30;
    public const int k_nSpikeStrip = 31;
}
