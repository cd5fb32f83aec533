// Stand-in for the NGUI user-interface library: UITweener, the base of the tweens. While enabled it
// moves its factor from 0 to 1 (or back) over `duration` seconds after `delay`, in Update, using
// real time (unaffected by timeScale), and hands the factor to OnUpdate.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public delegate void OnFinished(UITweener tween);

	public float delay = 0f;
	public float duration = 1f;
	public int tweenGroup = 0;
	public OnFinished onFinished;

	float m_fFactor = 0f;
	float m_fDirection = 1f;
	bool m_bRunning = false;
	float m_fDelayLeft = 0f;

	// Change of the factor (0 = start values, 1 = end values) per second, negative in reverse.
	float amountPerDelta { get { return m_fDirection / Mathf.Max(duration, 0.0001f); } }

	void Update()
	{
		float fDelta = Time.unscaledDeltaTime;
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
		if (m_fDirection > 0f ? m_fFactor >= 1f : m_fFactor <= 0f)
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

	// Applies the factor (linear).
	protected void Sample(float fFactor, bool bIsFinished)
	{
		OnUpdate(Mathf.Clamp01(fFactor), bIsFinished);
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
		comp.onFinished = null;
		comp.enabled = duration > 0f;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
		}
		return comp;
	}
}
