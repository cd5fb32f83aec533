/*
 * Tweens the colour of the widget on its GameObject, as TweenColor does, but leaves the widget's
 * alpha alone, so an alpha tween (a pulse or a fade) can run on the same widget at the same time.
 */
using UnityEngine;

[AddComponentMenu("NGUI/ZalnoviaExtensions/Tween Color Preserve Alpha")]
public class TweenColorPreserveAlpha : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	private UIWidget m_widget;

	private UIWidget widget
	{
		get
		{
			if (m_widget == null)
			{
				m_widget = GetComponent<UIWidget>();
			}
			return m_widget;
		}
	}

	public Color color
	{
		get { return widget.color; }
		set
		{
			Color c = value;
			c.a = widget.alpha;
			widget.color = c;
		}
	}

	protected override void OnUpdate(float fFactor, bool bIsFinished)
	{
		color = Color.Lerp(from, to, fFactor);
	}

	public static TweenColorPreserveAlpha Begin(GameObject go, float duration, Color color)
	{
		TweenColorPreserveAlpha comp = UITweener.Begin<TweenColorPreserveAlpha>(go, duration);
		comp.from = comp.color;
		comp.to = color;
		if (duration <= 0.0f)
		{
			comp.color = color;
		}
		return comp;
	}
}
