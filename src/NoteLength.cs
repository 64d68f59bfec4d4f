/// <summary>
/// Two note durations, Quarter and Eighth, with fixed numeric values.
/// </summary>
public enum NoteLength
{
	Quarter = 0,
	Eighth = 1
}
