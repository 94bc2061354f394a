/*
 * Road piece laid along the z axis, with left and right edge splines, an obstacle spline and
 * connection points where side turns can branch off. Start works out each connection point's side
 * from its offset against the segment's right vector. It caches the front and back z from the last
 * and first left-spline nodes and collects the obstacles that OnEnable reactivates when the piece
 * is reused. A ConnectionPoint decides from a position whether a turn may be taken there, and it
 * owns the TurnSpline instance it spawns.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrackSegment : MonoBehaviour
{
    public enum WidthType     //If adding new type here, modify the widthtypewidths array in RoadManager
    {
        NORMAL = 0,
        THIN = 1,
        EXTRA_THIN = 2
    };
    [System.Serializable]
    public class ConnectionPoint
    {
        public Transform point;
        public WidthType width;
        public float transitionDuration;
        /// <summary>
        /// How far behind the swipe window the upcoming-turn indicator starts to show.
        /// </summary>
        const float INDICATOR_DISPLAY_LENGTH = 50;

        [HideInInspector]
        public TurnSpline spawnedTurnSpline;
        [HideInInspector]
        public bool onLeft;
        public GameObject turnSpline;
        TurnSpline prefabTurnSpline;
        [HideInInspector]
        public TrackSegment trackSegment;

        public float allowSwipeDistanceForwards;
        public float allowSwipeDistanceBackwards;

        /// <summary>
        /// Must run before CanPointTurn or SpawnTurnSpline; TrackSegment.Start calls it for every
        /// point.
        /// </summary>
        public void Initialise(TrackSegment a_trackSegment)
        {
            prefabTurnSpline = turnSpline.GetComponent<TurnSpline>();
            trackSegment = a_trackSegment;
        }

        /// <summary>
        /// Checks in order: too far behind (possibly requesting the early indicator), wrong side of
        /// the road, then too far ahead. With a point at z 200 and a backwards distance of 20, z
        /// 150 returns false with the indicator on and z 120 returns false with it off.
        /// </summary>
        public bool CanPointTurn(Vector3 a_point, out bool a_displayUpcomingIndicator)
        {
            TrackSegment segment;
            float position = RoadManager.instance.GetLeftTrackPoint(a_point.z, out segment);
            // The width comes from the segment under a_point, not from this connection point's own
            // width field.
            float width = RoadManager.instance.widthTypeWidths[(int)segment.width];

            if (a_point.z < point.position.z - allowSwipeDistanceBackwards)
            {
                if (a_point.z > point.position.z - allowSwipeDistanceBackwards - INDICATOR_DISPLAY_LENGTH)
                    a_displayUpcomingIndicator = true;
                else
                    a_displayUpcomingIndicator = false;
                return false;
            }

            a_displayUpcomingIndicator = false;

            // On the left, x must lie within turnRoadProportion of the width from the left edge;
            // width 12 with a proportion of 0.25 allows up to edge + 3. On the right, x must be at
            // least edge + 9.
            if (onLeft)
            {
                if (a_point.x > position + width * prefabTurnSpline.turnRoadProportion)
                    return false;
            }
            else
            {
                if (a_point.x < position + width * (1 - prefabTurnSpline.turnRoadProportion))
                    return false;
            }

            if(a_point.z >  point.position.z + allowSwipeDistanceForwards)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Spawns the turn spline under the point with a zeroed local pose, then reshapes its nodes
        /// for this segment.
        /// </summary>
        public void SpawnTurnSpline()
        {
            GameObject newSplineHeirarchy = Instantiate<GameObject>(turnSpline, point);
            var trans = newSplineHeirarchy.transform;
            trans.localPosition = Vector3.zero;
            trans.localRotation = Quaternion.identity;

            spawnedTurnSpline = newSplineHeirarchy.GetComponent<TurnSpline>();
            spawnedTurnSpline.SetupSplineNodes(trackSegment, this);
        }

        /// <summary>
        /// Precondition: SpawnTurnSpline has run since the last destroy.
        /// </summary>
        public void DestroyTurnSpline()
        {
            Destroy(spawnedTurnSpline.gameObject);
            spawnedTurnSpline = null;
        }
    }

    public WidthType width;
    public List<ConnectionPoint> connectionPoints;
    public Spline leftSpline;
    public Spline rightSpline;
    public Spline obstacleCarSpline;
    public bool forest;
    public bool killAtEnd;

    public float FrontZ
    {
        get
        {
            return frontZ;
        }
    }
    public float BackZ
    {
        get
        {
            return backZ;
        }
    }

    float frontZ;
    float backZ;

    RoadObstacle[] obstacles;

    bool initialised = false;

    void Start()
    {
        // The edge splines are put in DontUpdate mode; UpdateSplines updates them explicitly.
        leftSpline.updateMode = Spline.UpdateMode.DontUpdate;
        rightSpline.updateMode = Spline.UpdateMode.DontUpdate;

        foreach (ConnectionPoint connectionPoint in connectionPoints)
        {
            // A negative dot product with transform.right means the point lies to the segment's
            // left.
            connectionPoint.onLeft = Vector3.Dot(transform.right, (connectionPoint.point.position - transform.position)) < 0;
            connectionPoint.Initialise(this);
        }

        frontZ = leftSpline.splineNodesArray[leftSpline.splineNodesArray.Count - 1].Position.z;
        backZ = leftSpline.splineNodesArray[0].Position.z;

        obstacles = GetComponentsInChildren<RoadObstacle>();

        initialised = true;
    }
    /// <summary>
    /// Front and back z are recomputed on every enable. The obstacle reset waits on initialised
    /// because obstacles is only filled in Start, which runs after the first OnEnable.
    /// </summary>
    private void OnEnable()
    {
        frontZ = leftSpline.splineNodesArray[leftSpline.splineNodesArray.Count - 1].Position.z;
        backZ = leftSpline.splineNodesArray[0].Position.z;

        if (initialised)
        {
            for(int i = 0; i < obstacles.Length; i++)
            {
                obstacles[i].root.gameObject.SetActive(true);
            }
        }
    }
    /// <summary>
    /// Call this after moving spline nodes, since FrontZ and BackZ return only the cached values.
    /// </summary>
    public void UpdateZPositions()
    {
        frontZ = leftSpline.splineNodesArray[leftSpline.splineNodesArray.Count - 1].Position.z;
        backZ = leftSpline.splineNodesArray[0].Position.z;
    }

    public void UpdateSplines()
    {
        leftSpline.UpdateSpline();
        rightSpline.UpdateSpline();
    }
}
