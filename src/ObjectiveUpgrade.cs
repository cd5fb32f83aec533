/*
 * On activation, sets progress for an upgrade or purchase goal to 1 or 0. The choice comes from
 * the saved stats counter, the vehicle list and, optionally, one named vehicle's stat. On each
 * progress report, the base handling runs first. If the objective then counts as completed, it is
 * scored, registered with the game manager and saved.
 */
using UnityEngine;

[AddComponentMenu("Objectives/Objective Upgrade")]
public class ObjectiveUpgrade : Objective
{
    public ObjectiveUpgrade()
    {
    }

    override public void ActivateObjective()
    {
        GameManager.VehicleDef[] listVehicles = ZalnoviaSingleton<GameManager>.Get.GetVehicleList();
        int nCarsAvailable = listVehicles.Length;
        bool bSpecificCarMaxxed = false;
        int nTotalUpgrades = 0;
        // The total is the sum of every vehicle's stat level array lengths. For example, two
        // vehicles with three levels each give 6.
        foreach (GameManager.VehicleDef aVehicle in listVehicles)
        {
            nTotalUpgrades += aVehicle.m_carStatLevels.Length;
        }
        // The saved counter defaults to 0 when it has no stored value.
        initialValue = ZalnoviaSingleton<StatsManager>.Get.GetInt(m_sSimpleCounterString, 0);
        bool bAllCarsMaxxed = (initialValue == nTotalUpgrades);
        // A named vehicle checks only the stat that matches the counter key. Other keys, or a name
        // that finds no vehicle, leave the flag false.
        if (!string.IsNullOrEmpty(m_vehicleType))
        {
            GameManager.VehicleDef aVehicle = ZalnoviaSingleton<GameManager>.Get.GetNamedVehicle(m_vehicleType);
            if (aVehicle != null)
            {
                if (m_sSimpleCounterString == "SpeedUpgradesPurchased")
                {
                    if (aVehicle.m_speedStat.currentValue == aVehicle.m_speedStat.maxValue)
                    {
                        bSpecificCarMaxxed = true;
                    }
                }
                else if (m_sSimpleCounterString == "StrengthUpgradesPurchased")
                {
                    if (aVehicle.m_strengthStat.currentValue == aVehicle.m_strengthStat.maxValue)
                    {
                        bSpecificCarMaxxed = true;
                    }
                }
                else if (m_sSimpleCounterString == "HandlingUpgradesPurchased")
                {
                    if (aVehicle.m_handlingStat.currentValue == aVehicle.m_handlingStat.maxValue)
                    {
                        bSpecificCarMaxxed = true;
                    }
                }
            }
        }
        // Any one of these conditions gives 1. For example, with 4 vehicles and a saved
        // "CarsPurchased" count of 4, progress starts at 1.
        if (bAllCarsMaxxed || bSpecificCarMaxxed || (m_sSimpleCounterString.Contains("FullyUpgraded") && initialValue == 1) || (m_sSimpleCounterString == "CarsPurchased" && initialValue == nCarsAvailable))
        {
            currentValue = 1;
        }
        else
        {
            currentValue = 0;
        }
    }

    override public void UpdateProgressInt(string key, int value)
    {
        base.UpdateProgressInt(key, value);
        // Completion is checked after the base handling has applied the report.
        if (isCompleted)
        {
            ScoreCompleted();
            ZalnoviaSingleton<GameManager>.Get.RegisterCompletedObjective(this);
            SaveProgress();
        }
    }
}
