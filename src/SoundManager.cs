/*
 * Plays piano tones, GUI sounds and mistake sounds through the Android native audio plugin, and a
 * background clip through a Unity AudioSource. Awake sets up the singleton, the delayed-tone queue
 * and the components. LoadSounds must fill the sample-id arrays before any Play method indexes
 * them. Tones with a positive delay wait in a queue that Update drains by time, and every volume
 * is scaled by globalVolume, which stays 0 until GlobalVolume is set.
 */
using System.Collections;
using System.Collections.Generic;
using Lean;
using UnityEngine;
using System;
using DG.Tweening;
using UnityEngine.UI;
[RequireComponent(typeof(LeanPool))]
public class SoundManager : MonoBehaviour {
	// background sounds
	public AudioClip[] backgroundSounds;

	public bool MistakeEnabled { get;set;}
	// pool of audio sources for single clips
	private LeanPool tonePool;

	// background audio source
	private AudioSource bgSource;

	/// <summary>
	/// Base background level: the effective volume is bgVolume times globalVolume, e.g. 0.3 * 0.5 =
	/// 0.15.
	/// </summary>
	private float bgVolume = 0.3f;
	// global volume
	private float globalVolume;

	// enables/disabled the background sound
	private bool bgEnabled;

	/// <summary>
	/// Update only checks the head, so an entry due earlier than the one ahead of it waits until
	/// that one is due.
	/// </summary>
	private Queue<AndroidQueueElement> androidSoundQueue;
	public bool BgEnabled {
		set {
			// Assigns the field and branches on the new value; true resumes the paused clip (or
			// starts one that never played), false pauses it.
			if (bgEnabled = value) {
				if (bgSource.time > 0f) bgSource.UnPause (); else bgSource.Play ();
			} else {
				StopBGSound ();
			}
		}
		get {
			return bgEnabled;
		}
	}

	/// <summary>
	/// Only bgSource picks up a new value at once; other sounds use it on their next play.
	/// </summary>
	public float GlobalVolume {
		set {
			bgSource.volume = bgVolume * (globalVolume = value);
		}
		get {
			return globalVolume;
		}
	}

	private int[] androidSounds;
	private int[] androidGUISounds;
	private int[] androidMistakeSounds;


	/// <summary>
	/// Loads path/1.wav through path/N.wav into array[0] through array[N-1], one file per frame.
	/// </summary>
	IEnumerator LoadSoundsAndroid(string path, int[] array) {
		int number = 1;
		while (number < array.Length+1) {

			array[number-1] = AndroidNativeAudio.load(
				string.Format( "{0}/{1}.wav", path, number), 
				false);

			// for multitasking
			yield return null;
			number++;
		}
	}

	/// <summary>
	/// Starts a loader only for each array that is still null, so later calls skip loading and
	/// makePool; it then waits while the "load_sounds" group is processing before it runs the
	/// callback.
	/// </summary>
	public IEnumerator LoadSounds(Action callback) {
		if (androidSounds == null) {
			AndroidNativeAudio.makePool(50);
			// 84 piano samples, the range PlayInstrument folds tone ids into.
			androidSounds = new int[84];
			LoadSoundsAndroid("sounds/piano", androidSounds).ParallelCoroutinesGroup(this, "load_sounds");
		}

		if (androidGUISounds == null) {
			androidGUISounds = new int[9];
			LoadSoundsAndroid("sounds/gui", androidGUISounds).ParallelCoroutinesGroup(this, "load_sounds");
		}

		if (androidMistakeSounds == null) {
			androidMistakeSounds = new int[6];
			LoadSoundsAndroid("sounds/mistake", androidMistakeSounds).ParallelCoroutinesGroup(this, "load_sounds");
		}

		while (CoroutineExtension.GroupProcessing("load_sounds")) {
			yield return null;
		}

		if (callback != null) {
			callback();
		}
	}

	// singleton instance
	private static SoundManager instance;

	public static SoundManager Instance {
		get {
			return instance;
		}
	}

	/// <summary>
	/// Plays every queued tone whose due time has passed, possibly several in one frame.
	/// </summary>
	private void Update() {
		while (androidSoundQueue.Count > 0 && 
			Time.time >= androidSoundQueue.Peek().time) {
			var queued = androidSoundQueue.Dequeue();
			AndroidNativeAudio.play(queued.index, queued.volume, 
				-1f, queued.priority, 0, 1f);
		}
	}

