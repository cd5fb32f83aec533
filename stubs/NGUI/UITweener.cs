// Stand-in for the NGUI user-interface library: UITweener, the base of the tweens. While enabled it
// moves its factor from 0 to 1 (or back) over `duration` seconds after `delay`, in Update, using
// scaled time or, with ignoreTimeScale, real time, and hands the eased factor to OnUpdate.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut }
	public enum Style { Once, Loop, PingPong }

	public delegate void OnFinished(UITweener tween);

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public float delay = 0f;
	public float duration = 1f;
	public int tweenGroup = 0;
	public bool ignoreTimeScale = true;
	public OnFinished onFinished;

	float m_fFactor = 0f;
	float m_fDirection = 1f;
	bool m_bRunning = false;
	float m_fDelayLeft = 0f;

	// Change of the factor (0 = start values, 1 = end values) per second, negative in reverse.
	float amountPerDelta { get { return m_fDirection / Mathf.Max(duration, 0.0001f); } }

	void Update()
	{
		float fDelta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (!m_bRunning)
		{
			m_bRunning = true;
			m_fDelayLeft = delay;
		}
		if (m_fDelayLeft > 0f)
		{
			m_fDelayLeft -= fDelta;
			if (m_fDelayLeft > 0f)
			{
				return;
			}
			fDelta = -m_fDelayLeft;
		}

		m_fFactor += (duration > 0f) ? amountPerDelta * fDelta : m_fDirection;
		if (style == Style.Loop)
		{
			m_fFactor = Mathf.Repeat(m_fFactor, 1f);
		}
		else if (style == Style.PingPong && (m_fFactor > 1f || m_fFactor < 0f))
		{
			m_fFactor = Mathf.Clamp01(m_fFactor);
			m_fDirection = -m_fDirection;
		}

		if (style == Style.Once && (m_fDirection > 0f ? m_fFactor >= 1f : m_fFactor <= 0f))
		{
			m_fFactor = Mathf.Clamp01(m_fFactor);
			Sample(m_fFactor, true);
			enabled = false;
			if (onFinished != null)
			{
				onFinished(this);
			}
		}
		else
		{
			Sample(m_fFactor, false);
		}
	}

	void OnDisable()
	{
		m_bRunning = false;
	}

	// Applies the eased factor.
	protected void Sample(float fFactor, bool bIsFinished)
	{
		float f = Mathf.Clamp01(fFactor);
		switch (method)
		{
			case Method.EaseIn: f = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - f)); break;
			case Method.EaseOut: f = Mathf.Sin(0.5f * Mathf.PI * f); break;
			case Method.EaseInOut: f = f - Mathf.Sin(2f * Mathf.PI * f) / (2f * Mathf.PI); break;
		}
		OnUpdate(f, bIsFinished);
	}

	// Plays towards the end values (forward) or back towards the start values.
	public void Play(bool forward)
	{
		m_fDirection = forward ? 1f : -1f;
		enabled = true;
	}

	// Puts the tween back at the start of its current direction, delay included.
	public void Reset()
	{
		m_bRunning = false;
		m_fFactor = (m_fDirection < 0f) ? 1f : 0f;
		Sample(m_fFactor, false);
	}

	protected abstract void OnUpdate(float fFactor, bool bIsFinished);

	// Adds (or reuses) a tween of type T on go and starts it from the beginning over the duration.
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null)
		{
			comp = go.AddComponent<T>();
		}
		comp.m_bRunning = false;
		comp.m_fFactor = 0f;
		comp.m_fDirection = 1f;
		comp.duration = duration;
		comp.delay = 0f;
		comp.style = Style.Once;
		comp.onFinished = null;
		comp.enabled = duration > 0f;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
		}
		return comp;
	}
}
