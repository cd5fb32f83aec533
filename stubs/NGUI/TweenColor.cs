// Stand-in for the NGUI user-interface library: TweenColor, which tweens the colour of the widget
// on its GameObject.
using UnityEngine;

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	public Color color
	{
		get
		{
			UIWidget w = GetComponent<UIWidget>();
			return (w != null) ? w.color : Color.white;
		}
		set
		{
			UIWidget w = GetComponent<UIWidget>();
			if (w != null)
			{
				w.color = value;
			}
		}
	}

	protected override void OnUpdate(float fFactor, bool bIsFinished)
	{
		color = Color.Lerp(from, to, fFactor);
	}

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = UITweener.Begin<TweenColor>(go, duration);
		comp.from = comp.color;
		comp.to = color;
		if (duration <= 0f)
		{
			comp.color = color;
		}
		return comp;
	}
}
