/// <summary>
/// Track segment that adds player and enemy movement splines and their completion time.
/// </summary>
public class ShootModeTrackSegment : TrackSegment
{
    public Spline playerMoveSpline;
    public Spline enemyMoveSpline;

    public float moveSplineTimeToComplete;
}
