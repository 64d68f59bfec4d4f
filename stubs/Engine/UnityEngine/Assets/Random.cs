// Stands in for the Unity engine here: UnityEngine.Random.
namespace UnityEngine
{
	public sealed class Random
	{
		static readonly System.Random rng = new System.Random();
		public static float value => rng.Next(0, (1 << 24) + 1) / (float)(1 << 24);
		public static float Range(float min, float max) => min + (max - min) * value;
		public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;
		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 v;
				do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1);
				return v;
			}
		}
	}
}
