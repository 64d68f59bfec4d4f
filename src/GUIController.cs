/*
 * Drives the in-level HUD and menus: it shows the score, a radial progress value, stars and
 * floating score popups, and turns button presses into level actions such as pause, ad continue,
 * restart, share, invite and return to the menu. Start creates the popup tween list and caches the
 * canvas, end screen info and pool, so it must run before popups are shown or the object is
 * disabled. A score change records a target, and one coroutine at a time steps the displayed
 * number toward it. The action handlers use LevelRef, so it must be set first.
 */
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Lean;
using Fabric.Answers;
using TMPro;
using AppodealAds.Unity.Api;

public class GUIController : MonoBehaviour 
{
	public TextMeshProUGUI levelScore;
	public TextMeshProUGUI songName;
	public TextMeshProUGUI songAuthor;
	public Image progressBar;
    public MenuPage topPanel;
    public MenuPage pauseScreen;
    public MenuPage endScreen;
    public MenuPage startScreen;
    public MenuPage tutorialScreen;
    public Color progresCol1;
    public Color progresCol2;
    public Color progresBg;
    public StarsController stars;
    public Button hideButton;
    public Button pauseButton;
    public Button closeButton;
    public RadialProgress radProgress;
    public TextMeshProUGUI txtDebug;
    public CountdownController countCtrl;
    public GameplayController LevelRef { get; set; }
    public GameObject continueBtn;
    /// <summary>
    /// Popup sequences that are still running; each removes itself when it completes.
    /// </summary>
    private List<Sequence> lastScoreTweens;

    /// <summary>
    /// The coroutine moves shownLvlScore toward targetLvlScore, and scoreChanging makes sure only
    /// one such coroutine runs at a time.
    /// </summary>
    private int targetLvlScore;
    private int shownLvlScore;
    private bool scoreChanging;
    private bool topPanelHidden;
    private Texture2D progressTex;
    private EndScreenInfo endInfo;
    private LeanPool lastScoresPool;
    public bool CanPause { get; set; }
    private Canvas canvas;
    /// <summary>
    /// Total step count from InitProgressBar, used as the divisor in MarkProgress.
    /// </summary>
    private int progressCount;


    /// <summary>
    /// Stops every popup sequence still in flight and empties the list, so no tween outlives the
    /// disabled HUD.
    /// </summary>
    void OnDisable()
    {
        foreach (Sequence tween in lastScoreTweens)
        {
            tween.KillSafe();
        }
        lastScoreTweens.Clear();
    }
    void Start()
    {
        canvas = gameObject.GetComponent<Canvas>();
        lastScoreTweens = new List<Sequence>();
        endInfo = endScreen.gameObject.GetComponent<EndScreenInfo>();
        lastScoresPool = GetComponent<LeanPool>();
        CanPause = true;
    }

    #region Public

    /// <summary>
    /// Call before MarkProgress, because progressCount is the divisor there.
    /// </summary>
    public void InitProgressBar(int count)
    {
        progressCount = count;
    }

    /// <summary>
    /// posX is zero-based, so the last step reaches 100; e.g. count 200 and posX 49 give
    /// (49+1)/200*100 = 25.
    /// </summary>
    public void MarkProgress(int posX, int width)
    {
        radProgress.Progress = ((float)posX + 1) / progressCount * 100;
    }

    /// <summary>
    /// Only changes visibility when the requested state differs, so a repeated call does not
    /// restart the transition.
    /// </summary>
    public void ShowEndPage(bool show)
    {
        if (show != endScreen.Shown)
        {
            endScreen.ChangeVisibility(show, true, 0.8f);
        }
    }

    public void ShowStartPage(bool show)
    {
        if (show != startScreen.Shown)
        {
            startScreen.ChangeVisibility(show, true, 0.8f);
        }
    }

    /// <summary>
    /// Translate(null) runs on every show request, but the active state is only touched when it
    /// actually changes.
    /// </summary>
    public void ShowTopPanel(bool show)
    {
        if (show)
        {
            topPanel.Translate(null);
        }
        if (show != topPanel.gameObject.activeSelf)
        {
            topPanel.gameObject.SetActive(show);
        }
    }

    /// <summary>
    /// A negative count is ignored and a count above the star total is clamped. The last visible
    /// star is placed at an offset of (300, -1000) in its own local space and slides back to its
    /// original local position over 0.5 s.
    /// </summary>
    public void ShowStars(int count)
    {
        if (count < 0)
            return;
        if (count > stars.Count)
        {
            count = stars.Count;
        }
        
        stars.ShowStars(count);
        if (count > 0)
        {
            var star = stars.Get(count - 1);
            var markPos = star.transform.localPosition;
            star.transform.position = star.transform.TransformPoint(new Vector3(300f, -1000f, 0f));
            star.transform.DOLocalMove(markPos, 0.5f);
        }
    }

