/*
 * The front end's objectives screen: a row per active objective slot of the ObjectivesManager, with
 * the objective's description and its progress (its count against the target, or done; an empty
 * slot shows nothing), and how many of all the objectives are done. Filled each time the screen
 * gets the focus.
 */
using UnityEngine;

[AddComponentMenu("Bandits UI/Objectives Panel")]
public class UIObjectivesPanel : UIFrontEndPanel
{
	private const string k_sFrontEndSheet = "FrontEnd";

	public UILabel[] m_descriptionLabels = null;	// one per active objective slot
	public UILabel[] m_progressLabels = null;
	public UILabel m_completedLabel = null;

	public override void OnFrontEndFocus()
	{
		base.OnFrontEndFocus();
		RefreshPageContents();
	}

	public override void RefreshPageContents()
	{
		ObjectivesManager objectives = ZalnoviaSingleton<ObjectivesManager>.Get;
		for (int i = 0; i < m_descriptionLabels.Length; i++)
		{
			Objective objective = objectives.GetActiveObjective(i);
			m_descriptionLabels[i].text = (objective != null) ? objective.description : "";
			if (objective == null)
			{
				m_progressLabels[i].text = "";
			}
			else if (objective.isCompleted)
			{
				m_progressLabels[i].text = ZalnoviaCore.Localise("OBJECTIVE_DONE", k_sFrontEndSheet);
			}
			else
			{
				m_progressLabels[i].text = string.Format(ZalnoviaCore.Localise("OBJECTIVE_PROGRESS_FORMAT", k_sFrontEndSheet), objective.progress, objective.m_nTargetValue);
			}
		}
		m_completedLabel.text = string.Format(ZalnoviaCore.Localise("OBJECTIVES_COMPLETED_FORMAT", k_sFrontEndSheet), objectives.CalculateCompletedObjectives(), objectives.TotalObjectivesCount());
	}
}
