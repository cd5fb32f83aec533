/*
 * Keeps up to three active objectives, chosen from the Objective components on the same
 * GameObject, and feeds them progress from integer stat updates. Awake gathers the objectives and
 * allocates the slot array. Start then subscribes to StatsManager and fills the slots, which
 * relies on Unity running Awake first. When a stat update completes an objective, a coroutine
 * shows a HUD bulletin, and shared state keeps these popups one at a time. Scoring marks completed
 * slots and reports them to GameManager. A later RefreshActiveObjectivesList frees the scored
 * slots and refills them in component order with objectives that pass the rank, vehicle and
 * prerequisite checks.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ObjectivesManager : ZalnoviaSingleton<ObjectivesManager>
{
    /// <summary>
    /// Size of the slot array; every slot loop and the range check in GetActiveObjective use this.
    /// </summary>
    public const int k_maxActiveObjectives = 3;

    /// <summary>
    /// Every Objective component on this GameObject, in component order; that order decides which
    /// objectives fill free slots first.
    /// </summary>
    Objective[] m_objectives = null;
    /// <summary>
    /// The active slots; a null entry is an empty slot, and an objective stays in its slot until it
    /// is scored and a refresh frees it.
    /// </summary>
    Objective[] m_activeObjectives = null;

    /// <summary>
    /// True while a completion bulletin is on screen; queued ShowObjectiveComplete coroutines wait
    /// on it so their popups don't overlap.
    /// </summary>
    bool m_bDisplayingCompleteBulletin = false;

    //---Initialisation---
    void Awake()
    {
        //find all the objectives
        m_objectives = gameObject.GetComponents<Objective>();

        m_activeObjectives = new Objective[k_maxActiveObjectives];
    }
    void Start()
    {
        // Every integer stat change now reaches StatsUpdateInt; the refresh that follows picks the
        // first active set.
        ZalnoviaSingleton<StatsManager>.Get.UpdateInt += StatsUpdateInt;

        //sync up
        RefreshActiveObjectivesList();
    }
    //-------

    public int ScoreCompletedObjectives()
    {
        // m_objectives is only null before Awake has run.
        if (m_objectives == null) return 0;

        int numCompleted = 0;
        for (int i = 0; i < k_maxActiveObjectives; ++i)
        {
            Objective activeObjective = m_activeObjectives[i];
            // A slot is scored at most once; it is not emptied here, and it stays occupied until
            // the next RefreshActiveObjectivesList sees it completed and scored. Example: slots
            // [completed unscored, in progress, null] return 1.
            if (activeObjective != null && activeObjective.isCompleted && !activeObjective.hasBeenScored)
            {
                activeObjective.ScoreCompleted();
                ZalnoviaSingleton<GameManager>.Get.RegisterCompletedObjective(activeObjective);
                numCompleted++;
            }
        }
        return numCompleted;
    }

    /// <summary>
    /// Returns true for completed slots even after they are scored, until a refresh frees them.
    /// </summary>
    public bool HaveAnyActiveObjectivesBeenCompleted()
    {
        if (m_objectives == null) return false;

        for (int i = 0; i < k_maxActiveObjectives; ++i)
        {
            Objective activeObjective = m_activeObjectives[i];
            if (activeObjective != null && activeObjective.isCompleted)
            {
                return true;
            }
        }
        return false;
    }

    public void RefreshActiveObjectivesList()
    {
        if (m_objectives == null) return;

        // Until Tutorial.CompletedRun2 is set, every slot is emptied and nothing is active.
        if (!Tutorial.CompletedRun2)
        {
            for (int i = 0; i < k_maxActiveObjectives; ++i)
            {
                m_activeObjectives[i] = null;
            }

            return;
        }

        // The cursor is shared across slots, so each search resumes after the last pick. Example:
        // objectives [A,B,C,D], slots [null,X,null], A fails and B passes: slot 0 gets B, and slot
        // 2 starts testing at C.
        int nextTestObjective = 0;
        for (int i = 0; i < k_maxActiveObjectives; ++i)
        {
            //Unactivate completed objectives already scored
            if (m_activeObjectives[i] != null && m_activeObjectives[i].isCompleted && m_activeObjectives[i].hasBeenScored)
            {
                m_activeObjectives[i] = null;
            }

            //Need a new Objective for that index?
            if (m_activeObjectives[i] == null)
            {
                //Walk the unactivated objectives to find a new one to activate
                for (; nextTestObjective < m_objectives.Length; ++nextTestObjective)
                {
                    //Rules for adding new objectives:
                    if (CanObjectiveBeActivated(m_objectives[nextTestObjective]))
                    {
                        m_activeObjectives[i] = m_objectives[nextTestObjective];
                        // ActivateObjective is called once, at the moment the objective enters a
                        // slot.
                        m_activeObjectives[i].ActivateObjective();

                        // The break skips the loop's own increment, so the cursor is advanced by
                        // hand past the chosen objective.
                        ++nextTestObjective;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// An index outside 0..2 returns null, the same as an empty slot.
    /// </summary>
    public Objective GetActiveObjective(int index)
    {
        //assumes only 3 active
        if (index >= 0 && index < k_maxActiveObjectives)
        {
            return m_activeObjectives[index];
        }
        return null;
    }

    void StatsUpdateInt(System.Object sender, StatsManager.StatsEventArgs<int> e)
    {
        string key = e.Key;
        int value = e.Value;

        //certain objectives are only counted when you're alive
        if (!LevelManager.IsValid || LevelManager.GetPlayer1CarPhysics().IsAlive || key == "TimesReachedMaxWanted")
        {
            // Race levels never advance objectives.
            if (!LevelManager.IsValid || ZalnoviaSingleton<GameManager>.Get.CurrentLevelType != GameManager.ELevelType.k_eRace)
            {
                for (int i = 0; i < k_maxActiveObjectives; ++i)
                {
                    //ignore invalid vehicles (e.g. complete with a taxi, but currently selected car doesn't count)
                    if (m_activeObjectives[i] != null && !m_activeObjectives[i].isCompleted && m_activeObjectives[i].isValidVehicle)
                    {
                        m_activeObjectives[i].UpdateProgressInt(key, value);

                        //Check completion
                        if (m_activeObjectives[i].isCompleted)
                        {
                            // Several completions in one update each start a coroutine; they queue
                            // on m_bDisplayingCompleteBulletin.
                            StartCoroutine(ShowObjectiveComplete(m_activeObjectives[i]));
                        }
                    }
                }
            }
        }
    }

    public IEnumerator ShowObjectiveComplete(Objective objective)
    {
        // Outside play state or without a HUD, no popup is shown and the flag is left untouched.
        if (LevelManager.IsValid && LevelManager.State == LevelManager.ELevelState.k_ePlaying && LevelManager.Get.GetIngameHUD())
        {
            //prevent multiple popups
            while (m_bDisplayingCompleteBulletin || LevelManager.Get.GetIngameHUD().IsShowingBulletinText())
                yield return null;

            m_bDisplayingCompleteBulletin = true;
            LevelManager.Get.GetIngameHUD().SetBulletinText(ZalnoviaCore.Localise("OBJECTIVE_COMPLETE_TITLE", "FrontEnd"), objective.description);
            LevelManager.Get.DoSlowMotion(true, false);
            // The bulletin and the slow-motion call last two seconds before the text is cleared.
            yield return new WaitForSeconds(2.0f);

            // The level may have ended during the wait, so validity is checked again before
            // touching the HUD.
            if (LevelManager.IsValid && LevelManager.Get.GetIngameHUD())
            {
                LevelManager.Get.GetIngameHUD().SetBulletinText(null, null);
            }

            // Cleared even when the HUD is gone, so waiting coroutines can proceed.
            m_bDisplayingCompleteBulletin = false;
        }
    }

    /// <summary>
    /// Only single-run objectives sitting in slots restart; other objectives keep their progress
    /// across runs.
    /// </summary>
    public void ResetPerRunObjectives()
    {
        for (int i = 0; i < k_maxActiveObjectives; ++i)
        {
            if (m_activeObjectives[i] != null && m_activeObjectives[i].isSingleRun)
            {
                m_activeObjectives[i].RestartObjective();
            }
        }
    }

    /// <summary>
    /// After every objective is reset and every slot emptied, the refresh applies the current
    /// tutorial, rank and vehicle rules from scratch.
    /// </summary>
    public void ResetProgress()
    {
        //reset progress on all objectives
        for (int i = 0; i < m_objectives.Length; ++i)
        {
            m_objectives[i].ResetProgress();
        }
        for (int i = 0; i < k_maxActiveObjectives; ++i)
        {
            m_activeObjectives[i] = null;
        }

        RefreshActiveObjectivesList();
    }

    public void SaveProgress()
    {
        //Save progress on all objectives
        for (int i = 0; i < m_objectives.Length; ++i)
        {
            m_objectives[i].SaveProgress();
        }
    }

    //Can the player activate this Objective in their currently active set?
    bool CanObjectiveBeActivated(Objective objective)
    {
        // A completed objective can be reactivated only while it is still unscored.
        if (objective.isCompleted && objective.hasBeenScored)
        {
            return false;
        }
        // The player's rank must reach the objective's rank dependency.
        if (ZalnoviaSingleton<GameManager>.Get.PlayerRank < objective.playerRankDependency)
        {
            return false;
        }
        string vehicleDependency = objective.requiredVehicleType;
        if (!String.IsNullOrEmpty(vehicleDependency))
        {
            GameManager.VehicleDef vehicleDef = ZalnoviaSingleton<GameManager>.Get.GetNamedVehicle(vehicleDependency);
            // A vehicle name GetNamedVehicle doesn't find does not block activation; only a known,
            // unpurchased vehicle does.
            if (vehicleDef != null && !vehicleDef.hasBeenPurchased)
            {
                return false;
            }
        }
        string requiredObjective = objective.objectiveCompleteDependency;
        if (!String.IsNullOrEmpty(requiredObjective))
        {
            Objective prereq = FindObjective(requiredObjective);
            // An unknown prerequisite ID likewise does not block; only a found, incomplete
            // prerequisite does.
            if (prereq != null && !prereq.isCompleted)
            {
                return false;
            }
        }

        //Already active!
        for (int i = 0; i < k_maxActiveObjectives; ++i)
        {
            if (m_activeObjectives[i] == objective)
            {
                return false;
            }
        }

        //Passed the activation checks!
        return true;
    }

    public int TotalObjectivesCount()
    {
        return m_objectives.Length;
    }

    /// <summary>
    /// Linear search that returns the first objective whose uniqueID matches.
    /// </summary>
    Objective FindObjective(string objectiveID)
    {
        if (m_objectives == null) return null;

        for (int i = 0; i < m_objectives.Length; ++i)
        {
            if (m_objectives[i].uniqueID == objectiveID)
            {
                return m_objectives[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The type string defaults to the vehicle name; swap-manager boat, bonus and cop-car vehicles
    /// map to fixed type strings instead. Example: in a boat, OnEnterVehicle gets (name, "BOAT").
    /// </summary>
    public void OnVehicleChanged()
    {
        string sVehicleName = ZalnoviaSingleton<GameManager>.Get.GetCurrentVehicleDef().m_sName;
        string sVehicleType = sVehicleName;
        if (VehicleSwapManager.IsValid)
        {
            switch (VehicleSwapManager.Get.VehicleType)
            {
                case VehicleSwapManager.EVehicleType.k_eBoat:
                    sVehicleType = "BOAT";
                    break;
                case VehicleSwapManager.EVehicleType.k_eBonus:
                    sVehicleType = "TANK";
                    break;
                case VehicleSwapManager.EVehicleType.k_eCopCar:
                    sVehicleType = "COP_CAR";
                    break;
            }
        }

        for (int i = 0; i < k_maxActiveObjectives; ++i)
        {
            if (m_activeObjectives[i] != null)
            {
                //make sure objectives derived from vehicle progress are valid
                m_activeObjectives[i].OnEnterVehicle(sVehicleName, sVehicleType);
            }
        }
    }

    /// <summary>
    /// Makes every active objective accept progress again, whatever vehicle it was last flagged
    /// against.
    /// </summary>
    public void ResetValidVehicleState()
    {
        for (int i = 0; i < k_maxActiveObjectives; ++i)
        {
            if (m_activeObjectives[i] != null)
            {
                m_activeObjectives[i].isValidVehicle = true;
            }
        }
    }

    //"<uniqueID>_TargetValue.<value>" format
    public void SetAttribute(string sArgument)
    {
        // Splits at the first '.'. Example: "OBJ1_TargetValue.25" sets the target of every
        // objective with uniqueID OBJ1 to 25. Input without '.' is ignored, and a non-numeric
        // remainder makes Int32.Parse throw.
        int index = sArgument.IndexOf('.');
        if (index != -1)
        {
            string objectiveName = sArgument.Substring(0, index);
            string featureName = sArgument.Substring(index + 1);

            for (int i = 0; i < m_objectives.Length; ++i)
            {
                if (objectiveName == m_objectives[i].uniqueID + "_TargetValue")
                {
                    m_objectives[i].m_nTargetValue = Int32.Parse(featureName);
                }
            }
        }
    }

    /// <summary>
    /// Counts completed and scored objectives across the whole list, including ones no longer in a
    /// slot.
    /// </summary>
    public int CalculateCompletedObjectives()
    {
        int numCompleted = 0;
        for (int i = 0; i < m_objectives.Length; ++i)
        {
            Objective objective = m_objectives[i];
            if (objective.isCompleted && objective.hasBeenScored)
            {
                numCompleted++;
            }
        }
        return numCompleted;
    }

}
