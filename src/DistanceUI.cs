using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class DistanceUI : MonoBehaviour
{
    public static DistanceUI instance;

    const int NUMBER_OF_FRAMES_TO_SKIP = 2; // Update every 3'rd frame

    public float distanceMultiplier = 10f;     //Number on UI is the raw number multiplied by this number

    Player player;

    Text uiText;

    bool initialised = false;

    /// <summary>
    /// instance is assigned only in Start, so it is unset for callers that run earlier.
    /// </summary>
    private void Start()
    {
        uiText = GetComponent<Text>();
        player = Player.instance;
        StartCoroutine(UpdateUIText());
        initialised = true;
        instance = this;
    }
    /// <summary>
    /// Unity stops coroutines when the object is disabled, so the loop is restarted here; the first
    /// run is started from Start instead.
    /// </summary>
    private void OnEnable()
    {
        if (initialised)
        {
            StartCoroutine(UpdateUIText());
        }
    }

    IEnumerator UpdateUIText()
    {
        while (true)
        {
            // We skip some frames to trade off a bit of update frequency for less changes of a potential string memory allocation
            for(int i = 0; i < NUMBER_OF_FRAMES_TO_SKIP; ++i)
                yield return null;

            // The value is truncated, not rounded: z 12.34 with multiplier 10 shows "123".
            uiText.text = ((int)(player.root.position.z * distanceMultiplier)).ToString();
        }
    }
}
