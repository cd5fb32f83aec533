/*
 * Base of the objectives that sit as components on the ObjectivesManager's object. An objective
 * follows one named stat (m_sSimpleCounterString) from StatsManager: its progress is how far that
 * stat has moved since the objective was activated (or, for single-run objectives, since the run
 * started), up to m_nTargetValue. Progress, the activation point and whether the completion has
 * been scored are kept with the player's progress under the objective's unique ID.
 */
using UnityEngine;

public class Objective : MonoBehaviour
{
	protected const string k_sObjectivesSheet = "Objectives";
	const string k_sSaveKeyPrefix = "Objective_";

	public string m_sUniqueID;
	public string m_sDescription;
	public string m_sSimpleCounterString;
	public int m_nTargetValue = 1;
	public int m_nPlayerRankDependency = 0;
	public string m_sObjectiveCompleteDependency;
	/// <summary>
	/// A vehicle name ("A_TEAM_VAN") or kind ("BOAT", "TANK", "COP_CAR") that progress counts in;
	/// empty counts in any vehicle. A named vehicle must also have been bought before activation.
	/// </summary>
	public string m_vehicleType;
	public bool m_bIsSingleRun = false;

	int m_nInitialValue = 0;
	int m_nCurrentValue = 0;
	bool m_bHasBeenScored = false;
	bool m_bHasBeenActivated = false;
	bool m_bIsValidVehicle = true;

	protected int initialValue
	{
		get { return m_nInitialValue; }
		set { m_nInitialValue = value; }
	}

	protected int currentValue
	{
		get { return m_nCurrentValue; }
		set { m_nCurrentValue = value; }
	}

	public string uniqueID { get { return m_sUniqueID; } }
	public bool isSingleRun { get { return m_bIsSingleRun; } }
	public int playerRankDependency { get { return m_nPlayerRankDependency; } }
	public string requiredVehicleType { get { return m_vehicleType; } }
	public string objectiveCompleteDependency { get { return m_sObjectiveCompleteDependency; } }
	public bool isCompleted { get { return m_nCurrentValue >= m_nTargetValue; } }
	public int progress { get { return m_nCurrentValue; } }
	public bool hasBeenScored { get { return m_bHasBeenScored; } }

	public bool isValidVehicle
	{
		get { return m_bIsValidVehicle; }
		set { m_bIsValidVehicle = value; }
	}

	public virtual string description
	{
		get { return string.Format(ZalnoviaCore.Localise(m_sDescription, k_sObjectivesSheet), m_nTargetValue); }
	}

	void Awake()
	{
		string sKey = k_sSaveKeyPrefix + m_sUniqueID;
		m_nInitialValue = ZalnoviaPlayerPrefs.GetInt(sKey + "_Initial", 0);
		m_nCurrentValue = ZalnoviaPlayerPrefs.GetInt(sKey + "_Current", 0);
		m_bHasBeenScored = ZalnoviaPlayerPrefs.GetInt(sKey + "_Scored", 0) == 1;
		m_bHasBeenActivated = ZalnoviaPlayerPrefs.GetInt(sKey + "_Activated", 0) == 1;
	}

	/// <summary>
	/// Called each time the objective takes an active slot. The first activation starts counting
	/// from the stat's present value; later ones keep the saved progress.
	/// </summary>
	public virtual void ActivateObjective()
	{
		if (!m_bHasBeenActivated)
		{
			m_bHasBeenActivated = true;
			RestartObjective();
			SaveProgress();
		}
	}

	/// <summary>
	/// Starts counting again from the stat's present value (single-run objectives at each run).
	/// </summary>
	public virtual void RestartObjective()
	{
		initialValue = ZalnoviaSingleton<StatsManager>.Get.GetInt(m_sSimpleCounterString, 0);
		currentValue = 0;
	}

	public virtual void UpdateProgressInt(string key, int value)
	{
		if (key == m_sSimpleCounterString)
		{
			currentValue = System.Math.Min(value - initialValue, m_nTargetValue);
		}
	}

	public void OnEnterVehicle(string sVehicleName, string sVehicleType)
	{
		m_bIsValidVehicle = string.IsNullOrEmpty(m_vehicleType) || m_vehicleType == sVehicleName || m_vehicleType == sVehicleType;
	}

	public void ScoreCompleted()
	{
		m_bHasBeenScored = true;
		SaveProgress();
	}

	public void ResetProgress()
	{
		m_nInitialValue = 0;
		m_nCurrentValue = 0;
		m_bHasBeenScored = false;
		m_bHasBeenActivated = false;
		m_bIsValidVehicle = true;
		SaveProgress();
	}

	public void SaveProgress()
	{
		string sKey = k_sSaveKeyPrefix + m_sUniqueID;
		ZalnoviaPlayerPrefs.SetInt(sKey + "_Initial", m_nInitialValue);
		ZalnoviaPlayerPrefs.SetInt(sKey + "_Current", m_nCurrentValue);
		ZalnoviaPlayerPrefs.SetInt(sKey + "_Scored", m_bHasBeenScored ? 1 : 0);
		ZalnoviaPlayerPrefs.SetInt(sKey + "_Activated", m_bHasBeenActivated ? 1 : 0);
	}
}
