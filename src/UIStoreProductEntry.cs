/*
 * Fills one store entry for a product id with its quantity, any offer details, price, icon and
 * offer countdown, and buys that product when clicked. SetDisplay does all the filling:
 * SmashBucks, BanditChips and the starter bundle each format their quantity in their own way.
 * Colour is applied either through the label's colour or through inline hex colour tags. Awake
 * saves the label colours set in the inspector, so each refresh can restore them after an offer
 * has changed them. RefreshDisplay and OnClick reuse the id stored by SetDisplay, so SetDisplay
 * must be called first.
 */
using System;
using UnityEngine;

[AddComponentMenu("Bandits UI/Store Product Entry")]
public class UIStoreProductEntry : MonoBehaviour
{
	private const string k_sShopSheet = "Shop";

	public UILabel m_quantityLabel;

	public UILabel m_priceLabel;

	public UITexture m_iconTexture;

	public UILabel m_specialOfferLabel;

	public UILabel m_oldQuantityLabel;

	public UILabel m_timerLabel;

	public GameObject m_specialOfferExtraStuff;

	public Color m_specialOfferQuantityColour = Color.white;

	public bool m_useShortOfferStrings;

	private string m_productID;

	private Color m_quantityColour = Color.white;

	private Color m_oldQuantityColour = Color.white;

	private void Awake()
	{
		if (m_quantityLabel != null)
		{
			m_quantityColour = m_quantityLabel.color;
		}
		if (m_oldQuantityLabel != null)
		{
			m_oldQuantityColour = m_oldQuantityLabel.color;
		}
	}

	private void Start()
	{
	}

	private void OnDestroy()
	{
	}

	/// <summary>
	/// Converts a colour to an rrggbb hex string for inline colour tags, truncating each channel.
	/// For example, (1, 0.5, 0) becomes "ff7f00".
	/// </summary>
	private string ColourToHexString(Color colour)
	{
		return string.Format("{0:x2}{1:x2}{2:x2}", (int)(colour.r * 255f), (int)(colour.g * 255f), (int)(colour.b * 255f));
	}

