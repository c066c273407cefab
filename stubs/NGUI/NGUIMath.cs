// Stand-in for NGUI: NGUIMath, widget bounds and texture coordinates.
using UnityEngine;

public static class NGUIMath
{
	// Bounds of the active widgets at and below trans, in trans's local space.
	public static Bounds CalculateRelativeWidgetBounds(Transform trans)
	{
		UIWidget[] widgets = trans.GetComponentsInChildren<UIWidget>();
		bool any = false;
		Vector3 min = Vector3.zero, max = Vector3.zero;
		for (int i = 0; i < widgets.Length; ++i)
		{
			UIWidget w = widgets[i];
			if (!w.enabled) continue;
			Vector3[] corners = w.localCorners;
			Transform wt = w.cachedTransform;
			for (int j = 0; j < 4; ++j)
			{
				Vector3 p = trans.InverseTransformPoint(wt.TransformPoint(corners[j]));
				if (!any) { min = max = p; any = true; }
				else { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
			}
		}
		Bounds b = new Bounds(Vector3.zero, Vector3.zero);
		if (any) b.SetMinMax(min, max);
		return b;
	}

	// Pixel rect to 0..1 coordinates; offset (in texels, 0 or 1) keeps half of it inside each edge so
	// that the edges sample texel centres.
	public static Rect ConvertToTexCoords(Rect rect, int width, int height, float offset)
	{
		if (width == 0 || height == 0) return rect;
		float h = offset * 0.5f;
		return Rect.MinMaxRect((rect.xMin + h) / width, (rect.yMin + h) / height, (rect.xMax - h) / width, (rect.yMax - h) / height);
	}
}
