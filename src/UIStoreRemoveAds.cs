/*
 * A store tile for a single remove-ads product. It drops itself from the grid once the ad blocker
 * has been bought, and each time it is enabled it refreshes its price from the store. Clicking
 * starts the purchase.
 */
using UnityEngine;

[AddComponentMenu("Bandits UI/Store Remove Ads")]
public class UIStoreRemoveAds : UIStoreIncentiveBase
{
	public string m_productID;

	protected override void Awake()
	{
		base.Awake();
		if (ZalnoviaSingleton<GameManager>.Get.PurchasedAdBlocker)
		{
			RemoveMyselfFromGrid();
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		RefreshIncentiveDetails();
	}

	/// <summary>
	/// The price stays unchanged when there is no price label or the product is unknown.
	/// </summary>
	protected override void RefreshIncentiveDetails()
	{
		if ((bool)m_priceLabel)
		{
			ZalnoviaStore.Product product = ZalnoviaSingleton<ZalnoviaStore>.Get.GetProduct(m_productID);
			if (product != null)
			{
				m_priceLabel.text = ZalnoviaSingleton<GameManager>.Get.GetProductCostString(product);
			}
		}
	}

	protected override void OnClick()
	{
		ZalnoviaSingleton<GameManager>.Get.StartPurchaseStoreProduct(m_productID);
	}
}
