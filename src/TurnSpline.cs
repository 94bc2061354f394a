/*
 * Movement spline for a side turn. SetupSplineNodes reshapes it when a ConnectionPoint spawns it,
 * so that its first node lines up along the previous road.
 */
using UnityEngine;

public class TurnSpline : MonoBehaviour
{
    public Spline moveSpline;
    public float allowSwipeNode0BackOffset; //Distance from node 0 that a swipe will be recognised on a turn
    public float allowSwipeNode0FrontOffset;
    public float splineEntryLength = 10f;
    public float indicatorDisplayLength = 10f;
    [Range(0f, 1f)]
    public float turnRoadProportion;

    /// <summary>
    /// Moves node 0 along the previous road's forward so it sits splineEntryLength short of the
    /// final node's forward distance; a final node 30 units ahead with an entry length of 10 moves
    /// node 0 forward by 20.
    /// </summary>
    public void SetupSplineNodes(TrackSegment a_lastTrackSegment, TrackSegment.ConnectionPoint a_connectionPoint)
    {
        Transform lastRoad = a_lastTrackSegment.transform;

        if (a_connectionPoint.onLeft)
        {
            var finalIndex = moveSpline.splineNodesArray.Count - 1;
            moveSpline.splineNodesArray[0].Position += Vector3.Dot(moveSpline.splineNodesArray[finalIndex].Position - moveSpline.splineNodesArray[0].Position, lastRoad.forward) * lastRoad.forward - lastRoad.forward * splineEntryLength;
        }
        else
        {
            // For right-side points, the target is first shifted back by the connection width, and
            // the final node is pulled back by half the width along world z.
            var width = RoadManager.instance.widthTypeWidths[(int)a_connectionPoint.width];
            var finalIndex = moveSpline.splineNodesArray.Count - 1;
            moveSpline.splineNodesArray[0].Position += Vector3.Dot(moveSpline.splineNodesArray[finalIndex].Position + lastRoad.forward * -width - moveSpline.splineNodesArray[0].Position, lastRoad.forward) * lastRoad.forward - lastRoad.forward * splineEntryLength;

            moveSpline.splineNodesArray[finalIndex].Position -= new Vector3(0, 0, width / 2);
        }
    }
    public void SetInitialNodesToPos(Vector3 a_position)
    {
        moveSpline.splineNodesArray[0].Position = a_position;
    }
}
