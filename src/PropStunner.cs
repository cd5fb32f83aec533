/*
 * Stuns AI attacker cars once the prop on this object breaks. Each Update checks
 * PropDamageController.Broken. On the first frame it is true, the code walks the cop attackers and
 * the SWAT attacker from AttackAIManager and stuns each active, living one that passes the chosen
 * selection test, pushing it away from the prop. It then adds the number stunned to the
 * "CopsZapped" stat. The m_bStunnedEnemies flag limits this to one burst until RestoreState clears
 * it.
 */
using UnityEngine;

[RequireComponent(typeof(PropDamageController))]
public class PropStunner : RestoreBehaviour
{
    public enum ETargetSelectType
    {
        k_eWithinRadius,
        k_eAllOnScreen,
    };

    /// <summary>
    /// With k_eWithinRadius, an attacker is skipped when its horizontal distance exceeds
    /// m_fTargetSelectRadius. With k_eAllOnScreen, distance is ignored and only cars reported off
    /// screen are skipped.
    /// </summary>
    public ETargetSelectType m_eTargetSelectType = ETargetSelectType.k_eWithinRadius;
    public float m_fTargetSelectRadius = 15.0f;

    Transform m_transform;
    bool m_bStunnedEnemies = false;

    PropDamageController m_propDamageController;

    public override void SaveState()
    {
        
    }

    public override void RestoreState()
    {
        // Clearing the flag lets the prop stun again after a restore once it is broken again.
        m_bStunnedEnemies = false;
    }

    void Awake()
    {
        m_transform = transform;
        m_propDamageController = GetComponent<PropDamageController>();
    }

    void Update()
    {
        if (m_propDamageController.Broken)
        {
            // The flag is set at the end of the burst whether or not the manager was valid, so one
            // break produces at most one attempt.
            if (!m_bStunnedEnemies)
            {
                int nNumAttackersKilled = 0;

                // make sure the attack ai manager is valid
                if (AttackAIManager.IsValid)
                {
                    // The position is read once, so every attacker is measured from the same
                    // point.
                    Vector3 vParentPosition = m_transform.position;

                    // let's stun all cop cars that are targeted
                    AttackAIManager.AttackerInstance[] copAttackers = AttackAIManager.Get.CopAttackers;
                    if (copAttackers != null)
                    {
                        int nCopAttackers = copAttackers.Length;
                        for (int i = 0; i < nCopAttackers; ++i)
                        {
                            AttackAIManager.AttackerInstance attacker = copAttackers[i];

                            if (attacker.CachedGameObject.activeSelf && attacker.CachedCarPhysics.IsAlive)
                            {
                                bool bApplyForce = true;

                                // make sure that the attacker is close enough to this prop
                                Vector3 vAttackerPosition = attacker.CachedTransform.position;
                                Vector3 vDistanceFromProp = vAttackerPosition - vParentPosition;
                                // Dropping the height keeps the radius test and the push direction
                                // in the horizontal plane. For example, an attacker at (9, 4, 12)
                                // with the prop at the origin gives (9, 0, 12) and a distance of
                                // 15, which passes the default radius of 15 because only larger
                                // distances are rejected.
                                vDistanceFromProp.y = 0.0f;
                                float fDistanceFromProp = vDistanceFromProp.magnitude;

                                if (m_eTargetSelectType == ETargetSelectType.k_eWithinRadius)
                                {
                                    if (fDistanceFromProp > m_fTargetSelectRadius)
                                    {
                                        bApplyForce = false;
                                    }
                                }
                                else if (m_eTargetSelectType == ETargetSelectType.k_eAllOnScreen)
                                {
                                    if (attacker.CachedCarPhysics.IsOffScreen)
                                    {
                                        bApplyForce = false;
                                    }
                                }

                                if (bApplyForce)
                                {
                                    // stunned time
                                    Vector3 vDirectionFromProp = vDistanceFromProp / fDistanceFromProp;
                                    // The offset divided by its length gives a unit direction from
                                    // the prop to the attacker, in the example above (0.6, 0,
                                    // 0.8).
                                    attacker.CachedCarPhysics.DoStunned(vDirectionFromProp);

                                    nNumAttackersKilled++;
                                }
                            }
                        }
                    }

                    // if the swat attacker is in the level, we also need to stun that
                    AttackAIManager.AttackerInstance swatAttacker = AttackAIManager.Get.SWATAttacker;
                    // The SWAT attacker goes through the same tests as the cop cars but is fetched
                    // separately and may be absent.
                    if (swatAttacker != null && swatAttacker.CachedGameObject.activeSelf && swatAttacker.CachedCarPhysics.IsAlive)
                    {
                        bool bApplyForce = true;

                        // make sure that the attacker is close enough to this prop
                        Vector3 vAttackerPosition = swatAttacker.CachedTransform.position;
                        Vector3 vDistanceFromProp = vAttackerPosition - vParentPosition;
                        vDistanceFromProp.y = 0.0f;
                        float fDistanceFromProp = vDistanceFromProp.magnitude;

                        if (m_eTargetSelectType == ETargetSelectType.k_eWithinRadius)
                        {
                            if (fDistanceFromProp > m_fTargetSelectRadius)
                            {
                                bApplyForce = false;
                            }
                        }
                        else if (m_eTargetSelectType == ETargetSelectType.k_eAllOnScreen)
                        {
                            if (swatAttacker.CachedCarPhysics.IsOffScreen)
                            {
                                bApplyForce = false;
                            }
                        }

                        if (bApplyForce)
                        {
                            // stunned him
                            Vector3 vDirectionFromProp = vDistanceFromProp / fDistanceFromProp;
                            swatAttacker.CachedCarPhysics.DoStunned(vDirectionFromProp);

                            nNumAttackersKilled++;
                        }
                    }
                }

                // This runs even when AttackAIManager is invalid, in which case it adds zero.
                ZalnoviaSingleton<StatsManager>.Get.IncrementInt("CopsZapped", nNumAttackersKilled);

                m_bStunnedEnemies = true;
            }
        }
    }
}
