/*
 * Loads a JSON note list from Resources into notes, groups notes into chords for play and maps
 * tones to lane indexes. Init must run first: it fills notes, resets idNote and finds the lowest
 * track number. Each GetNextNote call then consumes one group, in order. PlayNote sounds the group
 * that GetNextNote returned, giving notes that ValidateNote accepts half the volume.
 */
using UnityEngine;
using LitJson;

public class MelodyController : Tune
{
    public bool isTrackCheck = true;

    public bool isToneCheck;

    private int firstTrackNum;

    private int toneOffset;

    public string jsonName = "melodies/jingbell.mid";

    public override bool GetNextNote(out Note note)
    {
        var chords = 1;
        var totalChords = 1;

        if (idNote >= notes.Length)
        {
            note = new Note();
            return false;
        }

        // A note joins the group if ValidateNote accepts it, or if it starts within stickHeight /
        // timeSongScale of the first note; a group holds at most 48 notes. With times 0, 10, 100
        // and a window of 20, the group is the first two notes.
        while (idNote + chords < notes.Length && chords < 48 && (ValidateNote(idNote + chords, idNote) || notes[idNote + chords].time <= notes[idNote].time + stickHeight / timeSongScale))
        {
            if (!ValidateNote(idNote + chords, idNote))
            {
                totalChords++;
            }

            chords++;
        }

        var newNote = notes[idNote];
        // The gap reaches to the next group's first note; at the end of the list it measures to
        // the last note instead. In the example above it is 100.
        newNote.dist = notes[idNote + chords < notes.Length ? idNote + chords : notes.Length - 1].time - notes[idNote].time;
        newNote.chords = chords;
        newNote.melodyId = melodyId;
        idNote += chords;
        lastMelodyId = melodyId;
        melodyId++;
        note = newNote;
        return true;
    }

    public override int NoteLine(int tone)
    {
        var semitone = tone % 12;

        // Every tone of 48 or more is shifted up by 12, so semitone ranges 0 to 23.
        if (tone >= 48)
        {
            semitone += 12;
        }

        var keyNote = 0.0F;

        // Steps i = 4 and i = 10 count a whole line and the others count half. Tone 60 gives
        // semitone 12, so 10 × 0.5 + 2 = 7.
        for (var i = 0; i < semitone; ++i)
        {
            if (i == 10 || i == 4)
            {
                ++keyNote;
            }
            else
            {
                keyNote += 0.5F;
            }
        }

        return (int)keyNote;
    }

    public override void Init()
    {
        lastMelodyId = 0;
        // octave comes from the base Tune; each octave adds 12 to every loaded tone.
        toneOffset = 12 * octave;

        //read json melodies file
        var melodyFile = Resources.Load(jsonName) as TextAsset;
        var json = JsonMapper.ToObject(melodyFile.text);
        var loadedNotes = json["notes"];
        var cnt = loadedNotes.Count;
        // Starts above any expected track number so the loop keeps the smallest one; tracks 2, 1,
        // 3 give 1.
        firstTrackNum = 1000;
        notes = new Note[cnt];
        for (var i = 0; i < cnt; ++i)
        {
            var loadedNote = loadedNotes[i];
            var note = new Note()
            {
                id = i,
                time = (int)loadedNote["time"],
                tone = (int)loadedNote["tone"] + toneOffset,
                track = (int)loadedNote["track"],
                len = float.Parse(loadedNote["timelen"].ToString())
            };

            if (note.track < firstTrackNum)
            {
                firstTrackNum = note.track;
            }

            notes[i] = note;
        }

        idNote = 0;
    }

    public override float PlayNote(Note note, float delay = 0)
    {
        var startTime = note.time;
        var i = 0;
        var tLen = 1.5F;
        var maxLen = 0.0F;

        while (note.chords > 0)
        {
            // Offset from the chord's first note, divided by the time scale and speed; with a
            // product of 10, a note 30 ticks later starts 3 later.
            var realTime = (notes[note.id + i].time - startTime) / GameplayController.timeScale / GameplayController.speed;
            if (SoundManager.Instance != null)
            {
                SoundManager.Instance.PlayInstrument(notes[note.id + i].tone,
                    ValidateNote(note.id + i, note.id) ? 0.45F : 0.9F, realTime, tLen, ValidateNote(note.id + i, note.id) ? 0 : 1);
            }

            if (maxLen < realTime)
            {
                maxLen = realTime;
            }

            i++;
            note.chords--;
        }

        // The result is the latest start plus the fixed 1.5 length, so 3 + 1.5 = 4.5 in the
        // example above.
        return maxLen + tLen;
    }

    private bool ValidateNote(int noteId, int firstNoteId)
    {
        if (isToneCheck)
        {
            // In tone mode, a note is accepted when it lies more than an octave below the first
            // note and the first note's tone is below 75. Otherwise a note is accepted only when
            // track checking is on and the note is off the lowest track.
            return notes[noteId].tone < (notes[firstNoteId].tone - 12) && notes[firstNoteId].tone < 75;
        }

        return isTrackCheck && notes[noteId].track != firstTrackNum;
    }
}
