using UnityEngine;

/// @ingroup Metro
/// Hides children game objects when Awake() is called. 
public class HideChildrenOnAwake : MonoBehaviour {

	void Awake() {
		foreach(Transform t in transform) {
			t.gameObject.SetActive(false);
		}
	}
}
