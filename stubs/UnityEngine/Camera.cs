// Stand-in for the Unity engine: Camera, its settings and the real projection between world,
// viewport and screen space (perspective or orthographic, on the stand-in's fixed screen).
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		float m_fAspect = -1f;

		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		// The first enabled camera tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Object o in UnityPlayer.FindActive(typeof(Camera)))
				{
					Camera c = (Camera)o;
					if (c.enabled && c.CompareTag("MainCamera")) return c;
				}
				return null;
			}
		}

		public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }
		public float pixelWidth { get { return pixelRect.width; } }
		public float pixelHeight { get { return pixelRect.height; } }
		public float aspect
		{
			get { return m_fAspect > 0f ? m_fAspect : (pixelHeight > 0f ? pixelWidth / pixelHeight : 1f); }
			set { m_fAspect = value; }
		}

		// Half the height of the view at distance z in front of the camera.
		float HalfHeight(float z) { return orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float fH = HalfHeight(v.z);
			if (!orthographic && Mathf.Abs(fH) < 1e-12f) fH = 1e-12f;
			return new Vector3(0.5f + v.x / (2f * fH * aspect), 0.5f + v.y / (2f * fH), v.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float fH = HalfHeight(position.z);
			Vector3 v = new Vector3((position.x - 0.5f) * 2f * fH * aspect, (position.y - 0.5f) * 2f * fH, position.z);
			return transform.position + transform.rotation * v;
		}
		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
	}
}
