// Stands in for the Android Native Audio plug-in (AndroidNativeAudio, the phone's sound pool): ids for loaded paths, and a record of what was played and how loud.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AndroidNativeAudio
{
	public static readonly List<string> Played = new List<string>();
	public static readonly List<float> Volumes = new List<float>();
	static readonly List<string> files = new List<string>();
	static int streams;

	static AndroidNativeAudio() { EngineHost.Resetting += () => { Played.Clear(); Volumes.Clear(); files.Clear(); streams = 0; }; }

	public static void makePool(int maxStreams = 16) { }

	public static int load(string audioFile, bool usePersistentDataPath = false, Action<int> callback = null)
	{
		if (!files.Contains(audioFile)) files.Add(audioFile);
		int id = files.IndexOf(audioFile) + 1;
		if (callback != null) callback(id);
		return id;
	}

	public static int play(int fileID, float leftVolume = 1, float rightVolume = -1, int priority = 1, int loop = 0, float rate = 1)
	{
		if (fileID < 1 || fileID > files.Count) return 0;
		Played.Add(files[fileID - 1]);
		Volumes.Add(leftVolume);
		return ++streams;
	}
}
