// One short test a job (../shared/JOBS.md), each run from the start as the example runs it.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class JobTests
{
    static Player player => Player.instance;

    [Fact]
    public void Job01_Menus_SplashPulsesAndTapOpensDifficulty()
    {
        Game.Launch();
        Assert.Equal(new[] { "Splash" }, Game.Panels);
        var flash = Engine.Find("TapToPlayFlash").GetComponent<Image>();
        float alpha = flash.color.a;
        Game.Frames(30);
        Assert.True(flash.color.a < alpha);
        Assert.Equal("clicked TapToPlay", Game.Run("click TapToPlay"));
        Assert.Equal(new[] { "Difficulty" }, Game.Panels);
        Assert.NotNull(Engine.Find("MediumLock"));
        Assert.NotNull(Engine.Find("HardLock"));
        Game.NoErrors();
    }

    [Fact]
    public void Job02_StartingARound_IntroThenTutorialsWithTimeFrozen()
    {
        Game.Launch(0, ("healthUpgrade", 1));
        Game.Run("click TapToPlay");
        Game.Run("click Easy");
        Assert.Empty(Game.Panels);
        Assert.Contains("Music_InGame", AudioController.Playing);
        Assert.NotNull(Engine.Find("Bars"));
        Assert.NotNull(Engine.Find("BankEasy"));
        Assert.Equal(125, player.health);
        Game.Frames(130);
        Assert.True(player.gameStarted);
        Assert.Contains("Player_Engine_Lp", AudioController.Playing);
        Game.Frames(130);
        Assert.Equal(new[] { "HUD", "Tutorial_1" }, Game.Panels);
        Assert.Null(Engine.Find("Bars"));
        Assert.Equal(0f, Time.timeScale);
        Game.Run("click Tutorial_1Close");
        Assert.Equal(new[] { "HUD", "Tutorial_2" }, Game.Panels);
        Game.Run("click Tutorial_2Close");
        Assert.Equal(1f, Time.timeScale);
        Game.NoErrors();
    }

    [Fact]
    public void Job03_Steering_TapZonesSteerAndTheWallHurts()
    {
        Game.Launch();
        Game.StartRound();
        EnemyManager.instance.maxEnemiesAtOnce.value = 0;
        float x = player.root.position.x;
        Game.Run("press LeftTapZone");
        Game.Frames(30);
        Assert.True(player.root.position.x < x - 1f);
        Game.Run("press RightTapZone");
        Assert.Equal(TapMoveZoneManager.eTapState.UNPRESSED, TapMoveZoneManager.instance.tapState);
        Game.Run("release RightTapZone");
        Game.Frames(120);
        Assert.Contains("Bump_Pothole", player.bodyAnimator.triggers);
        Assert.True(player.health < 100);
        Assert.True(player.root.position.x > RoadManager.instance.GetLeftCollisionPoint(player.root.position.z) - 1f);
        Game.NoErrors();
    }
}
