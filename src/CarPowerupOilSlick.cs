/*
 * Drops oil slicks for the player car: it targets only the player with closest picking, and each
 * effected target places a slick at the owning car's position and rotation on the current track
 * tile and plays a 3D sound. All instances share one static root that holds an OilSlickManager.
 */
using UnityEngine;


public class CarPowerupOilSlick : CarPowerupActive
{
	/// <summary>
	/// Created by the first instance to run the constructor; later instances reuse it.
	/// </summary>
	private static GameObject ms_oOilSlicksRoot = null;
	
	/// <summary>
	/// Field initializers run before the constructor body, so this name is set when CreateOilSlicks
	/// uses it.
	/// </summary>
	public string m_sOilSlickPrefab = "OilSlickA";
	
	public CarPowerupOilSlick(GameObject oParent, int nNumPowerupUses) : base(oParent, nNumPowerupUses)
	{
		if (ms_oOilSlicksRoot == null)
		{
			ms_oOilSlicksRoot = new GameObject("OilSlicks");
			ms_oOilSlicksRoot.transform.position = Vector3.zero;
			ms_oOilSlicksRoot.transform.rotation = Quaternion.identity;

			// Only the instance that creates the root builds slicks, and only when it has uses,
			// sized by its use count.
			if (nNumPowerupUses > 0)
			{
				OilSlickManager oOilSlickManager = ms_oOilSlicksRoot.AddComponent<OilSlickManager>();
				if (oOilSlickManager != null)
				{
					oOilSlickManager.CreateOilSlicks(nNumPowerupUses, m_sOilSlickPrefab);
				}
			}
		}
	}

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
		// Without a valid manager nothing is dropped, though EndTargeting still spends the use.
		if (OilSlickManager.IsValid == true)
		{
			Vector3 vPosition = m_transform.position;
			Quaternion oRotation = m_transform.rotation;

			TrackTile oTile = TileRandomiser.Get.CurrentTile;
			OilSlickManager.Get.DropOilSlick(oTile, vPosition, oRotation);

			ZalnoviaSingleton<AudioManager>.Get.PlaySound3d(AudioManager.SoundType.k_eOilSlick, vPosition, 0.0f);
		}
	}

	public override string GetHudPromptPrefsString()
	{
		return "OilSlickPromptShown";
	}

	public override string GetHudPromptStringName()
	{
		return "OIL_SLICK_PROMPT";
	}

	public override string GetHudSpriteName()
	{
		return "UiHudOil";
	}
}
