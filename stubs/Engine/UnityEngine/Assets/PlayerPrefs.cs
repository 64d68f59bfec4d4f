// Stands in for the Unity engine here: UnityEngine.PlayerPrefs, kept in a text file under persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public sealed class PlayerPrefs
	{
		static string path;
		static Dictionary<string, object> prefs;
		static PlayerPrefs() { EngineHost.Resetting += () => path = null; }

		static Dictionary<string, object> Prefs
		{
			get
			{
				string p = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
				if (p == path) return prefs;
				path = p;
				prefs = new Dictionary<string, object>();
				if (File.Exists(p))
					foreach (string[] f in File.ReadAllLines(p).Select(l => l.Split('\t')).Where(f => f.Length == 3))
					{
						string v = Uri.UnescapeDataString(f[2]);
						prefs[Uri.UnescapeDataString(f[1])] = f[0] == "i" ? int.Parse(v, CultureInfo.InvariantCulture) : f[0] == "f" ? float.Parse(v, CultureInfo.InvariantCulture) : v;
					}
				return prefs;
			}
		}

		static T Get<T>(string key, T defaultValue) => Prefs.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
		/// <summary>
		/// Each Set rewrites the whole file at once, while Unity keeps changes in memory until
		/// PlayerPrefs.Save or a normal quit.
		/// </summary>
		static void Set(string key, object value) { Prefs[key] = value; Save(); }

		public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
		public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
		public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }

		static void Save()
		{
			var d = Prefs;
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllLines(path, d.Select(e => (e.Value is int ? "i" : e.Value is float ? "f" : "s") + "\t" + Uri.EscapeDataString(e.Key) + "\t" +
				Uri.EscapeDataString(Convert.ToString(e.Value, CultureInfo.InvariantCulture))));
		}
	}
}
