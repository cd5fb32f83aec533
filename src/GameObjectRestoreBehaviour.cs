/*
 * Saves a whole object as it is (its position and rotation in its parent's space, the world's when
 * it has none; every child's local pose and active state, its rigidbodies' kinematic state, and the
 * state of every RestoreBehaviour in it) and puts it all back on restore, so pooled props, missiles
 * and obstacles can be reused as new. The object's position and rotation on restore can be moved
 * beforehand with RestorePosition and RestoreRotation: a tile's props are placed on the tile so.
 */
using UnityEngine;

public class GameObjectRestoreBehaviour : RestoreBehaviour
{
	Vector3 m_vRestorePosition;
	Quaternion m_qRestoreRotation;

	Transform[] m_tChildren;
	Vector3[] m_vLocalPositions;
	Quaternion[] m_qLocalRotations;
	Vector3[] m_vLocalScales;
	bool[] m_bActive;

	Rigidbody[] m_rigidbodies;
	bool[] m_bKinematic;

	public static void SaveObjectState(GameObject oObject)
	{
		if (oObject.GetComponent<GameObjectRestoreBehaviour>() == null)
		{
			oObject.AddComponent<GameObjectRestoreBehaviour>();
		}

		RestoreBehaviour[] behaviours = oObject.GetComponentsInChildren<RestoreBehaviour>(true);
		for (int i = 0; i < behaviours.Length; ++i)
		{
			behaviours[i].SaveState();
		}
	}

	public static void RestoreObjectState(GameObject oObject)
	{
		RestoreBehaviour[] behaviours = oObject.GetComponentsInChildren<RestoreBehaviour>(true);
		for (int i = 0; i < behaviours.Length; ++i)
		{
			behaviours[i].RestoreState();
		}
	}

	public override void SaveState()
	{
		Transform tRoot = transform;
		m_vRestorePosition = tRoot.localPosition;
		m_qRestoreRotation = tRoot.localRotation;

		m_tChildren = GetComponentsInChildren<Transform>(true);
		int nNumChildren = m_tChildren.Length;
		m_vLocalPositions = new Vector3[nNumChildren];
		m_qLocalRotations = new Quaternion[nNumChildren];
		m_vLocalScales = new Vector3[nNumChildren];
		m_bActive = new bool[nNumChildren];
		for (int i = 0; i < nNumChildren; ++i)
		{
			Transform tChild = m_tChildren[i];
			m_vLocalPositions[i] = tChild.localPosition;
			m_qLocalRotations[i] = tChild.localRotation;
			m_vLocalScales[i] = tChild.localScale;
			m_bActive[i] = tChild.gameObject.activeSelf;
		}

		m_rigidbodies = GetComponentsInChildren<Rigidbody>(true);
		m_bKinematic = new bool[m_rigidbodies.Length];
		for (int i = 0; i < m_rigidbodies.Length; ++i)
		{
			m_bKinematic[i] = m_rigidbodies[i].isKinematic;
		}
	}

	public override void RestoreState()
	{
		if (m_tChildren == null)
		{
			return;
		}

		Transform tRoot = transform;
		for (int i = 0; i < m_tChildren.Length; ++i)
		{
			Transform tChild = m_tChildren[i];
			if (tChild == null)
			{
				continue;
			}
			if (tChild != tRoot)
			{
				tChild.localPosition = m_vLocalPositions[i];
				tChild.localRotation = m_qLocalRotations[i];
				tChild.gameObject.SetActive(m_bActive[i]);
			}
			tChild.localScale = m_vLocalScales[i];
		}
		tRoot.localPosition = m_vRestorePosition;
		tRoot.localRotation = m_qRestoreRotation;

		for (int i = 0; i < m_rigidbodies.Length; ++i)
		{
			Rigidbody body = m_rigidbodies[i];
			if (body != null)
			{
				body.isKinematic = m_bKinematic[i];
				if (!body.isKinematic)
				{
					body.velocity = Vector3.zero;
					body.angularVelocity = Vector3.zero;
				}
			}
		}
	}

	public Vector3 RestorePosition
	{
		get { return m_vRestorePosition; }
		set { m_vRestorePosition = value; }
	}

	public Quaternion RestoreRotation
	{
		get { return m_qRestoreRotation; }
		set { m_qRestoreRotation = value; }
	}
}
