/*
 * One vehicle on the car select screen: its name and a UICarStatDisplay for each upgradeable stat
 * (speed, strength, handling). The displays read the vehicle, the slide time, the refusal sound,
 * the containing car select panel and the front-end root from here. The stats are drawn in the
 * first frame the entry is shown, after the displays have started, and only one display's upgrade
 * confirmation is open at a time. A vehicle not yet bought shows its buy button with its price; a
 * vehicle bought there becomes the one to drive.
 */
using System.Collections;
using UnityEngine;

[AddComponentMenu("Bandits UI/Car Select Entry")]
public class UICarSelectEntry : MonoBehaviour
{
	public int m_nVehicleIndex = 0;			// index into GameManager's vehicle list
	public UILabel m_nameLabel = null;
	public UICarStatDisplay m_speedDisplay = null;
	public UICarStatDisplay m_strengthDisplay = null;
	public UICarStatDisplay m_handlingDisplay = null;
	public float m_tweenDuration = 0.3f;	// seconds a stat panel takes to slide
	public AudioClip m_duffSound = null;	// tapping upgrade on a maxed stat
	public GameObject m_buyButton = null;	// shown, with the price on its label, until the vehicle is bought

	private UICarSelectPanel m_containingCarSelectPanel = null;
	private UIFrontEndRoot m_frontEndRoot = null;
	private bool m_bRefreshStats = false;
	private UILabel m_buyButtonLabel = null;

	public GameManager.VehicleDef VehicleDef
	{
		get { return GameManager.Get.GetVehicleList()[m_nVehicleIndex]; }
	}

	public UICarSelectPanel containingCarSelectPanel
	{
		get
		{
			if (m_containingCarSelectPanel == null)
			{
				m_containingCarSelectPanel = NGUITools.FindInParents<UICarSelectPanel>(gameObject);
			}
			return m_containingCarSelectPanel;
		}
	}

	public UIFrontEndRoot frontEndRoot
	{
		get
		{
			if (m_frontEndRoot == null)
			{
				m_frontEndRoot = NGUITools.FindInParents<UIFrontEndRoot>(gameObject);
			}
			return m_frontEndRoot;
		}
	}

	void Start()
	{
		if (m_buyButton)
		{
			UIEventListener.Get(m_buyButton).onClick += OnBuyButton;
			m_buyButtonLabel = m_buyButton.GetComponentInChildren<UILabel>();
		}
	}

	void OnEnable()
	{
		m_bRefreshStats = true;
	}

	void Update()
	{
		if (m_bRefreshStats)
		{
			m_bRefreshStats = false;
			GameManager.VehicleDef vehicleDef = VehicleDef;
			if (m_nameLabel)
			{
				m_nameLabel.text = vehicleDef.m_sName;
			}
			m_speedDisplay.SetCurrentAndMaxValues(vehicleDef.m_speedStat);
			m_strengthDisplay.SetCurrentAndMaxValues(vehicleDef.m_strengthStat);
			m_handlingDisplay.SetCurrentAndMaxValues(vehicleDef.m_handlingStat);
			if (m_buyButtonLabel)
			{
				m_buyButtonLabel.text = vehicleDef.m_cost.ToString();
			}
			NGUITools.SetActive(m_buyButton, !vehicleDef.hasBeenPurchased);
		}
	}

	/// <summary>
	/// Pays the vehicle's price as the stat upgrades pay (short of money, the popup that offers
	/// the shop); once bought, the vehicle is counted and reported and becomes the current one.
	/// </summary>
	private void OnBuyButton(GameObject button)
	{
		GameManager.VehicleDef vehicleDef = VehicleDef;
		GameManager.Get.SpendOrBuyCurrency(vehicleDef.m_cost, "CANCEL_MSG_CAR_PURCHASE",
			() => { // Success
				vehicleDef.hasBeenPurchased = true;
				ZalnoviaSingleton<StatsManager>.Get.IncrementInt("CarsPurchased", 1);
				GameManager.Get.OnCurrencyPurchaseComplete(vehicleDef.m_cost, vehicleDef.m_sGameItemId);
				NGUITools.SetActive(m_buyButton, false);
				GameManager.Get.CurrentVehicle = m_nVehicleIndex;
			},
			() => { // Failure
				NGUITools.PlaySound(containingCarSelectPanel.m_lockedSound);
			});
	}

	/// <summary>
	/// Closes the open confirmation panel of every stat display but oExcept: sliding when
	/// bAnimated, otherwise at once.
	/// </summary>
	public void CloseAllStatPanelsExcept(UICarStatDisplay oExcept, bool bAnimated)
	{
		foreach (UICarStatDisplay display in new UICarStatDisplay[] { m_speedDisplay, m_strengthDisplay, m_handlingDisplay })
		{
			if (display == oExcept || !display.isConfirmationPanelOpen)
			{
				continue;
			}
			if (bAnimated)
			{
				// The open panel has hidden the display; it runs its close once shown again, as its
				// cancel button does.
				display.SetVisibility(true, true);
				display.StartCoroutine(display.CloseConfirmationPanel());
			}
			else
			{
				// Run the close to its end now, then put the panels at rest without the slide.
				IEnumerator close = display.CloseConfirmationPanel();
				while (close.MoveNext())
				{
				}
				display.SetPanels(Vector2.zero, Vector2.right);
			}
		}
	}
}
