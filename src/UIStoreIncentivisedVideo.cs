/*
 * Shows a rewarded-video tile in the shop for one ad zone. It sets that zone on ZalnoviaAds before
 * every query or playback, since the zone is shared state there. It listens for video-detail
 * updates from Awake until OnDestroy, and on each update it relabels the tile with the reward
 * amount and currency.
 */
using UnityEngine;

[AddComponentMenu("Bandits UI/Store Incentivised Video")]
public class UIStoreIncentivisedVideo : UIStoreIncentiveBase
{
    private const string k_sDailyLimitReached = "DAILY_LIMIT_REACHED";
    private const string k_sVideoUnavailable = "VIDEO_UNAVAILABLE";

    /// <summary>
    /// Defaults to -1 until it is set on the component.
    /// </summary>
    public int m_zoneIndex = -1;

    protected override void Awake()
    {
        base.Awake();

        ZalnoviaAds.UpdateVideoDetails += RefreshIncentiveDetails;
    }

    void OnDestroy()
    {
        ZalnoviaAds.UpdateVideoDetails -= RefreshIncentiveDetails;
    }

    protected override void RefreshIncentiveDetails()
    {
        ZalnoviaSingleton<ZalnoviaAds>.Get.CurrentAdZone = m_zoneIndex;

        int incentiveAmount = ZalnoviaSingleton<ZalnoviaAds>.Get.VideoIncentiveAmount();
        string incentiveName = ZalnoviaSingleton<ZalnoviaAds>.Get.VideoIncentiveName();

        // An amount of -1 or an empty name means no video details, so the label is blanked.
        if (incentiveAmount != -1 && !string.IsNullOrEmpty(incentiveName))
        {
            // "Bandit Chips" maps to BanditChips. Every other name falls back to SmashBucks, and
            // an unrecognised name is also logged as an error.
            GameManager.ECurrency currency = GameManager.ECurrency.k_eSmashBucks;

            if (incentiveName == "Bandit Chips")
            {
                currency = GameManager.ECurrency.k_eBanditChips;
            }
            else if (incentiveName == "Smash Bucks")
            {
                // defaulted above
            }
            else
            {
                Debug.LogError("Unrecognised currency!");
            }

            GameManager.CurrencyAmount reward = new GameManager.CurrencyAmount(incentiveAmount, currency);
            SetQuantityLabel(reward);
        }
        else
        {
            m_quantityLabel.text = string.Empty;
        }
    }

    protected override void OnClick()
    {
        ZalnoviaSingleton<ZalnoviaAds>.Get.CurrentAdZone = m_zoneIndex;
        if (ZalnoviaSingleton<ZalnoviaAds>.Get.IsVideoIncentiveAvailable())
        {
            // Music is stopped before the video plays. If no video is available, the unavailable
            // message is shown instead.
            ZalnoviaSingleton<AudioManager>.Get.StopMusic();
            ZalnoviaSingleton<ZalnoviaAds>.Get.ShowVideoIncentive();
        }
        else
        {
            ZalnoviaSingleton<GameManager>.Get.ShowAppStoreMessage(k_sVideoUnavailable, true);
        }
    }
}
