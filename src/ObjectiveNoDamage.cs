/*
 * Counts progress on its counter from a start point that moves up whenever the player takes
 * damage, capped at the target value.
 */
using UnityEngine;

[AddComponentMenu("Objectives/Objective No Damage")]
public class ObjectiveNoDamage : Objective 
{
    public ObjectiveNoDamage()
    {
        m_bIsSingleRun = true;
    }

    override public void UpdateProgressInt(string key, int value)
    {
        if (key == m_sSimpleCounterString)
        {
            currentValue = System.Math.Min(value - initialValue, m_nTargetValue);
        }
        else if (key == "PlayerDamageTotal")
        {
            // Damage moves the start point up by the current progress. With start 0 and count 3,
            // the start becomes 3, so a count of 4 then shows 1.
            initialValue += currentValue;
        }
    }
}
