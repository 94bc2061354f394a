/*
 * Update records where a press starts and, on release, passes the drag vector to DetectSwipe.
 * DetectSwipe drops short drags and raises the static event with the direction that
 * GetSwipeDirection picks. Only the first touch is tracked, and the mouse is read only while no
 * finger touches.
 */
using UnityEngine;

/// <summary>
/// Turns a touch or mouse drag longer than minSwipeLength pixels into a swipe in the nearest
/// cardinal direction, reported when the finger lifts.
/// </summary>
public class SwipeManager : MonoBehaviour
{
    public static event System.Action<Swipe> OnSwipeDetected;

    public float minSwipeLength = 50f;

    Vector2 swipeStart;

    /// <summary>
    /// Kept in the same order as swipes, which holds the matching value at each index.
    /// </summary>
    static readonly Vector2[] directions =
    {
        CardinalDirection.Up, CardinalDirection.Down, CardinalDirection.Left, CardinalDirection.Right,
        CardinalDirection.UpLeft, CardinalDirection.UpRight, CardinalDirection.DownLeft, CardinalDirection.DownRight
    };
    static readonly Swipe[] swipes =
    {
        Swipe.Up, Swipe.Down, Swipe.Left, Swipe.Right, Swipe.UpLeft, Swipe.UpRight, Swipe.DownLeft, Swipe.DownRight
    };

    void Update()
    {
        if (Input.touchCount > 0)
        {
            Touch touch = Input.touches[0];
            if (touch.phase == TouchPhase.Began)
            {
                swipeStart = touch.position;
            }
            else if (touch.phase == TouchPhase.Ended)
            {
                DetectSwipe(touch.position - swipeStart);
            }
        }
        else if (Input.GetMouseButtonDown(0))
        {
            swipeStart = Input.mousePosition;
        }
        else if (Input.GetMouseButtonUp(0))
        {
            DetectSwipe((Vector2)Input.mousePosition - swipeStart);
        }
    }

    void DetectSwipe(Vector2 a_drag)
    {
        // This also keeps a zero drag out of the division below.
        if (a_drag.magnitude < minSwipeLength)
        {
            return;
        }

        Swipe swipe = GetSwipeDirection(a_drag);
        if (OnSwipeDetected != null)
        {
            OnSwipeDetected(swipe);
        }
    }

    static Swipe GetSwipeDirection(Vector2 a_drag)
    {
        Swipe nearest = Swipe.None;
        float bestDot = float.MinValue;
        for (int i = 0; i < directions.Length; i++)
        {
            Vector2 direction = directions[i] / directions[i].magnitude;
            // Dividing by both lengths gives the cosine of the angle between drag and direction.
            // The highest cosine marks the smallest angle, and on a tie the earlier entry wins
            // because of the strict comparison.
            float dot = (a_drag.x * direction.x + a_drag.y * direction.y) / a_drag.magnitude;
            if (dot > bestDot)
            {
                bestDot = dot;
                nearest = swipes[i];
            }
        }
        return nearest;
    }
}