    /// <summary>
    /// With animation only the target changes. A coroutine that is already running reads the new
    /// target on its next loop, so a second one is not started.
    /// </summary>
    public void SetLevelScore(int newScore, bool withAnimation = true)
    {
        if (!withAnimation)
        {
            shownLvlScore = targetLvlScore = newScore;
            levelScore.text = "" + newScore;
        }
        else
        {
            targetLvlScore = newScore;
            if (!scoreChanging)
                StartCoroutine(ChangeScore());
        }
    }

    /// <summary>
    /// Spawns a pooled text under the canvas at the screen point of pos. It flies left and up, then
    /// to the top centre, and fades during the last half duration. For a 1080x1920 canvas and a
    /// start y of 0: endY = 768, p1 = (-432, 384), p2 = (0, 768).
    /// </summary>
    public void ShowLastScoreAnimation(int score, Vector3 pos, Camera cam, System.Action callback = null, float duration = 0.5f)
    {
        GameObject obj = lastScoresPool.FastSpawn(Vector3.zero, Quaternion.identity, canvas.transform);
        TextMeshProUGUI txt = obj.GetComponent<TextMeshProUGUI>();
        txt.font = LocalizationManager.Instance.GetFont();
        RectTransform rt = txt.rectTransform;
        rt.anchoredPosition = canvas.WorldToCanvas(pos, cam);
        txt.color = score >= 0 ? Color.white : Color.red;
        // A negative score already carries its minus sign, so only values of zero or more get a
        // "+".
        txt.text = (score >= 0 ? "+" : string.Empty) + score;
        var s_lastScore = DOTween.Sequence();
        // When the sequence completes it runs the callback, returns the text to the pool and drops
        // the sequence from the tracked list.
        s_lastScore.OnComplete(() =>
        {
            if (callback != null)
                callback();
            lastScoresPool.FastDespawn(obj);
            lastScoreTweens.Remove(s_lastScore);
        });
        float endY = canvas.GetComponent<RectTransform>().sizeDelta.y / 2.5f;
        Vector2 p1 = new Vector2(-canvas.GetComponent<RectTransform>().sizeDelta.x / 2.5f, rt.anchoredPosition.y + (endY - rt.anchoredPosition.y) / 2);
        Vector2 p2 = new Vector2(0, endY);

        s_lastScore.Append(DOTween.To(() => { return rt.anchoredPosition; }, x => { rt.anchoredPosition = x; }, p1, duration));
        s_lastScore.Append(DOTween.To(() => { return rt.anchoredPosition; }, x => { rt.anchoredPosition = x; }, p2, duration));
        // The fade starts at 1.5×duration and lasts duration/2, so it ends together with the two
        // path segments at 2×duration. It is not part of the sequence.
        DOTween.ToAlpha(() => { return txt.color; }, x => { txt.color = x; }, 0, duration / 2).SetDelay(duration * 1.5f);
        s_lastScore.Play();
        lastScoreTweens.Add(s_lastScore);
    }

    /// <summary>
    /// Every 0.01 s the value moves by ±1 plus a tenth of the remaining gap, truncated. From 0 to
    /// 100 it goes 0, 11, 20, 28 and so on, with the last steps of 1. A step is never larger than
    /// the gap, so the value lands exactly on the target.
    /// </summary>
    IEnumerator ChangeScore()
    {
        scoreChanging = true;
        while (targetLvlScore != shownLvlScore)
        {
            yield return new WaitForSeconds(0.01f);
            int delta = targetLvlScore - shownLvlScore;
            levelScore.text = shownLvlScore + "";
            shownLvlScore += ((delta > 0) ? 1 : -1) + delta / 10;
        }
        // The loop writes the text before each increment, so the final value is written here.
        levelScore.text = shownLvlScore + "";
        scoreChanging = false;
        yield return true;
    }

    #endregion

    #region Actions

    /// <summary>
    /// Moves the panel by 120 units to hide it, or back to 0 to show it, and flips the hide button
    /// vertically to match.
    /// </summary>
    public void MoveTopBar()
    {
        topPanel.Move(new Vector2(0, topPanelHidden ? 0 : 120), null);
        hideButton.gameObject.GetComponent<RectTransform>().localScale = new Vector3(1, topPanelHidden ? 1 : -1, 1);
        topPanelHidden = !topPanelHidden;
    }

    /// <summary>
    /// Ignored while the end screen is in transition or an ad is showing. After a successful
    /// interstitial the level is moved back 500 units and the menus are hidden. Then, after 0.3 s,
    /// the score is set to 1 and the level runs again.
    /// </summary>
    public void ContinueAction()
    {
        if (endScreen.InTransition || BundleManager.Instance.IsShowingAds)
            return;
        BundleManager.Instance.toast.SetPosition(continueBtn.GetComponent<RectTransform>());
        StartCoroutine(BundleManager.Instance.ShowAd(Appodeal.INTERSTITIAL, (success) =>
        {
            if (success)
            {
                Answers.LogCustom("ContinueLevelForAds", new Dictionary<string, object> {
                    { "levelName", BundleManager.Instance.CurrentSong.Name},
                     {"progress", radProgress.Progress + "%"}});
                LevelRef.MoveBackwards(500f);
                HideMenus();
                ShowTopPanel(true);
                StartCoroutine(Invocation.ExecuteAfterTime(.3f, () =>
                {
                    LevelRef.LevelScore = 1;
                    LevelRef.Run();
                }));
            }
        }
        ,"continue_level_ads"));
    }

