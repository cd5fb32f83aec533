/*
 * Keeps the player's rank number, level-up reward text and circular progress bar in step with
 * GameManager. Awake subscribes to the rank and points events, and OnDestroy unsubscribes while
 * the singleton still exists. The events trigger an animated redraw, while Awake and OnEnable
 * redraw without animation. Each redraw runs as a coroutine.
 */
using UnityEngine;

[AddComponentMenu("Bandits UI/Rank Panel")]
public class UIRankPanel : MonoBehaviour 
{
	const string k_sSheetTitle = "FrontEnd";
			
	public UILabel m_rankLabel;
	public UILabel m_rewardLabel;
	public UICircularBar m_rankProgressBar;
	
	// Use this for initialization
	void Awake () 
	{
		RefreshDisplay(false);
		
		ZalnoviaSingleton<GameManager>.Get.PlayerRankChanged += OnPlayerRankChanged;
		ZalnoviaSingleton<GameManager>.Get.PointsEarnedThisRankChanged += OnPointsEarnedThisRankChanged;
	}
	
	void OnEnable()
	{
		RefreshDisplay(false);
	}
	
	void OnDestroy() 
	{
		if (ZalnoviaSingleton<GameManager>.Exists)
		{
			ZalnoviaSingleton<GameManager>.Get.PlayerRankChanged -= OnPlayerRankChanged;
			ZalnoviaSingleton<GameManager>.Get.PointsEarnedThisRankChanged -= OnPointsEarnedThisRankChanged;
		}
	}

	void OnPlayerRankChanged(int rank)
	{
		RefreshDisplay(true);
	}	
	
	void OnPointsEarnedThisRankChanged(int rank)
	{
		RefreshDisplay(true);
	}
			
	public void RefreshDisplay(bool bAnimated)
	{
		// StartCoroutine needs an active object, so inactive panels skip the redraw; OnEnable
		// redraws them later.
		bool bActiveInHierarchy = gameObject.activeInHierarchy;
		if (bActiveInHierarchy)
			StartCoroutine(DoRefreshDisplay(bAnimated));
	}
	
	
	System.Collections.IEnumerator DoRefreshDisplay(bool bAnimated)
	{
		int rank = ZalnoviaSingleton<GameManager>.Get.PlayerRank;
		int pointsToNextRank = ZalnoviaSingleton<GameManager>.Get.GetPointsToNextRank();
		int pointsEarnedThisRank = ZalnoviaSingleton<GameManager>.Get.PointsEarnedThisRank;
		
		if (m_rankProgressBar != null) 
		{
			if (bAnimated)
			{
				// Rising points animate straight up. Otherwise, as after a rank change, the bar
				// fills, waits its fill time, snaps to 0 and regrows with the new segment count.
				// Going from 8 points to 2, it fills, drops to 0 and then rises to 2.
				if (pointsEarnedThisRank > m_rankProgressBar.GetValue())
				{
					m_rankProgressBar.SetNumSegments(pointsToNextRank, true);
					m_rankProgressBar.SetValue(pointsEarnedThisRank, true);
				}
				else
				{
					m_rankProgressBar.SetValue(pointsToNextRank, true);

					yield return new WaitForSeconds(m_rankProgressBar.m_fFillTime);

					m_rankProgressBar.SetValue(0f, false);
					m_rankProgressBar.SetNumSegments(pointsToNextRank, true);
					m_rankProgressBar.SetValue(pointsEarnedThisRank, true);
				}
			}
			else
			{
				m_rankProgressBar.SetNumSegments(pointsToNextRank, bAnimated);
				m_rankProgressBar.SetValue(pointsEarnedThisRank, bAnimated);
			}
		}
	
		if (m_rankLabel != null)
			m_rankLabel.text = rank.ToString();
			
		// The reward is read from the ranks entry at the current rank number.
		if (m_rewardLabel != null)
			m_rewardLabel.text = 
				string.Format(ZalnoviaCore.Localise("LEVEL_UP_REWARD_FORMAT", k_sSheetTitle),
					ZalnoviaSingleton<GameManager>.Get.m_ranks[rank].m_nReward.ToString());
					
		yield return null;
	}
}
