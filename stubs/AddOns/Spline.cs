// Stand-in for the spline add-on (Spline, SplineNode): the curve passes through the child nodes in
// order (Catmull-Rom, t = 0 at the first node and 1 at the last), computed from the nodes' world
// positions at each call, so moving or turning the segment moves the curve.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SplineNode : MonoBehaviour
{
    public Vector3 Position { get => transform.position; set => transform.position = value; }
}

public class Spline : MonoBehaviour
{
    public enum UpdateMode { DontUpdate, EveryFrame }

    public UpdateMode updateMode;
    List<SplineNode> nodes;

    /// <summary>The nodes: the child objects that hold a SplineNode, in order.</summary>
    public List<SplineNode> splineNodesArray => nodes ??= Collect();

    List<SplineNode> Collect() => transform.children.Select(c => c.GetComponent<SplineNode>()).Where(n => n != null).ToList();

    /// <summary>Takes the node list again from the children.</summary>
    public void UpdateSpline() => nodes = Collect();

    void Segment(float t, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3, out float f)
    {
        var n = splineNodesArray;
        int count = n.Count;
        float u = Mathf.Clamp01(t) * (count - 1);
        int i = System.Math.Min(Mathf.FloorToInt(u), count - 2);
        f = u - i;
        p1 = n[i].Position;
        p2 = n[i + 1].Position;
        p0 = i > 0 ? n[i - 1].Position : 2 * p1 - p2;
        p3 = i + 2 < count ? n[i + 2].Position : 2 * p2 - p1;
    }

    public Vector3 GetPositionOnSpline(float t)
    {
        if (splineNodesArray.Count == 1) return splineNodesArray[0].Position;
        Segment(t, out var p0, out var p1, out var p2, out var p3, out float f);
        float f2 = f * f, f3 = f2 * f;
        return 0.5f * (2 * p1 + (p2 - p0) * f + (2 * p0 - 5 * p1 + 4 * p2 - p3) * f2 + (3 * p1 - p0 - 3 * p2 + p3) * f3);
    }

    public Vector3 GetTangentToSpline(float t)
    {
        if (splineNodesArray.Count == 1) return Vector3.forward;
        Segment(t, out var p0, out var p1, out var p2, out var p3, out float f);
        float f2 = f * f;
        return (0.5f * ((p2 - p0) + 2 * (2 * p0 - 5 * p1 + 4 * p2 - p3) * f + 3 * (3 * p1 - p0 - 3 * p2 + p3) * f2)).normalized;
    }

    /// <summary>The t in [start, end] whose point lies nearest the plane: a scan in steps, then refinement.</summary>
    public float GetClosestPointParamToPlane(Plane plane, int iterations, float start, float end, float step)
    {
        float best = start, bestDist = float.MaxValue;
        for (int k = 0; k <= iterations; k++)
        {
            float from = k == 0 ? start : Mathf.Max(start, best - step), to = k == 0 ? end : Mathf.Min(end, best + step);
            if (k > 0) step /= 10f;
            for (float t = from; t <= to + step * 0.5f; t += step)
            {
                float tt = Mathf.Min(t, to);
                float d = Mathf.Abs(plane.GetDistanceToPoint(GetPositionOnSpline(tt)));
                if (d < bestDist) { bestDist = d; best = tt; }
            }
        }
        return best;
    }
}