	/// <summary>
	/// Only the first instance sets itself up. bgEnabled is still false here, so PlayBGSound only
	/// assigns clip 0 and does not start it.
	/// </summary>
	private void Awake () {
		// make sure only single instance running here...
		if (instance == null) {
			instance = this;
			androidSoundQueue = new Queue<AndroidQueueElement>();
			tonePool = gameObject.GetComponent<LeanPool>();
			bgSource = gameObject.GetComponent<AudioSource>();

			PlayBGSound(0, bgVolume);
		}
	}

	public void PlayInstrument(int toneId, float volume, float delay, float length, int priority) {
		// protect invalid indexes
		while (toneId >= 84)
			toneId -= 12;
		while (toneId < 0)
			toneId += 12;

		// level down - main sound source; the global volume is applied on play
		volume *= 0.5f;

		if (delay > 0) {
			// Volume and globalVolume are multiplied now, so later GlobalVolume changes do not
			// affect a queued tone.
			androidSoundQueue.Enqueue(new AndroidQueueElement(Time.time + delay, volume*globalVolume, androidSounds[toneId],
				priority));
		} else
			AndroidNativeAudio.play(androidSounds[toneId], volume*globalVolume, -1, priority, 0, 1f);
	}

	public void PlayGUISound(int id, float duration = 2f, float volume = 1f) {
		// GUI sounds are silent while the background sound is disabled.
		if (!bgEnabled || id < 0)
			return;
		AndroidNativeAudio.play(androidGUISounds[id], volume * globalVolume, -1f, 1, 0, 1f);
	}

	public void PlayMistakeSound(float duration = 2f, float volume = 1f) {
		if (MistakeEnabled) {
			// The stored setting is used directly as an index into the six mistake samples.
			var selSound = BundleManager.GetSetting("mistakeSoundId", 1);
			AndroidNativeAudio.play(androidMistakeSounds[selSound], volume * globalVolume, -1f, 1, 0, 1f);
		}
	}

	public void PlaySound(float duration, float volume, AudioClip clip) {

		// all tone clips have the same specifics, so they can be re-used with better performance
		GameObject toneObject = tonePool.FastSpawn(Vector3.zero, Quaternion.identity, tonePool.gameObject.transform);
		AudioSource toneSource = toneObject.GetComponent <AudioSource>();
		toneSource.clip = clip;
		toneSource.volume = volume*globalVolume;

		// fast despawn it
		tonePool.FastDespawn(toneObject, duration);

		// play clip
		toneSource.Play();
	}
		
	public void StopBGSound() {
		if (bgSource != null) {
			bgSource.Pause ();
		}
	}

	// play the background sound
	public void PlayBGSound(int id = -1, float volume = -1f) {
		
		// The inner if belongs to the bgEnabled check: only id -1 with bgEnabled set resumes the
		// current clip, and any other invalid id does nothing.
		if (id < 0 || id > backgroundSounds.Length - 1) {
			if (bgEnabled)
			if (id == -1 && bgSource != null) {
				bgSource.UnPause();
			}

			return;
		}

		if (bgSource != null) {
			// Stops the same clip from restarting while it already plays.
			if (bgSource.clip == backgroundSounds[id] && bgSource.isPlaying)
				return;
		}
		if (volume == -1f)
			volume = bgVolume;
		bgSource.clip = backgroundSounds [id];
		if (bgSource != null && bgSource.clip != null) {
			if (bgSource.isPlaying) {
				bgSource.Stop ();
			}
			if (bgEnabled) {
				bgSource.volume = volume * globalVolume;
				bgSource.Play ();
			}
		}
	}

	/// <summary>
	/// Once the source plays, ratio = time / (len - 0.1); past threshold the volume falls linearly
	/// to 0 at ratio 1. With threshold 0.8, len 2.1 and time 1.8, the ratio is 0.9 and the volume
	/// is half the original.
	/// </summary>
	public static IEnumerator VolumeFade(AudioSource audioSource, float delay, float len, float threshold)
	{
		var origVolume = audioSource.volume;
		if (delay != 0.0f) {
			// A nonzero delay means waiting until the source starts.
			while (!audioSource.isPlaying) {
				yield return null;
				if (audioSource == null)
					break;
			}
		}
		while (audioSource != null && audioSource.isPlaying) {
			var ratio = audioSource.time / (len - 0.1f);
			if (ratio > threshold) {
				audioSource.volume = origVolume * (1 - (ratio - threshold) / (1 - threshold));
			}

			yield return null;
		}
	}
}
