/*
 * Tank cannon powerup: keeps a small pool of projectile objects made from a prefab and fires them
 * in turn at the player, using an impulse from a muzzle point offset on the car plus a pooled
 * muzzle particle effect. The pool is built only if the parent's CarPhysics is a tank; otherwise
 * EffectTarget does nothing. m_nTankProjectileIndex walks round the pool so that each shot reuses
 * the oldest projectile.
 */
using UnityEngine;

public class CarPowerupTankShot : CarPowerupActive
{
    private const int k_nMaxTankProjectilePoolSize = 5;

    public string m_sTankProjectilePrefab = "TankProjectileA";
    public string m_sFireParticleName = "TankShotFire";
    public Vector3 m_vFiringPointOffset = new Vector3(0.025f, 3.225f, 8.5f);
    public float m_fFiringForce = 55000.0f;

    private GameObject m_oTankProjectilesRoot;
    private GameObject[] m_oTankProjectiles;
    /// <summary>
    /// A value of -1 means no particle pool was found, and the fire effect is then skipped.
    /// </summary>
    private int m_nFireParticlePoolHashCode = -1;
    private int m_nTankProjectileIndex = 0;

    public CarPowerupTankShot(GameObject oParent, int nNumPowerupUses) : base(oParent, nNumPowerupUses)
    {
        CarPhysics carPhysics = oParent.GetComponent<CarPhysics>();
        if (carPhysics != null && carPhysics.VehicleType == CarPhysics.EVehicleType.k_eTank)
        {
            CreateTankProjectiles(nNumPowerupUses);
        }

        if (ParticleSystemCache.IsValid)
        {
            m_nFireParticlePoolHashCode = ParticleSystemCache.Get.GetPoolHashCode(m_sFireParticleName);
        }
    }

    private void CreateTankProjectiles(int nNumPowerupUses)
    {
        if (!string.IsNullOrEmpty(m_sTankProjectilePrefab))
        {
            // The root is not parented to the car, so projectiles in flight move independently of
            // the tank.
            m_oTankProjectilesRoot = new GameObject("TankProjectiles");
            m_oTankProjectilesRoot.transform.position = Vector3.zero;
            m_oTankProjectilesRoot.transform.rotation = Quaternion.identity;

            GameObject prefab = (GameObject)Resources.Load(m_sTankProjectilePrefab, typeof(GameObject));
            if (prefab != null)
            {
                // One projectile is built per use, capped at five. For example, 3 uses build 3
                // projectiles, while 8 uses build 5 that are recycled.
                int numProjectilesRequired = Mathf.Min(nNumPowerupUses, k_nMaxTankProjectilePoolSize);
                m_oTankProjectiles = new GameObject[numProjectilesRequired];
                if (m_oTankProjectiles != null)
                {
                    for (int i = 0; i < numProjectilesRequired; ++i)
                    {
                        GameObject projectileObj = Object.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
                        if (projectileObj != null)
                        {
                            projectileObj.transform.parent = m_oTankProjectilesRoot.transform;

                            // Each projectile's fresh state is recorded before it is hidden, so
                            // RestoreObjectState can reset it before every shot.
                            GameObjectRestoreBehaviour.SaveObjectState(projectileObj);
                            projectileObj.SetActive(false);
                        }

                        m_oTankProjectiles[i] = projectileObj;
                    }
                }
            }
        }
    }
    
    // --------------------------------------------------------------------------------
    // Inherited from CarPowerupActive.

    public override ETargetType GetTargetType()
    {
        return ETargetType.k_ePlayer;
    }

    public override EPickType GetPickType()
    {
        return EPickType.k_eClosest;
    }

    protected override bool ShowTargetHitIcons()
    {
        return false;
    }

    protected override void EffectTarget(Target oTarget)
    {
        if (m_oTankProjectiles != null)
        {
            GameObject projectileObj = m_oTankProjectiles[m_nTankProjectileIndex];
            ProjectileController projectileController = projectileObj.GetComponent<ProjectileController>();
            if (projectileController != null)
            {
                Vector3 firingPoint = m_transform.TransformPoint(m_vFiringPointOffset);
                Vector3 firingForward = m_transform.forward;
                // The firing direction is flattened so the shot is aimed horizontally whatever the
                // tank's pitch.
                firingForward.y = 0.0f;

                // A projectile still active from an earlier shot is switched off and on again
                // before it is reset and fired again.
                if (projectileObj.activeSelf)
                {
                    projectileObj.SetActive(false);
                }

                projectileObj.SetActive(true);
                GameObjectRestoreBehaviour.RestoreObjectState(projectileObj);

                projectileController.FireWithImpulse(m_transform, firingPoint, Quaternion.LookRotation(firingForward), m_fFiringForce);

                if (ParticleSystemCache.IsValid && m_nFireParticlePoolHashCode != -1)
                {
                    ParticleSystemCache.Get.Play(m_nFireParticlePoolHashCode, m_transform, m_vFiringPointOffset, Quaternion.identity);
                }
            }

            // Wraps the index after the last pool entry; with 5 projectiles, for example, it goes
            // 0 to 4 and then back to 0. The index advances even if the projectile had no
            // ProjectileController.
            if (++m_nTankProjectileIndex == m_oTankProjectiles.Length)
            {
                m_nTankProjectileIndex = 0;
            }
        }
    }

    public override string GetHudPromptPrefsString()
    {
        return "TankShotPromptShown";
    }

    public override string GetHudPromptStringName()
    {
        return "TANK_SHOT_PROMPT";
    }

    public override string GetHudSpriteName()
    {
        return "UiHudTankShot";
    }
}
