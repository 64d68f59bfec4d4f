// Stands in for the Unity engine here: UnityEngine.SceneManagement (scenes are built by the builders registered with EngineHost).
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal Scene(string name) { this.name = name; }
		public string name { get; }
	}

	public enum LoadSceneMode { Single, Additive }

	public class SceneManager
	{
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		internal static void Loaded()
		{
			try { sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single); }
			catch (Exception e) { EngineHost.Log(e); }
		}
		internal static void Clear() => sceneLoaded = null;

		public static Scene GetActiveScene() => new Scene(EngineHost.scene);
		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			var op = new AsyncOperation { done = false };
			EngineHost.loads.Add((sceneName, op));
			return op;
		}
	}
}
