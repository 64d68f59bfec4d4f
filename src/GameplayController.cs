using System.Collections.Generic;
using Lean;
using UnityEngine;

/// <summary>
/// Base of the song level and the tutorial: lays the tune's notes out along the track, spawns them
/// from the note pool and keeps the run state shared with the notes and the player.
/// </summary>
public abstract class GameplayController : MonoBehaviour
{
	// Track units per second. Prepare starts a run at baseSpeed * settings.SpeedRatio (600 with the
	// default ratio 0.3), and adaptive tempo keeps it between 2/3 and 2 times that.
	public static float speed = 600f;
	public static float baseSpeed = 2000f;
	public static float minSpeed = 400f;
	public static float maxSpeed = 1200f;
	public static float playerSpeed;
	public static float timeScale = 1f;
	public static float userAccelRatio = 1f;

	// Sideways step between note lines, note height over the track and bar height over the notes.
	const float LineStep = 10f, NoteHeight = 10f, BarHeight = 40f;

	public GUIController guiController;
	public GameObject player;
	public Material noteMaterial, whiteNoteMaterial, pressedNoteMat, longNoteMat;
	public LeanPool explosions;
	public LeanPool lineObjects;
	public float moveAcceleration = 1f;
	public float levelAccel = 5f;
	public float distOffset;
	public float prevNoteSeconds;
	public int whitesOffset = 10;
	public int notesToStar;

	protected LevelSettings settings;
	protected Track track;
	protected LeanPool notePool;
	protected Tune tune;
	protected List<Note> notes;
	protected List<NotePosition> notePositions;
	protected float totalTime;
	protected float trackLength;
	protected float lastNoteTime;
	protected int nextNotePos;
	protected int levelScore;
	protected int stars;
	protected bool isRunning;

	List<Quaternion> noteRotations = new List<Quaternion>();
	NoteController[] noteObjects;
	int progress;

	public bool IsRunning { get { return isRunning; } }
	public bool IsUp { get { return track.isUp; } }
	public int MaxSkipNotes { get { return settings.MaxSkipNotes; } }
	public float LastNoteTime { get { return lastNoteTime; } }
	public int LevelScore { get { return levelScore; } set { levelScore = value; } }
	public int Stars { get { return stars; } set { guiController.ShowStars(stars = value); } }

	public abstract void SetLastNoteTime(float value, bool affectsSpeed, string debug = "");
	public abstract void Mistake(Vector3 notePos);
	public abstract int ScoreOfSpeed(bool isPositive);
	public abstract void AddScore(int score, Vector3 pos);
	public abstract void RestartActions();
	public abstract void ExitActions();

	public virtual void Run()
	{
		isRunning = true;
	}

	/// <summary>
	/// True only if the level was running, so a second call does not toggle the end screen again.
	/// </summary>
	public virtual bool Stop()
	{
		bool wasRunning = isRunning;
		isRunning = false;
		return wasRunning;
	}

	public virtual void MoveBackwards(float dist)
	{
		// Never back past the start point.
		dist = Mathf.Min(dist, totalTime);
		track.MovePlayerObject(-dist);
		totalTime -= dist;
	}

	public virtual void GameOver(EndScreenType type = EndScreenType.Win)
	{
		if (Stop())
		{
			guiController.EndAction(type);
		}
	}

	/// <summary>
	/// Resets the run state and the speeds, reads the whole tune from its read position and places
	/// every note along the track from point start, in totalTime units.
	/// </summary>
	protected void Prepare(int start)
	{
		PlayerController pc = player.GetComponent<PlayerController>();
		pc.NotesCollected = pc.NotesToStar = 0;
		speed = baseSpeed * settings.SpeedRatio;
		minSpeed = speed / 1.5f;
		maxSpeed = speed * 2f;
		userAccelRatio = 1f;
		prevNoteSeconds = lastNoteTime = 0f;
		nextNotePos = progress = levelScore = 0;
		trackLength = 0f;
		for (int i = start; i < start + track.Length; i++)
		{
			trackLength += Vector3.Distance(track.GetPoint(i, 2), track.GetPoint(i + 1, 2));
		}
		notes.Clear();
		notePositions.Clear();
		noteRotations.Clear();
		Note note;
		while (tune.GetNextNote(out note))
		{
			notes.Add(note);
		}
		noteObjects = new NoteController[notes.Count];
		guiController.InitProgressBar(notes.Count);
		// Each long note's path pushes the notes after it further along the track.
		float longs = 0f;
		foreach (Note n in notes)
		{
			NotePosition p = new NotePosition();
			p.timeScaled = n.time / timeScale;
			p.timeWithLongs = p.timeScaled + longs;
			// The note's line sets its place across the track.
			Vector3 lane = new Vector3((tune.NoteLine(n.tone) - 4) * LineStep, NoteHeight, 0f);
			Quaternion rot = TrackPoint(start, p.timeWithLongs, out p.ctrlPos);
			p.pos = p.ctrlPos + rot * lane;
			if (settings.IsLongAllowed && n.len > tune.longLen)
			{
				// The path runs on to the next note's time (at least 100 units), in steps of at most 50.
				float len = Mathf.Max(n.dist / timeScale, 100f);
				int steps = Mathf.Max(2, (int)(len / 25f));
				p.linePoints = new List<Vector3[]>();
				for (int j = 0; j <= steps; j++)
				{
					Vector3 c;
					Quaternion r = TrackPoint(start, p.timeWithLongs + len * j / steps, out c);
					p.linePoints.Add(new Vector3[] { c + r * lane, r * Vector3.up });
				}
				longs += len;
			}
			notePositions.Add(p);
			noteRotations.Add(rot);
		}
		// A short note that sounds a chord carries a bar that binds it to up to two short notes before
		// it, each at most a quarter from the next.
		for (int j = 1; j < notes.Count; j++)
		{
			if (!settings.IsBindingAllowed || notes[j].chords < 2 || notePositions[j].linePoints != null)
			{
				continue;
			}
			int i = j;
			while (i > j - 2 && i > 0 && notes[i - 1].dist <= tune.quarterLen && notePositions[i - 1].linePoints == null && notePositions[i - 1].tailLen == 0f)
			{
				i--;
			}
			if (i == j)
			{
				continue;
			}
			NotePosition last = notePositions[j];
			last.bindPoints = new List<BindPoint>();
			last.bindNotesInd = new List<int>();
			for (int k = i; k <= j; k++)
			{
				Quaternion r = noteRotations[k];
				notePositions[k].tailLen = BarHeight;
				last.bindPoints.Add(new BindPoint { pos = notePositions[k].pos + r * Vector3.up * BarHeight, dir = r * Vector3.right, up = r * Vector3.up });
				if (k < j)
				{
					last.bindNotesInd.Add(k);
				}
			}
		}
	}

