/// <summary>
/// One note of a melody: a value type, so copies taken by PlayNote and GetNextNote leave the stored notes untouched.
/// </summary>
public struct Note
{
	public int id;
	public int time;
	public int tone;
	public int track;
	public int chords;
	public int melodyId;
	public float len;
	public float dist;
}
