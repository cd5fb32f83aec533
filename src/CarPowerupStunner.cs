/*
 * Stunner powerup that picks every valid attacker within a radius, stuns each one in the direction
 * away from the car and records stun stats, including how many were hit together.
 */
using UnityEngine;

public class CarPowerupStunner : CarPowerupActive
{
    private const float k_fVehicleDamageControllerExplodeTime = 0.1f;

    public CarPowerupStunner(GameObject oParent, int nNumPowerupUses) : base(oParent, nNumPowerupUses)
    {
    }

    // --------------------------------------------------------------------------------
    // Inherited from CarPowerupActive.

    public override ETargetType GetTargetType()
    {
        return ETargetType.k_eAttacker; 
    }

    public override EPickType GetPickType()
    {
        return EPickType.k_eRadius;
    }

    protected override bool IsValidAttacker(AttackAIManager.AttackerInstance attackerInstance)
    {
        bool bValidAttacker = base.IsValidAttacker(attackerInstance);

        if (bValidAttacker)
        {
            return true;
        }
        
        // Attackers that the base check rejects are still accepted if they are choppers whose
        // object is active and which are alive.
        bool bValidChopper = (attackerInstance.CachedCarPhysics.VehicleType == CarPhysics.EVehicleType.k_eChopper) &&
                                    (attackerInstance.CachedGameObject.activeSelf) && (attackerInstance.CachedCarPhysics.IsAlive);
        if (bValidChopper)
        {
            return true;
        }

        return false;
    }

    protected override void EffectTarget(Target oTarget)
    {
        if (oTarget.m_carPhysics != null)
        {
            // The stun direction is horizontal, pointing from this car towards the target.
            Vector3 dir = oTarget.m_transform.position - m_transform.position; 
            dir.y = 0.0f;
            dir.Normalize();

            oTarget.m_carPhysics.DoStunned(dir);

            // Only land vehicles count towards the stunned cop car stat. Agency attackers are also
            // counted separately, but only when the attack manager exists.
            if (oTarget.m_carPhysics.IsLandVehicle)
            {
                ZalnoviaSingleton<StatsManager>.Get.IncrementInt("CopCarsStunned");

                if (AttackAIManager.IsValid && AttackAIManager.Get.IsAgencyAttacker(oTarget.m_transform.gameObject))
                {
                    ZalnoviaSingleton<StatsManager>.Get.IncrementInt("AgencyCopCarsStunned");
                }
            }
        }
    }

    protected override void RegisterNumAffected(int numAffected)
    {
        // Stores the latest group size with SetInt rather than adding to it; for example, stunning
        // 4 cars at once records 4.
        ZalnoviaSingleton<StatsManager>.Get.SetInt("CarsStunnedTogether", numAffected);
    }

    public override string GetHudPromptPrefsString()
    {
        return "StunnerPromptShown";
    }

    public override string GetHudPromptStringName()
    {
        return "STUNNER_PROMPT";
    }

    public override string GetHudSpriteName()
    {
        return "UiHudStunner";
    }
}
