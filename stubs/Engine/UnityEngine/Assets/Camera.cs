// Stands in for the Unity engine here: UnityEngine.Camera (a perspective projection, nothing is drawn), Screen and Canvas.
using System;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60;
		public int pixelWidth => Screen.width;
		public int pixelHeight => Screen.height;

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2) * p.z, w = h * pixelWidth / pixelHeight;
			return new Vector3(0.5f + p.x / w / 2, 0.5f + p.y / h / 2, p.z);
		}
	}

	public sealed class Screen
	{
		public static int width => 1080;
		public static int height => 1920;
	}

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour { }
}
