/*
 * Controls one tappable note. Unity pointer-down and pointer-up events decide hits, skipped notes
 * and white-note mistakes, and update the player's counters and the level score. LateUpdate moves
 * a held long note along its path and, after a computed delay, clicks white notes by itself once
 * they are next in the melody. Init must run after spawning, with pos and playerRef set: it builds
 * either a long-note ribbon mesh or a binding bar mesh and chooses the tail. Explode and FlyAway
 * end the note through the pool, and Release returns path markers and destroys the generated mesh
 * objects. The isPressed, isActive and isDying flags stop actions from repeating.
 */
using UnityEngine;
using System.Collections;
using Lean;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using DG.Tweening;
using System;

[RequireComponent(typeof(BoxCollider))]
public class NoteController : MonoBehaviour, IPointerUpHandler, IPointerDownHandler
{
	/// <summary>
	/// Invoked in ClickOnNote after isPressed is set and before any scoring, so it fires at most
	/// once per press.
	/// </summary>
	public System.Action clickAction;
	
	public Note note;

	public GameObject eightTail;
	public GameObject simpleTail;
	public GameObject body;
	
	public ParticleSystem longEffect;
    public GameObject tapArea;

	[HideInInspector]
	public PlayerController playerRef;
	[HideInInspector]
	public NotePosition pos;
	[HideInInspector]
	public LeanPool pool;
	[HideInInspector]
	public LeanPool explosions;
	[HideInInspector]
	public NoteAnimationType animationType;
	[HideInInspector]
	public List<NoteController> whites;
	[HideInInspector]
	NoteBinding binding;
	[HideInInspector]
	public float playDelay;
	[HideInInspector]
	public bool isLast;
	public bool isEnding;
	
	bool isLong;
	bool isPressed;
	bool isInversed;
	bool isWhite;
	bool isBinding;
	bool isActive;
	Vector3[] bindPoints;
	/// <summary>
	/// Static, so shared by every note; Init passes them to CreateBindLine as the bar's
	/// cross-section width and height.
	/// </summary>
	public static float bindingWidth  = 3f;
	public static float bindingHeight = 1f;

	/// <summary>
	/// Index of the linePoints entry where the held long note's current segment starts; ClickOnNote
	/// resets it to 0.
	/// </summary>
	int pointIndex;

	Vector3 originalScale;
	bool isDying;
	
	Tweener t_bounce;
	Sequence s_fly;
	
	NoteLength type;
	List<Vector3> bindLineVertices;
	List<int> bindLineTriangles;
	/// <summary>
	/// Each entry holds a path position at [0] and, at [1], a vector used both as an offset and as
	/// the up direction.
	/// </summary>
	Vector3[][] linePoints;
	List<GameObject> lineObjects;
	
	Material material;
	GameObject bindModel;

	/// <summary>
	/// Builds up while a long note is held and is paid out on release or at the path's end.
	/// </summary>
	float longScore;
	int score;
	int noteIndex;

	Vector3 txtInitPos;
	Vector3 txtInitRot;
	Vector3 txtInitScale;

	Material longMaterial;
	
	#region Properties

	/// <summary>
	/// The setter also sets isBinding, so assigning null here would leave isBinding true; Init
	/// clears both fields directly.
	/// </summary>
	public NoteBinding Binding 
	{
		get
		{
			return binding;
		}
		set
		{
			binding = value;
			isBinding = true;
		}
	} 

	public bool IsActive 
	{
		get
		{
			return isActive;
		}
		set
		{
			// The collider's enabled state always follows the flag.
			GetComponent<BoxCollider>().enabled = isActive = value;
		}
	} 

	public bool IsBinding 
	{
		get
		{
			return isBinding;
		}
	}

	public bool IsPressed 
	{
		get
		{
			return isPressed;
		}
		set
		{
			isPressed = value;
		}
	} 

	public bool IsDying 
	{
		get
		{
			return isDying;
		}
		set
		{
			isDying = value;
		}
	} 

	public bool IsWhite 
	{
		get
		{
			return isWhite;
		}
		set
		{
			// The assignment inside the if stores value and branches on it; this needs
			// playerRef.levelRef to be set.
			if(isWhite = value)
			{
				NoteMaterial = playerRef.levelRef.whiteNoteMaterial;
			}
			else
			{
				NoteMaterial = playerRef.levelRef.noteMaterial;
			}
		}
	}

	public NoteLength Type
	{
		get
		{
			return type;
		}
		set
		{
			type = value;

			// Only Quarter and Eighth switch tails; any other value leaves both tails as they
			// were.
			switch(type)
			{
				case NoteLength.Quarter:
					eightTail.SetActive(false);
					simpleTail.SetActive(true);
				break;
					
				case NoteLength.Eighth:
					eightTail.SetActive(true);
					simpleTail.SetActive(false);
				break;
			}
		}
	}

