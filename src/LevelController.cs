/*
 * Runs one level of play. Start loads the current song's environment prefab from a shared asset
 * bundle under the placeholder and then waits for the track. Once the track is prepared, the
 * player is put back at its prior view pose and tweened over four seconds into the start pose,
 * after which StartActions begins the run. While running, LateUpdate moves the player by each
 * frame's distance, spawns notes ahead and ends the level as a loss once the score is down to
 * zero. Hits feed SetLastNoteTime, which adapts speed to the player's pace, and Mistake resets
 * speed and subtracts a speed-based penalty.
 */
using DG.Tweening;
using Fabric.Answers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelController : GameplayController
{
	public GameObject placeholder;

	/// <summary>
	/// Tween sequence for the opening fly-in; its completion turns the player's collider back on
	/// and starts the run.
	/// </summary>
	private Sequence s_countdown;

	private void Start()
	{
		settings = GetComponent<LevelSettings>();
		track = GetComponent<Track>();
		if (SoundManager.Instance != null)
		{
			SoundManager.Instance.PlayBGSound(1, 0.3f);
		}
		if (guiController != null)
		{
			guiController.LevelRef = this;
			if (BundleManager.Instance != null)
			{
				if (BundleManager.Instance.googleAnalytics)
				{
					BundleManager.Instance.googleAnalytics.LogScreen(new AppViewHitBuilder().SetScreenName(BundleManager.Instance.CurrentSong.SceneName));
				}
				guiController.songName.text = string.Format("{0}. {1}", BundleManager.Instance.CurrentSong.Number, BundleManager.Instance.CurrentSong.Name);
				guiController.songAuthor.text = BundleManager.Instance.CurrentSong.Author;
			}
		}
		notePool = GetComponent<Lean.LeanPool>();
		notes = new List<Note>();
		player.GetComponent<PlayerController>().levelRef = this;
		tune = GetComponent<Tune>();
		if (tune != null)
		{
			tune.Init();
		}
		notePositions = new List<NotePosition>();
		if (BundleManager.Instance != null)
		{
			AssetBundle assetBundle;
			// The environment is built and the track wait started only when the shared bundle for
			// the song's scene is found; otherwise Start ends here.
			if (BundleManager.Instance.GetSharedBundle(BundleManager.Instance.CurrentSong.SceneName, out assetBundle))
			{
				AssetBundleRequest assetBundleRequest = assetBundle.LoadAssetAsync("scenePrefab", typeof(GameObject));
				// Reading asset on the request makes Unity finish the load at once, so the prefab
				// can be instantiated in the same frame.
				GameObject scene = Instantiate(assetBundleRequest.asset) as GameObject;
				scene.isStatic = true;
				StaticBatchingUtility.Combine(scene);

				// worldPositionStays false keeps the prefab's own local placement relative to the
				// placeholder.
				scene.transform.SetParent(placeholder.transform, false);

				StartCoroutine(WaitForTrackToLoad());
			}
		}
	}

	private IEnumerator WaitForTrackToLoad()
	{
		// Polled once per frame until the track reports it is ready.
		while (!track.IsReady)
		{
			yield return null;
		}
		StartCoroutine(BundleManager.Instance.ReleaseResources(false, delegate
		{
			Resources.UnloadUnusedAssets();
			BundleManager.Instance.ReleaseScene(BundleManager.Instance.CurrentSong.SceneName, false);
			// The pose is captured before track.Prepare moves the player, so it can be restored
			// below and used as the tween's starting point.
			Vector3 viewPos = player.transform.position;
			Vector3 viewRotation = player.transform.eulerAngles;
			StartCoroutine(track.Prepare(player, delegate
			{
				track.SetPlayerPoint(0);
				Vector3 position = player.transform.position;
				Vector3 eulerAngles = player.transform.eulerAngles;
				// The collider stays off for the fly-in and is re-enabled only in the sequence's
				// OnComplete.
				player.GetComponent<PlayerController>()._collider.enabled = false;
				player.transform.position = viewPos;
				player.transform.eulerAngles = viewRotation;
				GameplayController.timeScale = settings.DistanceRatio * tune.timeSongScale;
				Prepare(0);
				totalTime = 0f;
				// Up to 150 notes are spawned ahead before play; afterwards LateUpdate adds at
				// most one per frame.
				TrySpawnNext(150);
                guiController.countCtrl.Init();
                guiController.countCtrl.Show();
                s_countdown = DOTween.Sequence();
				s_countdown.Insert(0f, player.transform.DOMove(position, 4f, false));
				s_countdown.Insert(0f, player.transform.DORotate(eulerAngles, 4f, RotateMode.Fast));
				s_countdown.OnComplete(delegate
				{
					player.GetComponent<PlayerController>()._collider.enabled = true;
					StartActions();
				});
                BundleManager.Instance.ShowLoading = false;
                s_countdown.Play();
            })); //end of Prepare()
        }));
	}

	/// <summary>
	/// Spawns notes in order from nextNotePos until count is used up, every position is spawned, or
	/// ValidateNote says the next one is still too far ahead. notes and notePositions are read with
	/// the same index, so they must stay aligned.
	/// </summary>
	private void TrySpawnNext(int count = 1)
	{
		while (count > 0 && nextNotePos < notePositions.Count && ValidateNote(nextNotePos))
		{
			NotePosition notePosition = notePositions[nextNotePos];
			// Roughly 3 in 10 eligible notes are white, since Range(1, 11) returns 1 to 10.
			bool isWhite = settings.IsWhitesAllowed && notes[nextNotePos].melodyId > whitesOffset && UnityEngine.Random.Range(1, 11) <= 3;
			// The last 20 positions all belong to the ending, not only the final one.
			bool isEnding = nextNotePos >= notePositions.Count - 20;
			SpawnNote(notes[nextNotePos], notePosition, nextNotePos == notePositions.Count - 1, isWhite, isEnding, -1);
			nextNotePos++;
			count--;
		}
	}

	private void LateUpdate()
	{
		if (isRunning)
		{
			// Speed grows by levelAccel per second only on accelerating levels. totalTime
			// accumulates distance travelled, not seconds, and ValidateNote compares note times
			// against that distance.
			GameplayController.speed += settings.IsAccelerate ? levelAccel * Time.deltaTime : 0f;
			GameplayController.playerSpeed = GameplayController.speed * moveAcceleration;
			float dist = GameplayController.playerSpeed * Time.deltaTime;
			track.MovePlayerObject(dist);
			totalTime += dist;
			TrySpawnNext(1);
			if (levelScore <= 0)
			{
				SoundManager.Instance.PlayGUISound(8, 2.5f, 0.5f);
				GameOver(EndScreenType.Lose);
			}
		}
	}

	/// <summary>
	/// Checks the position after index. With totalTime 500 and trackLength 3000, it passes only if
	/// that position's timeWithLongs is below 1500. For the last index, the decrement makes it
	/// check the last position itself.
	/// </summary>
	private bool ValidateNote(int index)
	{
		if (index == notePositions.Count - 1)
		{
			index--;
		}
		return notePositions[index + 1].timeWithLongs + 2000f < totalTime + trackLength;
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		// Pauses only a running level that shows neither the pause screen nor the end screen.
		if (isRunning && !guiController.pauseScreen.Shown && !guiController.endScreen.Shown)
		{
			guiController.PauseAction();
		}
	}

	/// <summary>
	/// userAccel is the note-time distance covered per real second, relative to the current speed:
	/// lastNoteTime 1000, value 1600, 0.5 s apart and speed 1000 give 1.2. With a ratio of 1, the
	/// faster lerp (0.3) moves the ratio to 1.06, so speed becomes 1060 if that stays within
	/// (minSpeed, maxSpeed]. Out of range, the ratio still updates but the speed is kept. The
	/// timestamps update on every call, whether or not the tempo adapts.
	/// </summary>
	public override void SetLastNoteTime(float value, bool affectsSpeed, string debug = "")
	{
		// Notes of one chord arrive in the same frame and give no pace.
		if (settings.IsAdaptiveTempo && affectsSpeed && prevNoteSeconds != 0f && Time.time > prevNoteSeconds)
		{
			float userAccel = (value - lastNoteTime) / (Time.time - prevNoteSeconds) / GameplayController.speed;
			float t;
			if (GameplayController.userAccelRatio < userAccel)
			{
				t = 0.3f;
			}
			else
			{
				t = 0.15f;
			}
			GameplayController.userAccelRatio = Mathf.Lerp(GameplayController.userAccelRatio, userAccel, t);
			float newSpeed = GameplayController.speed * GameplayController.userAccelRatio;
			if (newSpeed <= GameplayController.maxSpeed && newSpeed > GameplayController.minSpeed)
			{
				GameplayController.speed = newSpeed;
			}
		}
		prevNoteSeconds = Time.time;
		lastNoteTime = value;
	}

	/// <summary>
	/// Only mortal levels punish mistakes. Speed is reset before ScoreOfSpeed runs, so the penalty
	/// is computed at base speed and then multiplied by PenaltyRate.
	/// </summary>
	public override void Mistake(Vector3 notePos)
	{
		if (settings.IsMortal)
		{
			GameplayController.speed = GameplayController.baseSpeed * settings.SpeedRatio;
			GameplayController.userAccelRatio = 1f;
			if (SoundManager.Instance != null)
			{
				SoundManager.Instance.PlayMistakeSound(2f, 0.5f);
			}
			player.GetComponent<PlayerController>().NotesToStar -= settings.PenaltyRate;
			AddScore(ScoreOfSpeed(false) * settings.PenaltyRate, notePos);

			RedBlink();
		}
	}

	/// <summary>
	/// norm places speed between minSpeed and maxSpeed, and Mathf.Lerp clamps it to 0..1. With min
	/// 100, max 300, speed 250 and MaxScore 10, a hit scores 7.75, cut to 7. A mistake uses the
	/// inverted value 3.25, so slower play costs more; that value is then scaled by
	/// PartPenaltyRatio and negated.
	/// </summary>
	public override int ScoreOfSpeed(bool isPositive)
	{
		float minScore = 1f;
		float norm = (GameplayController.speed - GameplayController.minSpeed) / (GameplayController.maxSpeed - GameplayController.minSpeed);
		float score;
		if (isPositive)
		{
			score = Mathf.Lerp(minScore, settings.MaxScore, norm);
		}
		else
		{
			score = Mathf.Lerp(minScore, settings.MaxScore, 1f - norm);
		}
		if (!isPositive)
		{
			score *= PartPenaltyRatio(player.GetComponent<PlayerController>().NotesCollected);
		}
		return (int)(score * ((!isPositive) ? -1 : 1));
	}

	/// <summary>
	/// A zero score returns before the Mistaken flag is touched. The total clamps at 0, which
	/// LateUpdate then treats as a loss. With a nonzero position, the displayed total updates only
	/// after the floating score animation finishes.
	/// </summary>
	public override void AddScore(int score, Vector3 pos)
	{
		if (score == 0)
		{
			return;
		}
		levelScore += score;
		player.GetComponent<PlayerController>().Mistaken = (score < 0);
		if (levelScore < 0)
		{
			levelScore = 0;
		}
		if (pos != Vector3.zero)
		{
			guiController.ShowLastScoreAnimation(score, pos, player.GetComponent<PlayerController>().cam, delegate
			{
				guiController.SetLevelScore(levelScore, true);
			}, 0.5f);
		}
		else
		{
			guiController.SetLevelScore(levelScore, true);
		}
	}

	/// <summary>
	/// isLast is cleared before each note returns to the pool; then the track is prepared again and
	/// the run restarts once it is ready.
	/// </summary>
	public override void RestartActions()
	{
		tune.Reset();
		foreach (NoteController note in FindObjectsOfType<NoteController>())
		{
			note.isLast = false;
			notePool.FastDespawn(note.gameObject, 0f);
		}
		Prepare(0);
		StartCoroutine(track.Prepare(player, delegate
		{
			StartActions();
			track.SetPlayerPoint(0);
		}));
	}

	/// <summary>
	/// Resets the per-run state and starts the run. notesToStar is 30 percent of LastMelodyId, so
	/// 100 gives 30, and the score starts at InitScore.
	/// </summary>
	private void StartActions()
	{
		Answers.LogLevelStart(BundleManager.Instance.CurrentSong.Name, null);
		Stars = 0;
		totalTime = 0f;
		GameplayController.speed = GameplayController.baseSpeed * settings.SpeedRatio;
		notesToStar = (int)(tune.LastMelodyId * 0.9 / 3.0);
		moveAcceleration = 1f;
		guiController.SetLevelScore(levelScore = settings.InitScore, false);
		guiController.radProgress.Progress = 0f;
		guiController.ShowTopPanel(true);
		guiController.radProgress.Show = true;
		guiController.HideMenus();
		guiController.ShowStartPage(false);
		Run();
	}

	/// <summary>
	/// Adds the level score to the user's total and to the current earning, and passes score and
	/// stars to the best-result saves.
	/// </summary>
	public override void ExitActions()
	{
		if (UserController.Instance != null)
		{
			UserController.Instance.Score = UserController.Instance.Score + levelScore;
		}
		if (BundleManager.Instance != null)
		{
			BundleManager.Instance.SaveBestScore(levelScore);
			BundleManager.Instance.SaveBestStars(stars);
			BundleManager.Instance.CurrentEarning += levelScore;
		}
	}

	/// <summary>
	/// Scales a penalty by progress through the first half of the tune in quarters; from the half
	/// onward, the full penalty applies.
	/// </summary>
	private float PartPenaltyRatio(int notes)
	{
		int parts = 4;
		int half = tune.LastMelodyId / 2;
		// For example LastMelodyId 80 gives a half of 40 and parts of 10; 15 notes collected gives
		// 2/4. A half not divisible by 4 leaves a short fifth part, which still counts 4/4. If
		// LastMelodyId is below 8 the part size is 0 and the division throws.
		int partSize = half / parts;
		if (notes < half)
		{
			int part = Mathf.Min(notes / partSize + 1, parts);
			return (float)part / parts;
		}
		return 1f;
	}
}
