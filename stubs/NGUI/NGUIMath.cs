// Stand-in for the NGUI user-interface library: NGUIMath, the bounds of the widgets under a
// transform, in that transform's local space.
using UnityEngine;

public static class NGUIMath
{
	public static Bounds CalculateRelativeWidgetBounds(Transform root)
	{
		UIWidget[] widgets = root.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0)
		{
			return new Bounds(Vector3.zero, Vector3.zero);
		}
		bool bFirst = true;
		Bounds b = new Bounds();
		foreach (UIWidget w in widgets)
		{
			Vector2 size = w.relativeSize;
			Vector2 offset = w.pivotOffset;
			float x0 = offset.x * size.x;
			float y1 = offset.y * size.y;
			Vector3[] corners = { new Vector3(x0, y1, 0f), new Vector3(x0 + size.x, y1 - size.y, 0f) };
			foreach (Vector3 c in corners)
			{
				Vector3 p = root.InverseTransformPoint(w.cachedTransform.TransformPoint(c));
				if (bFirst)
				{
					b = new Bounds(p, Vector3.zero);
					bFirst = false;
				}
				else
				{
					b.Encapsulate(p);
				}
			}
		}
		return b;
	}
}