	/// <summary>
	/// The point dist along the player's path from point start, wrapping laps, and the player's
	/// rotation there.
	/// </summary>
	Quaternion TrackPoint(int start, float dist, out Vector3 point)
	{
		dist %= trackLength;
		int i = start;
		Vector3 a = track.GetPoint(i, 2), b = track.GetPoint(i + 1, 2);
		while (dist > Vector3.Distance(a, b))
		{
			dist -= Vector3.Distance(a, b);
			a = b;
			b = track.GetPoint(++i + 1, 2);
		}
		point = Vector3.MoveTowards(a, b, dist);
		return Quaternion.LookRotation(b - a, (track.isUp ? 1 : -1) * track.Normal((i + 1) % track.Length, 2));
	}

	/// <summary>
	/// index -1 means nextNotePos. The note is registered and named under its melody index;
	/// Init resets isLast and IsActive, so they are set after it.
	/// </summary>
	protected void SpawnNote(Note note, NotePosition pos, bool isLast, bool isWhite, bool isEnding, int index)
	{
		if (index < 0)
		{
			index = nextNotePos;
		}
		// A bar binds only notes still waiting to be tapped; if one was tapped before the bar came, or
		// is not back yet after a rewind, the note comes without the bar.
		if (pos.bindNotesInd != null && !pos.bindNotesInd.TrueForAll(i => noteObjects[i] && noteObjects[i].gameObject.activeSelf
			&& noteObjects[i].note.melodyId == i && !noteObjects[i].IsPressed && !noteObjects[i].IsDying))
		{
			pos = new NotePosition { timeScaled = pos.timeScaled, timeWithLongs = pos.timeWithLongs, pos = pos.pos, ctrlPos = pos.ctrlPos, tailLen = pos.tailLen };
		}
		GameObject go = notePool.FastSpawn(pos.pos, noteRotations[index], null);
		go.name = "note_" + index;
		NoteController nc = noteObjects[index] = go.GetComponent<NoteController>();
		nc.playerRef = player.GetComponent<PlayerController>();
		nc.pool = notePool;
		nc.explosions = explosions;
		nc.note = note;
		nc.pos = pos;
		nc.IsWhite = isWhite;
		nc.animationType = isWhite ? NoteAnimationType.FlyAway : NoteAnimationType.Explode;
		// A tap plays the note, or the next note of its bar.
		nc.clickAction = () => nc.Play(tune);
		nc.StartCoroutine(nc.Init());
		nc.isLast = isLast;
		nc.isEnding = isEnding;
		nc.IsActive = true;
	}

	public int GetNoteIndex(NoteController nc)
	{
		return nc.note.melodyId;
	}

	public NoteController GetNoteObject(int index)
	{
		return noteObjects[index];
	}

	public void MarkProgress(int count)
	{
		progress += count;
		guiController.MarkProgress(progress - 1, count);
	}

	public GameObject GetLineObject()
	{
		return lineObjects.FastSpawn(Vector3.zero, Quaternion.identity, null);
	}

	public void ReleaseLineObject(GameObject obj)
	{
		lineObjects.FastDespawn(obj, 0f);
	}

	protected void RedBlink()
	{
		CameraShakeShort shake = player.GetComponent<PlayerController>().cam.GetComponent<CameraShakeShort>();
		shake.Shake(shake.shake, shake.shakeAmount);
	}
}