	public Vector3 OriginalScale
	{
		get
		{
			return originalScale;
		}
	}

	#endregion

	void Awake ()
	{
		// Captured once per instance, so Init can undo the doubled scale left by a long-note press
		// tween.
		originalScale = gameObject.transform.localScale;
	}
	
	/// <summary>
	/// Forces the plain tail and stretches it on X by len/27, so len 54 gives scale 2; OnSpawn
	/// resets the scale to one.
	/// </summary>
	private void SetTailLen(float len)
	{
		eightTail	.SetActive(false);
		simpleTail	.SetActive(true);
		
		float scaleX = len / 27.0f;
			  
		simpleTail  .transform.localScale = new Vector3(scaleX, simpleTail.transform.localScale.y, simpleTail.transform.localScale.z);

	}

	/// <summary>
	/// Builds a ribbon mesh on a separate, unparented object at pos.ctrlPos. Each segment adds
	/// three vertices: a left edge at +normal*12.5, a tip at the next point and a right edge at
	/// -normal*12.5. The first segment also adds a centre start vertex. V runs from 0 to 1 along
	/// the path.
	/// </summary>
	void DrawLongLine (List<Vector3[]> points)
	{
		// With a single point the loop never runs: an empty bindModel is made and the note is
		// still marked long.
		if(points.Count < 1)
		{
			return;
		}
		List<Vector3> lineVertices = new List<Vector3>();

		List<int> lineTriangles = new List<int>();

		bindModel = new GameObject();

		bindModel.name = gameObject.name + "_longLine";

		bindModel.transform.position = pos.ctrlPos;

		float duration = 1.0f / (points.Count - 1);

		// One start vertex plus three per segment; for example, 4 points give 3 segments and 10
		// UVs, matching the vertex count.
		Vector2[] uvData = new Vector2[(points.Count - 1) * 3 + 1];

		float diff = 0;

        float diffInterval = 0;

        // The list is reused between spawns.
        if (lineObjects == null) {
            lineObjects = new List<GameObject>();
        } else {
            lineObjects.Clear();
        }

        for(int i = 0; i < points.Count - 1; i++)
		{
            float distanceBetweenPoints = Vector3.Distance(points[i][0], points[i + 1][0]);
            diff += distanceBetweenPoints;

            diffInterval += distanceBetweenPoints;

            // Both counters must pass 50 before a marker is placed, so markers sit at least 50
            // units along the path. Only diff resets, so diffInterval stays above 50 after the
            // first one. A marker needs a previous point, so none goes on the first segment.
            if (diff > 50f && diffInterval > 50f && i > 0)
            {
                // When the level returns no marker, none is placed, yet diff is still reset.
                GameObject lineObject = playerRef.levelRef.GetLineObject();
                if (lineObject != null)
                {
                    // Reads points[i - 1].
                    lineObject.transform.position = points[i - 1][0] + points[i - 1][1];
                    lineObject.transform.LookAt(points[i][0], points[i - 1][1]);
                    lineObject.transform.SetParent(bindModel.transform, true);
                    lineObjects.Add(lineObject);
                }
                diff = 0;
            }

            // dir spans the whole segment; crossing the point's up vector with it gives the
            // sideways direction for the ribbon edges.
            Vector3 dir = points[i + 1][0] - points[i][0];
            
            Vector3 normal = Vector3.Cross(points[i][1], dir);

            normal /= normal.magnitude;

            if (i == 0)
			{
				lineVertices.Add(bindModel.transform.InverseTransformPoint(points[i][0]));
				uvData[0] = new Vector2(0.5f, 0);
			}
			
			lineVertices.Add(bindModel.transform.InverseTransformPoint(points[i][0] + normal * 12.5f));
			uvData[lineVertices.Count - 1] = new Vector2(0,i * duration);
			
			lineVertices.Add(bindModel.transform.InverseTransformPoint(points[i][0] + dir));
			uvData[lineVertices.Count - 1] = new Vector2(0.5f,(i + 1) * duration);
			
			lineVertices.Add(bindModel.transform.InverseTransformPoint(points[i][0] - normal * 12.5f));
			uvData[lineVertices.Count - 1] = new Vector2(1,i * duration);
			

			int count = lineVertices.Count;

			// First segment: vertices 0 start, 1 left, 2 tip, 3 right give triangles (0,1,2) and
			// (3,0,2). For i=1, count is 7 and the triangles come out as (2,5,6), (2,4,5), (1,4,2)
			// and (6,3,2), joining the previous tip and edges to the new ones.
			if(i == 0)
			{
				lineTriangles = new List<int>()
				{
					0, 1, 2,
					3, 0, 2
				};
			}
			else
			{
				lineTriangles.Add(count - 5);
				lineTriangles.Add(count - 2);
				lineTriangles.Add(count - 1);

				lineTriangles.Add(count - 5);
				lineTriangles.Add(count - 3);
				lineTriangles.Add(count - 2);

				lineTriangles.Add(count - 6);
				lineTriangles.Add(count - 3);
				lineTriangles.Add(count - 5);

				lineTriangles.Add(count - 1);
				lineTriangles.Add(count - 4);
				lineTriangles.Add(count - 5);
			}
		}
		
		if(lineVertices.Count > 0)
		{
			// A per-note material instance, so the _thresholdY that LateUpdate sets affects only
			// this note; Release destroys it.
			longMaterial = Instantiate(playerRef.levelRef.longNoteMat) as Material;

			Mesh bindMesh = new Mesh();
			bindMesh.vertices = lineVertices.ToArray();
			
			bindMesh.uv = uvData;
			
			bindMesh.triangles = lineTriangles.ToArray();

			// Normals are recalculated once the triangles are set, then replaced inside
			// DoubleSide, which reads them again.
			bindMesh.RecalculateNormals();

			// DoubleSide reads the normals just computed.
			DoubleSide(bindMesh);
			
			bindModel.AddComponent<MeshFilter>().mesh = bindMesh;
			
			bindModel.AddComponent<MeshRenderer>().material = longMaterial;
			
			bindModel.GetComponent<MeshRenderer>().sortingOrder = 1;
		}

		isLong = true;
		
		// Kept for MoveLongNote and the LateUpdate progress calculation.
		linePoints = points.ToArray();
	}
	
