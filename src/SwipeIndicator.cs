/*
 * Drives the on-screen turn prompts: an early turn-ahead marker for each side, then an arrow that
 * flashes while a turn can be taken. Display and Remove methods are called with a side flag, and
 * each checks its own flag so that repeated calls do nothing. Swipes arrive through
 * SwipeManager.OnSwipeDetected, subscribed in Start and removed in OnDestroy; a swipe toward a
 * displayed arrow asks RoadManager for a side track segment. The leftFlash and rightFlash handles
 * also tell whether an arrow is still inside its flash window.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SwipeIndicator : MonoBehaviour
{
    public Image leftArrow;
    public Image rightArrow;

    public static SwipeIndicator instance;

    public GameObject turnAheadLeft;
    public GameObject turnAheadRight;

    public float flashDuration = 0.1f;

    WaitForSeconds flashWait;

    bool leftIndicatorDisplayed;
    bool rightIndicatorDisplayed;

    bool upcomingLeftIndicatorDisplayed;
    bool upcomingRightIndicatorDisplayed;

    Coroutine leftFlash;
    Coroutine rightFlash;

    void Start()
    {
        // The instance is set in Start, not Awake, so it is still null to any Start that runs
        // earlier.
        instance = this;

        SwipeManager.OnSwipeDetected += OnSwipe;
        // Built once, so the blink interval keeps the flashDuration value from Start, while Flash
        // adds the field's current value to its timer.
        flashWait = new WaitForSeconds(flashDuration);
    }

    void OnDestroy()
    {
        SwipeManager.OnSwipeDetected -= OnSwipe;
    }

    void OnSwipe(Swipe a_direction)
    {
        // Swipes made while the player animation plays are ignored entirely.
        if (!Player.instance.animationPlaying)
        {
            // Once an arrow has finished flashing, the next swipe only clears its flag, hides it and
            // takes no turn.
            if (leftIndicatorDisplayed && leftFlash == null)
            {
                leftIndicatorDisplayed = false;
                leftArrow.gameObject.SetActive(false);
                return;
            }

            if (rightIndicatorDisplayed && rightFlash == null)
            {
                rightIndicatorDisplayed = false;
                rightArrow.gameObject.SetActive(false);
                return;
            }

            // Only a swipe toward an arrow that is still flashing adds a turn; the argument is
            // false for left and true for right.
            if (a_direction == Swipe.Left && leftIndicatorDisplayed)
            {
                RoadManager.instance.AddSideTrackSegment(false);
            }
            else if (a_direction == Swipe.Right && rightIndicatorDisplayed)
            {
                RoadManager.instance.AddSideTrackSegment(true);
            }
        }
    }

    /// <summary>
    /// Shows the early warning once per side. DisplayIndicator hides the object without clearing
    /// the upcoming flag, so the marker only reappears after RemoveTurnAheadIndicator resets that
    /// flag.
    /// </summary>
    public void DisplayTurnAheadIndicator(bool a_leftIndicator)
    {
        if (a_leftIndicator)
        {
            if (!upcomingLeftIndicatorDisplayed)
            {
                upcomingLeftIndicatorDisplayed = true;
                turnAheadLeft.SetActive(true);
            }
        }
        else
        {
            if (!upcomingRightIndicatorDisplayed)
            {
                upcomingRightIndicatorDisplayed = true;
                turnAheadRight.SetActive(true);
            }
        }
    }

    public void RemoveTurnAheadIndicator(bool a_leftIndicator)
    {
        if (a_leftIndicator)
        {
            if (upcomingLeftIndicatorDisplayed)
            {
                upcomingLeftIndicatorDisplayed = false;
                turnAheadLeft.SetActive(false);
            }
        }
        else
        {
            if (upcomingRightIndicatorDisplayed)
            {
                upcomingRightIndicatorDisplayed = false;
                turnAheadRight.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Starts a flash only when none is running for that side. A call during a flash keeps the
    /// current timing; a call after the flash has ended starts a new one.
    /// </summary>
    public void DisplayIndicator(bool a_leftArrow)
    {
        if (a_leftArrow)
        {
            if (!leftIndicatorDisplayed)
            {
                leftIndicatorDisplayed = true;
                leftArrow.gameObject.SetActive(true);
            }

            if (leftFlash == null)
            {
                leftFlash = StartCoroutine(Flash(true));
                turnAheadLeft.SetActive(false);
            }
        }
        else
        {
            if (!rightIndicatorDisplayed)
            {
                rightIndicatorDisplayed = true;
                rightArrow.gameObject.SetActive(true);
            }

            if (rightFlash == null)
            {
                rightFlash = StartCoroutine(Flash(false));
                turnAheadRight.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The arrow starts hidden and toggles every flashDuration until the summed durations reach 3
    /// s; whether it ends visible depends on whether the number of toggles is even.
    /// </summary>
    IEnumerator Flash(bool a_left)
    {
        bool enableNext = false;

        float time = 0;

        while (time < 3)
        {
            yield return flashWait;

            if(a_left)
            {
                leftArrow.gameObject.SetActive(enableNext);
            }
            else
            {
                rightArrow.gameObject.SetActive(enableNext);
            }

            enableNext = !enableNext;

            time += flashDuration;
        }

        // Clearing the handle marks the flash window as over, and OnSwipe then treats the next
        // swipe as a dismissal.
        if (a_left)
        {
            leftFlash = null;
        }
        else
        {
            rightFlash = null;
        }
    }

    /// <summary>
    /// Hides that side's arrow and turn-ahead marker and stops any running flash, but only when the
    /// arrow flag is set.
    /// </summary>
    public void RemoveIndicator(bool a_leftArrow)
    {
        if (a_leftArrow)
        {
            if (leftIndicatorDisplayed)
            {
                leftIndicatorDisplayed = false;
                leftArrow.gameObject.SetActive(false);

                turnAheadLeft.SetActive(false);

                if (leftFlash != null)
                {
                    StopCoroutine(leftFlash);
                    leftFlash = null;
                }
            }
        }
        else
        {
            if (rightIndicatorDisplayed)
            {
                rightIndicatorDisplayed = false;
                rightArrow.gameObject.SetActive(false);

                turnAheadRight.SetActive(false);

                if (rightFlash != null)
                {
                    StopCoroutine(rightFlash);
                    rightFlash = null;
                }
            }
        }
    }
}
