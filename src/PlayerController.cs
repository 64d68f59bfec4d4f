using UnityEngine;

/// <summary>
/// The player moved along the track: counts collected notes and star progress, and its trigger
/// takes a note it reaches untapped as missed.
/// </summary>
public class PlayerController : MonoBehaviour
{
	public GameplayController levelRef;
	public Collider _collider;
	public Camera cam;

	int starNotes;

	public int NotesCollected { get; set; }
	public bool Mistaken { get; set; }

	/// <summary>
	/// Every notesToStar notes earn a star, up to three; a star once earned is kept.
	/// </summary>
	public int NotesToStar
	{
		get
		{
			return starNotes;
		}
		set
		{
			starNotes = value;
			int count = levelRef.notesToStar > 0 ? Mathf.Min(3, value / levelRef.notesToStar) : 0;
			if (count > levelRef.Stars)
			{
				levelRef.Stars = count;
			}
		}
	}

	public void Accelerate(float value)
	{
		levelRef.moveAcceleration = 1f + value;
	}

	public void MelodyEnded()
	{
		levelRef.GameOver(EndScreenType.Win);
	}

	/// <summary>
	/// Reaching a note that is still waiting: a white one plays, as it would have by itself; any
	/// other is missed, a mistake, and is taken away and counted with the rest of its bar so that
	/// the next one can be tapped.
	/// </summary>
	void OnTriggerEnter(Collider other)
	{
		NoteController nc = other.GetComponent<NoteController>();
		if (nc == null || !levelRef.IsRunning || !nc.IsActive || nc.IsPressed)
		{
			return;
		}
		if (nc.IsWhite)
		{
			nc.ClickOnNote();
			return;
		}
		levelRef.Mistake(other.transform.position);
		NoteController last = nc.IsBinding ? nc.Binding.NoteObjects[nc.Binding.Length - 1] : nc;
		NotesCollected = Mathf.Max(NotesCollected, last.note.melodyId + 1);
		nc.Despawn(true);
	}
}
