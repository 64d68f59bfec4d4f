// Stands in for the Unity engine here: UnityEngine.Time (advanced by EngineHost.Frame) and Input (state set by EngineHost).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		/// <summary>
		/// Here this follows unscaledTime, advanced only by frames, rather than the wall clock as
		/// in Unity.
		/// </summary>
		public static float realtimeSinceStartup => unscaledTime;
		public static float timeScale { get; set; } = 1;
		public static int frameCount => EngineHost.frame;
	}

	public class Input
	{
		internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		internal static Touch[] all = new Touch[0];
		internal static readonly Dictionary<KeyCode, int> downFrame = new Dictionary<KeyCode, int>();
		public static bool GetKey(KeyCode key) => keys.Contains(key);
		public static bool GetKeyDown(KeyCode key) => keys.Contains(key) && downFrame.TryGetValue(key, out int f) && f == EngineHost.frame;
		public static Touch[] touches => (Touch[])all.Clone();
		public static Vector3 acceleration { get; internal set; }
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode { None = 0, Escape = 27 }
}
