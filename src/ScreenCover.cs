using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A full-screen image that fades to a colour. Each cover registers itself by its id.
/// </summary>
public class ScreenCover : MonoBehaviour
{
    public static ScreenCover[] Instances = new ScreenCover[(int)ScreenCoverIDs.Length];

    public ScreenCoverIDs id;

    Image image;
    Coroutine fade;

    void Awake()
    {
        Instances[(int)id] = this;
        image = GetComponent<Image>();
    }

    public void FadeOn(float a_duration, Color a_color)
    {
        StartFade(a_duration, a_color);
    }

    /// <summary>
    /// Fades to the colour at zero alpha.
    /// </summary>
    public void FadeOff(float a_duration, Color a_color)
    {
        a_color.a = 0f;
        StartFade(a_duration, a_color);
    }

    void StartFade(float a_duration, Color a_color)
    {
        if (fade != null)
        {
            StopCoroutine(fade);
        }
        fade = StartCoroutine(Fade(a_duration, a_color));
    }

    IEnumerator Fade(float a_duration, Color a_color)
    {
        Color startColor = image.color;
        for (float t = 0f; t < a_duration; t += Time.deltaTime)
        {
            image.color = Color.Lerp(startColor, a_color, t / a_duration);
            yield return null;
        }
        image.color = a_color;
        fade = null;
    }
}