	public bool IsLong
	{
		get
		{
			return isLong;
		}
		set
		{
			isLong = value;
		}
	}

	public Material NoteMaterial
	{
		get
		{
			return material;
		}
		set
		{
			// Null is ignored and the previous material stays.
			if(value == null)
			{
				return;
			}
			// Expects body to have a child named 8NoteHeadLo; all four renderers share the same
			// material.
			body.GetComponent<MeshRenderer>            ().sharedMaterial = 
			body.transform.FindChild("8NoteHeadLo").
			     GetComponent<MeshRenderer>            ().sharedMaterial = 
			simpleTail.GetComponent<MeshRenderer>      ().sharedMaterial = 
			 eightTail.GetComponent<MeshRenderer>      ().sharedMaterial = value;
			
			if(bindModel != null && bindModel.GetComponent<BindingController>() != null)
			{
				bindModel.GetComponent<BindingController>().Material = value;
			}	
			material = value;
		}
	}

	public int NoteWeight
	{
		get
		{
			// An inactive note adds nothing to NotesCollected.
			return isActive ? 1 : 0;
		}
	}

    /// <summary>
    /// Returns early when already pressed or inactive, so each note counts once. Short notes score,
    /// advance progress and animate right away. Long notes only begin the hold, and their score is
    /// paid later by _OnPointerUp or LateUpdate.
    /// </summary>
    public void ClickOnNote()
	{
        if (isPressed || !isActive)
        {
            return;
        }

        playerRef.NotesCollected += NoteWeight;

		playerRef.levelRef.SetLastNoteTime(note.time / GameplayController.timeScale, !isWhite, "ClickOnNote");

		if(isWhite)
		{
			playerRef.levelRef.prevNoteSeconds = 0;
		}

        isPressed = true;
        
        if (clickAction != null)
        {
            clickAction();
        }

        if (!isLong)
        {
			if(!isWhite)
			{
				// score is reset to 0 in OnSpawn and in _OnPointerDown, and the speed score is
				// added to it before it is passed on.
				playerRef.levelRef.AddScore(score += playerRef.levelRef.ScoreOfSpeed(true), gameObject.transform.position);
			}
			else
			{
				playerRef.levelRef.AddScore(0, Vector2.zero);
			}
	
			playerRef.levelRef.MarkProgress(1);

            playerRef.NotesToStar++;

			// Bound or already dying notes keep their look and get no animation here.
			if(!isDying && !isBinding)
			{
				NoteMaterial = playerRef.levelRef.pressedNoteMat;
				
				switch (animationType)
				{
				case NoteAnimationType.None:
					break;
						
				case NoteAnimationType.FlyAway:
					FlyAway();
					break;
						
				case NoteAnimationType.Explode:
					Explode();
					break;
				}
			}
		}
		else
		{
			NoteMaterial = playerRef.levelRef.pressedNoteMat;

			longEffect.gameObject.SetActive(true);
			
			longEffect.Play();

			playerRef.Accelerate(0);

			playerRef.NotesToStar++;

			if(linePoints.Length > 0)
			{
				// Snaps the note to the path start and resets pointIndex in the same expression.
				gameObject.transform.position = linePoints[pointIndex = 0][0];
			}
			
			t_bounce = gameObject.transform.DOScale(originalScale * 2, .5f);
		}
	}
	
