/*
 * Plays the slide images in turn as a countdown and hides the object when the last one ends; Init
 * builds the sequence, so it must run before Show.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CountdownController : MonoBehaviour
{
    public Image[] slides;

    Sequence s_countdown;

    public void Init()
    {
        s_countdown = DOTween.Sequence();
        foreach (Image slide in slides)
            s_countdown.Append(PrepareSlide(slide));
        s_countdown.OnComplete(() => { gameObject.SetActive(false); });
    }

    public void Show()
    {
        gameObject.SetActive(true);
        s_countdown.Play();
    }

    Sequence PrepareSlide(Image target)
    {
        target.gameObject.SetActive(false);
        target.transform.localScale = Vector3.one / 10f;
        target.ChangeAlpha(0);

        // Each slide fades in over 0.2 s while scaling from 0.1 to 3 over 1 s, so each one takes 1
        // s.
        Sequence s = DOTween.Sequence();
        s.Insert(0, DOTween.ToAlpha(() => target.color, x => target.color = x, 1, 0.2f));
        s.Insert(0, target.transform.DOScale(Vector3.one * 3, 1));
        s.OnPlay(() => { target.gameObject.SetActive(true); });
        s.OnComplete(() => { target.gameObject.SetActive(false); });
        return s;
    }
}
