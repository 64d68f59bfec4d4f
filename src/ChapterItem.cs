/*
 * Makes a level-menu entry into a chapter switch that can't be played: it points one chapter up or
 * down from its row and, when started, moves the menu there. Init must run first, as it sets
 * levelMenu and isUp, which the other methods read. Expand and Collapse open and close its info
 * panel and keep levelMenu.SelectedLevel on the single open item.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class ChapterItem : LevelItem
{
    /// <summary>
    /// When true the target chapter is row.Chapter + 1, and when false it is row.Chapter - 1;
    /// LoadLevel flips it after each switch.
    /// </summary>
    bool isUp = true;

    public override bool IsPlayable
    {
        get { return false; }
    }

    public override void Init(LevelMenu lvlMenu)
    {
        levelMenu = lvlMenu;

        isUp = levelMenu.TargetId < levelMenu.ItemCount(-1);

        if (trans == null)
            trans = gameObject.GetComponentsInChildren<Translatable>(true);

        // The shown number is the target chapter plus one either way: with row.Chapter 3, up shows
        // 5 for chapter 4 and down shows 3 for chapter 2.
        title.text = string.Format("{0} {1}",
            LocalizationManager.Instance.GetText("chapter", "Chapter"), row.Chapter + (isUp ? 2 : 0));

        title.font = LocalizationManager.Instance.GetCurrentFont(0);
        interactable = true;

        int ch = row.Chapter + (isUp ? 1 : -1);
        SetScrollMaterial(ch, null);
        downloadPriceText2.text = NumeralHelper.ToRomanNumeral(row.Chapter + (isUp ? 2 : 0));

        downloadPriceText2.font = LocalizationManager.Instance.GetFont(0, 4);
        LocalizationManager.Instance.SetTextMaterial(downloadPriceText2, "titles");

        preview.Init();
        preview.SetPaperColor(levelMenu.GetChapterColor(ch));
        preview.SaturationY = 1f;
        preview.SetSaturation(0.5f);
        Translate();
    }

    public override void Expand()
    {
        if (activated) return;

        SoundManager.Instance.PlayGUISound(SFX.selected, 1f, 0.2f);

        downloadTotalText.text = string.Format(LocalizationManager.Instance.GetText("scrolls", "{0} scrolls"), levelMenu.ItemCount(row.Chapter + (isUp ? 1 : -1)));
        downloadTotalText.font = LocalizationManager.Instance.GetCurrentFont(0);

        if (scroll != null)
            scroll.GetComponent<Animator>().Play("unscroll");

        GetComponent<Animator>().Play("showInfo_hourglass");
        // activated is read only after the second has passed, so a Collapse within that second
        // keeps the start button hidden.
        StartCoroutine(Invocation.ExecuteAfterTime(1f, () => { startButton.gameObject.SetActive(activated); }));
        // The collider stays off while the item is open, so it takes no clicks until Collapse
        // turns it back on.
        GetComponent<BoxCollider>().enabled = false;

        if (levelMenu.SelectedLevel != null)
            levelMenu.SelectedLevel.Collapse();

        levelMenu.SelectedLevel = this;
        activated = true;
    }

    public override void Collapse()
    {
        if (!activated) return;

        if (scroll != null)
            scroll.GetComponent<Animator>().Play("scroll");

        startButton.gameObject.SetActive(false);
        GetComponent<Animator>().Play("hideInfo_hourglass");
        GetComponent<BoxCollider>().enabled = true;
        activated = false;
    }

    public override void UpdateDownloadState(int delta = 0)
    {

    }

    public override void UpdateInfo()
    {
        if (levelMenu == null) return;

        if (title != null)
        {
            title.text = string.Format("{0} {1}",
                LocalizationManager.Instance.GetText("chapter", "Chapter"), row.Chapter + (isUp ? 2 : 0));

            title.font = LocalizationManager.Instance.GetCurrentFont(0);
        }
        if (downloadTotalText != null)
        {
            downloadTotalText.text = string.Format(LocalizationManager.Instance.GetText("scrolls", "{0} scrolls"), levelMenu.ItemCount(row.Chapter + (isUp ? 1 : -1)));
            downloadTotalText.font = LocalizationManager.Instance.GetCurrentFont(0);
        }

        Translate();
    }

    public override void LoadLevel()
    {
        BundleManager.Instance.LoadingScreen.SetProgress(100);
        BundleManager.Instance.ShowLoading = true;

        // Trace with row.Chapter 3 and isUp true: the title reads Chapter 4 and the scroll uses
        // material 3, then row.Chapter becomes 4 and isUp false, so the item now points down to
        // chapter 3 and still shows 4, matching Init's rule.
        int page = isUp ? 1 : -1;
        int chapter = row.Chapter + 1;
        title.text = string.Format("{0} {1}", LocalizationManager.Instance.GetText("chapter", "Chapter"), chapter);

        SetScrollMaterial(row.Chapter, null);
        downloadPriceText2.text = NumeralHelper.ToRomanNumeral(chapter);

        row.Chapter += page;
        isUp = !isUp;
        levelMenu.ShowChapter(row.Chapter);
        BundleManager.Instance.ShowLoading = false;

        levelMenu.MovePointer(page);
    }
}
