using UnityEngine;

public static class UnityExtensions
{
    public static void SetPosY(this Transform a_transform, float a_y)
    {
        Vector3 position = a_transform.position;
        position.y = a_y;
        a_transform.position = position;
    }

    /// <summary>
    /// True when the point is in front of the camera and inside its viewport.
    /// </summary>
    public static bool IsPointVisible(this Camera a_camera, Vector3 a_point)
    {
        Vector3 viewportPoint = a_camera.WorldToViewportPoint(a_point);
        return viewportPoint.z > 0f && viewportPoint.x >= 0f && viewportPoint.x <= 1f && viewportPoint.y >= 0f && viewportPoint.y <= 1f;
    }
}
