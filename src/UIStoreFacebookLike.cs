using System.Collections;
using System.Collections.Generic;
using UnityEngine;
#if UNITY_WP8
#endif

[AddComponentMenu("Bandits UI/Store Incentivised Facebook Like")]
public class UIStoreFacebookLike : UIStoreIncentiveBase
{
    protected override void Awake()
    {
        base.Awake();

        if (ZalnoviaSingleton<GameManager>.Get.HasDoneIncentivisedFacebookLike)
        {
            RemoveMyselfFromGrid();
        }
    }

    protected override void RefreshIncentiveDetails()
    {
        GameManager.CurrencyAmount reward = ZalnoviaSingleton<GameManager>.Get.m_facebookLikeReward;
        SetQuantityLabel(reward);
    }

    protected override void OnClick()
    {
        GameManager.CurrencyAmount reward = ZalnoviaSingleton<GameManager>.Get.m_facebookLikeReward;
        string strQuantityLabel = reward.ToString();

        ZalnoviaSingleton<GameManager>.Get.ShowPopup("FACEBOOK_LIKE_INTRO", delegate
        {
            StartCoroutine(FacebookLikeCoroutine(reward));
        });
        ZalnoviaSingleton<GameManager>.Get.FormatPopupBody("FACEBOOK_LIKE_INTRO", strQuantityLabel);
    }

    IEnumerator FacebookLikeCoroutine(GameManager.CurrencyAmount reward)
    {
        Application.OpenURL("https://www.facebook.example/000000000000000");

        yield return new WaitForSeconds(5f);

        ZalnoviaSingleton<GameManager>.Get.ShowPopup("ON_FACEBOOK_LIKE", delegate
        {
            ZalnoviaSingleton<ZalnoviaStore>.Get.CurrencyAddToBalance(reward.GetStoreCurrencyString(), reward.m_nAmount);
            ZalnoviaSingleton<GameManager>.Get.HasDoneIncentivisedFacebookLike = true;
            RemoveMyselfFromGrid();

            ZalnoviaAnalytics.Log("IncentivisedFacebookLike");
        });
        ZalnoviaSingleton<GameManager>.Get.FormatPopupBody("ON_FACEBOOK_LIKE", reward.ToString());

        yield return null;
    }
}
