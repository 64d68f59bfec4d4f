/*
 * Holds the note array, playback counters and layout settings shared by concrete tunes, which
 * supply Init, note iteration, playback and line mapping. Reset rewinds idNote and melodyId to
 * zero but keeps lastMelodyId.
 */
using UnityEngine;


public abstract class Tune : MonoBehaviour
{
	protected int idNote = 0;
	protected int melodyId = 0;
	protected int lastMelodyId = 0;
	protected Note[] notes;
	public float stickHeight = 200f;
	public float longLen = 0.3f;
	public float bindLen = 0.1f;
	public float quarterLen = 192;

	public float timeSongScale = 1.5f;
	public int octave = -2;

	public Note[] Notes 
	{ 
		get 
		{
			return notes;
		}
	}


	public void Reset()
	{
		idNote = 0;
		melodyId = 0;
	}

	public int LastMelodyId
	{	
		get 
		{			
			return lastMelodyId;
		}
	}

	public abstract bool GetNextNote (out Note note);
	public abstract void Init ();
	public abstract float PlayNote (Note note, float delay = 0);
	public abstract int NoteLine (int tone);
}