    /// <summary>
    /// Toggles pause. Resuming first moves the level back 500 units. The top panel state is taken
    /// from pauseScreen.Shown before the visibility toggle, so the panel shows on resume and hides
    /// on pause.
    /// </summary>
    public void PauseAction()
    {
        if (!CanPause)
            return;
        
        if (pauseScreen.Shown)
        {
            LevelRef.MoveBackwards(500f);
            LevelRef.Run();
        }
        else
            LevelRef.Stop();
        topPanel.gameObject.SetActive(pauseScreen.Shown);
        pauseScreen.ChangeVisibility(!pauseScreen.Shown, true, 0.8f);
    }

    public void DoubleScore()
    {
        // On a successful rewarded ad, LevelRef.LevelScore is doubled in place and the button is
        // hidden.
        BundleManager.Instance.ShowAdRewarded((success) => {
            if (success)
            {
                Answers.LogCustom("DoubleScoreForAds", new Dictionary<string, object> { { "levelName", BundleManager.Instance.CurrentSong.Name}, {"score", LevelRef.LevelScore } });
                endInfo.SetLevelScore(LevelRef.LevelScore *= 2, true) ;
                endInfo.btnDouble.gameObject.SetActive(false);
            }
        }, "double_score");
    }

    /// <summary>
    /// Training ends skip the song details and the best-score save. The end screen is toggled, so
    /// this expects it to be hidden when called.
    /// </summary>
    public void EndAction(EndScreenType type)
    {

        endInfo.Score = LevelRef.LevelScore;
        if (BundleManager.Instance != null && !type.Equals(EndScreenType.Training))
        {
            endInfo.SongName = string.Format("{0}. {1}", BundleManager.Instance.CurrentSong.Number, BundleManager.Instance.CurrentSong.Name);
            endInfo.AuthorName = BundleManager.Instance.CurrentSong.Author;
            endInfo.NextSong = BundleManager.Instance.NextSongName;
            endInfo.Record = BundleManager.Instance.SaveBestScore(LevelRef.LevelScore);
        }
        topPanel.gameObject.SetActive(false);
        endScreen.ChangeVisibility(!endScreen.Shown, false, 0.8f);
        endInfo.ShowElements(type, LevelRef.Stars);
        endInfo.stars.ShowStars(LevelRef.Stars);
        endInfo.SetLevelScore(LevelRef.LevelScore);
    }

    public void ShareScore()
    {
	    // Only a share that completes while the end screen is still open, without cancel or error,
	    // adds the 1000 bonus. The double button then stays available only while the score is
	    // within the "doubleLimit" setting (2000 is passed as the second argument).
	    UserController.Instance.FeedShare(BundleManager.Instance.CurrentSong.Name, LevelRef.LevelScore, (result) => {
            if (endScreen.Shown && !result.Cancelled && result.Error == null)
            {
                Answers.LogShare("facebook", "score", LocalizationManager.Instance.CurrentLanguage);
                endInfo.Score = LevelRef.LevelScore += 1000;
                endInfo.SetLevelScore(LevelRef.LevelScore);
                endInfo.btnDouble.gameObject.SetActive(LevelRef.LevelScore <= BundleManager.GetSetting("doubleLimit", 2000));
            }
        });
    }

    public void InviteFriend()
    {
        if (BundleManager.Instance.IsShowingAds)
            return;
        UserController.Instance.InviteFriend((result) =>
        {
            if (endScreen.Shown && !result.Cancelled && result.Error == null)
            {
                Answers.LogInvite("facebook", null);
            }
        });
    }

    public void StopAction()
    {
        LevelRef.Stop();
    }

    /// <summary>
    /// The pause screen is closed through PauseAction, so the level resumes and the top panel
    /// returns.
    /// </summary>
    public void HideMenus()
    {
        ShowEndPage(false);
        ShowStartPage(false);
        if (pauseScreen.Shown)
            PauseAction();
    }

    /// <summary>
    /// On a won end screen the exit actions run before the restart, and pausing is enabled again.
    /// </summary>
    public void RestartAction()
    {
        if (endScreen.InTransition || BundleManager.Instance.IsShowingAds)
            return;
        if (endScreen.Shown && endInfo.CurrentType.Equals(EndScreenType.Win))
            LevelRef.ExitActions();
        LevelRef.RestartActions();
        CanPause = true;
    }

    /// <summary>
    /// With addResults set, the level's exit actions run before the "menu" scene loads.
    /// </summary>
    public void MenuAction(bool addResults)
    {
        if (BundleManager.Instance.IsShowingAds)
            return;
        if (addResults)
            LevelRef.ExitActions();
        BundleManager.Instance.LoadBuiltInScene("menu");
    }

    #endregion

    #region GUISound

    /// <summary>
    /// Does nothing when there is no SoundManager instance.
    /// </summary>
    public void PlayGUISound(int code)
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayGUISound(code);
        }
    }

    #endregion
}
