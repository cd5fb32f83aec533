// Stand-in for the NGUI user-interface library: TweenPosition, which tweens the local position of
// its GameObject.
using UnityEngine;

public class TweenPosition : UITweener
{
	public Vector3 from = Vector3.zero;
	public Vector3 to = Vector3.zero;

	public Vector3 position { get { return transform.localPosition; } set { transform.localPosition = value; } }

	protected override void OnUpdate(float fFactor, bool bIsFinished)
	{
		position = Vector3.Lerp(from, to, fFactor);
	}

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		TweenPosition comp = UITweener.Begin<TweenPosition>(go, duration);
		comp.from = comp.position;
		comp.to = pos;
		if (duration <= 0f)
		{
			comp.position = pos;
		}
		return comp;
	}
}
