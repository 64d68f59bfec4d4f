// Stands in for the Unity engine here: UnityEngine.Mesh and MeshFilter.
namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] v = new Vector3[0], n = new Vector3[0];
		Vector2[] u = new Vector2[0];
		int[] t = new int[0];

		static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();
		public Vector3[] vertices { get => Copy(v); set => v = Copy(value); }
		public Vector3[] normals { get => Copy(n); set => n = Copy(value); }
		public Vector2[] uv { get => Copy(u); set => u = Copy(value); }
		public int[] triangles { get => Copy(t); set => t = Copy(value); }

		public void RecalculateNormals()
		{
			n = new Vector3[v.Length];
			for (int i = 0; i + 2 < t.Length; i += 3)
			{
				Vector3 f = Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]).normalized;
				n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
		}
	}

	public sealed class MeshFilter : Component
	{
		Mesh m;
		public Mesh sharedMesh { get => m; set => m = value; }
		/// <summary>
		/// Unity's mesh getter duplicates a shared mesh on first read, but this one returns the
		/// same Mesh.
		/// </summary>
		public Mesh mesh { get => m ??= new Mesh(); set => m = value; }
	}
}
