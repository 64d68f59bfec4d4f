using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Where a note sits on the track; null linePoints or bindPoints mean no long line or binding.
/// </summary>
public class NotePosition
{
	public float timeWithLongs;
	public float timeScaled;
	public Vector3 pos;
	public Vector3 ctrlPos;
	public List<Vector3[]> linePoints;
	public List<BindPoint> bindPoints;
	public List<int> bindNotesInd;
	public float tailLen;
}
