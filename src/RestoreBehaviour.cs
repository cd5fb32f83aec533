/*
 * Base of the components that can put their object back the way it was when pooled objects are
 * reused: SaveState records what must come back, RestoreState brings it back.
 * GameObjectRestoreBehaviour calls both on every one in an object's hierarchy.
 */
using UnityEngine;

public abstract class RestoreBehaviour : MonoBehaviour
{
	public abstract void SaveState();

	public abstract void RestoreState();
}
