/*
 * Turns raw Unity touch input into discrete swipe events. Callers poll Detect once per frame. It
 * tracks only the first touch, records the start position and time on Began, and updates per-frame
 * deltas on Moved. It then hands off to SwipeEnded, which checks the elapsed time, the total
 * distance from the start and the requested axis. couldBeSwipe is the shared gate: Began sets it,
 * and it is cleared by straying beyond the comfort zone, by Reset, or by a reported swipe in
 * single mode.
 */
using UnityEngine;
using DG.Tweening;

public enum SwipeType
{
    Left,
    Right,
    Up,
    Down
}

public enum SwipeDirection
{
    Vertical,
    Horizontal,
    Both
}

/// <summary>
/// Strength holds the signed distance on the swipe's axis, so Left and Down swipes carry negative
/// values.
/// </summary>
public class Swipe
{
    public SwipeType Type { get; set; }
    public float Strength { get; set; }
}

public class SwipeDetector
{
    float startTime;
    Vector2 startPos;
    Vector2 prevPos;

    bool couldBeSwipe;
    float comfortZone;
    float minSwipeDistX;
    float minSwipeDistY;
    float maxSwipeTime;

    /// <summary>
    /// This holds the last touch read by Detect. Phase and SwipeEnded both read it, so they reflect
    /// the most recent frame that had a touch.
    /// </summary>
    Touch touch;

    bool waitForEnd;

    bool isSingle;

    /// <summary>
    /// These are per-frame deltas while moving. SwipeEnded overwrites them with the total distance
    /// from startPos and zeroes the reported axis.
    /// </summary>
    float swipeDistX, swipeDistY;

    public float SwipeDistX
    {
        get
        {
            return swipeDistX;
        }
    }

    public float SwipeDistY
    {
        get
        {
            return swipeDistY;
        }
    }

    public TouchPhase Phase
    {
        get
        {
            return touch.phase;
        }
    }

    /// <param name="comfortZone">Zone in which swipe is valid</param>
    /// <param name="minSwipeDistX">Minimal horizontal swipe strength</param>
    /// <param name="minSwipeDistY">Minimal vertical swipe strength</param>
    /// <param name="maxSwipeTime">Swipe "window" time</param>
    /// <param name="waitForEnd">Wait until swipe end</param>
    /// <param name="isSingle">Only one swipe per frame?</param>
    public SwipeDetector(
        float comfortZone = 2500f, 
        float minSwipeDistX = 300f, 
        float minSwipeDistY = 300f, 
        float maxSwipeTime = 2f,
        bool waitForEnd = true, 
        bool isSingle = true)
    {
        this.comfortZone = comfortZone;
        this.minSwipeDistX = minSwipeDistX;
        this.minSwipeDistY = minSwipeDistY;
        this.maxSwipeTime = maxSwipeTime;

        this.waitForEnd = waitForEnd;
        this.isSingle = isSingle;
    }

    public void Reset()
    {
        couldBeSwipe = false;
    }

    public Swipe Detect(SwipeDirection type= SwipeDirection.Both)
    {
        if (Input.touches.Length > 0)
        {
            touch = Input.touches[0];
            switch (touch.phase)
            {
                case TouchPhase.Began:
                    couldBeSwipe = true;
                    startPos = prevPos = touch.position;
                    startTime = Time.time;

                    swipeDistX = swipeDistY = 0f;

                    break;
                case TouchPhase.Moved:
                    swipeDistX = touch.position.x - prevPos.x;
                    swipeDistY = touch.position.y - prevPos.y;

                    prevPos = touch.position;

                    // If either axis strays more than comfortZone (2500 by default) from startPos,
                    // the swipe is cancelled until the next Began.
                    if (Mathf.Abs(touch.position.x - startPos.x) > comfortZone)
                    {
                        couldBeSwipe = false;
                    }

                    if (Mathf.Abs(touch.position.y - startPos.y) > comfortZone)
                    {
                        couldBeSwipe = false;
                    }

                    // With waitForEnd false, a swipe fires mid-drag on the first frame where the
                    // distance already passes the minimum.
                    if (!waitForEnd)
                        return SwipeEnded(type);

                    break;
                case TouchPhase.Stationary:
                    break;
                case TouchPhase.Ended:
                    // With waitForEnd false, lifting the finger only cancels, because any swipe
                    // was already reported while moving.
                    if(waitForEnd)
                        return SwipeEnded(type);
                    else
                        couldBeSwipe = false;

                    break;
            }
        }

        return null;
    }

    private Swipe SwipeEnded(SwipeDirection type)
    {
        if (!couldBeSwipe)
            return null;

        Swipe swipe;

        float swipeTime = Time.time - startTime;

        swipeDistX = touch.position.x - startPos.x;
        swipeDistY = touch.position.y - startPos.y;

        // Elapsed time runs from Began, or from the last reported swipe in multi mode; 2 s or more
        // by default yields null.
        if (swipeTime < maxSwipeTime)
        {
            swipe = new Swipe();

            // On Both, horizontal wins when |dx| > |dy|. For example, dx = -400 and dy = 120 with
            // the minimum of 300 give Left with Strength -400. Equal magnitudes match neither
            // branch and return null.
            if ((type.Equals(SwipeDirection.Both) && Mathf.Abs(swipeDistX) > Mathf.Abs(swipeDistY)) ||
                type.Equals(SwipeDirection.Horizontal))
            {
                if (Mathf.Abs(swipeDistX) > minSwipeDistX)
                {
                    float sign = Mathf.Sign(swipeDistX);

                    // In single mode, the gate closes until a new touch begins. Otherwise the
                    // start point and time move here, so the next swipe is measured from this
                    // position.
                    couldBeSwipe = !isSingle;

                    if (couldBeSwipe)
                    {
                        startPos = touch.position;
                        startTime = Time.time;
                    } 

                    if (sign > 0)
                        swipe.Type = SwipeType.Right;
                    else
                        swipe.Type = SwipeType.Left;

                    swipe.Strength = swipeDistX;

                    swipeDistX = 0;

                    return swipe;
                }
            }

            if (type.Equals(SwipeDirection.Vertical) ||
                    (Mathf.Abs(swipeDistY) > Mathf.Abs(swipeDistX) && type.Equals(SwipeDirection.Both)))
            {
                if (Mathf.Abs(swipeDistY) > minSwipeDistY)
                {
                    swipe = new Swipe();

                    float sign = Mathf.Sign(swipeDistY);

                    couldBeSwipe = !isSingle;

                    if (couldBeSwipe)
                    {
                        startPos = touch.position;
                        startTime = Time.time;
                    }

                    if (sign > 0)
                        swipe.Type = SwipeType.Up;
                    else
                        swipe.Type = SwipeType.Down;

                    swipe.Strength = swipeDistY;

                    swipeDistY = 0;

                    return swipe;
                }
            }
        }

        return null;
    }
}
