/*
 * Restores the normal time scale and reloads scene 0.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ResetButton : MonoBehaviour
{
    public void Reset()
    {
        Time.timeScale = 1;
        SceneManager.LoadScene(0);
    }
}
