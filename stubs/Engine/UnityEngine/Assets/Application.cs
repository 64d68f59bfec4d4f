// Stands in for the Unity engine here: UnityEngine.Application and Debug (printing to standard output).
using System;

namespace UnityEngine
{
	public sealed class Application
	{
		public static string dataPath { get; internal set; } = Environment.CurrentDirectory;
		public static string persistentDataPath { get; internal set; } = Environment.CurrentDirectory;
		public static string streamingAssetsPath => "file://" + dataPath + "/StreamingAssets";
		public static string version => "1.0";
		public static int targetFrameRate { get; set; } = -1;
		public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
	}

	public sealed class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.WriteLine(message); }
		public static void LogException(Exception exception) { Console.WriteLine(exception); }
	}
}
