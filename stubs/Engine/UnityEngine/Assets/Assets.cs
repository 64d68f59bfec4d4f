// Stands in for the Unity engine here: blank asset types (Texture, Texture2D, Sprite, AudioClip, TextAsset).
using System.Text;

namespace UnityEngine
{
	public class Texture : Object
	{
		protected Texture() { }
	}

	public sealed class Texture2D : Texture
	{
		internal Texture2D() { }
	}

	public sealed class Sprite : Object
	{
		internal Sprite() { }
	}

	public sealed class AudioClip : Object
	{
		internal AudioClip() { }
	}

	public sealed class TextAsset : Object
	{
		internal byte[] data = new byte[0];
		internal TextAsset() { }
		public string text => Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
	}
}
