/*
 * Reports whether an object counts as a projectile: it must be on the player or enemy layer and
 * carry the Projectile tag.
 */
using UnityEngine;

public static class CollisionUtilities
{
    public static bool IsProjectileCollision(GameObject collisionObject)
    {
        if (collisionObject.layer == CollisionLayers.k_nPlayer || collisionObject.layer == CollisionLayers.k_nEnemy)
        {
            if (collisionObject.CompareTag("Projectile"))
            {
                return true;
            }
        }
        return false;
    }
}
