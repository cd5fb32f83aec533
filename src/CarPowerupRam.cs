/*
 * Ram powerup: targets the closest attacker inside a pick radius and angle, then has the car's
 * physics ram it with sound and visual effects. It also runs an in-game tutorial: UpdateTargeting
 * shows lift, tap and go hints on the HUD until a ram lands, and then EffectTarget sets m_bDone
 * and clears the text. m_bDone and m_bPickedTarget are the state these two methods share.
 */
using UnityEngine;

public class CarPowerupRam : CarPowerupActive
{
    private const string k_sSheetTitle = "Messages";

    public float m_fRamStrength = 35.0f;
    public float m_fRamPickAngle = 120.0f;
    public float m_fRamPickRadius = 8.5f;

    private CarSound m_carSound;
    private CarVFX m_carVFX;
    private TouchFollowControl m_touchControl;
    private IngameHUD m_hud;
    private string m_liftMessage;
    private string m_tapMessage;
    private string m_goMessage;

    private bool m_bDone;
    private bool m_bPickedTarget; 

    public CarPowerupRam(GameObject oParent, int nNumPowerupUses) : base(oParent, nNumPowerupUses)
    {
        m_carSound = oParent.GetComponent<CarSound>();
        m_carVFX = oParent.GetComponent<CarVFX>();
        m_touchControl = oParent.GetComponent<TouchFollowControl>();
        m_hud = LevelManager.Get.GetIngameHUD();

        // Hints are skipped (m_bDone true) until the first tutorial run is complete, and again
        // once three or more cop cars have been rammed; a stored count of 2, for example, still
        // shows them. The localised strings are loaded only when hints will be shown.
        m_bDone = (!Tutorial.CompletedRun1) || (ZalnoviaPlayerPrefs.GetInt("CopCarsRammed", 0) >= 3);
        if (!m_bDone)
        {
            m_liftMessage = ZalnoviaCore.Localise("TUTORIAL_RAM_LIFT", k_sSheetTitle);
            m_tapMessage = ZalnoviaCore.Localise("TUTORIAL_RAM_TAP", k_sSheetTitle);
            m_goMessage = ZalnoviaCore.Localise("TUTORIAL_RAM_GO", k_sSheetTitle);
        }

        m_bPickedTarget = false;
    }

    // --------------------------------------------------------------------------------
    // Inherited from CarPowerupActive.

    public override ETargetType GetTargetType()
    {
        return ETargetType.k_eAttacker;
    }

    public override EPickType GetPickType()
    {
        return EPickType.k_eClosest;
    }

    protected override float GetPickRadius()
    {
        return m_fRamPickRadius;
    }

    protected override float GetPickAngle()
    {
        return m_fRamPickAngle;
    }

    protected override bool IsValidAttacker(AttackAIManager.AttackerInstance attackerInstance)
    {
        bool bValidAttacker = base.IsValidAttacker(attackerInstance);
        // On top of the base checks, this rejects any attacker that m_carPhysics already reports
        // as its current ram target.
        bool bValidCurrentTarget = !m_carPhysics.IsCurrentRamTarget(attackerInstance.CachedGameObject);
        return (bValidAttacker && bValidCurrentTarget);
    }
    
    protected override void EffectTarget(Target oTarget)
    {
        if (m_carPhysics != null)
        { 
            m_carPhysics.DoRam(oTarget.m_transform.gameObject, m_fRamStrength, true);

            if (m_carSound != null)
            {
                m_carSound.Ram();
            }

            if (m_carVFX != null) 
            {
                m_carVFX.Ram(oTarget.m_transform.position);
            }

            // Landing a ram ends the tutorial hints for the rest of this instance's life, because
            // UpdateTargeting does nothing once m_bDone is set.
            m_bDone = true;
            m_hud.SetTutorialText(null);
        }
    }

    public override void UpdateTargeting()
    {
        base.UpdateTargeting();

        if (!m_bDone)
        {
            // Once a target has been picked, the go hint is set on every call until the ram lands.
            if (m_bPickedTarget)
            {
                m_hud.SetTutorialText(m_goMessage);
            }
            else if (m_touchControl.WhipGrabbed)
            {
                if (this.NumValidTargets > 0)
                {
                    m_hud.SetTutorialText(m_liftMessage);
                }
                else
                {
                    m_hud.SetTutorialText(null);
                }
            }
            else
            {
                // The pick is latched only while the whip is not grabbed. The go hint then appears
                // from the next call onwards, because this branch shows nothing once
                // m_bPickedTarget is set.
                if (this.NumPickedTargets > 0)
                {
                    m_bPickedTarget = true;
                }

				if ((!m_bPickedTarget) && (this.NumValidTargets > 0)) 
				{
					m_hud.SetTutorialText (m_tapMessage);
				}
            }
        }
    }

    public override string GetHudPromptPrefsString()
    {
        return "RamPromptShown";
    }

    public override string GetHudPromptStringName()
    {
        return "RAM_PROMPT";
    }

    public override string GetHudSpriteName()
    {
        return "UiHudRam";
    }
}