	public void Play(Tune tune)
	{
        // A bound note lets its binding play, rather than playing its own note at offset 0.
        if(!isBinding)
		{
			tune.PlayNote(note, 0);
		}
		else
		{
			binding.PlayOne(tune);
		}
	}
	
	/// <summary>
	/// Sums the lengths of consecutive segments; for (0,0,0), (3,4,0), (3,4,12) this gives 5 + 12 =
	/// 17. Empty or one-point paths give 0.
	/// </summary>
	public float VectorArrayDistance(Vector3[] path)
	{
		float dist = 0;

		for(int i = 1; i < path.Length; i++)
		{
			dist += Vector3.Distance(path[i - 1], path[i]);
		}

		return dist;
	}
	
	public void OnPointerUp(PointerEventData eventData)
	{
		_OnPointerUp();
	}
	
	public void OnPointerDown(PointerEventData eventData)
	{
		_OnPointerDown();
	}
	
	/// <summary>
	/// Handles a press: reject it, settle any skipped notes before this one, then treat the press
	/// as a mistake for white notes or a hit for the rest.
	/// </summary>
	void _OnPointerDown()
	{
        if (!playerRef.levelRef.IsRunning)
        {
            return;
        }
		noteIndex = playerRef.levelRef.GetNoteIndex(this);
		int dif;
		float skipPenalty = 0;

		// && binds tighter than ||. dif is assigned only when the first two clauses are false,
		// which is the only path that later reads it.
		if ( !isActive 
           && !playerRef.levelRef.IsRunning
           || ( isPressed && !isWhite ) 
           || (dif = note.melodyId - playerRef.NotesCollected) > playerRef.levelRef.MaxSkipNotes) 
        {
            return;
        }


		score = 0;
		if(!isWhite && isLong)
		{
			longScore = playerRef.levelRef.ScoreOfSpeed(true);
		}

		if(dif > 0)
		{
			// Each skipped note, counting back from noteIndex-1, flies away and adds one speed
			// score to the penalty.
			for(int i = dif; i > 0; i--)
			{
				playerRef.levelRef.GetNoteObject(noteIndex - i).FlyAway();

				skipPenalty += playerRef.levelRef.ScoreOfSpeed(true);
			}

			if(isBinding)
			{
				// For a binding, the bound notes after this one also count as skipped: with Length
				// 3 and this at index 0, dif grows by 2. Those notes are marked pressed and
				// despawned.
				dif += binding.Length - 1 - binding.NoteObjects.IndexOf(this);
				
				foreach(NoteController noteObject in binding.NoteObjects)
				{
					if(noteObject != this && noteObject.IsActive)
					{
						noteObject.IsPressed = true;
						
						noteObject.Despawn();
					}
				}
			}

			// Moves the count up to this note, so its own NoteWeight in ClickOnNote then counts
			// it.
			playerRef.NotesCollected += dif;
			playerRef.levelRef.AddScore(-(int)skipPenalty, playerRef.levelRef.GetNoteObject(noteIndex-1).gameObject.transform.position);
			
			playerRef.levelRef.prevNoteSeconds = 0;

			if(isLong)
			{
				longScore += score;
			}
		}

        // Tapping a white note is a mistake, but the melody count still advances past it.
        if (isWhite)
        {         
            playerRef.levelRef.Mistake(gameObject.transform.position);
            if(isLong)
			{
				Explode();

                if(!isPressed)
				{
                    playerRef.NotesCollected += NoteWeight;
				}
			}
			else
			{
                FlyAway();
				playerRef.NotesCollected += NoteWeight;
			}
        }
        else
        {
            ClickOnNote();
        }
    }
	
	/// <summary>
	/// Releasing a held non-white long note pays out longScore, then deactivates it and explodes
	/// it. Clearing isPressed first stops LateUpdate from moving it.
	/// </summary>
	void _OnPointerUp()
	{
        if (!playerRef.levelRef.IsRunning) {
            return;
        }
		if(isLong && isPressed && !isWhite)
		{
			isPressed = false;
			IsActive = false;

			playerRef.levelRef.AddScore((int)longScore, gameObject.transform.position);
			playerRef.levelRef.MarkProgress(1);

			longScore = 0;
			Explode();
		}
	}
	
	/// <summary>
	/// The last note reports the melody's end before its resources are released.
	/// </summary>
	void OnDespawn()
	{
		if(isLast)
		{
			playerRef.MelodyEnded();
		}
		Release();
	}
	
