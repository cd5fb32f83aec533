/*
 * Base for swap listeners; OnPlaced is the rearm hook, empty by default.
 */
using UnityEngine;

public class VehicleSwapListenerBase : MonoBehaviour
{
	public virtual void OnPlaced()
	{
	}
}
