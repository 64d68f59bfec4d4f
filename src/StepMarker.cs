/*
 * Shows one of three marker states on a UI element (red, green or cleared), with an optional
 * blinking overlay driven by the DOTween fade tween held in t_blinking. MarkRed and MarkGreen
 * switch the two marker objects and stop any blink through the IsBlinking setter. Unmark hides
 * both markers and dims the base image to half-transparent white. The tween is also killed
 * whenever the component is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class StepMarker : MonoBehaviour
{
    public GameObject redMarker;
    public GameObject greenMarker;
    public GameObject baseObject;
    public Image blinker;

    Tweener t_blinking;

    public void MarkRed()
    {
        redMarker.SetActive(true);
        greenMarker.SetActive(false);

        IsBlinking = false;
    }

    public void MarkGreen()
    {
        redMarker.SetActive(false);
        greenMarker.SetActive(true);

        IsBlinking = false;
    }

    public void Unmark()
    {
        redMarker.SetActive(false);
        greenMarker.SetActive(false);

        // The blinker is hidden only if a tween was ever created, so a marker that never blinked
        // leaves the blinker's active state untouched.
        if (t_blinking != null)
        {
            TweenerHelper.KillSafe(t_blinking);
            blinker.gameObject.SetActive(false);
        }

        baseObject.GetComponent<Image>().color = new Color(1, 1, 1, 0.5f);
    }

    private void OnDisable()
    {
        TweenerHelper.KillSafe(t_blinking);
    }

    public bool IsBlinking
    {
        // The getter reports false once the tween has been killed, even though the reference is
        // kept.
        get { return t_blinking != null && t_blinking.IsActive();  }

        set
        {
            if (value)
            {
                blinker.gameObject.SetActive(true);

                blinker.color = Color.white;

                // Infinite yoyo loop, so the tween never completes by itself and has to be killed;
                // IsBlinking reads it as active until then. A running one is killed first.
                TweenerHelper.KillSafe(t_blinking);
                t_blinking =
                    blinker.DOFade(0f, 0.5f)
                    .SetLoops(-1, LoopType.Yoyo);
            }
            else if (t_blinking != null && t_blinking.IsActive())
            {
                blinker.gameObject.SetActive(false);

                t_blinking.Kill();
            }
        }
    }


}
