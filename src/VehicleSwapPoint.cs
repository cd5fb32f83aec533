using UnityEngine;

/// <summary>
/// Put one on the scene for each position that you want a car to spawn at.
/// </summary>
public class VehicleSwapPoint : MonoBehaviour
{
	/// <summary>
	/// Set this on the asset prior to prefabbing to the type of vehicle that you want
	/// to swap into the scene at the prefabs location.
	/// </summary>
	public VehicleSwapManager.EVehicleType m_eVehicleType = VehicleSwapManager.EVehicleType.k_eNone;

	public VehicleSwapManager.EVehicleType VehicleType
	{
		get
		{
			return m_eVehicleType;
		}
	}
}
