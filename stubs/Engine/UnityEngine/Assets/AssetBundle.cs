// Stands in for the Unity engine here: UnityEngine.AssetBundle (a text file naming its assets, one a line), AssetBundleRequest and Resources;
// loaded GameObjects are kept out of the scene, as prefabs are.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		string[] names;
		readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

		internal static AssetBundle LoadFromMemory(byte[] binary, string name) => new AssetBundle
		{
			name = name,
			names = Encoding.UTF8.GetString(binary).Split('\n').Select(l => l.Trim().TrimStart('\uFEFF')).Where(l => l.Length > 0).ToArray()
		};

		string Find(string name) => names.FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)
			|| string.Equals(Path.GetFileNameWithoutExtension(n), name, StringComparison.OrdinalIgnoreCase));

		public bool Contains(string name) => Find(name) != null;
		public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
		public Object LoadAsset(string name, Type type)
		{
			if (Find(name) == null) return null;
			// Each listed name gives a blank object of the requested type, cached per name and
			// type, while Unity loads the stored asset.
			if (!loaded.TryGetValue((name, type), out Object o) || o == null) loaded[(name, type)] = o = Resources.Blank(type, name);
			return o;
		}
		public AssetBundleRequest LoadAssetAsync(string name, Type type) => new AssetBundleRequest(LoadAsset(name, type));

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects) foreach (Object o in loaded.Values) DestroyImmediate(o);
			loaded.Clear();
			DestroyImmediate(this);
		}
	}

	public class AssetBundleRequest : AsyncOperation
	{
		internal AssetBundleRequest(Object asset) { this.asset = asset; }
		public Object asset { get; }
	}

	public sealed class Resources
	{
		public static Object Load(string path)
		{
			string full = Path.Combine(Application.dataPath, "Resources", path), dir = Path.GetDirectoryName(full), n = Path.GetFileName(full);
			string f = Directory.Exists(dir) ? Directory.GetFiles(dir).OrderBy(x => x, StringComparer.Ordinal).FirstOrDefault(x => Path.GetFileNameWithoutExtension(x) == n) : null;
			return f == null ? null : new TextAsset { name = n, data = File.ReadAllBytes(f) };
		}
		/// <summary>
		/// Types other than TextAsset give a blank object even when no file exists, while Unity
		/// returns null.
		/// </summary>
		public static T Load<T>(string path) where T : Object => typeof(T).IsAssignableFrom(typeof(TextAsset)) ? Load(path) as T : (T)Blank(typeof(T), Path.GetFileName(path));
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();

		internal static Object Blank(Type type, string name)
		{
			Object o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			if (o is GameObject g) EngineHost.objects.Remove(g);
			return o;
		}
	}
}
