/*
 * Counts progress on its counter within a window that lasts for the time limit. A count update
 * opens the window. If a later update comes after the window has ended, it opens a new window, and
 * the progress counted so far is added to the start value.
 */
using UnityEngine;

[AddComponentMenu("Objectives/Objective Timed")]
public class ObjectiveTimed : Objective 
{
    public float m_fTimeLimit = 100f;
    /// <summary>
    /// This is the play time after which the next count update opens a new window.
    /// </summary>
    private float m_fEndTime = 0f;

    public ObjectiveTimed()
    {
        m_bIsSingleRun = true;
    }

    public override string description { 
        get { 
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

    // Each run opens its own window with its first count.
    override public void RestartObjective()
    {
        base.RestartObjective();
        // Any play time of zero or more exceeds -1, so the first count update after a restart
        // opens a window.
        m_fEndTime = -1f;
    }

    override public void UpdateProgressInt(string key, int value)
    {
        if (key == m_sSimpleCounterString)
        {
            // With a limit of 100, a count at play time 150 sets the end to 250.
            if (LevelManager.PlayTime > m_fEndTime)
            {
                m_fEndTime = LevelManager.PlayTime + m_fTimeLimit;
                // With start 0 and progress 4 at count 4, the start becomes 4, so a count of 6
                // then shows 2.
                initialValue += currentValue;
            }
            currentValue = System.Math.Min(value - initialValue, m_nTargetValue);
        }
    }
}
