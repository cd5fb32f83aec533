// Stand-in for the NGUI user-interface library: TweenFillAmount, which tweens the fill amount of
// the sprite on its GameObject.
using UnityEngine;

public class TweenFillAmount : UITweener
{
	public float from = 1f;
	public float to = 1f;

	public float fillAmount
	{
		get
		{
			UISprite s = GetComponent<UISprite>();
			return (s != null) ? s.fillAmount : 1f;
		}
		set
		{
			UISprite s = GetComponent<UISprite>();
			if (s != null)
			{
				s.fillAmount = value;
			}
		}
	}

	protected override void OnUpdate(float fFactor, bool bIsFinished)
	{
		fillAmount = Mathf.Lerp(from, to, fFactor);
	}

	public static TweenFillAmount Begin(GameObject go, float duration, float fillAmount)
	{
		TweenFillAmount comp = UITweener.Begin<TweenFillAmount>(go, duration);
		comp.from = comp.fillAmount;
		comp.to = fillAmount;
		if (duration <= 0f)
		{
			comp.fillAmount = fillAmount;
		}
		return comp;
	}
}