	/// <summary>
	/// Clears leftovers from the note's last use. isInversed is reset here, not in Init, so an
	/// Inverse call made between spawn and Init is still seen by Init and CreateBindLine.
	/// </summary>
	void OnSpawn()
	{
		if(bindModel != null)
		{
			Destroy(bindModel);
		}

		isInversed = false;
		// -1 marks the white-note delay as not yet computed in LateUpdate.
		playDelay = -1;
		longScore = 0;
		score = 0;
		
		simpleTail.transform.localScale = Vector3.one;
		
		GetComponent<BoxCollider>().enabled = true;
	}
	
	void OnDisable()
	{
		// Release may run here and in OnDespawn; the first run clears lineObjects, so no marker is
		// returned twice.
		Release();
	}
	
	/// <summary>
	/// Only long notes own markers, an effect and a generated mesh and material to clean up; tweens
	/// are killed in every case.
	/// </summary>
	void Release()
	{
		if(isLong)
		{
			foreach(GameObject obj in lineObjects)
			{
                if (playerRef != null && playerRef.levelRef != null) {
                    playerRef.levelRef.ReleaseLineObject(obj);
                }
			}
			lineObjects.Clear();
			longEffect.Stop();
			longEffect.gameObject.SetActive(false);

			Destroy(bindModel);
			Destroy(longMaterial);
		}
		
		TweenerHelper.KillSafe(t_bounce);
		TweenerHelper.KillSafe(s_fly);
	}
	
	/// <summary>
	/// Turns the note 180° about Y; an eighth tail is also flipped about X.
	/// </summary>
	public void Inverse()
	{
		isInversed = true;

		gameObject.transform.Rotate(0,-180,0);

		if(type == NoteLength.Eighth)
		{
			eightTail.transform.Rotate(180,0,0);
		}
	}

	/// <summary>
	/// Runs as a coroutine, but all of its work happens before the single yield, on the first step.
	/// It resets the flags, then builds from pos.
	/// </summary>
	public IEnumerator Init()
	{
		isDying    = false;
		isPressed  = false;
		isLong     = false;

		IsActive   = false;
		isBinding  = false;

		isLast     = false;
		
		binding = null;
		
		TweenerHelper.KillSafe(t_bounce);
		TweenerHelper.KillSafe(s_fly);
		
		gameObject.transform.localScale = originalScale;
        // The tap area starts at 180° on X; it is turned back when IsUp and isInversed differ.
        tapArea.transform.localEulerAngles = new Vector3(180, 0, 0);
        

        if (pos.linePoints != null)
		{
			DrawLongLine(pos.linePoints);
            
			if(playerRef.levelRef.IsUp && !isInversed || isInversed && !playerRef.levelRef.IsUp)
			{
                tapArea.transform.Rotate(180, 0, 0);
            }
        }

		if(pos.bindPoints != null)
		{
			// A bound group is all quarter notes, and each bound note takes this note's white
			// state. This note is added last.
			Type = NoteLength.Quarter;
			
			CreateBindLine(pos.bindPoints.ToArray(), bindingWidth, bindingHeight);
			
			Binding = new NoteBinding();
			
			foreach(int ind in pos.bindNotesInd)
			{
				NoteController nc = playerRef.levelRef.GetNoteObject(ind); 
				
				nc.IsWhite = isWhite;
				
				nc.Type = NoteLength.Quarter;
				
				binding.AddBindNote(nc);
			}

			binding.AddBindNote(this);
		}
		else
		{
			// Random.Range with ints excludes the max, so this picks enum value 0 or 1.
			Type = (NoteLength)UnityEngine.Random.Range(0,2);
		}

		// A tailLen of 0 keeps the normal tail.
		if(pos.tailLen != 0)
		{
			SetTailLen(pos.tailLen);
		}

		yield return null;
	}
	
