using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MenuPage : MonoBehaviour
{

    public MenuPageType type;

    public bool closeOnBack;

    public RectTransform RT { get; set; }

    /// <summary>
    /// Prev X Position
    /// </summary>
    /// <value>The x position.</value>
    public float xPos { get; set; }

    /// <summary>
    /// Prev Y Position
    /// </summary>
    /// <value>The y position.</value>
    public float yPos { get; set; }

    public Vector2 pos;

    /// <summary>
    /// Gets a value indicating whether this instance is in transition.
    /// </summary>
    /// <value><c>true</c> if this instance is in transition; otherwise, <c>false</c>.</value>
    public bool InTransition
    {
        get { return inTransition; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is shown.
    /// </summary>
    /// <value><c>true</c> if this instance is shown; otherwise, <c>false</c>.</value>
    public bool Shown
    {
        get { return shown; }
    }

    private Vector2 prevPos;

    private Image image;

    private int childCount;

    private Image[] childImages;

    private TextMeshProUGUI[] childText;

    private float prevAlpha;

    private bool shown;

    private Tweener tMove;

    private Tweener tVisibility;

    private bool inTransition;

    private static int backFrame = -1;

    // Use this for initialization
    private void Awake()
    {
        inTransition = false;
        image = gameObject.GetComponent<Image>();
        RT = gameObject.GetComponent<RectTransform>();
    }

    void OnEnable()
    {
        // Subscribed only while enabled, so hidden pages get no language events.
        LocalizationManager.LanguageLoaded += OnLanguageChanged;
    }

    void OnDestroy()
    {
        tMove.KillSafe();
        tVisibility.KillSafe();
        LocalizationManager.LanguageLoaded -= OnLanguageChanged;
    }


    void OnDisable()
    {
        LocalizationManager.LanguageLoaded -= OnLanguageChanged;
    }

    // Update is called once per frame
    private void Update()
    {
        // pos is written only when it changes, so other code can move RT between tweens without
        // being overwritten every frame. Move animates pos.
        if (prevPos != pos)
        {
            RT.anchoredPosition = pos;
        }

        prevPos = pos;

        // Only the top page of the stack closes on Escape, once a press: the page below, which
        // becomes the top in the same frame, stays.
        if (closeOnBack && Input.GetKeyDown(KeyCode.Escape) && backFrame != Time.frameCount && MainMenu.crumbs.Peek() == this)
        {
            backFrame = Time.frameCount;
            Hide();
        }
    }

    public bool IsMoving
    {
        get
        {
            return tMove != null && tMove.IsActive();
        }
    }

    public virtual void Show()
    {
        // While an ad shows, the page is neither pushed nor shown.
        if (BundleManager.Instance.IsShowingAds)
        {
            return;
        }

        // A page already on top is not pushed again, so one Hide still takes it off.
        if (MainMenu.crumbs.Count == 0 || MainMenu.crumbs.Peek() != this)
            MainMenu.crumbs.Push(this);
        ChangeVisibility(true);
    }

    public void Hide()
    {
        // Pops the top entry whichever page it is, so Hide is expected only on the top page.
        MainMenu.crumbs.Pop();
        ChangeVisibility(false);
    }

    public void Move(Vector2 res, Action callback = null)
    {
        if (tMove != null)
        {
            tMove.Kill(false);
        }

        tMove = DOTween.To(() => { return pos; }, x => pos = x, res, 1).OnComplete(() =>
        {
            if (callback != null)
            {
                callback();
            }
        });
    }

    public void ChangeVisibility(bool newState, bool changeChildren = true, float maxAlpha = 0.8F)
    {
        inTransition = true;
        var time = 0.3F;

        // A running fade gives way to the new one.
        if (tVisibility != null && tVisibility.IsActive())
        {
            tVisibility.Kill();
        }

        // Showing activates and translates the page first and reveals children after the fade.
        // Hiding hides children at once and deactivates the page after the fade.
        if (newState)
        {
            gameObject.SetActive(newState);
            Translate();
        }
        else if (changeChildren)
        {
            ChangeChildrenVisibility(newState);
        }

        tVisibility = DOTween.ToAlpha(() => image.color, x => image.color = x, newState ? maxAlpha : 0F, time).OnComplete(() =>
        {
            if (!newState)
            {
                gameObject.SetActive(newState);
            }
            else if (changeChildren)
            {
                ChangeChildrenVisibility(newState);
            }

            shown = newState;
            inTransition = false;
        });
    }

    /// <summary>
    /// Spread over frames, one element per frame. The child lists are cached on first use.
    /// </summary>
    private IEnumerator ChangeChildrenAlpha(float newValue)
    {
        if (childImages == null)
        {
            childImages = gameObject.GetComponentsInChildren<Image>(true);
        }

        yield return null;

        if (childText == null)
        {
            childText = transform.GetComponentsInChildren<TextMeshProUGUI>(true);
        }

        yield return null;

        foreach (var childImage in childImages)
        {
            if (childImage.gameObject != gameObject)
            {
                childImage.ChangeAlpha(newValue);
            }

            yield return null;
        }

        foreach (var text in childText)
        {
            if (text.gameObject != gameObject)
            {
                text.ChangeAlpha(newValue);
            }

            yield return null;
        }
    }

    protected virtual void ChangeChildrenVisibility(bool state)
    {
        childCount = transform.childCount;

        for (var i = 0; i < childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(state);
        }
    }

    private bool noneTranslatable;

    private Translatable[] translatable;

    /// <summary>
    /// Translate this instance.
    /// </summary>
    public void Translate(Action callback = null)
    {
        // Once a scan finds nothing, later calls skip scanning.
        if (noneTranslatable)
            return;

        if (translatable == null || translatable.Length < 1)
        {
            translatable = gameObject.GetComponentsInChildren<Translatable>(true);
            if (translatable == null || translatable.Length < 1)
            {
                noneTranslatable = true;
            }
        }

        //translate children
        childCount = transform.childCount;

        foreach (var t in translatable)
        {
            t.Translate();
        }

        if (callback != null)
        {
            callback();
        }
    }

    public void OnLanguageChanged()
    {
        // Only the top page translates now. Other pages translate when shown again.
        if (MainMenu.crumbs.Peek() == this)
        {
            Translate();
        }
    }
}
