/*
 * The front end's leaderboard screen: its UILeaderboardEntry rows, top first, show the best scores
 * of the TV rating leaderboard, filled again each time the screen gets the focus. The row that
 * holds the local player's score is marked as the player's.
 */
using UnityEngine;

[AddComponentMenu("Bandits UI/Leaderboard Panel")]
public class UILeaderboardPanel : UIFrontEndPanel
{
	public string m_sLeaderboardName = "TopTVRating";

	private UILeaderboardEntry[] m_entries = null;

	public override void Awake()
	{
		base.Awake();
		m_entries = GetComponentsInChildren<UILeaderboardEntry>(true);
	}

	public override void OnFrontEndFocus()
	{
		base.OnFrontEndFocus();
		RefreshPageContents();
	}

	public override void RefreshPageContents()
	{
		for (int i = 0; i < m_entries.Length; i++)
		{
			ZalnoviaSocial.User user = ZalnoviaSocial.Get.GetScoreUser(m_sLeaderboardName, i);
			m_entries[i].SetDisplay(m_sLeaderboardName, i, user != null && user == ZalnoviaSocial.Get.localUser);
		}
	}
}
