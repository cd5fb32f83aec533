/*
 * Sonic boom powerup aimed at the player. The constructor builds an inactive sphere trigger child
 * and a particle effect under the car. EffectTarget restarts the particles, plays a 3D sound,
 * switches the trigger on and counts the boom in stats. What the trigger does on contact is
 * handled by its SonicBoomTrigger component.
 */
using UnityEngine;

public class CarPowerupSonicBoom : CarPowerupActive
{
    public float m_fSonicBoomRadius = 25.0f;
    public string m_sSonicBoomParticleName = "SonicBoom";

    private GameObject m_oSonicBoomTrigger;
    private GameObject m_oSonicBoomParticleObject;
    private ParticleSystem m_oSonicBoomParticleSystem;

    public CarPowerupSonicBoom(GameObject oParent, int nNumPowerupUses) : base(oParent, nNumPowerupUses)
    {
        m_oSonicBoomTrigger = new GameObject("SonicBoomTrigger");
        if (m_oSonicBoomTrigger != null)
        {
            m_oSonicBoomTrigger.tag = "Sonic Boom";
            m_oSonicBoomTrigger.layer = 22;

            m_oSonicBoomTrigger.transform.parent = oParent.transform;
            m_oSonicBoomTrigger.transform.localPosition = Vector3.zero;
            m_oSonicBoomTrigger.transform.localRotation = Quaternion.identity;

            // The radius is read once here, so changing m_fSonicBoomRadius afterwards does not
            // resize the trigger.
            SphereCollider sphereCollider = m_oSonicBoomTrigger.AddComponent<SphereCollider>();
            if (sphereCollider != null)
            {
                sphereCollider.radius = m_fSonicBoomRadius;
                sphereCollider.isTrigger = true;
            }

            // Unity reports trigger contacts only when a rigidbody is involved. Making it
            // kinematic and turning off gravity lets it ride along with the car instead of being
            // simulated.
            Rigidbody rb = m_oSonicBoomTrigger.AddComponent<Rigidbody>();
            if (rb != null)
            {
                rb.useGravity = false;
                rb.isKinematic = true;
            }

            m_oSonicBoomTrigger.AddComponent<SonicBoomTrigger>();
            
            // The trigger starts inactive so that it reacts only after EffectTarget switches it
            // on.
            m_oSonicBoomTrigger.SetActive(false);
        }

        if (!string.IsNullOrEmpty(m_sSonicBoomParticleName))
        {
            GameObject prefab = Resources.Load(m_sSonicBoomParticleName) as GameObject;
            if (prefab != null)
            {
                // The effect is spawned at the origin, then parented and given a zero local
                // position and rotation so that it sits at the car's pivot.
                m_oSonicBoomParticleObject = Object.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
                if (m_oSonicBoomParticleObject != null)
                {
                    m_oSonicBoomParticleObject.transform.parent = oParent.transform;
                    m_oSonicBoomParticleObject.transform.localPosition = Vector3.zero;
                    m_oSonicBoomParticleObject.transform.localRotation = Quaternion.identity;

                    m_oSonicBoomParticleSystem = m_oSonicBoomParticleObject.GetComponent<ParticleSystem>();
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
        ZalnoviaSingleton<AudioManager>.Get.PlaySound3d(AudioManager.SoundType.k_eSonicBoom, m_transform.position);

        if (m_oSonicBoomParticleSystem != null)
        {
            // Stopping and clearing first means a boom fired while the previous one is still
            // playing starts again from an empty system instead of adding to it.
            if (m_oSonicBoomParticleSystem.isPlaying)
            {
                m_oSonicBoomParticleSystem.Stop();
            }

            m_oSonicBoomParticleSystem.Clear();
            m_oSonicBoomParticleSystem.Play();
        }

        if (m_oSonicBoomTrigger != null)
        {
            // Nothing in this class switches the trigger off again.
            m_oSonicBoomTrigger.SetActive(true);
        }

        ZalnoviaSingleton<StatsManager>.Get.IncrementInt("CopCarsSonicBoomed");
    }

    public override string GetHudPromptPrefsString()
    {
        return "SonicBoomPromptShown";
    }

    public override string GetHudPromptStringName()
    {
        return "JIBBAJABBA_PROMPT";
    }

    public override string GetHudSpriteName()
    {
        return "UiHudATeam";
    }
}
