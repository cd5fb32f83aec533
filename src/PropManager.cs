/*
 * Keeps one scene-wide instance, reached through Get, which is set in Awake and cleared in
 * OnDestroy. Start reads an A/B-tested event name, defaulting to m_nextEvent, and turns swaps on
 * only when the timed-content manager reports that event's period as current. GetSwapPool then
 * maps a prop name to a swap pool.
 */
using UnityEngine;

public class PropManager : MonoBehaviour
{
#region Types
	[System.Serializable]
	public class PropSwap 
	{
		public string m_original;
		public string m_swap;

		[System.NonSerialized] 
		public int[] m_maxPoolSizes = null;
	}
#endregion

#region Instance Vars
	public PropSwap[] m_swaps;
	public string m_nextEvent;

	[HideInInspector]
	[SerializeField]
	private PropPool[] m_swapPools;

	private bool m_bSwapsEnabled;

	[HideInInspector]
	[SerializeField]
	private PropPool[] m_basePools;

	static PropManager g_instance = null;

	public float[] m_fStrengthDiffMassScale =
		PropDamageController.ms_fStrengthDiffMassScale;

#endregion

#region MonoB
	void Awake()
	{
		g_instance = this;
		m_bSwapsEnabled = false;
	}

	void Start()
	{
		string eventStr = ZalnoviaAnalytics.GetABTestAttributeString(
			"PropManager.NextSwapEvent", 
			m_nextEvent, 
			ZalnoviaAnalytics.EAnalyticsProvider.k_eAll);

		// An empty result leaves swaps off, as Awake set them.
		if(eventStr != string.Empty)
			m_bSwapsEnabled = 
				ZalnoviaSingleton<TimedContentManager>.Get.IsWithinTimePeriod(eventStr);
	}

	void OnDestroy()
	{
		g_instance = null;
	}
#endregion

#region Methods
	public static PropManager Get
	{
		get { return g_instance; }
	}

	public PropPool GetSwapPool(string propName)
	{
		if(m_bSwapsEnabled)
		{
			for(int i = 0; i < m_swaps.Length; ++i)
			{
				// m_swapPools is read at the same index as m_swaps, so the two arrays stay in
				// step; the first matching original wins.
				if(m_swaps[i].m_original == propName)
					return m_swapPools[i];
			}
		}
		
		return null;
	}

	public PropPool[] BasePropPools
	{
		get { return m_basePools; }
	}
#endregion
}
