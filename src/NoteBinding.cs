/*
 * Groups NoteController objects into one binding whose notes are played one per press and then
 * removed together. PlayOne and TryDespawn both advance the same pressCount, so their calls move
 * through one shared sequence. UniteBinding places the notes under a new parent object.
 */
using System.Collections.Generic;
using UnityEngine;

public class NoteBinding
{
    private static int totalCount = 0;
    private List<NoteController> noteObjects;
    private int pressCount;
    private int id;

	public NoteBinding ()
	{
        pressCount = 0;
        // The static counter gives each instance a distinct id, which UniteBinding uses in the
        // object's name.
        id = totalCount++;
        noteObjects = new List<NoteController>();
    }

    public bool IsDying { get; set; }

    public int Length {
        get { return noteObjects.Count;}
    }

    public Material Material { 
        set {
            foreach(NoteController nc in noteObjects) {
                nc.NoteMaterial = value;
            }
        }
    }
    public List<NoteController> NoteObjects { get { return noteObjects;} }

    private Vector3 Midpoint(Vector3 p1, Vector3 p2) {
        return p1 + (p2 - p1)/2;
    }

    public void AddBindNote(NoteController nc) {
        noteObjects.Add(nc);
        // A note that already has a binding keeps it, but is still added to this list.
        if (nc.Binding == null) {
            nc.Binding = this;
        }
    }

    public void PlayOne(Tune tuneRef) {
        pressCount++;
        // Presses past the last note do nothing; the press that plays the last note makes the
        // first note fly away after 0.3 seconds.
        if (pressCount > noteObjects.Count)
            return;
        tuneRef.PlayNote(noteObjects[pressCount-1].note, 0f);
        noteObjects[pressCount-1].Bounce(0f);
        noteObjects[pressCount-1].IsActive = false;
        if (pressCount == noteObjects.Count) {
            noteObjects[0].Invoke("FlyAway", 0.3f);
        }
    }

    public void TryDespawn(bool force) {
        pressCount++;
        if (force || pressCount >= noteObjects.Count) {
            // The parent is read before the notes are despawned and is destroyed afterwards.
            var parent = noteObjects[noteObjects.Count - 1].gameObject.transform.parent;
            foreach(NoteController nc in noteObjects) {
                nc.pool.FastDespawn(nc.gameObject, 0f);
            }
            if (parent != null) {
                GameObject.Destroy(parent.gameObject);
            }
        }
    }

    public GameObject UniteBinding() {
        GameObject bindObj = new GameObject();
        bindObj.name = "binding_"+id;
        // The group sits halfway between the last and first notes; (0,0,0) and (4,2,0) give
        // (2,1,0).
        bindObj.transform.position = Midpoint(noteObjects[Length-1].gameObject.transform.position, 
            noteObjects[0].gameObject.transform.position);
        foreach(NoteController nc in noteObjects) {
            nc.gameObject.transform.SetParent(bindObj.transform);
        }
        return bindObj;
    }
}