	/// <summary>
	/// Builds a bar with a rectangular cross-section through the bind points, parented to the note
	/// at local zero, with UVs taken from local x and z. Half of the time a copy is added, offset 6
	/// units along the last point's dir, on the side given by inversion.
	/// </summary>
	public void CreateBindLine(BindPoint[] points, float width = 1, float height = 1)
	{
		bindLineVertices = new List<Vector3>();
		bindLineTriangles = new List<int>();
		
		bindModel = new GameObject();
		bindModel.transform.parent = gameObject.transform;
		bindModel.transform.localPosition = Vector3.zero;
		
		BindingController bindingComponent = bindModel.AddComponent<BindingController>();
		
		for (int i = 0; i < points.Length; i++)
		{
			AddRib(points[i], width, height, i == points.Length - 1);
		}
		Mesh bindMesh = new Mesh();
		bindMesh.vertices = bindLineVertices.ToArray();
		
		Vector2[] uvData = new Vector2[bindLineVertices.Count];
		
		for (int i = 0; i < bindLineVertices.Count; i++)
		{
			uvData[i] = new Vector2(bindLineVertices[i].x, bindLineVertices[i].z);
		}
		
		bindMesh.uv = uvData;
		bindMesh.triangles = bindLineTriangles.ToArray();
		
		bindMesh.RecalculateNormals();
		
		DoubleSide(bindMesh);

		GameObject bindPart = new GameObject();
		bindPart.transform.parent = bindModel.transform;
		bindPart.transform.localPosition = Vector3.zero;
		
		bindPart.AddComponent<MeshFilter>().mesh = bindMesh;
		bindPart.AddComponent<MeshRenderer>();
		
		bindPart.name = "first_line";
		
		bindingComponent.parts.Add(bindPart);
		
		//second line
		if(UnityEngine.Random.Range(0f, 1f) > .5f)
		{
			GameObject secondBindPart = Instantiate(bindPart) as GameObject;

			secondBindPart.transform.parent        = bindPart.transform;
			secondBindPart.transform.localScale    = bindPart.transform.localScale;
			secondBindPart.transform.localPosition = bindPart.transform.localPosition;
			secondBindPart.transform.rotation      = bindPart.transform.rotation;

			// Setting the world position after localPosition overrides the local offset.
			secondBindPart.transform.position = bindPart.transform.position + (isInversed ? 1 : -1) * points[points.Length - 1].dir * 6f;
			
			secondBindPart.name = "second_line";
			
			bindingComponent.parts.Add(secondBindPart);
		}
		
		bindingComponent.Material = material;
	}


	/// <summary>
	/// Moves toward targets set 5 units below each path point along its up vector, using up the
	/// step across as many targets as needed and stopping at the last one. For example, with step
	/// 10 and 4 units left to the next target, 6 units are spent toward the target after it.
	/// </summary>
	private Vector3 MoveLongNote(float step)
	{
		Vector3 lastPoint = transform.position;
		Vector3 curPoint = linePoints[pointIndex + 1][0] - linePoints[pointIndex + 1][1] * 5f;

		float dist = Vector3.Distance(transform.position, curPoint);


		while(step > dist && pointIndex + 2 < linePoints.Length)	
		{
			step -= dist;
			lastPoint = curPoint;
			curPoint = linePoints[++pointIndex + 1][0] - linePoints[pointIndex + 1][1] * 5f;
			dist = Vector3.Distance(lastPoint, curPoint);
		}
		return Vector3.MoveTowards(lastPoint, curPoint, step);
	}

	/// <summary>
	/// Markers are found by name. Removing one first keeps Release from returning it a second time.
	/// </summary>
	private void OnTriggerEnter(Collider other){
        if (other != null && lineObjects != null && other.gameObject.name.Contains("lineObject"))
        {
            lineObjects.Remove(other.gameObject);
            playerRef.levelRef.ReleaseLineObject(other.gameObject);
        }
    }

	void LateUpdate()
	{
        if (!playerRef.levelRef.IsRunning)
        {
            return;
        }
        if (isLong && isPressed)
		{
			if(pointIndex + 2 < linePoints.Length)
			{
				// Distance for this frame: speed times the level's acceleration times frame time.
				float step = GameplayController.speed * playerRef.levelRef.moveAcceleration * Time.deltaTime;
				transform.position = MoveLongNote(step);
				if(pointIndex > 0)
				{
					// Faces along the path with the point's up vector negated, then turns 90°
					// about its up axis in a direction set by inversion.
					transform.LookAt(playerRef.levelRef.IsUp ? linePoints[pointIndex - 1][0] - linePoints[pointIndex + 1][1] * 5f : linePoints[pointIndex + 1][0] - linePoints[pointIndex + 1][1] * 5f, - linePoints[pointIndex][1]);
					transform.RotateAround(transform.position, transform.up, isInversed ? 90 : -90);
				}
				
				longScore += playerRef.levelRef.ScoreOfSpeed(true)*Time.deltaTime;

				// t is the fraction of the current segment still ahead. With 5 points, pointIndex
				// 1 and t = 0.5, the threshold is 1.5/4 = 0.375, matching the V values laid out by
				// DrawLongLine.
				float t = Vector3.Distance(transform.position, linePoints[pointIndex + 1][0]) /
				          Vector3.Distance(linePoints[pointIndex][0], linePoints[pointIndex + 1][0]);

				longMaterial.SetFloat("_thresholdY", (pointIndex + (1 - t)) / (linePoints.Length - 1));
			}
			else
			{
				// At the path's end the payout is the same as on release, except that white notes
				// pay 0.
				isPressed = false;
				IsActive = false;
				playerRef.levelRef.AddScore(isWhite ? 0 : (int)longScore,  gameObject.transform.position);
				playerRef.levelRef.MarkProgress(1);

				longScore = 0;
				Explode();

			}
		}
		else if (isActive && !isDying && isWhite && note.melodyId == playerRef.NotesCollected)
		{
			if(playDelay == -1)
			{				
				float dist;
                
				if(note.melodyId == 0)
				{
					// dist here is a time gap, not a distance.
					dist = playerRef.levelRef.distOffset / GameplayController.timeScale;
				}
				else
				{
					dist = note.time / GameplayController.timeScale - playerRef.levelRef.LastNoteTime;
				}

				float s = Vector3.Distance(pos.pos, playerRef.transform.position);

				// Closer than 100 units shortens the delay: s = 50 gives mult 2, so a 0.8 gap at
				// speed 2 gives 0.8/2/2 = 0.2.
				float mult = s < 100 ? 100/s : 1; 
				
				playDelay = dist / GameplayController.speed / mult;

				// A zero delay clicks in the same frame.
				if(playDelay == 0) 
				{
					ClickOnNote();
				}
			}	
			else if(playDelay > 0)
			{
				longScore = playerRef.levelRef.ScoreOfSpeed(true);
				playDelay -= Time.deltaTime;
			}
			else
			{
				ClickOnNote();
			}
		}
	}

