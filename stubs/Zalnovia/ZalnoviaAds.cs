// Stand-in for the Zalnovia ad service. No ads here: no rewarded video is ever available (its
// details read as none: amount -1, no name), no banner and no offer wall; the requests are logged.
using UnityEngine;

public class ZalnoviaAds : MonoBehaviour
{
	public delegate void UpdateVideoDetailsHandler();

	public static event UpdateVideoDetailsHandler UpdateVideoDetails;

	public int CurrentAdZone { get; set; }

	public bool IsVideoIncentiveAvailable()
	{
		return false;
	}

	public int VideoIncentiveAmount()
	{
		return -1;
	}

	public string VideoIncentiveName()
	{
		return string.Empty;
	}

	public void ShowVideoIncentive()
	{
		Debug.Log("Ads: no video to show for zone " + CurrentAdZone);
		if (UpdateVideoDetails != null)
		{
			UpdateVideoDetails();
		}
	}

	public void HideBannerAd()
	{
		Debug.Log("Ads: no banner shown here");
	}

	public void LaunchOfferWall()
	{
		Debug.Log("Ads: no offer wall here");
	}
}
