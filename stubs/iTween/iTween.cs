// Stand-in for iTween (tween library): Hash and the shakes. A shake is a component that, for the
// given time, offsets the transform's position or rotation by a random fraction of the amount that
// decays to nothing, and then puts the transform back and removes itself.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	bool m_bRotation;
	bool m_bLocal;
	Vector3 m_vAmount;
	float m_fTime;
	float m_fElapsed;
	Vector3 m_vStart;

	// Pairs of name and value.
	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			table[args[i]] = args[i + 1];
		}
		return table;
	}

	public static void ShakePosition(GameObject target, Hashtable args)
	{
		Launch(target, args, false);
	}

	public static void ShakeRotation(GameObject target, Hashtable args)
	{
		Launch(target, args, true);
	}

	static void Launch(GameObject target, Hashtable args, bool bRotation)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.m_bRotation = bRotation;
		tween.m_bLocal = args.ContainsKey("islocal") && (bool)args["islocal"];
		tween.m_vAmount = args.ContainsKey("amount") ? (Vector3)args["amount"] : Vector3.zero;
		tween.m_fTime = args.ContainsKey("time") ? System.Convert.ToSingle(args["time"]) : 1f;
		tween.m_vStart = tween.Value;
	}

	Vector3 Value
	{
		get
		{
			if (m_bRotation)
			{
				return m_bLocal ? transform.localEulerAngles : transform.eulerAngles;
			}
			return m_bLocal ? transform.localPosition : transform.position;
		}
		set
		{
			if (m_bRotation && m_bLocal) transform.localEulerAngles = value;
			else if (m_bRotation) transform.eulerAngles = value;
			else if (m_bLocal) transform.localPosition = value;
			else transform.position = value;
		}
	}

	void Update()
	{
		m_fElapsed += Time.deltaTime;
		if (m_fElapsed >= m_fTime)
		{
			Value = m_vStart;
			Destroy(this);
			return;
		}
		float fDecay = 1f - m_fElapsed / m_fTime;
		Vector3 vShake = new Vector3(Random.Range(-1f, 1f) * m_vAmount.x, Random.Range(-1f, 1f) * m_vAmount.y, Random.Range(-1f, 1f) * m_vAmount.z);
		Value = m_vStart + vShake * fDecay;
	}
}
