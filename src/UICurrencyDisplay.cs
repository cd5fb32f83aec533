/*
 * Shows one currency balance in a label and animates it when the store reports a change. It
 * subscribes to the store's balance event in Awake and unsubscribes in OnDestroy. Start draws the
 * first value without animation, and later changes for the chosen currency are animated by copying
 * the old text to a second label and replaying every tweener found under the object.
 */
using UnityEngine;

[AddComponentMenu("Bandits UI/Currency Display")]
public class UICurrencyDisplay : MonoBehaviour
{
	public GameManager.ECurrency m_currencyToDisplay = GameManager.ECurrency.k_eSmashBucks;
	public UILabel m_inLabel;
	public UILabel m_outLabel;

	private const string k_sSheetTitle = "FrontEnd";
	private string m_smashBucksFormat;
	private string m_banditChipsFormat;

	/// <summary>
	/// Cached once in Awake; RefreshDisplay restarts all of them together for each animated change.
	/// </summary>
	private UITweener[] m_tweens;

	void Awake()
	{
		m_tweens = gameObject.GetComponentsInChildren<UITweener>();

		// Listen for changes
		ZalnoviaSingleton<ZalnoviaStore>.Get.CurrencyBalanceChanged += OnCurrencyBalanceChanged;

		m_smashBucksFormat = ZalnoviaCore.Localise("SMASH_BUCKS_FORMAT", k_sSheetTitle);
		m_banditChipsFormat = ZalnoviaCore.Localise("BANDIT_CHIPS_FORMAT", k_sSheetTitle);
	}
	
	void OnDestroy()
	{
		// Checks that the store exists before unsubscribing, so no store is fetched during
		// teardown just to remove a handler.
		if (ZalnoviaSingleton<ZalnoviaStore>.Exists)
		{
			ZalnoviaSingleton<ZalnoviaStore>.Get.CurrencyBalanceChanged -= OnCurrencyBalanceChanged;
		}
	}	
	
	// Use this for initialization
	void Start()
	{
		switch( m_currencyToDisplay )
		{
			case GameManager.ECurrency.k_eSmashBucks:
				RefreshDisplay(
					string.Format(m_smashBucksFormat, ZalnoviaSingleton<ZalnoviaStore>.Get.GetBalance("SmashBucks")), false);
				break;
			case GameManager.ECurrency.k_eBanditChips:
				RefreshDisplay(
					string.Format(m_banditChipsFormat, ZalnoviaSingleton<ZalnoviaStore>.Get.GetBalance("BanditChips")), false);
				break;

			default:
				break;
		}
	}
	
	private void OnCurrencyBalanceChanged(string sCurrency, int nAmount, int nChange)
	{
		if( m_inLabel == null )
		{
			return;
		}
		
		string newText = null;
		
		// Ignores events for the other currency. It reads the balance from the store again and
		// does not use nAmount.
		if( m_currencyToDisplay == GameManager.ECurrency.k_eSmashBucks &&
		    string.Compare(sCurrency, "SmashBucks") == 0 )
		{
			newText = string.Format(m_smashBucksFormat, ZalnoviaSingleton<ZalnoviaStore>.Get.GetBalance("SmashBucks"));
		}
		
		if( m_currencyToDisplay == GameManager.ECurrency.k_eBanditChips &&
		    string.Compare(sCurrency, "BanditChips") == 0 )
		{
			newText = string.Format(m_banditChipsFormat, ZalnoviaSingleton<ZalnoviaStore>.Get.GetBalance("BanditChips"));
		}
		
		if( !string.IsNullOrEmpty(newText) )
		{
			RefreshDisplay(newText, true);
		}
	}
	
	private void RefreshDisplay(string sCurrencyString, bool bAnimated)
	{
		if (m_inLabel)
		{
			// Without an out label, or for the first draw, the text is replaced at once and any
			// out label is hidden.
			if (m_outLabel == null || !bAnimated)
			{
				m_inLabel.text = sCurrencyString;
				if (m_outLabel)
				{
					m_outLabel.alpha = 0;
				}
			}
			else
			{
				// Setup the tweeners: Put value in the inactive label
				m_outLabel.text = m_inLabel.text;
				m_inLabel.text = sCurrencyString;

				m_inLabel.alpha = 0;
				m_outLabel.alpha = 1;

				// Move everything!			
				foreach (UITweener tween in m_tweens)
				{
					tween.Reset();
					tween.Play(true);
				}
			}
		}
	}
}
