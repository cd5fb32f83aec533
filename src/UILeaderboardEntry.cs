/*
 * Fills one leaderboard row from the social service's data for a given board and zero-based index.
 * SetDisplay looks up the user, shows or hides the rank, name, score and picture widgets, and
 * writes a localised one-based rank, the formatted score and the profile picture. The local
 * player's row shows a localised label in place of the name and uses its own rank colour.
 */
using UnityEngine;

[AddComponentMenu("Bandits UI/Leaderboard Entry")]
public class UILeaderboardEntry : MonoBehaviour
{
    /// <summary>
    /// Zero-based index last passed to SetDisplay; it is stored even when no user was found at that
    /// index.
    /// </summary>
    public int rankIndex
    {
        get { return m_rankIndex; }
    }

    private const string k_sLanguageSheet = "FrontEnd";
    
    public Color        m_standardColour = Color.white;
    public Color        m_playerColour   = Color.blue;

    public UILabel      m_rankLabel      = null;
    public UILabel      m_nameLabel      = null;
    public UILabel      m_scoreLabel     = null;
    public UITexture    m_playerImage    = null;

    private int         m_rankIndex;

    private void Awake()
    {
    }

	// Use this for initialization
	void Start()
    {
    }
	
	public void SetDisplay(string sLeaderboardName, int nIndex, bool isPlayer = false)
    {
        m_rankIndex = nIndex;

        ZalnoviaSocial.User user = ZalnoviaSocial.Get.GetScoreUser(sLeaderboardName, nIndex);

        // With no user at this index, all four widgets are hidden and their earlier text and
        // texture are left unchanged.
        if(user == null)
        {
            NGUITools.SetActive(m_nameLabel.gameObject, false);
            NGUITools.SetActive(m_rankLabel.gameObject, false);
            NGUITools.SetActive(m_scoreLabel.gameObject, false);
            NGUITools.SetActive(m_playerImage.gameObject, false);
            return;
        }

        NGUITools.SetActive(m_nameLabel.gameObject, true);
        NGUITools.SetActive(m_rankLabel.gameObject, true);
        NGUITools.SetActive(m_scoreLabel.gameObject, true);
        NGUITools.SetActive(m_playerImage.gameObject, true);

        string name         = user.m_sName.ToUpper();
        Texture2D image     = user.ProfilePicture;
        string score        = ZalnoviaSocial.Get.GetFormattedScore(sLeaderboardName, nIndex);
        // The displayed rank is one-based, e.g. index 0 goes through RANK_FORMAT as rank 1.
        int rankInt         = nIndex + 1;
        string rank         = FormatRank(rankInt);

        m_rankLabel.text    = rank;
        m_scoreLabel.text   = score;

        m_playerImage.mainTexture = image;

        // The player's row replaces the upper-cased name with the PLAYER_YOU text and colours the
        // rank differently.
        if (isPlayer)
        {
            m_nameLabel.text = ZalnoviaCore.Localise("PLAYER_YOU", k_sLanguageSheet);
            m_rankLabel.color = m_playerColour;
        }
        else
        {
            m_nameLabel.text = name;
            m_rankLabel.color = m_standardColour;
        }
    }

    /// <summary>
    /// Looks up the localised format on each call and inserts the rank into it with string.Format.
    /// </summary>
    string FormatRank(int rank)
    {
        string rankText = ZalnoviaCore.Localise("RANK_FORMAT", k_sLanguageSheet);
        return string.Format(rankText, rank);
    }
}
