// Stand-in for the NGUI user-interface library: TweenAlpha, which tweens the alpha of the widget
// on its GameObject, or of the panel there when it has no widget.
using UnityEngine;

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	public float alpha
	{
		get
		{
			UIWidget w = GetComponent<UIWidget>();
			if (w != null)
			{
				return w.alpha;
			}
			UIPanel p = GetComponent<UIPanel>();
			return (p != null) ? p.alpha : 1f;
		}
		set
		{
			UIWidget w = GetComponent<UIWidget>();
			if (w != null)
			{
				w.alpha = value;
			}
			else
			{
				UIPanel p = GetComponent<UIPanel>();
				if (p != null)
				{
					p.alpha = value;
				}
			}
		}
	}

	protected override void OnUpdate(float fFactor, bool bIsFinished)
	{
		alpha = Mathf.Lerp(from, to, fFactor);
	}

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = UITweener.Begin<TweenAlpha>(go, duration);
		comp.from = comp.alpha;
		comp.to = alpha;
		if (duration <= 0f)
		{
			comp.alpha = alpha;
		}
		return comp;
	}
}
