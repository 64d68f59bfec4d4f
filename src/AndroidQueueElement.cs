/// <summary>
/// A sound waiting in SoundManager's queue until Time.time reaches time.
/// </summary>
public class AndroidQueueElement
{
	public float time;
	public float volume;
	public int index;
	public int priority;

	public AndroidQueueElement(float time, float volume, int index, int priority)
	{
		this.time = time;
		this.volume = volume;
		this.index = index;
		this.priority = priority;
	}
}
