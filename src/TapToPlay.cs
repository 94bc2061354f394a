/*
 * Start-screen behaviour. Start sets a looping fade on the tap prompt and puts the city colours
 * and screen covers in place. StartGame begins a round at a given difficulty.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TapToPlay : MonoBehaviour
{
    public Image tapToPlayFlash;
    public float fadeDuration;
    public float fadeMinAlpha;
    public Ease fadeEase;

    public float initialDelayBeforeBeingTappable = 0.1f;

    public static TapToPlay instance;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        // A DOTween loop count of -1 repeats forever, and Yoyo fades down to fadeMinAlpha and back
        // up.
        tapToPlayFlash.DOFade(fadeMinAlpha, fadeDuration).SetLoops(-1, LoopType.Yoyo).SetEase(fadeEase);

        ScreenCover.Instances[(int)ScreenCoverIDs.Main].FadeOn(0.01f, Color.black);
        CameraManager.instance.SetCitySceneColors(0.05f);
        ScreenCover.Instances[(int)ScreenCoverIDs.Vignette].FadeOn(0.05f, CameraManager.instance.cityVignetteColor);
        ScreenCover.Instances[(int)ScreenCoverIDs.TopGlow].FadeOn(0.05f, CameraManager.instance.cityGlowColor);
    }

    /// <summary>
    /// Stores the difficulty first, then swaps the menu music for in-game music, hides all panels
    /// and hands control to the player. InitialPanelSwitch also calls this directly after a
    /// restart.
    /// </summary>
    public void StartGame(int a_difficulty)
    {
        DifficultyManager.instance.currentDifficulty = a_difficulty;
        CinematicBars.Instance.StartOn();
        AudioController.Stop("MainMenu_Music", 0.5f);
        AudioController.Play("Music_InGame");
        AudioController.Play("Intro");
        PanelManager.Instance.DisableAllScreens(true);
        Player.instance.menuDisplayed = false;
        Player.instance.HandleUpgrades();
        BankSwitchModel.instance.OnDifficultySelected();
    }
}
