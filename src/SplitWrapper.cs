using UnityEngine;

public class SplitWrapper : MonoBehaviour
{
	public TileSplitter m_splitter;

	void Awake ()
	{
		m_splitter.AddedToScene();
		Destroy(gameObject);
	}

	// use in editor awake to prevent ever saving the wrapper
	public void EditorAwake()
	{
		m_splitter.AddedToScene();
		DestroyImmediate(gameObject);
	}
}
