// Stands in for the Unity engine here: UnityEngine.AudioSource (a play-state machine, no sound output).
namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		float kept, started;
		bool paused;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		public bool isPlaying { get; private set; }
		public float time
		{
			// Playback never ends here and isPlaying stays true, while Unity stops at the clip's
			// end.
			get => isPlaying ? kept + Time.unscaledTime - started : kept;
			set { kept = value; started = Time.unscaledTime; }
		}
		public void Play() { time = 0; isPlaying = clip != null; paused = false; }
		public void Pause() { if (isPlaying) { kept = time; isPlaying = false; paused = true; } }
		public void UnPause() { if (paused) { started = Time.unscaledTime; isPlaying = true; paused = false; } }
		public void Stop() { time = 0; isPlaying = paused = false; }
	}

	public class Animator : Behaviour
	{
		internal string state;
		public void Play(string stateName) { state = stateName; }
	}

	public sealed class ParticleSystem : Component
	{
		public Color startColor { get; set; } = Color.white;
		public void Play(bool withChildren = true) { }
		public void Stop(bool withChildren = true) { }
	}
}
