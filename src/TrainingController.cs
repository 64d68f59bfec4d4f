/*
 * Runs a guided tutorial level on top of the shared gameplay controller, using noteCounter as the
 * step index. Notes 0-3, 4, 5-9, 10-19 and 20-29 form five steps, each judged at its boundary with
 * a marker, a reaction text and a repositioning of the player; from note 30 on, score and stars
 * accumulate. Hits reach AddScore and misses reach Mistake, and both feed CheckTrainingState,
 * which acts only at the boundaries. LateUpdate either moves the player and spawns notes, or runs
 * a rewind toward rewindTime whose callback resets noteCounter and resumes running. Each step
 * allows maxTries retries, and MarkStep clears tries and mistake for the next step.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using TMPro;
using DG.Tweening;
using Lean;

public class TrainingController : GameplayController 
{
  /// <summary>
  /// One retry per step; once tries reaches it, failures stop rewinding and the step is judged with
  /// its marker turning red.
  /// </summary>
  const int maxTries = 1;

  public MenuPage tutorialScreen;
  public GameObject msgBg;
  public TextMeshProUGUI message;
  public TextMeshProUGUI reaction;
  public StarsController tutorialStars;
  public StepMarker[] markers;

  /// <summary>
  /// Base speed that each step and each mistake resets to.
  /// </summary>
  private float trainSpeed = 100f;
  private float rewindSpeed = 300f;
  /// <summary>
  /// Index of the next tutorial note; raised by AddScore and by Mistake before note 10, and set
  /// back by a rewind's callback.
  /// </summary>
  private int noteCounter = 0;
  private bool isRewind;
  private bool isMoving;
  private float rewindTime;
  private Action rewindCallback;
  /// <summary>
  /// Whether the message was visible when the game last stopped, so Run can restore it during the
  /// tutorial steps.
  /// </summary>
  private bool prevShown = true;

  /// <summary>
  /// Retries used in the current step; MarkStep reads it with mistake to pick the marker colour and
  /// verdict text, then clears both.
  /// </summary>
  private int tries;
  private bool mistake;
  /// <summary>
  /// Verdict text from MarkStep, shown as the reaction of the following ShowReaction call.
  /// </summary>
  private string mark;

  private Tweener t_reaction;

  /// <summary>
  /// Shows react at double size, shrinking to normal over one second, then swaps it for msg.
  /// Killing the old tween first keeps two reactions from overlapping, and when the tween ends the
  /// level resumes running unless a rewind is still in progress.
  /// </summary>
  public void ShowReaction(string react, string msg)
  {
    reaction.text = react;
	reaction.font = LocalizationManager.Instance.GetCurrentFont();
    reaction.transform.localScale = Vector3.one * 2f;
    reaction.gameObject.SetActive(true);
    message.gameObject.SetActive(false);

    t_reaction.KillSafe();
    t_reaction = reaction.transform.DOScale(Vector3.one, 1f).OnComplete(() => 
    {
      message.text = msg;
		message.font = LocalizationManager.Instance.GetCurrentFont();
        message.gameObject.SetActive(true);
        reaction.gameObject.SetActive(false);
        if(!isRunning && !isRewind)
        {
          isRunning = true;
        }
    });
  }  

  void OnDisable()
  {
    t_reaction.KillSafe();
  }

  /// <summary>
  /// Hides the score, stars and progress UI, which appear only once step five is passed at note 30,
  /// and clears the step markers.
  /// </summary>
  void Start()
  {
    settings = gameObject.GetComponent<LevelSettings>();
    track = GetComponent<Track>();
    distOffset = 50f;

    noteCounter = 0;
    if (SoundManager.Instance != null)
    {
      SoundManager.Instance.PlayBGSound(1, 0.3f);
    }

		LocalizationManager.Instance.Translate(message, "tutorial_welcome", "", "", 0, LangType.none);
    reaction.gameObject.SetActive(false);

    if (guiController != null) 
    {
      guiController = guiController.GetComponent<GUIController>();
      guiController.LevelRef = this;
      guiController.ShowStartPage(true);

      tutorialScreen.gameObject.SetActive(true);
      guiController.stars.gameObject.SetActive(false);
      guiController.levelScore.gameObject.SetActive(false);
      guiController.hideButton.gameObject.SetActive(false);
      guiController.pauseButton.gameObject.SetActive(false);
      guiController.closeButton.gameObject.SetActive(false);
      guiController.radProgress.gameObject.SetActive(false);
      guiController.levelScore.font = LocalizationManager.Instance.GetFont(0, 0);
      foreach(var marker in markers)
      {
        marker.Unmark();
      }
    }    

    rewindCallback = null;
    notePool = GetComponent<LeanPool>();
    notes = new List<Note>();
    player.GetComponent<PlayerController>().levelRef = this;
    tune = GetComponent<Tune>();
    if(tune != null)
    {
      tune.Init();
    }
    notePositions = new List<NotePosition>();
    // Once the previous song's bundle resources are released, its scene is released and the song
    // title fields are cleared.
    if (BundleManager.Instance != null) 
    {
      StartCoroutine(
        BundleManager.Instance.ReleaseResources(false, () => 
        {
          Resources.UnloadUnusedAssets();
          BundleManager.Instance.ReleaseScene(BundleManager.Instance.CurrentSong.SceneName, false);
          guiController.songName.text = string.Empty;
          guiController.songAuthor.text = string.Empty;
          BundleManager.Instance.ShowLoading = false;
        })
      );
    }
  }

  void LateUpdate()
  {
    if (isRunning) 
    {
      if (isMoving) 
      {
        // totalTime accumulates the distance travelled, which is the value that rewinds compare
        // against note times.
        playerSpeed = speed * moveAcceleration;
        float dist = playerSpeed * Time.deltaTime;
        track.MovePlayerObject(dist);
        totalTime += dist;
      }

      if (nextNotePos < notePositions.Count) 
      {
        NotePosition notePos = notePositions [nextNotePos];
        // Notes are spawned ahead while within 5000 of the last hit note's time, at most one per
        // frame.
        if (notePos.timeScaled - lastNoteTime < 5000) 
        {
          // Notes 6, 8 and 9 are always white, and after note 30 about three in ten are white
          // (Range(1, 11) gives 1-10).
          bool isWhite = nextNotePos == 6 || nextNotePos == 8 || nextNotePos == 9 || (nextNotePos > 30 && UnityEngine.Random.Range(1, 11) <= 3);
          // Only the last 15 notes belong to the ending.
          bool isEnding = nextNotePos >= notePositions.Count - 15;

          // The final note is flagged as last; forward spawns pass -1, while Rewind passes the
          // note index.
          SpawnNote(notes [nextNotePos], notePos, nextNotePos == notePositions.Count - 1, isWhite, isEnding, -1);

          nextNotePos++;
        }
      }
    } 
    else if (isRewind) 
    {
      // Moves toward rewindTime in either direction at rewindSpeed per second, and ends once a
      // step overshoots and the sign of the remaining gap flips. Example: rewindTime 1000,
      // totalTime 1010 and deltaTime 0.1 give dist -30, so totalTime becomes 980, the gap is +20,
      // and the callback runs.
      float dist = Mathf.Sign (rewindTime - totalTime) * (rewindSpeed * Time.deltaTime);
      track.MovePlayerObject (dist);
      totalTime += dist;
      if (Mathf.Sign (dist) != Mathf.Sign (rewindTime - totalTime)) 
      {
        isRewind = false;
        if (rewindCallback != null) 
        {
          rewindCallback();
        }
      }
    }
  }

  public override void Run()
  {
    // Restores the message state saved by Stop only during the tutorial steps.
    if(noteCounter <= 30)
    {
      msgBg.SetActive(prevShown);
      message.gameObject.SetActive(prevShown);
    }
    base.Run();
  }

  public override bool Stop()
  {
    // Completing the tween runs its callback now, so the message it would show is in place before
    // its visibility is saved.
    if(t_reaction != null && t_reaction.IsActive())
    {
      t_reaction.Complete();
    }
    prevShown = message.gameObject.activeSelf; //allow to continue playing a game after showing error messages
    msgBg.SetActive(false);
    message.gameObject.SetActive(false);

    return base.Stop();
  }

  public override void MoveBackwards(float dist)
  {
    // Backward moves apply only in the scored part after note 30.
    if (noteCounter > 30) {
      base.MoveBackwards (dist);
    }
  }

	public override void GameOver(EndScreenType type = EndScreenType.Training)
	{    
      // With no note counted yet, the call is ignored.
      if(noteCounter == 0)
      {
        return;
      }
      if (type.Equals(EndScreenType.Win))
      {
        type = EndScreenType.Training;
      }

      // The assignment stops both movement and rewind and passes false, which hides the message
      // background.
      msgBg.SetActive(isMoving = isRewind = false);
      if (Stop()) 
      {
		    LocalizationManager.Instance.Translate(message, "tutorial_game_goal", "", "", 0, LangType.none);
        message.gameObject.SetActive (true);
		guiController.EndAction(type);
      }
	}

  public override void SetLastNoteTime(float value, bool affectsSpeed, string debug = "")
  {
    // Any hit starts the player moving; speed adapts to the player only from note 10.
    isMoving = true;
    if (noteCounter >= 10) 
    {
      // prevNoteSeconds is 0 after a mistake or reset, so the first hit after one only records its
      // time, as does a second note in the same frame.
      if (affectsSpeed && prevNoteSeconds != 0f && Time.time > prevNoteSeconds) 
      {
        // userAccel is the player's pace relative to the current speed. Example: notes 200 apart
        // hit one second apart at speed 100 give 2; with userAccelRatio at 1 it becomes 1.3,
        // giving speed 130, which is kept only inside (minSpeed, maxSpeed].
        var userAccel = (value - lastNoteTime) / (Time.time - prevNoteSeconds) / speed;
        float accelSpeed = userAccelRatio < userAccel ? 0.3f : 0.3f;
        userAccelRatio = Mathf.Lerp(userAccelRatio, userAccel, accelSpeed);
        float newSpeed = speed * userAccelRatio;
        if (newSpeed <= maxSpeed && newSpeed > minSpeed)
        {
          speed = newSpeed;
        }
      }
      prevNoteSeconds = Time.time;
    } else if(noteCounter == 4)
    {
		LocalizationManager.Instance.Translate(message, "tutorial_step2", "", "", 0, LangType.none);
    }
    lastNoteTime = value;
  }

  public override void Mistake(Vector3 notePos)
  {
    mistake = true;
    // Resets the pace, so the next hit only records its time and the speed falls back to
    // trainSpeed.
    moveAcceleration = 1;
    prevNoteSeconds = 0;   
    speed = trainSpeed;
    int fromPrev = 0;
    string expl = string.Empty;
    if (SoundManager.Instance != null)
    {
      SoundManager.Instance.PlayMistakeSound(2, 0.5f);
    }
    // Before note 10, a mistake counts toward the step and rewinds to the step's start (0, 4 or 5);
    // after that it costs stars and score.
    if(noteCounter < 10)
    {
      noteCounter++;
      // After the counter increment, 5 means the mistake was step two's single note (index 4)
      // and a value above 5 one in the step beginning at index 5.
      if(noteCounter > 4)
      {
        fromPrev = noteCounter > 5 ? 5 : 4;
        expl = LocalizationManager.Instance.GetText(noteCounter > 5 ? "tutorial_step3" : "tutorial_step2");     
      }
      // The -10 is only an animation; levelScore is not changed before note 30.
      guiController.ShowLastScoreAnimation(-10, notePos, player.GetComponent<PlayerController>().cam);

      // The first mistake in a step rewinds to the step's start and respawns the passed notes;
      // later ones leave it to CheckTrainingState to judge the step at its boundary.
      if (tries < maxTries) 
      {
        tries++;
        Rewind(fromPrev, true);
        ShowReaction(LocalizationManager.Instance.GetText("tutorial_try_again"), expl);

      } 
      else 
      {
        CheckTrainingState();
      }
    }
    else
    {
       // From note 10 on, a miss lowers NotesToStar by PenaltyRate and goes through AddScore with
       // a negative speed score, which also advances noteCounter.
       player.GetComponent<PlayerController>().NotesToStar -= settings.PenaltyRate;
       AddScore(ScoreOfSpeed(false), notePos);
       RedBlink();
    }
  }

  /// <summary>
  /// Stops the run and starts a rewind to 50 before the target note's time; the target may lie
  /// ahead, in which case the player moves forward. On arrival, LateUpdate runs the callback, which
  /// respawns notes from noteCounter-1 back to target if asked, sets the collected count to the
  /// target note's melody id, sets noteCounter to target, and resumes running.
  /// </summary>
  private void Rewind(int target, bool respawn, Action callback = null)
  {
    isMoving = isRunning = false;
    rewindTime = notePositions[target].timeWithLongs - 50f;
    rewindCallback = () => 
    {
      if(respawn)
      {
        for(int i = noteCounter - 1; i >= target; i--)
        {
          // Unlike forward spawns, every respawned note is white once noteCounter is above 30.
          SpawnNote(notes[i], notePositions[i], false, noteCounter > 30 || i == 6 || i == 8 || i == 9, false, i);
        }
      }
      player.GetComponent<PlayerController>().NotesCollected = notes[target].melodyId;
      noteCounter = target;      
      if (callback != null) 
      {
        callback ();
      }
      isRunning = true;
      moveAcceleration = 1;
      mistake = false;
    };
    isRewind = true;
  }

  /// <summary>
  /// Maps the speed's place in [minSpeed, maxSpeed] to 0-30, where faster earns more and slower
  /// costs more. Example: a range of 66.7 to 200 at speed 100 gives norm 0.25, so a positive score
  /// is 7 and a negative one is (int)22.5 = 22, returned as -22; Lerp clamps speeds outside the
  /// range.
  /// </summary>
  public override int ScoreOfSpeed(bool isPositive)
  {
    float min = 0;
    float max = 30;
    float norm = (speed - minSpeed) / (maxSpeed - minSpeed);
    float val = Mathf.Lerp(min, max, isPositive ? norm : 1 - norm);
    return (int)val * (isPositive ? 1 : -1);
  }

  public override void AddScore (int score, Vector3 pos)
  {
    // Every hit, and every miss after note 10, advances the tutorial by one note.
    noteCounter++;
    player.GetComponent<PlayerController>().Mistaken = score < 0;
    // Score accumulates only from note 30 on and never drops below zero.
    if (noteCounter >= 30 ) 
    {
      levelScore += score;

      if (levelScore < 0) 
      {
        levelScore = 0;
      }
      if(score != 0)
      {
        guiController.ShowLastScoreAnimation (score, pos, player.GetComponent<PlayerController>().cam, () => 
          {
            guiController.SetLevelScore(levelScore, true);
          }, 0.5f);
      }
      // Past note 30 the tutorial text is cleared.
      if(noteCounter > 30)
      {
        message.text = string.Empty;
        msgBg.SetActive(false);
      }

    }

    // Step two's single note needs a score of at least 15; a weaker hit uses the step's retry and
    // rewinds to note 4.
    if (noteCounter == 5 && score < 15) 
    {
      mistake = true;
      if (tries < maxTries) 
      {
        Rewind(4, true);
        ShowReaction(LocalizationManager.Instance.GetText("tutorial_try_again"), LocalizationManager.Instance.GetText("tutorial_step2"));      
        tries++;
        return;
      }
    }
    CheckTrainingState();
  }

  /// <summary>
  /// Marks a failed step red with a "can do better" verdict, or green with "great" if no retry was
  /// used and "good" otherwise, then sets the next marker blinking.
  /// </summary>
  public void MarkStep(int step)
  {
    mark = string.Empty;
    if (mistake) 
    {
      markers[step].MarkRed();
      mark = LocalizationManager.Instance.GetText("track_result_can_better");      
    } 
    else 
    {
      markers[step].MarkGreen();
      mark = tries == 0 ? LocalizationManager.Instance.GetText("tutorial_result_great") : LocalizationManager.Instance.GetText("tutorial_result_good");
    }
    if (step < markers.Length - 1) 
    {
      markers[step + 1].IsBlinking = true;
    }
    mistake = false;
    tries = 0;
  }

  /// <summary>
  /// Acts only at step boundaries: each one marks the step, shows its verdict with the next step's
  /// text, and parks the player just before the next step's first note without respawning.
  /// </summary>
  public void CheckTrainingState()
  {
    if (noteCounter == 1 ) 
    {
		message.text = LocalizationManager.Instance.GetText("tutorial_step1");
      isMoving = true;
    }
    else if (noteCounter == 4 ) 
    {
      Rewind(4, false);
      MarkStep(0);
      ShowReaction(mark, LocalizationManager.Instance.GetText("tutorial_step2"));      
    } 
    else if (noteCounter == 5 ) 
    {
      MarkStep(1);
      Rewind(5, false);
      ShowReaction(mark, LocalizationManager.Instance.GetText("tutorial_step3"));      
    }
    else if (noteCounter == 10  ) 
    {
      // Step four allows up to four skipped notes and starts again from trainSpeed.
      settings.MaxSkipNotes = 4;
      speed = trainSpeed;
      MarkStep(2);
      ShowReaction(mark, LocalizationManager.Instance.GetText("tutorial_step4"));      
      Rewind(10, false);
    }
    else if (noteCounter == 20) 
    {
      // Step four passes only if the speed ends above 1.1 times trainSpeed, e.g. 115 against 100;
      // a first failure replays notes 10-19.
      mistake = speed / trainSpeed <= 1.1f;
      if (!mistake || tries >= maxTries) 
      {
        MarkStep(3);
        ShowReaction(mark, LocalizationManager.Instance.GetText("tutorial_step5"));
        Rewind(20, false);
      } 
      else 
      {
        tries++;
        ShowReaction(LocalizationManager.Instance.GetText("tutorial_try_again"), LocalizationManager.Instance.GetText("tutorial_step4"));
        Rewind(10, true);
      }
      // Both outcomes start the next attempt at trainSpeed with no previous hit time.
      speed = trainSpeed;
      prevNoteSeconds = 0;
    }
    else if (noteCounter == 30) 
    {
      // Step five asks the player to slow down: the speed must end below trainSpeed, e.g. 95
      // against 100; a first failure replays notes 20-29.
      mistake = speed / trainSpeed >= 1f;
      if (!mistake || tries >= maxTries) 
      {
        guiController.stars.gameObject.SetActive(true);
        guiController.SetLevelScore(levelScore = 0, false);
        guiController.levelScore.gameObject.SetActive(true);
        guiController.radProgress.gameObject.SetActive(true);

        Stars = 1;
        // Spreads 90% of the melody ids over three stars, e.g. 50 gives (int)(50 * 0.9 / 3) = 15
        // notes per star.
        notesToStar = (int)(tune.LastMelodyId * 0.9 / 3);
        player.GetComponent<PlayerController>().NotesToStar = notesToStar;
        
        MarkStep(4);
        ShowReaction(mark, LocalizationManager.Instance.GetText("tutorial_step6"));
        Rewind(30, false);
      } 
      else 
      {
        tries++;
        ShowReaction(LocalizationManager.Instance.GetText("tutorial_try_again"), LocalizationManager.Instance.GetText("tutorial_step5"));
        Rewind(20, true);
      }
      speed = trainSpeed;
      prevNoteSeconds = 0;
    }
  }

  public override void RestartActions()
  {
    // Best stars are saved before Stars is reset.
    BundleManager.Instance.SaveBestStars(stars);

    Stars = 0;
    tune.Reset();
    foreach(var note in FindObjectsOfType<NoteController>())
    {
      note.isLast = false;
      notePool.FastDespawn(note.gameObject, 0);
    }
    foreach(var marker in markers)
    {
      marker.Unmark();
    }

    markers[0].IsBlinking = true;

    timeScale = settings.DistanceRatio * tune.timeSongScale;
    mistake = false;

    StartCoroutine(track.Prepare(player, () => 
      {
        guiController.HideMenus();
        track.SetPlayerPoint(0);
        guiController.pauseButton.gameObject.SetActive(true);
        guiController.topPanel.gameObject.SetActive(true);
        guiController.radProgress.gameObject.SetActive(false);
        tutorialScreen.gameObject.SetActive(true);
        msgBg.SetActive(true);
        notesToStar = 999;
        settings.MaxSkipNotes = tries = noteCounter = 0;
        totalTime = 0;
        message.gameObject.SetActive(true);
        isRewind = isMoving = false;        
        Prepare(0);
        speed = trainSpeed;
        // With trainSpeed 100, the speed range is about 66.7 to 200.
        minSpeed = trainSpeed / 1.5f;
        maxSpeed = trainSpeed * 2;
        Run ();
      LocalizationManager.Instance.Translate(message, "tutorial_step1", "", "", 0, LangType.none);
      }));
  }

  public override void ExitActions()
  {
    BundleManager.Instance.SaveBestStars(stars);
  }
}
