/*
 * Marks where a roadblock may be placed on a track tile: the barrier point, the points the
 * roadblock vehicles stand on, and the trigger that keeps traffic out while it is active (or the
 * scene parent whose tagged children are those triggers).
 */
using UnityEngine;

public class RoadblockPoint : MonoBehaviour
{
	public GameObject m_roadblockBarrierPoint;
	public GameObject[] m_roadblockVehiclePoints;
	public GameObject m_noTrafficTrigger;
	public Transform m_roadblockSceneParent;
}
