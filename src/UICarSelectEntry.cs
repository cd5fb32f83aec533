/*
 * One vehicle on the car select screen: its name and a UICarStatDisplay for each upgradeable stat
 * (speed, strength, handling). The displays read the vehicle, the slide time, the refusal sound,
 * the containing car select panel and the front-end root from here. The stats are drawn in the
 * first frame the entry is shown, after the displays have started, and only one display's upgrade
 * confirmation is open at a time.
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

	private UICarSelectPanel m_containingCarSelectPanel = null;
	private UIFrontEndRoot m_frontEndRoot = null;
	private bool m_bRefreshStats = false;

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
		}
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
