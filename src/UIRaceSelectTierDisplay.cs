/*
 * Shows a summary of one race tier: a localised title with the tier number, a localised tier name,
 * a "done / total" count and a tick when every race is finished. SetDisplay scans the tier's races
 * in order and stops at the first one that is not completed.
 */
using UnityEngine;

[AddComponentMenu("Bandits UI/Race Select Tier Display")]
public class UIRaceSelectTierDisplay : MonoBehaviour 
{
	const string k_sLanguageSheet = "FrontEnd";
	
	public UILabel m_titleLabel;
	public UILabel m_nameLabel;
	public UILabel m_completionLabel;
	public UISprite m_completedTick;
	public Color m_completeTickColour;
	public Color m_incompleteTickColour;
	public Color m_completeTickBackgroundColour;
	public Color m_currentTickBackgroundColour;
	public Color m_incompleteTickBackgroundColour;
	
	GameManager.RaceModeTier m_raceTier;
	public GameManager.RaceModeTier raceTier
	{
		get { return m_raceTier; }
	}
	
	void Awake () 
	{
	}
	
	void Start () 
	{
	}
	
	public void SetDisplay(GameManager.RaceModeTier raceTier)
	{
		m_raceTier = raceTier;
		
		if (raceTier != null) 
		{
			// Only the unbroken run of completed races from index 0 is counted, so completed,
			// incomplete, completed shows "1 / 3".
			int progression = 0;
			int nextCompleted = -1;
			for(int i = 0; i < raceTier.m_races.Length; i++) 
			{
				if (raceTier.GetRaceDetails(i).isCompleted)
					progression++;
				else
				{
					nextCompleted = i;
					break;
				}
			}
		
			if (m_titleLabel != null)
				m_titleLabel.text = string.Format(ZalnoviaCore.Localise("RACE_TIER_FORMAT", k_sLanguageSheet), raceTier.m_nTier);	
				
			if (m_nameLabel != null)
				m_nameLabel.text = ZalnoviaCore.Localise(raceTier.tierName, k_sLanguageSheet);
			
			if (m_completionLabel != null)
				m_completionLabel.text = string.Format("{0} / {1}", progression, raceTier.m_races.Length);
				
			// nextCompleted stays -1 only if no incomplete race was found, including a tier with
			// no races.
			bool bHasAllTicks = nextCompleted == -1;
			if (m_completedTick != null)
				NGUITools.SetActive(m_completedTick.gameObject, bHasAllTicks);
		}
	}
}
