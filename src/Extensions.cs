using System;
using UnityEngine;
using UnityEngine.UI;

public static class Extensions
{
	/// <summary>
	/// Sets the alpha of the graphic's colour, keeping r, g and b.
	/// </summary>
	public static void ChangeAlpha(this Graphic g, float alpha) {
		Color c = g.color;
		c.a = alpha;
		g.color = c;
	}

	/// <summary>
	/// The anchored position, relative to the canvas centre, of a world point seen by camera.
	/// </summary>
	public static Vector2 WorldToCanvas(this Canvas canvas, Vector3 worldPosition, Camera camera) {
		Vector3 v = camera.WorldToViewportPoint(worldPosition);
		Vector2 size = canvas.GetComponent<RectTransform>().sizeDelta;
		return new Vector2((v.x - 0.5f) * size.x, (v.y - 0.5f) * size.y);
	}

	/// <summary>
	/// Cuts the value to places decimals without rounding, e.g. 12.345 to 12.34.
	/// </summary>
	public static float TruncateDecimalPlaces(this float value, int places) {
		decimal p = (decimal)Math.Pow(10, places);
		return (float)(Math.Truncate((decimal)value * p) / p);
	}
}
