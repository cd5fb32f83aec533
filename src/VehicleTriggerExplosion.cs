/*
 * Sets explode timers on a list of vehicles when an object on layer 8 touches this trigger. Start
 * gathers the VehicleDamageController of each active vehicle in m_oVehiclesToExplode. The first
 * qualifying trigger or collision gives each gathered controller that is not already counting down
 * or exploded either a random or a fixed delay. It then reports a roadblock hit and adds to the
 * "RoadBlocksDestroyed" stat. This happens once until RestoreState clears m_bTriggered.
 */
using UnityEngine;

public class VehicleTriggerExplosion : RestoreBehaviour
{
    const int k_nNumVehicleDamageControllers = 4;

    public GameObject[] m_oVehiclesToExplode;

    /// <summary>
    /// Holds the controllers of active vehicles packed at the front, with null slots after them. A
    /// vehicle without the component also leaves a null.
    /// </summary>
    VehicleDamageController[] m_vehicleDamageControllers;

    bool m_bTriggered;

    public float m_fTimer = 1.0f;

    public bool m_bUseRandomTimer = true;
    public float m_fMinRandomTimer;
    public float m_fMaxRandomTimer = 1.0f;

    public override void SaveState()
    {
        
    }

    public override void RestoreState()
    {
        m_bTriggered = false;
    }

	void Start()
    {
        int nNumVehiclesToExplode = m_oVehiclesToExplode.Length;

        if (nNumVehiclesToExplode > 0)
        {
            UpdateVehicleDamageControllers(m_oVehiclesToExplode, nNumVehiclesToExplode);
        }
	}

    /// <summary>
    /// The array is sized only on the first call, and its length stays fixed after that. Active
    /// vehicles are copied to the front in order, and copying stops once nNumVehiclesToExplode have
    /// been taken; for example, [A active, B inactive, C active] gives [A, C, null].
    /// </summary>
    public void UpdateVehicleDamageControllers(GameObject[] oVehiclesToExplode, int nNumVehiclesToExplode)
    {
        int nNumTotalVehiclesToExplode = oVehiclesToExplode.Length;

        if (m_vehicleDamageControllers == null)
        {
            m_vehicleDamageControllers = new VehicleDamageController[nNumTotalVehiclesToExplode];
        }

        if (m_vehicleDamageControllers != null)
        {
            int nNumActiveVehicleDamageControllers = 0;
            int nNumVehicleDamageControllers = m_vehicleDamageControllers.Length;

            for (int i = 0; i < nNumTotalVehiclesToExplode; ++i)
            {
                if (oVehiclesToExplode[i].activeSelf)
                {
                    m_vehicleDamageControllers[nNumActiveVehicleDamageControllers] = oVehiclesToExplode[i].GetComponent<VehicleDamageController>();

                    nNumActiveVehicleDamageControllers++;
                }

                if (i == nNumVehicleDamageControllers || nNumActiveVehicleDamageControllers == nNumVehiclesToExplode)
                {
                    break;
                }
            }

            // Leftover slots are cleared so that controllers from an earlier call are not used
            // again.
            for (int i = nNumActiveVehicleDamageControllers; i < nNumVehicleDamageControllers; ++i)
            {
                m_vehicleDamageControllers[i] = null;
            }
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        // Collisions follow the same path as trigger entries.
        OnTriggerEnter(collision.collider);
    }

    void OnTriggerEnter(Collider cOtherCollider)
    {
        if (!m_bTriggered)
        {
            if (cOtherCollider.gameObject.layer == 8)
            {
                // The flag is set before the controllers are checked, so even a trigger with no
                // usable controllers is used up.
                m_bTriggered = true;

                if (m_vehicleDamageControllers != null)
                {
                    bool bRoadBlockTriggered = false;

                    int nNumVehicleDamageControllers = m_vehicleDamageControllers.Length;
                    for (int i = 0; i < nNumVehicleDamageControllers; ++i)
                    {
                        VehicleDamageController vehicleDamageController = m_vehicleDamageControllers[i];
                        if (vehicleDamageController != null)
                        {
                            // don't set the timer if it's already been triggered by another roadblock
                            // or it's already exploded
                            if (vehicleDamageController.ExplodeTimer > 0.0f || vehicleDamageController.Exploded)
                            {
                                continue;
                            }

                            // Both random bounds are clamped to at least 0, so with the defaults
                            // the delay is drawn between 0 and 1 s.
                            if (m_bUseRandomTimer)
                            {
                                // set a random explode timer
                                m_vehicleDamageControllers[i].ExplodeTimer = Random.Range(Mathf.Max(m_fMinRandomTimer, 0.0f), Mathf.Max(m_fMaxRandomTimer, 0.0f));
                            }
                            else
                            {
                                m_vehicleDamageControllers[i].ExplodeTimer = m_fTimer;
                            }

                            bRoadBlockTriggered = true;
                        }
                    }

                    // The level is notified and the stat increased only when at least one vehicle
                    // received a new timer.
                    if (bRoadBlockTriggered)
                    {
                        if (LevelManager.IsValid)
                        {
                            LevelManager.Get.RoadblockHit();
                        }

                        ZalnoviaSingleton<StatsManager>.Get.IncrementInt("RoadBlocksDestroyed", 1);
                    }
                }
            }
        }
    }
}
