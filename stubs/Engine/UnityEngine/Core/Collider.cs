// Stands in for the Unity engine here: UnityEngine.Collider and BoxCollider (pointer targets and trigger boxes; no other physics).
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 size { get; set; } = Vector3.one;

		internal float[] Bounds()
		{
			var b = new[] { float.MaxValue, float.MaxValue, float.MaxValue, float.MinValue, float.MinValue, float.MinValue };
			for (int i = 0; i < 8; i++)
			{
				var v = transform.TransformPoint(Vector3.Scale(size, new Vector3((i & 1) - .5f, (i >> 1 & 1) - .5f, (i >> 2) - .5f)));
				var p = new[] { v.x, v.y, v.z };
				for (int k = 0; k < 3; k++) { b[k] = System.Math.Min(b[k], p[k]); b[k + 3] = System.Math.Max(b[k + 3], p[k]); }
			}
			return b;
		}
	}
}
