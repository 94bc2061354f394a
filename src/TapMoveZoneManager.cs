/*
 * Combines the left and right TapMoveZone flags into one steering state; TapChanged recomputes it
 * whenever either zone is pressed or released.
 */
using UnityEngine;

public class TapMoveZoneManager : MonoBehaviour
{
    public enum eTapState
    {
        UNPRESSED,
        LEFT,
        RIGHT,
    }

    public static TapMoveZoneManager instance = null;

    public TapMoveZone leftTapZone;
    public TapMoveZone rightTapZone;

    [HideInInspector]
    public eTapState tapState;

    void Start()
    {
        instance = this;
    }

    public void TapChanged()
    {
        // Holding both zones counts as UNPRESSED, so the two directions cancel; only a single held
        // zone gives LEFT or RIGHT.
        if(leftTapZone.beingTapped)
        {
            if (rightTapZone.beingTapped)
            {
                tapState = eTapState.UNPRESSED;
            }
            else
            {
                tapState = eTapState.LEFT;
            }
        }
        else
        {
            if (rightTapZone.beingTapped)
            {
                tapState = eTapState.RIGHT;
            }
            else
            {
                tapState = eTapState.UNPRESSED;
            }
        }
    }
}
