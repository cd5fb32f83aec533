/*
 * Base behaviour for a store incentive item that shows a quantity, a price and an icon. Awake
 * saves the labels' inspector colours before calling RefreshIncentiveDetails, so subclass
 * overrides that call SetQuantityLabel or SetPriceLabel reuse those colours. The icon texture is
 * loaded by name on enable and cleared on disable.
 */
using UnityEngine;

public class UIStoreIncentiveBase : MonoBehaviour
{
    public UILabel m_quantityLabel;

    public UILabel m_priceLabel;

    public UITexture m_iconTexture;

    public string m_iconName;

    private Color m_quantityColour = Color.white;

    private Color m_priceColour = Color.white;

    protected virtual void Awake()
    {
        if (m_quantityLabel == null || m_iconTexture == null)
        {
            Debug.LogError("UIStoreIncentiveBase isn't set up right", gameObject);
        }
        else
        {
            // Saved before any refresh rewrites label colours, so later calls can restore or embed
            // the inspector colour.
            m_quantityColour = m_quantityLabel.color;
            m_priceColour = m_priceLabel.color;
            RefreshIncentiveDetails();
        }
    }

    protected virtual void OnEnable()
    {
        NGUITools.SetTextureByName(m_iconTexture, m_iconName);
    }

    private void OnDisable()
    {
        if (m_iconTexture != null)
        {
            m_iconTexture.mainTexture = null;
        }
    }

    protected string ColourToHexString(Color colour)
    {
        // Each channel is scaled to 0–255, truncated and written as two lowercase hex digits; for
        // example (1, 0.5, 0) gives "ff7f00".
        return $"{(int)(colour.r * 255f):x2}{(int)(colour.g * 255f):x2}{(int)(colour.b * 255f):x2}";
    }

    protected void SetQuantityLabel(GameManager.CurrencyAmount currencyAmount)
    {
        SetLabelWithCurrencyAmount(m_quantityLabel, m_quantityColour, currencyAmount);
    }

    protected void SetPriceLabel(GameManager.CurrencyAmount currencyAmount)
    {
        SetLabelWithCurrencyAmount(m_priceLabel, m_priceColour, currencyAmount);
    }

    protected void SetLabelWithCurrencyAmount(UILabel label, Color originalColour, GameManager.CurrencyAmount currencyAmount)
    {
        // Currencies other than these two leave the label untouched.
        if (currencyAmount.m_eCurrency == GameManager.ECurrency.k_eSmashBucks)
        {
            string text = currencyAmount.ToString();
            label.text = text;
            label.color = originalColour;
        }
        else if (currencyAmount.m_eCurrency == GameManager.ECurrency.k_eBanditChips)
        {
            // The colour travels inside the text as hex, so the label tint is set to white to
            // leave it unaltered.
            string colouredText = currencyAmount.ToStringColour(ColourToHexString(originalColour));
            label.text = colouredText;
            label.color = Color.white;
        }
    }

    protected virtual void RefreshIncentiveDetails()
    {
    }

    protected virtual void OnClick()
    {
    }

    protected void RemoveMyselfFromGrid()
    {
        UIGrid grid = NGUITools.FindInParents<UIGrid>(gameObject);
        if (grid != null)
        {
            // Hidden first so Reposition closes the gap this item leaves.
            NGUITools.SetActive(gameObject, state: false);
            grid.Reposition();
            UIPanel panel = NGUITools.FindInParents<UIPanel>(grid.gameObject);
            GameObject panelObject = panel.gameObject;
            // Deactivating then reactivating the panel makes it run its disable and enable
            // handling again after the grid changed.
            panelObject.SetActive(value: false);
            panelObject.SetActive(value: true);
        }
    }
}
