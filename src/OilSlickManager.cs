/*
 * Pools the oil slicks the player's oil slick powerup drops: one inactive slick per powerup use is
 * made up front, and each drop activates a free one (or the oldest) where the car is.
 */
using UnityEngine;

public class OilSlickManager : MonoBehaviour
{
	private static OilSlickManager g_instance = null;

	OilSlickController[] m_oilSlicks;
	int m_nNextOilSlick;

	public static OilSlickManager Get
	{
		get { return g_instance; }
	}

	public static bool IsValid
	{
		get { return (g_instance != null); }
	}

	void Awake()
	{
		g_instance = this;
	}

	void OnDestroy()
	{
		if (g_instance == this)
		{
			g_instance = null;
		}
	}

	public void CreateOilSlicks(int nNumOilSlicks, string sPrefabName)
	{
		GameObject prefab = Resources.Load(sPrefabName) as GameObject;
		m_oilSlicks = new OilSlickController[(prefab != null) ? nNumOilSlicks : 0];
		for (int i = 0; i < m_oilSlicks.Length; ++i)
		{
			GameObject oilSlick = Instantiate(prefab) as GameObject;
			oilSlick.transform.parent = transform;
			oilSlick.SetActive(false);
			m_oilSlicks[i] = oilSlick.GetComponent<OilSlickController>();
		}
		m_nNextOilSlick = 0;
	}

	public void DropOilSlick(TrackTile tile, Vector3 vPosition, Quaternion qRotation)
	{
		if (m_oilSlicks == null || m_oilSlicks.Length == 0)
		{
			return;
		}

		// Prefer a slick not in use; otherwise take back the oldest one.
		OilSlickController oilSlick = m_oilSlicks[m_nNextOilSlick];
		for (int i = 0; i < m_oilSlicks.Length; ++i)
		{
			if (!m_oilSlicks[i].gameObject.activeSelf)
			{
				oilSlick = m_oilSlicks[i];
				break;
			}
		}
		m_nNextOilSlick = (System.Array.IndexOf(m_oilSlicks, oilSlick) + 1) % m_oilSlicks.Length;

		oilSlick.Reset();
		oilSlick.transform.position = vPosition;
		oilSlick.transform.rotation = qRotation;
		oilSlick.gameObject.SetActive(true);
		oilSlick.Drop(tile);
	}
}
