// Stand-in for the Unity engine: the immediate-mode GUI (GUI, GUISkin, GUIStyle, GUIContent).
// OnGUI is not called by the stand-in, so these only keep values.
namespace UnityEngine
{
	public class GUIContent
	{
		public static readonly GUIContent none = new GUIContent();
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
	}

	public class GUIStyleState
	{
		public Texture2D background;
	}

	public class GUISkin : Object
	{
		public GUIStyle box = new GUIStyle();
	}

	public static class GUI
	{
		public static GUISkin skin { get; set; } = new GUISkin();

		public static void Box(Rect position, GUIContent content) { }
		public static void Label(Rect position, string text) { }
	}
}
