using UnityEngine;

public static class CameraUtilities
{
	/// <summary>
	/// The anchored position that would put to where from is. The offset between to's local and
	/// anchored positions depends only on its anchors and parent, so it carries over.
	/// </summary>
	public static Vector2 switchToRectTransform(RectTransform from, RectTransform to) {
		Vector3 local = to.parent.InverseTransformPoint(from.position);
		return to.anchoredPosition + (Vector2)(local - to.localPosition);
	}
}
