// Stands in for the Unity engine here: UnityEngine.WWW and Caching (requests complete inside the constructor).
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static HttpClient http;
		static IWebProxy proxy;
		readonly string url;
		byte[] data = new byte[0];
		AssetBundle bundle;

		public WWW(string url)
		{
			this.url = url;
			try
			{
				if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
				{
					if (http == null || proxy != HttpClient.DefaultProxy)
						http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
					proxy = HttpClient.DefaultProxy;
					// This blocks until the body arrives or five seconds pass, while Unity's WWW
					// downloads in the background.
					data = http.GetByteArrayAsync(url).GetAwaiter().GetResult();
				}
				else data = File.ReadAllBytes(url.StartsWith("file://") ? new Uri(url).LocalPath : url);
			}
			catch (Exception e) { error = e.Message; }
		}

		public bool isDone => true;
		public float progress => 1;
		public string error { get; private set; }
		public byte[] bytes => data;
		public AssetBundle assetBundle => error != null ? null : bundle ??= AssetBundle.LoadFromMemory(data, Path.GetFileName(url.Split('?')[0]));
		public override bool keepWaiting => false;
		public void Dispose() { }

		public static string EscapeURL(string s) => System.Web.HttpUtility.UrlEncode(s);

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			string f = Caching.Entry(url, version);
			if (File.Exists(f)) return new WWW(url, File.ReadAllBytes(f));
			WWW w = new WWW(url);
			if (w.error == null)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(f));
				File.WriteAllBytes(f, w.data);
			}
			return w;
		}
		WWW(string url, byte[] cached) { this.url = url; data = cached; }
	}

	public sealed class Caching
	{
		static string Dir => Path.Combine(Application.persistentDataPath, "UnityCache");
		internal static string Entry(string url, int version) => Path.Combine(Dir, Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url))) + "_" + version);

		public static bool ready => true;
		public static bool IsVersionCached(string url, int version) => File.Exists(Entry(url, version));
		public static bool CleanCache()
		{
			if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
			return true;
		}
	}
}
