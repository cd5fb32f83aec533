// Stand-in for the NGUI user-interface library: UIGrid, which lays its children out in cells,
// row by row, optionally sorted by name and skipping inactive children.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool sorted = false;
	public bool hideInactive = true;

	void Start()
	{
		Reposition();
	}

	public void Reposition()
	{
		List<Transform> children = new List<Transform>();
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform child = transform.GetChild(i);
			if (child && (!hideInactive || child.gameObject.activeSelf))
			{
				children.Add(child);
			}
		}
		if (sorted)
		{
			children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		}

		int x = 0;
		int y = 0;
		foreach (Transform child in children)
		{
			float z = child.localPosition.z;
			child.localPosition = new Vector3(cellWidth * x, 0f - cellHeight * y, z);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}
}
