/*
 * One of the two touch areas under TapMoveZoneManager. Press and release set beingTapped and ask
 * the manager found among its parents to recompute the tap state.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TapMoveZone : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    TapMoveZoneManager manager;

    [HideInInspector]
    public bool beingTapped;

    void Start()
    {
        manager = GetComponentInParent<TapMoveZoneManager>();
    }

    public void OnPointerDown(PointerEventData a_eventData)
    {
        beingTapped = true;
        manager.TapChanged();
    }

    public void OnPointerUp(PointerEventData a_eventData)
    {
        beingTapped = false;
        manager.TapChanged();
    }

}