	/// <summary>
	/// Runs once, guarded by isDying. It shows a black explosion for 2 seconds when a pool is set,
	/// then despawns the note at once.
	/// </summary>
	void Explode()
	{
		if(isDying) 
		{
			return;
		}
		isDying = true;

		GetComponent<BoxCollider>().enabled = false;
		
		if(explosions != null)
		{
			GameObject expl = explosions.FastSpawn(gameObject.transform.position, Quaternion.identity, null);

			expl.GetComponent<RandomColorParticles>().RunWithColor(Color.black, isEnding);

			explosions.FastDespawn(expl, 2);
		}

		pool.FastDespawn(gameObject, 0);
	}
	
	void FlyAway()
	{
		// Returns early only when the note is already dying and inactive.
		if(isDying && !gameObject.activeSelf) 
		{
			return;
		}

		isDying = true;
		
		float time = 1.5f;

		GameObject toFly = gameObject;

		Vector3 rnd;
		
		// A binding flies as one united object, and binding.IsDying keeps that from happening
		// twice for the group.
		if(isBinding)
		{
			if(binding.IsDying)
			{
				return;
			}

			binding.Material = playerRef.levelRef.pressedNoteMat;
			
			toFly = binding.UniteBinding();
			
			rnd = new Vector3(UnityEngine.Random.Range(0f,150f), UnityEngine.Random.Range(0f,150f), UnityEngine.Random.Range(0f,150f));
			
			binding.IsDying = true;
		}
		else
		{
			rnd = new Vector3(UnityEngine.Random.Range(0f,360f), UnityEngine.Random.Range(0f,360f), UnityEngine.Random.Range(0f,360f));
		}
				
		GetComponent<BoxCollider>().enabled = false;
		
		if(s_fly != null)
		{
			s_fly.Kill(false);
		}

		if(!toFly.activeSelf)
		{
			return;
		}
		
		// The object turns by rnd over 0.75 s and moves 200 units along pos - ctrlPos over 1.5 s,
		// then despawns by force.
		s_fly = DOTween.Sequence();
		Vector3 path = pos.pos - pos.ctrlPos;
		s_fly.OnComplete(() => {
            
            Despawn(true); 
        });

		s_fly.Insert(0, toFly.transform.DORotate(rnd, time / 2, RotateMode.LocalAxisAdd));
		s_fly.Insert(0, toFly.transform.DOMove(toFly.transform.position + path.normalized * 200, time));
	}

	public void Despawn(bool force = false)
	{
		// Bound notes leave despawning to their binding.
		if(!isBinding)
		{
			pool.FastDespawn(gameObject, 0);
		}
		else
		{
			binding.TryDespawn(force);
		}
	}

