/*
 * Reads and writes a RectTransform's four edge insets. Right and top are stored negated in
 * offsetMax, so all four are passed and returned as positive values.
 */
using UnityEngine;

public static class RectTransformExtensions
{
	public static void SetRect(this RectTransform trs, float left, float top, float right, float bottom)
	{
		trs.offsetMin = new Vector2(left, bottom);
		trs.offsetMax = new Vector2(-right, -top);
	}

	public static Vector2 LeftBottom(this RectTransform trs)
	{
		return trs.offsetMin;
	}

	public static Vector2 RightTop(this RectTransform trs)
	{
		var vec = trs.offsetMax;
		return new Vector2(-vec.x, -trs.offsetMax.y);
	}
}
