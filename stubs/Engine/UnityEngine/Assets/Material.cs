// Stands in for the Unity engine here: UnityEngine.Material and Shader (property store only, no rendering).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		HashSet<string> keywords = new HashSet<string>();

		internal Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			floats = new Dictionary<string, float>(source.floats);
			colors = new Dictionary<string, Color>(source.colors);
			textures = new Dictionary<string, Texture>(source.textures);
			keywords = new HashSet<string>(source.keywords);
		}
		internal override Object Clone() => new Material(this);

		public Shader shader { get; set; }
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

		public void SetFloat(string name, float value) { floats[name] = value; }
		public void SetColor(string name, Color value) { colors[name] = value; }
		public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : Color.white;
		public void SetTexture(string name, Texture value) { textures[name] = value; }
		public void EnableKeyword(string keyword) { keywords.Add(keyword); }
	}

	public sealed class Shader : Object
	{
		internal Shader() { }
		/// <summary>
		/// Any name gives a new Shader here, while Unity's Shader.Find returns null when no shader
		/// has that name.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
	}
}
