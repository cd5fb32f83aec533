using UnityEngine;

// PropGenerator component
//
// It generates props at attached GameObject's position, with a random rotation,
// with a pool strategy, so there aren't any memory issues.

public class PropGenerator : MonoBehaviour
{
	public int m_nPropPoolSize = 16;

	public GameObject[] m_oPropPrefabs;
	private GameObject[] m_oPropPool;
	private PropController[] m_propControllers;
    public Vector3 m_vGeneratorOffset = new Vector3(0f, 1f, -5f);

	private int m_nNextProp = 0;

	public float m_fMinInterval = 0.1f;
	public float m_fMaxInterval = 1;
	private float m_fNextGenTime = 0;

    void Awake()
	{
		// don't do anything special with no prefab objects or with no pool
		if (m_oPropPrefabs == null || m_oPropPrefabs.Length == 0 || m_nPropPoolSize <= 0)
		{
			enabled = false;
			return;
		}
		
		int nNextPrefab = 0;
		
		// create gameobject pool
		m_oPropPool = new GameObject[m_nPropPoolSize];
		m_propControllers = new PropController[m_nPropPoolSize];
		for (int i = 0; i < m_oPropPool.Length; ++i)
		{
			if (m_oPropPrefabs[nNextPrefab] != null)
			{
				m_oPropPool[i] = Instantiate(m_oPropPrefabs[nNextPrefab], transform.position, transform.rotation) as GameObject;
				m_oPropPool[i].SetActive(false);
				m_propControllers[i] = m_oPropPool[i].GetComponent<PropController>();
			}
			
			nNextPrefab = (nNextPrefab + 1) % m_oPropPrefabs.Length;
		}
	}
	
	// Update is called once per frame
	void Update()
	{
        if (!LevelManager.Get.IsAlive(gameObject)) {
            return;
        }

		if (Time.time > m_fNextGenTime)
        {
			if (m_oPropPool[m_nNextProp] != null)
			{
				if (m_propControllers[m_nNextProp] != null)
				{
					m_propControllers[m_nNextProp].Restore();
				}

                Vector3 vPos = transform.position + transform.right * m_vGeneratorOffset.x + transform.up * m_vGeneratorOffset.y + transform.forward * m_vGeneratorOffset.z;
				m_oPropPool[m_nNextProp].transform.position = vPos;
                m_oPropPool[m_nNextProp].transform.rotation = Quaternion.Euler(Random.value * 360, Random.value * 360, Random.value * 360);
				m_oPropPool[m_nNextProp].SetActive(true);
			}
			
			m_nNextProp = (m_nNextProp + 1) % m_oPropPool.Length;
			m_fNextGenTime = Time.time + m_fMinInterval + ((Random.value) * (m_fMaxInterval - m_fMinInterval));
		}
	}
}
