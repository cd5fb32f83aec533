// Stand-in for the Zalnovia social service (sign-in, leaderboards, achievements). No network: a
// log-in signs in the local player and raises NetworkLogInSuccess.
// Leaderboard scores are the ones held in `leaderboards` (none by default), with the local player's
// best reported score kept there in memory; achievement progress is recorded in `achievements`; the
// native screens are only logged.
using System.Collections.Generic;
using UnityEngine;

public class ZalnoviaSocial : MonoBehaviour
{
	[System.Flags]
	public enum ESocialProvider { k_eFacebook = 1, k_eGooglePlayGameServices = 2, k_eAll = 3 }

	public delegate void NetworkEventHandler(ESocialProvider eProvider);

	public class User
	{
		public string m_sName;
		public Texture2D ProfilePicture;
	}

	public class Score
	{
		public User m_user;
		public long m_nValue;
	}

	public static event NetworkEventHandler NetworkLogInSuccess;
	public static event NetworkEventHandler NetworkLogInFail;
	public static event NetworkEventHandler NetworkLogOut;

	public User localUser = new User { m_sName = "Player" };
	public readonly Dictionary<string, List<Score>> leaderboards = new Dictionary<string, List<Score>>();
	public readonly Dictionary<string, float> achievements = new Dictionary<string, float>();

	ESocialProvider m_eLoggedIn = 0;

	public static ZalnoviaSocial Get { get { return ZalnoviaService.Find<ZalnoviaSocial>(); } }

	public bool IsLoggedIn(ESocialProvider eProvider)
	{
		return (m_eLoggedIn & eProvider) == eProvider;
	}

	public void LogIn(ESocialProvider eProvider, bool bSilent, bool bForce)
	{
		m_eLoggedIn |= eProvider;
		Debug.Log("Social: " + localUser.m_sName + " signed in to " + eProvider);
		if (NetworkLogInSuccess != null)
		{
			NetworkLogInSuccess(eProvider);
		}
	}

	public void ShowNativeLeaderboardUI(string sLeaderboard, ESocialProvider eProvider)
	{
		Debug.Log("Social: no native leaderboard screen here (" + sLeaderboard + ")");
	}

	public void ShowNativeAchievementsUI(ESocialProvider eProvider)
	{
		Debug.Log("Social: no native achievements screen here");
	}

	// Keeps the highest progress (percent) reported for the achievement.
	public void ReportAchievement(string sAchievement, float fPercent)
	{
		float fOld;
		if (!achievements.TryGetValue(sAchievement, out fOld) || fPercent > fOld)
		{
			achievements[sAchievement] = fPercent;
		}
	}

	// Keeps the local player's best score on the leaderboard, whose scores stay ranked highest first.
	public void ReportScore(string sLeaderboard, long nScore)
	{
		List<Score> scores;
		if (!leaderboards.TryGetValue(sLeaderboard, out scores))
		{
			leaderboards[sLeaderboard] = scores = new List<Score>();
		}
		Score mine = scores.Find(score => score.m_user == localUser);
		if (mine == null)
		{
			scores.Add(mine = new Score { m_user = localUser, m_nValue = nScore });
		}
		mine.m_nValue = System.Math.Max(mine.m_nValue, nScore);
		scores.Sort((a, b) => b.m_nValue.CompareTo(a.m_nValue));
	}

	Score GetScore(string sLeaderboard, int nIndex)
	{
		List<Score> scores;
		if (leaderboards.TryGetValue(sLeaderboard, out scores) && nIndex >= 0 && nIndex < scores.Count)
		{
			return scores[nIndex];
		}
		return null;
	}

	// The user at that rank (0 = top), or null.
	public User GetScoreUser(string sLeaderboard, int nIndex)
	{
		Score score = GetScore(sLeaderboard, nIndex);
		return (score != null) ? score.m_user : null;
	}

	public string GetFormattedScore(string sLeaderboard, int nIndex)
	{
		Score score = GetScore(sLeaderboard, nIndex);
		return (score != null) ? score.m_nValue.ToString("N0") : string.Empty;
	}
}
