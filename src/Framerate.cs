/*
 * Debug overlay that uses IMGUI to draw two frame rates: one over the last fpsUpdateInterval
 * seconds and one since Start. Update recomputes both only after the interval has passed and
 * caches the formatted string. OnGUI draws that string twice, a black copy offset as a shadow
 * under a yellow one. Toggle flips enabled, which stops both Update and OnGUI.
 */
using UnityEngine;

public class Framerate : MonoBehaviour
{
    /// <summary>
    /// Recent fps goes on the first line and overall fps on the second, each with one decimal.
    /// </summary>
    private const string FORMAT = "{0:F1}\n{1:F1}";

    public static Framerate Instance;

    [SerializeField]
    private float fpsUpdateInterval = 0.5f;

    private float m_fpsRecent;
    private float m_startTimeRecent;
    private int m_startFrameCountRecent;
    
    private float m_fpsOverall;
    private float m_startTimeOverall;
    private float m_startFrameCountOverall;
    
    private string m_labelStr;
    private GUIStyle m_fpsLabelStyle;

    private Rect m_rectMain;
    private Rect m_rectShadow;

    private void Awake()
    {
        Instance = this;
    }

    public void Toggle()
    {
        enabled = !enabled;
    }

    private void Start()
    {
        m_startTimeOverall = m_startTimeRecent = Time.realtimeSinceStartup;
        m_startFrameCountOverall = m_startFrameCountRecent = Time.frameCount;

        // Placed at 8% of the screen width from the left; the shadow rect sits 2 px further left
        // and 2 px lower.
        m_rectMain = new Rect(Screen.width * 0.08f, 0, 64, 64);

        m_rectShadow = m_rectMain;
        m_rectShadow.x -= 2;
        m_rectShadow.y += 2;

        m_labelStr = string.Empty;
    }

    private void Update()
    {
        float currTime = Time.realtimeSinceStartup;
        float recentPeroid = currTime - m_startTimeRecent;
        if (recentPeroid > fpsUpdateInterval)
        {
            // For the following calculation, we take frameCount as "int". We never run the game long enough to cause overflow, so it's okay not to wrap it around.
            int currFrameCount = Time.frameCount;
            // For example, 31 frames in 0.52 s gives about 59.6 fps; the recent window then
            // restarts from the current time.
            m_fpsRecent = (currFrameCount - m_startFrameCountRecent) / recentPeroid;
            m_fpsOverall = (currFrameCount - m_startFrameCountOverall) / (currTime - m_startTimeOverall);
            m_startTimeRecent = currTime;
            m_startFrameCountRecent = currFrameCount;

            // This will generate garbage, but we don't care since this script is for debug/profile tool only
            m_labelStr = string.Format(FORMAT, m_fpsRecent, m_fpsOverall);
        }
    }

    private void OnGUI()
    {
        // Created lazily because GUI.skin can only be used from inside OnGUI.
        if (m_fpsLabelStyle == null)
        {
            m_fpsLabelStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 20
            };
        }

        GUI.color = Color.black;
        GUI.Label(m_rectShadow, m_labelStr, m_fpsLabelStyle);

        GUI.color = Color.yellow;
        GUI.Label(m_rectMain, m_labelStr, m_fpsLabelStyle);
    }
}
