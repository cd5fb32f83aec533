/*
 * Anchors its object inside a container, a widget or (when none is set) the screen: the object
 * stands at its own starting place plus relativeOffset times the container's size plus pixelOffset.
 * Panels that slide set relativeOffset in whole container widths (1 is one width to the right) and
 * tween it with TweenZalnoviaAnchor.
 */
using UnityEngine;

[AddComponentMenu("NGUI/ZalnoviaExtensions/Anchor Pixel Offset")]
public class UIAnchorPixelOffset : MonoBehaviour
{
	public UIWidget widgetContainer = null;
	public Vector2 relativeOffset = Vector2.zero;
	public Vector2 pixelOffset = Vector2.zero;

	private Vector3 m_vOrigin;

	void Awake()
	{
		m_vOrigin = transform.localPosition;
	}

	void Update()
	{
		Vector2 vSize = new Vector2(Screen.width, Screen.height);
		if (widgetContainer != null)
		{
			Vector3 vScale = widgetContainer.cachedTransform.localScale;
			vSize = new Vector2(widgetContainer.relativeSize.x * vScale.x, widgetContainer.relativeSize.y * vScale.y);
		}
		transform.localPosition = m_vOrigin + new Vector3(relativeOffset.x * vSize.x + pixelOffset.x, relativeOffset.y * vSize.y + pixelOffset.y, 0.0f);
	}
}
