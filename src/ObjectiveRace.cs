/*
 * Counts progress on its counter, capped at the target, but only while level play time is under
 * the time limit. Its description can include the target and the limit.
 */
using UnityEngine;

[AddComponentMenu("Objectives/Objective Race")]
public class ObjectiveRace : Objective 
{
    public float m_fTimeLimit = 100f;

    public ObjectiveRace()
    {
        m_bIsSingleRun = true;
    }

    public override string description { 
        get { 
            // A target of 1 uses the localised text as it is. Otherwise the text is formatted with
            // the target as {0} and the time limit as {1}.
            if (m_nTargetValue == 1)
            {
                return ZalnoviaCore.Localise(m_sDescription, k_sObjectivesSheet);
            }
            else
            {
                return string.Format(ZalnoviaCore.Localise(m_sDescription, k_sObjectivesSheet), m_nTargetValue, m_fTimeLimit);
            } 
        } 
    }

    override public void UpdateProgressInt(string key, int value)
    {
        // Updates that arrive at or after the limit are ignored, so the last value before the
        // limit stands.
        if (key == m_sSimpleCounterString && LevelManager.PlayTime < m_fTimeLimit)
        {
            currentValue = System.Math.Min(value - initialValue, m_nTargetValue);
        }
    }
}