	/// <summary>
	/// Adds four corners of a width × height rectangle, spanned by dir and up. The first rib gets a
	/// cap of two triangles, later ribs join the previous rib with eight triangles, and the last
	/// rib gets an end cap. count is the previous rib's first vertex: at the second rib it is 0,
	/// joining vertices 0–3 to 4–7.
	/// </summary>
	private void AddRib(BindPoint point, float width, float height, bool last = false)
	{
		bindLineVertices.Add(bindModel.transform.InverseTransformPoint(point.pos - point.dir * width / 2 - point.up * height / 2));
		bindLineVertices.Add(bindModel.transform.InverseTransformPoint(point.pos + point.dir * width / 2 - point.up * height / 2));

		bindLineVertices.Add(bindModel.transform.InverseTransformPoint(point.pos - point.dir * width / 2 + point.up * height / 2));
		bindLineVertices.Add(bindModel.transform.InverseTransformPoint(point.pos + point.dir * width / 2 + point.up * height / 2));

		int count = bindLineVertices.Count - 8;		

		if(bindLineVertices.Count == 4)
		{
			bindLineTriangles = new List<int>() 
			{
				0, 1, 2,
				3, 2, 1
			};
		}
		else
		{
			bindLineTriangles.Add(count);
			bindLineTriangles.Add(count + 4);
			bindLineTriangles.Add(count + 5);
			
			bindLineTriangles.Add(count + 5);
			bindLineTriangles.Add(count + 1);
			bindLineTriangles.Add(count);
			
			bindLineTriangles.Add(count + 1);
			bindLineTriangles.Add(count + 5);
			bindLineTriangles.Add(count + 7);
			
			bindLineTriangles.Add(count + 7);
			bindLineTriangles.Add(count + 3);
			bindLineTriangles.Add(count + 1);
			
			bindLineTriangles.Add(count + 2);
			bindLineTriangles.Add(count + 6);
			bindLineTriangles.Add(count + 4);
			
			bindLineTriangles.Add(count + 4);
			bindLineTriangles.Add(count);
			bindLineTriangles.Add(count + 2);
			
			bindLineTriangles.Add(count + 6);
			bindLineTriangles.Add(count + 2);
			bindLineTriangles.Add(count + 3);
			
			bindLineTriangles.Add(count + 3);
			bindLineTriangles.Add(count + 7);
			bindLineTriangles.Add(count + 6);	
		}
		
		if(last)
		{
			bindLineTriangles.Add(count + 5);
			bindLineTriangles.Add(count + 4);
			bindLineTriangles.Add(count + 7);
			
			bindLineTriangles.Add(count + 6);
			bindLineTriangles.Add(count + 7);
			bindLineTriangles.Add(count + 4);
		}
	}

	public void Bounce(float delay = 0)
	{	
		// Coroutines cannot start on an inactive object.
		if(gameObject.activeSelf)
		{
			StartCoroutine(Invocation.ExecuteAfterTime(delay, () =>
		    {
                // Scales the body to 3 and back: two 0.1 s loops in yoyo.
                t_bounce = body.transform.DOScale(Vector3.one * 3, 0.1f).SetLoops(2, LoopType.Yoyo);

				if(isEnding)
				{
					GameObject expl = explosions.FastSpawn(gameObject.transform.position, Quaternion.identity, null);

					expl.GetComponent<RandomColorParticles>().RunWithColor(Color.black, isEnding);

					explosions.FastDespawn(expl, 2);
				}
			}));
		}
	}
	
	/// <summary>
	/// Duplicates every vertex with its normal negated and every triangle with reversed winding, so
	/// both faces render. With 10 vertices, (0,1,2) also adds (10,12,11). Needs normals already
	/// present.
	/// </summary>
	private void DoubleSide(Mesh mesh) 
	{
		Vector3[] vertices = mesh.vertices;
		Vector2[] uv = mesh.uv;
		Vector3[] normals = mesh.normals;
		int vSize = vertices.Length;
		Vector3[] dVertices = new Vector3[vSize * 2];
		Vector2[] dUv = new Vector2[vSize * 2];
		Vector3[] dNormals = new Vector3[vSize * 2];
		
		
		
		for(int i = 0; i < vSize; i++)
		{
			dVertices[i] =  dVertices[i + vSize] = vertices[i];
			
			dUv[i] = dUv[i + vSize] = uv[i];
			
			dNormals[i] = normals[i];
			
			dNormals[i + vSize] = -normals[i];
		}
		
		int[] triangles = mesh.triangles;
		int tSize = triangles.Length;
		int[] dTriangles = new int[tSize * 2];
		
		for (int i = 0; i < tSize; i+=3)
		{
			dTriangles[i] = triangles[i];
			dTriangles[i + 1] = triangles[i + 1];
			dTriangles[i + 2] = triangles[i + 2];
			
			int di = i + tSize;
			
			dTriangles[di] = triangles[i] + vSize;
			dTriangles[di + 2] = triangles[i + 1] + vSize; // поменяли
			dTriangles[di + 1] = triangles[i + 2] + vSize; // местами
		}
		
		mesh.vertices 	= dVertices;
		mesh.uv 		= dUv;
		mesh.normals  	= dNormals;
		mesh.triangles 	= dTriangles;
	}
}
