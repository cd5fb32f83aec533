/*
 * Fills one race tile from a race tier and a race index: its number, icon, completed and
 * not-completed toggles, status labels and go button. SetDisplay does all the work and keeps the
 * tier and index for the read-only properties. Widgets on this object and its children are
 * collected in Start, or by SetDisplay if it runs first. They are then faded to m_fAlphaWhenLocked
 * for an unplayable race, or set to full alpha for a playable one.
 */
using UnityEngine;

[AddComponentMenu("Bandits UI/Race Info Display")]
public class UIRaceInfoDisplay : MonoBehaviour 
{
	const string k_sSheetTitle = "FrontEnd";
	const string k_sRaceIconTextureFormat = "UiFeImageRace{0}_{1}";
		
	public UILabel m_raceNumberLabel;
	public UILabel m_raceStatusLabel1;
	public UILabel m_raceStatusLabel2;
	public GameObject m_completedStuffToggle;
	public GameObject m_notCompletedStuffToggle;
	public UITexture m_raceIcon;
	
	public GameObject m_goButton;
	public UILabel m_goButtonLabel;
	public UISprite m_goButtonIcon;
	public UISprite m_goButtonLockedSprite;
	
	/// <summary>
	/// Alpha given to every collected widget while the race is not playable; the playable branch
	/// restores 1.
	/// </summary>
	public float m_fAlphaWhenLocked = 0.5f;
	
	GameManager.RaceModeTier m_raceTier;
	public GameManager.RaceModeTier raceTier
	{
		get { return m_raceTier; }
	}
	
	int m_nRaceIndex;
	public int raceIndex
	{
		get { return m_nRaceIndex; }
	}
	

	UIWidget[] m_widgets;

	
	void Awake () 
	{
	}
	
	// Use this for initialization
	void Start () 
	{
		m_widgets = gameObject.GetComponentsInChildren<UIWidget>();
	}
		
	public void SetDisplay(GameManager.RaceModeTier raceTier, int nRace)
	{
		m_raceTier = raceTier;
		m_nRaceIndex = nRace;
		// SetDisplay can run before Start, so the widgets are gathered here if Start has not
		// filled them yet.
		if (m_widgets == null)
			m_widgets = gameObject.GetComponentsInChildren<UIWidget>();
		
		if (raceTier != null) 
		{
			GameManager.RaceDetails raceDetails = raceTier.GetRaceDetails(m_nRaceIndex);
			if (raceDetails != null)
			{
				bool bCompleted = raceDetails.isCompleted;
		
				if (m_raceNumberLabel != null)
					m_raceNumberLabel.text = (m_nRaceIndex+1).ToString();
					
				if (m_raceIcon != null)
				{
					// Uses the tier number, or m_nUseIconsFromTier when the tier is 0 or below;
					// tier 2, index 0 gives "UiFeImageRace2_1".
					string sTexture = string.Format(k_sRaceIconTextureFormat, raceTier.m_nTier > 0 ? raceTier.m_nTier : raceTier.m_nUseIconsFromTier, m_nRaceIndex+1);
					NGUITools.SetTextureByName(m_raceIcon, sTexture);				
				}
				
				if (m_completedStuffToggle)
					NGUITools.SetActive(m_completedStuffToggle, bCompleted);
				if (m_notCompletedStuffToggle)
					NGUITools.SetActive(m_notCompletedStuffToggle, !bCompleted);		
	
				bool bPlayable = raceTier.IsRacePlayable(m_nRaceIndex);
				if (m_goButtonIcon)
					NGUITools.SetActive(m_goButtonIcon.gameObject, bPlayable);
				if (m_goButtonLockedSprite)
					NGUITools.SetActive(m_goButtonLockedSprite.gameObject, !bPlayable);
						
				if (bPlayable)
				{
					foreach(UIWidget widget in m_widgets)
						widget.alpha = 1f;
					
					// Both status labels must be assigned, otherwise neither is written.
					if (m_raceStatusLabel1 != null && m_raceStatusLabel2 != null)
					{
						// A completed playable race shows "RACE" and "COMPLETED"; an uncompleted
						// one shows its prize.
						if (bCompleted) 
						{
							m_raceStatusLabel1.text = ZalnoviaCore.Localise("RACE", k_sSheetTitle);
							m_raceStatusLabel2.text = ZalnoviaCore.Localise("COMPLETED", k_sSheetTitle);
						}
						else
						{
							m_raceStatusLabel1.text = ZalnoviaCore.Localise("PRIZE", k_sSheetTitle);
							m_raceStatusLabel2.text = raceDetails.m_reward.ToString();
						}
					}

					if (m_goButtonLabel)
						m_goButtonLabel.text = ZalnoviaCore.Localise("GO_BUTTON", k_sSheetTitle);
				}				
				else
				{
					foreach(UIWidget widget in m_widgets)
						widget.alpha = m_fAlphaWhenLocked;
					
					// A locked race always shows its prize, whether or not it is completed.
					if (m_raceStatusLabel1 != null && m_raceStatusLabel2 != null)
					{
						m_raceStatusLabel1.text = ZalnoviaCore.Localise("PRIZE", k_sSheetTitle);
						m_raceStatusLabel2.text = raceDetails.m_reward.ToString();
					}

					if (m_goButtonLabel)
						m_goButtonLabel.text = ZalnoviaCore.Localise("LOCKED_BUTTON", k_sSheetTitle);
				}	

			}
		}
	}
}
