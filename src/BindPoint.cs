using UnityEngine;

/// <summary>
/// One rib of a chord binding bar: its centre, the direction across the bar and the up vector.
/// </summary>
public struct BindPoint
{
	public Vector3 pos;
	public Vector3 dir;
	public Vector3 up;
}
