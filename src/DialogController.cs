/*
 * Shows a modal yes/no message with a three-step intro tween (background dim, cloud grow, text
 * fade) and the reverse on hide, passing the answer to an optional callback. isReady is true only
 * from the end of the intro until the next Hide, and it gates Hide, Finish and repeated Show
 * calls.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class DialogController : MonoBehaviour
{
    public Image bg, cloud;
    public Button yes, no;
    public GameObject buttonsBg;
    public TextMeshProUGUI message;

    Sequence s_animation;
    Vector3 originalScale;
    System.Action<bool> exitAction;
    bool isReady = false;

    /// <summary>
    /// The message colour stays black: the alpha tweens copy only the alpha into this field and
    /// write it back.
    /// </summary>
    Color msgColor;

    void OnDisable()
    {
        TweenerHelper.KillSafe(s_animation);
    }

    public void Show(string text) { Show(text, null); }
    public void Show(string text, System.Action<bool> act)
    {
        // Only a dialog that has finished its intro refuses a new Show; a Show during the intro
        // restarts it.
        if (isReady) return;

        MenuPage page = gameObject.GetComponent<MenuPage>();
        page.Translate();
        isReady = false;
        gameObject.SetActive(true);

        exitAction = act;

        bg.ChangeAlpha(0);
        originalScale = new Vector3(1.3f, 1.3f, 1.3f);
        cloud.transform.localScale = originalScale * 0.1f;
        cloud.gameObject.SetActive(false);
        message.ChangeAlpha(0);
        buttonsBg.SetActive(false);
        message.text = text;
        message.font = LocalizationManager.Instance.GetCurrentFont(0);

        TweenerHelper.KillSafe(s_animation);
        msgColor = new Color(0, 0, 0, 0);

        s_animation = DOTween.Sequence();
        // Intro: the background goes to 0.8 alpha in 0.2 s, then the cloud appears and grows from
        // 0.13 to 1.3 scale, then the text fades in, 0.6 s in all.
        s_animation.Append(DOTween.ToAlpha(() => bg.color, x => bg.color = x, 0.8f, 0.2f).OnComplete(() => { cloud.gameObject.SetActive(true); }));
        s_animation.Append(cloud.transform.DOScale(originalScale, 0.2f));
        s_animation.Append(DOTween.ToAlpha(() => message.color, x =>
        {
            msgColor.a = x.a;
            message.color = msgColor;
        }, 1, 0.2f));
        
        s_animation.OnComplete(() => {
            isReady = true;
            buttonsBg.SetActive(true);
            no.gameObject.SetActive(true);
            yes.gameObject.SetActive(true);
        });
        s_animation.Play();

        // Pushed on Show and popped in Hide, so each completed Show and Hide must pair up; a Show
        // during the intro finds the page already on top.
        if (MainMenu.crumbs.Count == 0 || MainMenu.crumbs.Peek() != page)
            MainMenu.crumbs.Push(page);
    }

    public void Hide()
    {
        if (!isReady) return;
        isReady = false;

        bg.ChangeAlpha(0.8f);
        // Shrinks from the cloud's current scale, which is 1.3 after a full intro, down to a tenth
        // of it.
        originalScale = cloud.transform.localScale;
        message.ChangeAlpha(1f);
        buttonsBg.SetActive(false);

        TweenerHelper.KillSafe(s_animation);
        msgColor = new Color(0, 0, 0, 1f);

        no.gameObject.SetActive(false);
        yes.gameObject.SetActive(false);

        s_animation = DOTween.Sequence();
        s_animation.Append(DOTween.ToAlpha(() => message.color, x =>
        {
            msgColor.a = x.a;
            message.color = msgColor;
        }, 0f, 0.2f));
        s_animation.Append(cloud.transform.DOScale(originalScale * 0.1f, 0.2f).OnComplete(() => { cloud.gameObject.SetActive(false); }));
        s_animation.Append(DOTween.ToAlpha(() => bg.color, x => bg.color = x, 0, 0.2f));
        s_animation.Play();
        s_animation.OnComplete(() =>
        {
            gameObject.SetActive(false);
        });

        MainMenu.crumbs.Pop();
    }

    public void Finish(bool answer)
    {
        // Answers given before the intro ends are ignored; the callback runs before the hide tween
        // starts.
        if (!isReady) return;

        if (exitAction != null)
            exitAction.Invoke(answer);
        Hide();
    }
}
