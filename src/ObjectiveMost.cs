/*
 * Keeps the highest value reported for its counter key, rather than a difference from a start
 * value.
 */
using UnityEngine;

[AddComponentMenu("Objectives/ObjectiveMost")]
public class ObjectiveMost : Objective 
{
    override public void RestartObjective()
    {
        initialValue = 0;
        currentValue = 0;
    }

    override public void UpdateProgressInt(string key, int value)
    {
        if (key == m_sSimpleCounterString)
        {
            // Reports of 3, then 7, then 5 leave the value at 7.
            currentValue = System.Math.Max(value, currentValue);
        }
    }
}
