// Stands in for the Unity engine here: UnityEngine.Renderer and its kinds (state only, nothing is drawn).
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] mats = new Material[0];
		[System.NonSerialized] Material own;
		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public Material sharedMaterial { get => mats.Length > 0 ? mats[0] : null; set => mats = new[] { value }; }
		// As in Unity, the first read gives this renderer its own copy of the shared material.
		public Material material
		{
			get { if (sharedMaterial != null && sharedMaterial != own) sharedMaterial = own = (Material)Instantiate(sharedMaterial); return sharedMaterial; }
			set => sharedMaterial = own = value;
		}
		public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => mats = (Material[])value.Clone(); }
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public SpriteRenderer() { sharedMaterial = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" }; }
	}
}