	public void SetDisplay(string productID)
	{
		m_productID = productID;
		ZalnoviaStore.Product product = ZalnoviaSingleton<ZalnoviaStore>.Get.GetProduct(m_productID);
		GameManager.ExtraProductData extraProductData = ZalnoviaSingleton<GameManager>.Get.GetExtraProductData(m_productID);
		// An unknown product leaves the entry unchanged. Missing extra data means there is no
		// offer quantity, offer label, icon or timer.
		if (product != null)
		{
			int productQuantity = ZalnoviaSingleton<ZalnoviaStore>.Get.GetProductQuantity(m_productID, 1);
			int specialOfferQuantity = (extraProductData != null) ? extraProductData.GetSpecialOfferQuantity() : 0;
			bool bSpecialQuantity = specialOfferQuantity != 0;
			if ((bool)m_specialOfferExtraStuff)
			{
				NGUITools.SetActive(m_specialOfferExtraStuff, bSpecialQuantity);
			}
			// This is the fallback colour string, used only when there is no old-quantity label to
			// take a colour from.
			string empty = "1a1a1a";
			if (m_oldQuantityLabel != null)
			{
				empty = ColourToHexString(m_oldQuantityColour);
			}
			string empty2 = ColourToHexString(m_quantityColour);
			if (product.m_sGameItem == "SmashBucks")
			{
				if (m_oldQuantityLabel != null)
				{
					m_oldQuantityLabel.color = m_oldQuantityColour;
				}
				if (bSpecialQuantity)
				{
					if (m_oldQuantityLabel != null)
					{
						GameManager.CurrencyAmount currencyAmount = new GameManager.CurrencyAmount(extraProductData.oldQuantity, GameManager.ECurrency.k_eSmashBucks);
						string properString = currencyAmount.ToString();
						SetLabel(m_oldQuantityLabel, properString, string.Empty);
					}
					GameManager.CurrencyAmount currencyAmount2 = new GameManager.CurrencyAmount(specialOfferQuantity, GameManager.ECurrency.k_eSmashBucks);
					string properString2 = currencyAmount2.ToString();
					m_quantityLabel.color = m_specialOfferQuantityColour;
					SetLabel(m_quantityLabel, properString2, string.Empty);
				}
				else
				{
					GameManager.CurrencyAmount currencyAmount3 = new GameManager.CurrencyAmount(productQuantity, GameManager.ECurrency.k_eSmashBucks);
					string properString3 = currencyAmount3.ToString();
					m_quantityLabel.color = m_quantityColour;
					SetLabel(m_quantityLabel, properString3, string.Empty);
				}
			}
			else if (product.m_sGameItem == "BanditChips")
			{
				// Chip amounts carry their colour inline through ToStringColour, so the label
				// itself is kept white.
				m_quantityLabel.color = Color.white;
				if (bSpecialQuantity)
				{
					if (m_oldQuantityLabel != null)
					{
						GameManager.CurrencyAmount currencyAmount4 = new GameManager.CurrencyAmount(extraProductData.oldQuantity, GameManager.ECurrency.k_eBanditChips);
						string properString4 = currencyAmount4.ToStringColour(empty);
						SetLabel(m_oldQuantityLabel, properString4, string.Empty);
					}
					GameManager.CurrencyAmount currencyAmount5 = new GameManager.CurrencyAmount(specialOfferQuantity, GameManager.ECurrency.k_eBanditChips);
					string givenColour = ColourToHexString(m_specialOfferQuantityColour);
					string properString5 = currencyAmount5.ToStringColour(givenColour);
					SetLabel(m_quantityLabel, properString5, string.Empty);
				}
				else
				{
					GameManager.CurrencyAmount currencyAmount6 = new GameManager.CurrencyAmount(productQuantity, GameManager.ECurrency.k_eBanditChips);
					string properString6 = currencyAmount6.ToStringColour(empty2);
					SetLabel(m_quantityLabel, properString6, string.Empty);
				}
			}
			else if (product.m_sGameItem == "starter_bundle_1")
			{
				m_quantityLabel.color = Color.white;
				GameManager.CurrencyAmount currencyAmount7 = new GameManager.CurrencyAmount(ZalnoviaSingleton<GameManager>.Get.StarterBundleSmashBucks, GameManager.ECurrency.k_eSmashBucks);
				GameManager.CurrencyAmount currencyAmount8 = new GameManager.CurrencyAmount(ZalnoviaSingleton<GameManager>.Get.StarterBundleBanditChips, GameManager.ECurrency.k_eBanditChips);
				// Both amounts go into one label. The "[-]" closes the colour tag opened before
				// the SmashBucks amount, and the chip amount carries its own colour.
				string properString7 = "[" + empty2 + "]" + currencyAmount7.ToString() + " + [-]" + currencyAmount8.ToStringColour(empty2);
				SetLabel(m_quantityLabel, properString7, string.Empty);
			}
			// A missing price string shows "ERROR" in red.
			SetLabel(m_priceLabel, ZalnoviaSingleton<GameManager>.Get.GetProductCostString(product), "ERROR");
			if (extraProductData != null)
			{
				if (m_specialOfferLabel != null)
				{
					if (specialOfferQuantity != 0)
					{
						// The extra percentage is measured against the old quantity. An offer of
						// 150 over an old 100 gives an extra 50, a ratio of 0.5, and "50" in the
						// localised format.
						float fExtraQuantity = specialOfferQuantity - extraProductData.oldQuantity;
						float fExtraRatio = fExtraQuantity / (float)extraProductData.oldQuantity;
						int nPercentExtra = Mathf.RoundToInt(fExtraRatio * 100f);
						NGUITools.SetActive(m_specialOfferLabel.gameObject, true);
						m_specialOfferLabel.text = string.Format(ZalnoviaCore.Localise((!m_useShortOfferStrings) ? "PERCENT_EXTRA_FREE_FORMAT" : "PERCENT_FREE_FORMAT", "Shop"), nPercentExtra.ToString());
					}
					else if (!string.IsNullOrEmpty(extraProductData.m_specialOfferString))
					{
						NGUITools.SetActive(m_specialOfferLabel.gameObject, true);
						m_specialOfferLabel.text = ZalnoviaCore.Localise(extraProductData.m_specialOfferString, "Shop");
					}
					else if (bSpecialQuantity)
					{
						NGUITools.SetActive(m_specialOfferLabel.gameObject, true);
						m_specialOfferLabel.text = ZalnoviaCore.Localise("SPECIAL_OFFER", "Shop");
					}
					else
					{
						NGUITools.SetActive(m_specialOfferLabel.gameObject, false);
					}
				}
				NGUITools.SetTextureByName(m_iconTexture, extraProductData.m_displaySpriteName);
				if (bSpecialQuantity && m_timerLabel != null)
				{
					RefreshCountdown();
				}
			}
		}
	}

