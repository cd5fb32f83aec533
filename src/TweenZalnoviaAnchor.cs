/*
 * Tweens the offsets of the UIAnchorPixelOffset on its GameObject (the share of the container's
 * size and the extra pixels), so the anchor slides the object from where it stands to a new place.
 */
using UnityEngine;

[AddComponentMenu("NGUI/ZalnoviaExtensions/Tween Zalnovia Anchor")]
public class TweenZalnoviaAnchor : UITweener
{
	public Vector2 fromRelative = Vector2.zero;
	public Vector2 toRelative = Vector2.zero;
	public Vector2 fromPixel = Vector2.zero;
	public Vector2 toPixel = Vector2.zero;

	private UIAnchorPixelOffset m_anchor;

	private UIAnchorPixelOffset anchor
	{
		get
		{
			if (m_anchor == null)
			{
				m_anchor = GetComponent<UIAnchorPixelOffset>();
			}
			return m_anchor;
		}
	}

	protected override void OnUpdate(float fFactor, bool bIsFinished)
	{
		anchor.relativeOffset = Vector2.Lerp(fromRelative, toRelative, fFactor);
		anchor.pixelOffset = Vector2.Lerp(fromPixel, toPixel, fFactor);
	}

	public static TweenZalnoviaAnchor Begin(GameObject go, float duration, Vector2 relativeOffset, Vector2 pixelOffset)
	{
		TweenZalnoviaAnchor comp = UITweener.Begin<TweenZalnoviaAnchor>(go, duration);
		comp.fromRelative = comp.anchor.relativeOffset;
		comp.toRelative = relativeOffset;
		comp.fromPixel = comp.anchor.pixelOffset;
		comp.toPixel = pixelOffset;
		if (duration <= 0.0f)
		{
			comp.anchor.relativeOffset = relativeOffset;
			comp.anchor.pixelOffset = pixelOffset;
		}
		return comp;
	}
}
