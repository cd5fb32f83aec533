/*
 * The root of one user interface (the HUD, the front end, the shop), the maker's own UI root. On
 * large screens (CheckResolution) the elements come from the large atlas, so sizes worked out in
 * code are scaled by customElementScale. Objects made at run time are patched to the root's atlas
 * and font. The shop hides every other root while it is open, except those with m_overrideDisable.
 */
using UnityEngine;

[AddComponentMenu("NGUI/ZalnoviaExtensions/Zalnovia Root")]
public class UIZalnoviaRoot : MonoBehaviour
{
	public float m_fLargeScreenElementScale = 2.0f;
	public bool m_overrideDisable = false;

	private bool m_bPatchedRefs = false;

	public float customElementScale
	{
		get { return CheckResolution.UseLargeScreenSettings ? m_fLargeScreenElementScale : 1.0f; }
	}

	/// <summary>
	/// Points the widgets of go at this root's atlas and font. There is one atlas and one font
	/// here, so each widget is only marked changed to be built again with them.
	/// </summary>
	public void PatchUpAtlasAndFontReferences(GameObject go)
	{
		foreach (UIWidget widget in go.GetComponentsInChildren<UIWidget>(true))
		{
			widget.MarkAsChanged();
		}
		m_bPatchedRefs = true;
	}

	/// <summary>
	/// Frees the atlases and fonts the patched objects were made with.
	/// </summary>
	public void FinishedPatchingRefs()
	{
		if (m_bPatchedRefs)
		{
			m_bPatchedRefs = false;
			Resources.UnloadUnusedAssets();
		}
	}
}
