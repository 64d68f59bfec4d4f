/*
 * Sets up the panel shown at the end of a level: ShowElements picks the buttons, texts and
 * reaction for a win, loss or training run, and SetLevelScore sets the shown score or counts up to
 * it. The Score setter must run before ShowElements, because scoreCount, which only that setter
 * writes, decides the double button and the logged score on a win.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class EndScreenInfo : MonoBehaviour
{
    public TextMeshProUGUI score, songTitle, authorName, record, practice, nextSong;
    public Button btnShare, btnRepeat, btnNext, btnMenu, btnContinue, btnTryAgain, btnTraining, btnInvite, btnDouble;
    public StarsController stars;
    public GameObject[] bgObjects;
    public GameObject[] reactions;

    Vector2 inviteOriginalPos = Vector2.zero;
    Sequence s_invite;

    public int Score { get { return Int32.Parse(score.text); } set { scoreCount = value; score.text = value.ToString(); } }
    public string SongName { set { songTitle.text = value; } }
    public string AuthorName { set { authorName.text = value; } }
    public string NextSong { set { nextSong.text = value; } }
    public int Record { set { record.text = LocalizationManager.Instance.GetText("track_record", string.Empty) + " " + value + "!"; record.font = LocalizationManager.Instance.GetCurrentFont(0); } }

    EndScreenType curType;
    public EndScreenType CurrentType { get { return curType; } }

    void OnDisable()
    {
        if (s_invite != null) { s_invite.Kill(); s_invite = null; }
    }

    public void ShowElements(EndScreenType type, int starNum)
    {
        curType = type;
        RectTransform rt = btnInvite.GetComponent<RectTransform>();
        // The first call records the laid-out position, and later calls put the button back there,
        // since the looping tween may have left it moved.
        if (inviteOriginalPos == Vector2.zero)
            inviteOriginalPos = rt.anchoredPosition;
        else
            rt.anchoredPosition = inviteOriginalPos;

        s_invite = DOTween.Sequence();
        // The button moves to (-125, 0) and back over 2 s; after a 1 s delay the whole sequence
        // repeats forever in yoyo.
        s_invite.Append(DOTween.To(() => rt.anchoredPosition, x => rt.anchoredPosition = x, new Vector2(-125, 0), 1).SetLoops(2, LoopType.Yoyo)).SetDelay(1).SetLoops(-1,LoopType.Yoyo);

        // Win shows invite, share, double (by score), repeat, next, the score texts, record and
        // stars; Lose shows invite, menu, continue, try again and the score texts; Training shows
        // only menu and repeat.
        btnInvite.gameObject.SetActive(!type.Equals(EndScreenType.Training));
        btnShare.gameObject.SetActive(type.Equals(EndScreenType.Win));
        if (type.Equals(EndScreenType.Win))
        {
            bool showDoubleButton = scoreCount <= BundleManager.GetSetting("doubleLimit", 2000);
            btnDouble.gameObject.SetActive(showDoubleButton);
            Fabric.Answers.Answers.LogLevelEnd(BundleManager.Instance.CurrentSong.Name, scoreCount, true, new Dictionary<string, object> { { "isDoubleBtnShow", showDoubleButton } });
        }
        btnMenu.gameObject.SetActive(type.Equals(EndScreenType.Lose) || type.Equals(EndScreenType.Training));
        btnContinue.gameObject.SetActive(type.Equals(EndScreenType.Lose));
        btnTryAgain.gameObject.SetActive(type.Equals(EndScreenType.Lose));
        btnTraining.gameObject.SetActive(false);
        practice.gameObject.SetActive(false);
        btnRepeat.gameObject.SetActive(!type.Equals(EndScreenType.Lose));
        btnNext.gameObject.SetActive(type.Equals(EndScreenType.Win));
        score.gameObject.SetActive(!type.Equals(EndScreenType.Training));
        songTitle.gameObject.SetActive(!type.Equals(EndScreenType.Training));
        authorName.gameObject.SetActive(!type.Equals(EndScreenType.Training));
        record.gameObject.SetActive(type.Equals(EndScreenType.Win));
        stars.gameObject.SetActive(type.Equals(EndScreenType.Win));

        if (reactions.Length > 0)
            reactions[0].transform.parent.gameObject.SetActive(true);
        foreach (var item in reactions)
        {
            item.SetActive(false);
        }
        // Index 0 is the loss reaction and index starNum + 1 is the win reaction for that star
        // count, so reactions needs at least starNum + 2 entries; a 3-star win shows reactions[4].
        reactions[0].SetActive(type.Equals(EndScreenType.Lose));
        reactions[starNum + 1].SetActive(type.Equals(EndScreenType.Win));

        foreach (GameObject bg in bgObjects)
            bg.SetActive(true);
    }

    bool scoreChanging = false;
    int targetScore;
    int shownScore;
    IEnumerator ChangeScore()
    {        
        scoreChanging = true;
        while (targetScore != shownScore)
        {
            yield return new WaitForSeconds(0.01f);
            int delta = targetScore - shownScore;
            score.text = shownScore.ToString();
            // Each tick steps by one plus a tenth of the gap, truncated toward zero, which never
            // passes the target: counting from 0 to 25 goes 3, 6, 8, 10 and so on, then one at a
            // time once the gap is under 10.
            shownScore += (delta > 0 ? 1 : -1) + delta / 10;
        }
        score.text = shownScore.ToString();
        scoreChanging = false;
        yield return true;
    }

    int scoreCount;
    public void SetLevelScore(int newScore, bool withAnimation = true)
    {
        if (!withAnimation)
        {
            score.text = (shownScore = targetScore = newScore).ToString();
        }
        else
        {
            targetScore = newScore;
            // While a count is running, only the target changes and the running coroutine follows
            // it, so at most one count runs at a time.
            if (!scoreChanging)
                StartCoroutine(ChangeScore());
        }
    }
}

public enum EndScreenType { Win, Lose, Training }
