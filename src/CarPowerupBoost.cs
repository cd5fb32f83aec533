/*
 * Boosts the player car: it targets only the player with closest picking, so tapping the player
 * and ending targeting applies one boost. EffectTarget derives boost speed values from the
 * target's own and enables the boost for Duration, and UpdateTargeting adds a HUD countdown.
 */
using UnityEngine;


public class CarPowerupBoost : CarPowerupActive
{
	public float Duration
	{
		get;
		set;
	}

	public float TopSpeedScale
	{
		get;
		set;
	}

	public float AccelTimeScale
	{
		get;
		set;
	}


	/// <summary>
	/// Default values: a top speed of 50 gives a boost top speed of 70, and an acceleration time of
	/// 2 becomes 1.4, for 5 seconds.
	/// </summary>
	public CarPowerupBoost(GameObject oParent, int nNumPowerupUses) : base(oParent, nNumPowerupUses)
	{
		// Default Boost Params
		Duration = 5.0f;
		TopSpeedScale = 1.4f;
		AccelTimeScale = 0.7f;
	}

	public override ETargetType GetTargetType()
	{
		return ETargetType.k_ePlayer;
	}

	public override EPickType GetPickType()
	{
		return EPickType.k_eClosest;
	}

	/// <summary>
	/// Only hit icons are hidden; select icons still appear while selecting.
	/// </summary>
	protected override bool ShowTargetHitIcons()
	{
		return false;
	}

	protected override void EffectTarget(Target oTarget)
	{
		CarPhysics oTargetPhysics = oTarget.m_carPhysics;

		oTargetPhysics.m_fBoostTopSpeed = oTargetPhysics.m_fTopSpeed * TopSpeedScale;
		oTargetPhysics.m_fBoostTopSpeedAccelTime = oTargetPhysics.TopSpeedAccelTime * AccelTimeScale;

		oTargetPhysics.EnableBoost(Duration);
	}

	public override void UpdateTargeting()
	{
		base.UpdateTargeting();

		// Reads this car's remaining boost, not the target's, and shows the timer only while time
		// remains.
		float fTimeRemaining = m_carPhysics.BoostTimeRemaining;

		IngameHUD oHUD = LevelManager.Get.GetIngameHUD();
		if (oHUD != null)
		{
			oHUD.EnableTimer(fTimeRemaining > 0.0f);
			if (fTimeRemaining > 0.0f)
			{
				oHUD.SetTimer(fTimeRemaining, Duration);
			}
		}
	}

	public override string GetHudPromptPrefsString()
	{
		return "BoostPromptShown";
	}

	public override string GetHudPromptStringName()
	{
		return "BOOST_PROMPT";
	}

	public override string GetHudSpriteName()
	{
		return "UiHudNitro";
	}
}
