using UnityEngine;
#if UNITY_WP8
#endif

public class UIStoreOfferWall : UIStoreIncentiveBase
{
    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    protected override void RefreshIncentiveDetails()
    {
    }

    protected override void OnClick()
    {
        ZalnoviaSingleton<ZalnoviaAds>.Get.LaunchOfferWall();
    }
}
