/*
 * Tracks a group of breakable props around a cluster point and shows a floating icon over the
 * group while it is still worth hitting. Each Update counts props that are broken, breakable or
 * out of range, and unlinks out-of-range props from the cluster. Once enough props are broken or
 * gone, the icon goes back to LevelManager. Cliff groups show no icon; they report each newly
 * broken prop and each fully destroyed group to StatsManager. AttachProp and DetachProp keep
 * m_props and each prop's PropClusterParent in step.
 */
using UnityEngine;

public class PropCluster : MonoBehaviour
{
	private const float k_fMaxDistanceRange = 2f;

	public PropDamageController[] m_props;

	/// <summary>
	/// Prop index expected in each slot; AttachProp puts a prop in the slot whose entry matches its
	/// index.
	/// </summary>
	public int[] m_propIndices;

	public bool m_bIsGroup;

	public bool m_bIsCliffGroup;

	public float m_fMaxDistanceSqr;

	public Vector3 m_iconOffset;

	private GameObject m_oHitMeIconInstance;

	private Transform m_tHitMeIconInstance;

	private bool m_bBreakableIcon;

	/// <summary>
	/// Fraction of props that must be broken or gone for the group to count as complete.
	/// </summary>
	private float m_fCompletePercentage = 0.6f;

	private bool m_bBreakable;

	private int m_nDestroyed;

	private Transform m_transform;

	/// <summary>
	/// Per-slot flag so each cliff prop's break is counted only once.
	/// </summary>
	private bool[] m_isPropBroken;

	public bool IsGroup
	{
		get
		{
			return m_bIsGroup;
		}
		set
		{
			m_bIsGroup = value;
		}
	}

	/// <summary>
	/// Stores twice the squared distance of the furthest prop. For example, a furthest prop 3 units
	/// away gives 9, stored as 18, so props may drift about 4.24 units before being unlinked.
	/// </summary>
	public void ComputeMaxDistance()
	{
		float fFurthestSqr = 0f;
		PropDamageController[] props = m_props;
		foreach (PropDamageController propDamageController in props)
		{
			fFurthestSqr = Mathf.Max(fFurthestSqr, (propDamageController.transform.position - base.transform.position).sqrMagnitude);
		}
		m_fMaxDistanceSqr = fFurthestSqr * 2f;
	}

	private void Awake()
	{
		m_transform = base.transform;
		m_nDestroyed = 0;
		m_bBreakable = false;
		m_bBreakableIcon = false;
		if (m_bIsGroup)
		{
			m_isPropBroken = new bool[m_props.Length];
		}
	}

	private void Update()
	{
		if (m_bIsCliffGroup)
		{
			// Cliff groups only count new breaks and never manage an icon.
			for (int i = 0; i < m_props.Length; i++)
			{
				if (m_props[i] != null && m_props[i].Broken && !m_isPropBroken[i])
				{
					m_isPropBroken[i] = true;
					m_nDestroyed++;
					if (IsCliffGroup)
					{
						StatsManager.Get.IncrementInt("CliffMarkersDestroyed", 1);
						StatsManager.Get.SetInt("CliffMarkersDestroyedInGroup", m_nDestroyed);
						if (m_nDestroyed == m_props.Length)
						{
							StatsManager.Get.IncrementInt("CliffGroupsDestroyed", 1);
						}
					}
				}
			}
			return;
		}
		bool bAnyVisible = false;
		int nBreakable = 0;
		int nBrokenOrGone = 0;
		int nProp = 0;
		while (nProp < m_props.Length)
		{
			PropDamageController propDamageController = m_props[nProp];
			if ((bool)propDamageController)
			{
				float sqrMagnitude = (propDamageController.transform.position - m_transform.position).sqrMagnitude;
				if (sqrMagnitude < m_fMaxDistanceSqr)
				{
					if (propDamageController.Broken)
					{
						nBrokenOrGone++;
					}
				}
				else
				{
					// A prop that has drifted too far is unlinked from this cluster and counted as
					// gone.
					propDamageController.PropClusterParent = null;
					propDamageController.m_nPropClusterIndex = -1;
					nBrokenOrGone++;
				}
				bAnyVisible = bAnyVisible || propDamageController.Visible;
				if (propDamageController.Breakable || propDamageController.Broken)
				{
					nBreakable++;
				}
			}
			else
			{
				// An empty slot counts as breakable, which keeps it in the denominator.
				nBreakable++;
			}
			nProp++;
		}
		// Example: 5 breakable props, 3 broken or gone, gives 0.6 ≥ 0.599, so the group is
		// complete. The 0.001 tolerance absorbs float rounding.
		if ((float)nBrokenOrGone / (float)nBreakable >= m_fCompletePercentage - 0.001f)
		{
			ReturnHitMeIconInstance();
			return;
		}
		// Decides which icon type GetHitMeIconInstance fetches.
		m_bBreakable = (float)nBreakable / (float)m_props.Length >= m_fCompletePercentage - 0.001f;
		if (!bAnyVisible)
		{
			ReturnHitMeIconInstance();
			return;
		}
		GetHitMeIconInstance();
		if ((bool)m_tHitMeIconInstance)
		{
			m_tHitMeIconInstance.position = m_transform.position + m_iconOffset;
		}
	}

	public void AttachProp(PropDamageController prop, int nPropIndex)
	{
		for (int i = 0; i < m_propIndices.Length; i++)
		{
			if (m_propIndices[i] == nPropIndex)
			{
				m_props[i] = prop;
				prop.PropClusterParent = this;
				break;
			}
		}
	}

	public void DetachProp(PropDamageController prop)
	{
		for (int i = 0; i < m_props.Length; i++)
		{
			if (m_props[i] == prop)
			{
				m_props[i] = null;
				prop.PropClusterParent = null;
				break;
			}
		}
	}

	private void GetHitMeIconInstance()
	{
		// If breakability has changed since the icon was fetched, the old icon is returned so the
		// matching type can be fetched.
		if (m_bBreakable != m_bBreakableIcon)
		{
			ReturnHitMeIconInstance();
		}
		if (m_oHitMeIconInstance == null)
		{
			GameObject gameObject = ((!m_bBreakable) ? LevelManager.Get.GetHitMeLaterIconInstance() : LevelManager.Get.GetHitMeIconInstance());
			if ((bool)gameObject)
			{
				m_oHitMeIconInstance = gameObject;
				m_tHitMeIconInstance = gameObject.transform;
				m_oHitMeIconInstance.SetActive(true);
				m_bBreakableIcon = m_bBreakable;
			}
		}
	}

	private void ReturnHitMeIconInstance()
	{
		if ((bool)m_oHitMeIconInstance)
		{
			// Each icon goes back to the pool it came from, as recorded by m_bBreakableIcon.
			if (m_bBreakableIcon)
			{
				LevelManager.Get.ReturnHitMeIconInstance(m_oHitMeIconInstance);
			}
			else
			{
				LevelManager.Get.ReturnHitMeLaterIconInstance(m_oHitMeIconInstance);
			}
			m_oHitMeIconInstance = null;
			m_tHitMeIconInstance = null;
		}
	}

	public Vector3 IconOffset
	{
		get
		{
			return m_iconOffset;
		}
		set
		{
			m_iconOffset = value;
		}
	}

	public bool IsCliffGroup
	{
		get
		{
			return m_bIsCliffGroup;
		}
	}
}