	public void RefreshDisplay()
	{
		SetDisplay(m_productID);
	}

	/// <summary>
	/// A tier boost offer that is in its time window takes priority over a plain special offer.
	/// Remaining time is shown as days, hours, minutes and seconds with two digits each, so 1 d 2 h
	/// 3 m 4 s reads "01:02:03:04". If neither offer is live, the timer label is hidden.
	/// </summary>
	public void RefreshCountdown()
	{
		GameManager.ExtraProductData extraProductData = ZalnoviaSingleton<GameManager>.Get.GetExtraProductData(m_productID);
		if (extraProductData != null && m_timerLabel != null)
		{
			if (extraProductData.m_tierBoostOfferQuantity != 0 && !string.IsNullOrEmpty(extraProductData.m_tierBoostOfferTimePeriod) && ZalnoviaSingleton<TimedContentManager>.Get.IsWithinTimePeriod(extraProductData.m_tierBoostOfferTimePeriod))
			{
				TimeSpan remainingTime = ZalnoviaSingleton<TimedContentManager>.Get.GetRemainingTime(extraProductData.m_tierBoostOfferTimePeriod);
				string text = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", remainingTime.Days, remainingTime.Hours, remainingTime.Minutes, remainingTime.Seconds);
				m_timerLabel.text = text;
			}
			else if (extraProductData.m_specialOfferQuantity != 0 && !string.IsNullOrEmpty(extraProductData.m_specialOfferTimePeriod) && ZalnoviaSingleton<TimedContentManager>.Get.IsWithinTimePeriod(extraProductData.m_specialOfferTimePeriod))
			{
				TimeSpan remainingTime2 = ZalnoviaSingleton<TimedContentManager>.Get.GetRemainingTime(extraProductData.m_specialOfferTimePeriod);
				string text2 = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", remainingTime2.Days, remainingTime2.Hours, remainingTime2.Minutes, remainingTime2.Seconds);
				m_timerLabel.text = text2;
			}
			else
			{
				NGUITools.SetActive(m_timerLabel.gameObject, false);
			}
		}
	}

	/// <summary>
	/// An empty or null string puts the placeholder in the label and turns it red. A null label is
	/// skipped.
	/// </summary>
	private void SetLabel(UILabel label, string properString, string placeholderString)
	{
		if (label != null)
		{
			if (string.IsNullOrEmpty(properString))
			{
				label.text = placeholderString;
				label.color = Color.red;
			}
			else
			{
				label.text = properString;
			}
		}
	}

	private void OnClick()
	{
		ZalnoviaSingleton<GameManager>.Get.StartPurchaseStoreProduct(m_productID);
	}
}
