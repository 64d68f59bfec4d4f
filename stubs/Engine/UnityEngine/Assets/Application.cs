// Stands in for the Unity engine here: UnityEngine.Application and Debug (printing to standard output).
using System;
using System.IO;

namespace UnityEngine
{
	public sealed class Application
	{
		static string data = Environment.CurrentDirectory;
		public static string dataPath { get => data; internal set => data = Path.GetFullPath(value).TrimEnd('/'); }
		public static string persistentDataPath { get; internal set; } = Environment.CurrentDirectory;
		public static string streamingAssetsPath => "file://" + dataPath + "/StreamingAssets";
		/// <summary>
		/// This stub always gives "1.0", while Unity gives the version set in the player settings.
		/// </summary>
		public static string version => "1.0";
		public static int targetFrameRate { get; set; } = -1;
		public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
	}

	public sealed class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine(message); }
	}
}
