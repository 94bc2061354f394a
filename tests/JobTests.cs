// One short test a job (../shared/JOBS.md), each run from the start as the example runs it.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class JobTests
{
    /// <summary>
    /// A property rather than a field, so each use reads Player.instance afresh and follows the new
    /// player after Launch, Restart or Reset instead of keeping one from before.
    /// </summary>
    static Player player => Player.instance;

    [Fact]
    public void Job01_Menus_SplashPulsesAndTapOpensDifficulty()
    {
        Game.Launch();
        Assert.Equal(new[] { "Splash" }, Game.Panels);
        // The pulse is checked only as a fall in alpha over the first 30 frames, so the test needs
        // the flash to be fading right after launch.
        var flash = Engine.Find("TapToPlayFlash").GetComponent<Image>();
        float alpha = flash.color.a;
        Game.Frames(30);
        Assert.True(flash.color.a < alpha);
        Assert.Equal("clicked TapToPlay", Game.Run("click TapToPlay"));
        Assert.Equal(new[] { "Difficulty" }, Game.Panels);
        Assert.NotNull(Engine.Find("MediumLock"));
        Assert.NotNull(Engine.Find("HardLock"));
        // With no Experience pref Medium is locked, so the tap lands on MediumLock, and the frames
        // that follow show that it opens nothing.
        Assert.Equal("MediumLock took the tap on Medium", Game.Run("click Medium"));
        Game.Frames(10);
        Assert.Equal(new[] { "Difficulty" }, Game.Panels);
        Game.NoErrors();
    }

    [Fact]
    public void Job02_StartingARound_IntroThenTutorialsWithTimeFrozen()
    {
        // One health upgrade is saved before launch; the 125 expected below is the base 100 (the
        // cap Job15 reaches) plus 25 for that upgrade.
        Game.Launch(0, ("healthUpgrade", (object)1));
        Game.Run("click TapToPlay");
        Game.Run("click Easy");
        // No panel is active during the intro that follows the Easy click.
        Assert.Empty(Game.Panels);
        Assert.Contains("Music_InGame", AudioController.Playing);
        Assert.NotNull(Engine.Find("Bars"));
        Assert.NotNull(Engine.Find("BankEasy"));
        Assert.Equal(125, player.health);
        // 130 frames puts the run midway through the 260 frames that StartRound waits: the car is
        // already driving but the tutorial has not opened yet.
        Game.Frames(130);
        Assert.True(player.gameStarted);
        Assert.Contains("Player_Engine_Lp", AudioController.Playing);
        // At 260 frames Tutorial_1 opens over the HUD with the intro bars gone and time frozen;
        // only closing Tutorial_2 lets time run again.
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
        // Police are kept from spawning because Job07 shows that they damage the player, and the
        // health check below must come only from the wall.
        EnemyManager.instance.maxEnemiesAtOnce.value = 0;
        float x = player.root.position.x;
        Game.Run("press LeftTapZone");
        Game.Frames(60);
        Assert.True(player.root.position.x < x - 1f);
        // The left zone is still held, so pressing the right one as well leaves the tap state at
        // UNPRESSED: two held zones cancel each other.
        Game.Run("press RightTapZone");
        Assert.Equal(TapMoveZoneManager.eTapState.UNPRESSED, TapMoveZoneManager.instance.tapState);
        // Releasing the right zone leaves only the left held, so the car steers left again until
        // it passes the stop-turning point and stops turning at full left lock.
        Game.Run("release RightTapZone");
        Assert.True(Game.Until(() => player.root.position.x < RoadManager.instance.GetLeftStopTurningPoint(player.root.position.z)
            && player.desiredTurnAngle > -player.maxTurnAngle, 120));
        Game.Frames(60);
        // Sixty more frames against the wall must give a pothole bump, some damage and a car held
        // no more than one unit beyond the left collision point.
        Assert.Contains("Bump_Pothole", player.bodyAnimator.triggers);
        Assert.True(player.health < 100);
        Assert.True(player.root.position.x > RoadManager.instance.GetLeftCollisionPoint(player.root.position.z) - 1f);
        Game.NoErrors();
    }

    [Fact]
    public void Job04_EndlessRoad_SegmentsComeAndGoAndDistanceGrows()
    {
        Game.Launch();
        Game.StartRound();
        // The front of the first segment at round start; after 300 frames every segment's back
        // must lie at or beyond it, which shows that segment has been dropped.
        float firstFront = RoadManager.instance.existingTrackSegments[0].FrontZ;
        Game.Frames(300);
        var road = RoadManager.instance.existingTrackSegments;
        Assert.All(road, t => Assert.True(t.BackZ >= firstFront - 0.01f));
        // The road must reach more than 40 units past the car, so new segments are added ahead as
        // it drives.
        Assert.True(road[road.Count - 1].FrontZ - player.root.position.z > 40f);
        // The Distance text is z times ten, allowing up to 10 below; for example z = 45.37 gives
        // 453.7, truncated to 453, so any value from 443 to 453 passes.
        Assert.InRange(int.Parse(Game.Text("Distance")), (int)(player.root.position.z * 10) - 10, (int)(player.root.position.z * 10));
        Game.NoErrors();
    }

    [Fact]
    public void Job05_Turning_SwipeAtAnArrowTurnsOntoTheSideRoad()
    {
        Game.Launch();
        Game.StartRound();
        // A swipe with no junction in reach is still reported, but it must not start a turn.
        Assert.Equal("swiped right", Game.Run("swipe right"));
        Assert.False(RoadManager.instance.isTurning);
        var indicator = SwipeIndicator.instance;
        // The turn-ahead hint on either side shows first (waiting up to 1200 frames), then an
        // arrow within 300 more.
        Assert.True(Game.Until(() => indicator.turnAheadLeft.activeSelf || indicator.turnAheadRight.activeSelf, 1200));
        Assert.True(Game.Until(() => indicator.leftArrow.gameObject.activeSelf || indicator.rightArrow.gameObject.activeSelf, 300));
        bool left = indicator.leftArrow.gameObject.activeSelf;
        // The arrow replaces the hint: once it shows, the turn-ahead object on the same side is
        // inactive.
        Assert.False((left ? indicator.turnAheadLeft : indicator.turnAheadRight).activeSelf);
        // ToList copies the segments from before the turn, because the live list changes as the
        // road is rebuilt.
        var oldRoad = RoadManager.instance.existingTrackSegments.ToList();
        Game.Run(left ? "swipe left" : "swipe right");
        // Swiping toward the arrow starts the turn within the same call, before any frame runs.
        Assert.True(RoadManager.instance.isTurning);
        Assert.True(Game.Until(() => !RoadManager.instance.isTurning, 120));
        float z = player.root.position.z, x = player.root.position.x;
        // None of the segments from before the turn remain, and the car ends up between the new
        // road's track points at its z.
        Assert.DoesNotContain(RoadManager.instance.existingTrackSegments, oldRoad.Contains);
        Assert.InRange(x, RoadManager.instance.GetLeftTrackPoint(z), RoadManager.instance.GetRightTrackPoint(z));
        Game.NoErrors();
    }

    [Fact]
    public void Job06_Traffic_HeadOnKillsBothAndASideHitHurtsAndSparks()
    {
        Game.Launch();
        Game.StartRound(traffic: true);
        EnemyManager.instance.maxEnemiesAtOnce.value = 0;
        // Waits up to 600 frames for the first oncoming car; it must spawn ahead of the player.
        Assert.True(Game.Until(() => EnemyManager.instance.obstacleCars.Count > 0, 600));
        var car = EnemyManager.instance.obstacleCars[0];
        Assert.True(car.root.position.z > player.root.position.z);
        // Putting the car 1.6 to the right and 0.5 ahead counts as a side hit: within two frames
        // health drops, the player lives and a Sparks clone exists.
        car.root.position = player.root.position + new Vector3(1.6f, 0, 0.5f);
        int health = player.health;
        Game.Frames(2);
        Assert.True(player.health < health);
        Assert.False(player.isDead);
        Assert.NotNull(Engine.Find("Sparks(Clone)"));
        Game.Frames(60);
        // After 60 frames the first car in the list may be a different one, so the wait asks for
        // any car still at least 10 units ahead.
        Assert.True(Game.Until(() => EnemyManager.instance.obstacleCars.Count > 0 && EnemyManager.instance.obstacleCars[0].root.position.z > player.root.position.z + 10, 900));
        car = EnemyManager.instance.obstacleCars[0];
        // Only 0.2 to the side and 6 ahead counts as head-on: within 20 frames both cars are dead
        // and the player's health is exactly zero.
        car.root.position = player.root.position + new Vector3(0.2f, 0, 6f);
        Game.Frames(20);
        Assert.True(car.isDead);
        Assert.True(player.isDead);
        Assert.Equal(0, player.health);
        Game.NoErrors();
    }

    [Fact]
    public void Job06_Traffic_AParkedCarHurtsAndSparksEvenThroughASpeedBoost()
    {
        Game.Launch();
        Game.StartRound();
        EnemyManager.instance.maxEnemiesAtOnce.value = 0;
        // Job15 shows that TakeDamage lowers no health while a speed boost runs; this test
        // requires a parked car to hurt the player all the same.
        player.SpeedBoost(30f, 12f, 1f, new GameObject("SpeedEffect"), 10f, 0f);
        // Picks the nearest active parked car more than 10 units ahead, so the car is not placed
        // onto one it has already passed.
        var parked = Engine.SceneObjects.Where(g => g.name == "ParkedCar" && g.activeInHierarchy)
            .Select(g => g.transform).Where(t => t.position.z > player.root.position.z + 10).OrderBy(t => t.position.z).First();
        // The car is put 0.5 to the left of that parked car and 6 behind it, driving straight into
        // it within 30 frames.
        player.root.position = new Vector3(parked.position.x - 0.5f, 0, parked.position.z - 6f);
        int health = player.health;
        Game.Frames(30);
        Assert.True(player.health < health);
        Assert.Contains("Player_Spark", AudioController.Played);
        Game.NoErrors();
    }

    [Fact]
    public void Job07_Chase_PoliceComeFromBehindShootAndAreShotForXpAndCash()
    {
        Game.Launch();
        Game.StartRound();
        Assert.True(Game.Until(() => EnemyManager.instance.enemies.Count > 0, 300));
        // Police spawn behind the player.
        Assert.True(EnemyManager.instance.enemies[0].root.position.z < player.root.position.z);
        int health = player.health;
        // Up to 2400 frames for both a kill and some damage to the player; police shots and player
        // shots both have to work.
        Assert.True(Game.Until(() => EnemyManager.instance.enemiesKilled > 0 && player.health < health, 2400));
        // One kill gives 20 experience (RuleTests checks that amount) and at least 10 cash, and
        // the HUD Cash text must match the cash total.
        Assert.True(ExperienceManager.instance.experience >= 20);
        Assert.True(CashManager.instance.cash >= 10);
        Assert.Equal(CashManager.instance.cash.ToString(), Game.Text("Cash"));
        Game.NoErrors();
    }

    /// <summary>Drives an easy round up to the bridge, with the player kept alive and no traffic.</summary>
    static void DriveToTheBridge()
    {
        Game.Launch();
        Game.StartRound();
        // Health far above any damage the police can do, so the round always reaches the bridge.
        player.health = 100000;
        // Shoot mode has to start within 2400 frames, which is how the bridge is recognised.
        Assert.True(Game.Until(() => ShootModeManager.instance.shootModeStarted, 2400));
    }

    [Fact]
    public void Job08_Bridge_ShootModeAimsFiresHitsAndHandsBackToTheForest()
    {
        DriveToTheBridge();
        // Two oncoming cars are allowed again, so the checks below can show that none spawn during
        // shoot mode and that traffic returns in the forest.
        EnemyManager.instance.maxObstacleCarsAtOnce = 2;
        Assert.Equal(new[] { "HUD", "Revive" }, Game.Panels);
        // Tutorial_3 freezes time soon after the Revive panel shows; closing it must narrow the
        // view to 50 degrees.
        Assert.True(Game.Until(() => Time.timeScale == 0f, 200));
        Assert.Contains("Tutorial_3", Game.Panels);
        Game.Run("click Tutorial_3Close");
        Assert.Equal(50f, Camera.main.fieldOfView);
        // The test waits for a live police car that is playing its animation, then gives it 60
        // frames before aiming.
        Assert.True(Game.Until(() => EnemyManager.instance.enemies.Any(e => !e.isDead && e.animationPlaying), 600));
        var police = EnemyManager.instance.enemies.First(e => !e.isDead);
        Game.Frames(60);
        var reticle = ShootModeManager.instance.reticleScreenPos;
        // A drag of 50 to the right must move the reticle right by more than 0.05 in its screen
        // position.
        Game.Run("drag 50 0");
        Assert.True(ShootModeManager.instance.reticleScreenPos.x > reticle.x + 0.05f);
        int health = police.health;
        // Holding the shoot button for 90 frames must take health off that police car.
        Game.Run("press ShootButton");
        Game.Frames(90);
        Game.Run("release ShootButton");
        Assert.True(police.health < health);
        // Stops at whichever comes first, so the next assertion can show it was the finish and
        // that no traffic appeared during shoot mode.
        Assert.True(Game.Until(() => ShootModeManager.instance.shootModeFinished || EnemyManager.instance.obstacleCars.Count > 0, 900));
        Assert.Empty(EnemyManager.instance.obstacleCars);
        Assert.True(ShootModeManager.instance.shootModeFinished);
        // 150 frames after shoot mode ends the view is back at 60 degrees, only the HUD remains
        // and a forest segment is on the road.
        Game.Frames(150);
        Assert.Equal(60f, Camera.main.fieldOfView);
        Assert.Equal(new[] { "HUD" }, Game.Panels);
        Assert.Contains(RoadManager.instance.existingTrackSegments, t => t.forest);
        Assert.True(Game.Until(() => EnemyManager.instance.obstacleCars.Count > 0, 600));
        Game.NoErrors();
    }

    [Fact]
    public void Job09_Finishing_TheForestEndsTheRoundWithBonusAndTheCompletePanel()
    {
        DriveToTheBridge();
        // Fresh prefs mean Tutorial_3 still freezes time here and must be closed before shoot mode
        // can finish.
        Assert.True(Game.Until(() => Time.timeScale == 0f, 200));
        Game.Run("click Tutorial_3Close");
        Assert.True(Game.Until(() => ShootModeManager.instance.shootModeFinished, 900));
        // Police are stopped and cleared after shoot mode, so the round is left to end through the
        // forest with only the EOR panel to wait for.
        EnemyManager.instance.maxEnemiesAtOnce.value = 0;
        EnemyManager.instance.RemoveAllEnemies();
        Assert.True(Game.Until(() => Game.Panels.Contains("EOR"), 3000));
        Assert.NotNull(Engine.Find("Complete"));
        Assert.Null(Engine.Find("Failed"));
        // A completed round shows 100 bonus cash, while a failed one shows 0 (RuleTests).
        Assert.Equal("100", Game.Text("BonusCash"));
        // At the finish the first ScreenCover is close to fully opaque and time is frozen.
        Assert.True(ScreenCover.Instances[0].GetComponent<Image>().color.a > 0.99f);
        Assert.Equal(0f, Time.timeScale);
        Game.NoErrors();
    }

    [Fact]
    public void Job10_Dying_TheCarRollsTheCameraPullsAwayAndFailedShowsTheDistance()
    {
        Game.Launch();
        Game.StartRound();
        // 60 frames of driving first, so the distance checked below is not zero.
        Game.Frames(60);
        // Taking all remaining health kills the player at once: CameraDeath turns on and the fail
        // music starts.
        player.TakeDamage(player.health, true);
        Assert.True(player.isDead);
        Assert.True(Camera.main.GetComponent<CameraDeath>().enabled);
        Assert.Contains("Music_Fail", AudioController.Playing);
        Assert.True(Game.Until(() => Game.Panels.Contains("EOR"), 400));
        Assert.NotNull(Engine.Find("Failed"));
        string distance = Game.Text("FailedDistance");
        Assert.EndsWith("M", distance);
        // Same range as Job04: the number before the M is z times ten, with up to 10 below
        // allowed.
        Assert.InRange(int.Parse(distance.TrimEnd('M')), (int)(player.root.position.z * 10) - 10, (int)(player.root.position.z * 10));
        Game.NoErrors();
    }

    [Fact]
    public void Job11_EndOfRound_CountsUpSavesAndOffersContinueRestartAndUpgrades()
    {
        Game.Launch();
        Game.StartRound();
        // A kill is needed first so that CarsDestroyed shows a count above zero.
        Assert.True(Game.Until(() => EnemyManager.instance.enemiesKilled > 0, 1800));
        player.TakeDamage(player.health, true);
        Assert.True(Game.Until(() => Game.Panels.Contains("EOR"), 400));
        Assert.Equal(EnemyManager.instance.enemiesKilled.ToString(), Game.Text("CarsDestroyed"));
        Assert.Equal(EnemyManager.instance.enemiesSpawned.ToString(), Game.Text("CarsTotal"));
        Assert.Equal(CashManager.instance.cash.ToString(), Game.Text("CashGain"));
        // 240 frames let the count-up finish before the level text is read.
        Game.Frames(240);
        Assert.Equal(ExperienceManager.instance.level.ToString(), Game.Text("EORLevel"));
        // Reload rereads the prefs file that Game.Launch pointed to, so the checks see what was
        // saved there.
        PlayerPrefs.Reload();
        Assert.Equal(CashManager.instance.cash, PlayerPrefs.GetInt("Cash"));
        Assert.Equal(ExperienceManager.instance.experience, PlayerPrefs.GetInt("Experience"));
        // Restart starts a new round at once, with no panel and no menu shown.
        Game.Run("click Restart");
        Game.Frames(10);
        Assert.Empty(Game.Panels);
        Assert.False(Player.instance.menuDisplayed);
        // Player.instance here is the player of the restarted round; killing it brings the EOR
        // panel back so Upgrades can be clicked.
        Player.instance.TakeDamage(Player.instance.health, true);
        Assert.True(Game.Until(() => Game.Panels.Contains("EOR"), 600));
        Game.Run("click Upgrades");
        Game.Frames(10);
        Assert.Equal(new[] { "Upgrades" }, Game.Panels);
        Game.NoErrors();
    }

    [Fact]
    public void Job12_Upgrades_BuyWithCashRefuseWhenShortSaveAndApplyNextRound()
    {
        Game.Launch(0, ("Cash", (object)150));
        Game.Run("click UpgradesMenu");
        // The first health upgrade costs 100 and the second 200; RuleTests finds the fourth at
        // 800, so each one costs double the one before (100, 200, 400, 800).
        Assert.Equal("100", Game.Text("HealthCost"));
        Assert.Null(Engine.Find("HealthIcon1"));
        Game.Run("click BuyHealth");
        Assert.Equal(50, CashManager.instance.cash);
        Assert.NotNull(Engine.Find("HealthIcon1"));
        Assert.Equal("200", Game.Text("HealthCost"));
        // A damage upgrade also starts at 100, more than the 50 left, so the buy is refused with
        // the fail sound and cash stays at 50.
        Game.Run("click BuyDamage");
        Assert.Equal("UI_Fail", AudioController.Played.Last());
        Assert.Equal(50, CashManager.instance.cash);
        PlayerPrefs.Reload();
        Assert.Equal(1, PlayerPrefs.GetInt("healthUpgrade"));
        Assert.Equal(0, PlayerPrefs.GetInt("damageUpgrade"));
        Assert.Equal(50, PlayerPrefs.GetInt("Cash"));
        Game.Run("click UpgradesBack");
        Game.Run("click TapToPlay");
        Game.Run("click Easy");
        // The bought upgrade takes effect in the next round: health and the health bar's maximum
        // are both 125.
        Assert.Equal(125, player.health);
        Assert.Equal(125f, player.healthBar.maxValue);
        Game.NoErrors();
    }

    [Fact]
    public void Job13_Pause_FreezesResumesAndGoesToMenuOrRestarts()
    {
        Game.Launch();
        Game.StartRound();
        Game.Run("click Pause");
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(new[] { "Pause" }, Game.Panels);
        // While paused the car must not move at all over 30 frames.
        float z = player.root.position.z;
        Game.Frames(30);
        Assert.Equal(z, player.root.position.z);
        Game.Run("click Resume");
        Game.Frames(10);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(new[] { "HUD" }, Game.Panels);
        Game.Run("click Pause");
        // Reset restarts the round without a menu; the 250 frames after it let the new round's
        // start play out before Menu is tried.
        Game.Run("click Reset");
        Game.Frames(10);
        Assert.Empty(Game.Panels);
        Assert.False(Player.instance.menuDisplayed);
        Game.Frames(250);
        Game.Run("click Pause");
        Game.Run("click Menu");
        Game.Frames(10);
        Assert.Equal(new[] { "Splash" }, Game.Panels);
        Assert.True(Player.instance.menuDisplayed);
        Game.NoErrors();
    }

    [Fact]
    public void Job13_Pause_ResetButtonReloadsTheScene()
    {
        Game.Launch();
        Game.StartRound();
        var oldPlayer = player;
        Game.Run("click Pause");
        Game.Run("click Reload");
        Game.Frames(2);
        // == is used rather than Assert.Null because a destroyed Unity object compares equal to
        // null while the reference itself is still set.
        Assert.True(oldPlayer == null);
        Assert.Equal(new[] { "Splash" }, Game.Panels);
        // The reload brings time back to normal speed even though pausing had frozen it.
        Assert.Equal(1f, Time.timeScale);
        Game.NoErrors();
    }

    [Fact]
    public void Job14_Hud_ShowsCashLevelAndHealth()
    {
        // 300 experience is level 3: RuleTests places level 2 at 100 to 250, so 300 lies past the
        // start of level 3.
        Game.Launch(0, ("Cash", (object)70), ("Experience", 300));
        Game.StartRound();
        Assert.Equal("70", Game.Text("Cash"));
        Assert.Equal("3", Game.Text("Level"));
        int health = player.health;
        // Ordinary damage takes exactly its amount, and the health bar follows.
        player.TakeDamage(10, false);
        Assert.Equal(health - 10, player.health);
        Assert.Equal(health - 10f, player.healthBar.value);
        Game.NoErrors();
    }

    [Fact]
    public void Job15_PowerUps_RestoreHealthDamageAndSpeedBoostsAreTimedAndFlash()
    {
        Game.Launch();
        Game.StartRound();
        EnemyManager.instance.maxEnemiesAtOnce.value = 0;
        player.TakeDamage(player.health - 50, false);
        // Restoring is capped: 50 + 30 gives 80, but 80 + 30 stops at 100 instead of 110.
        player.RestoreHealth(30);
        Assert.Equal(80, player.health);
        player.RestoreHealth(30);
        Assert.Equal(100, player.health);
        var damageEffect = new GameObject("DamageEffect");
        // A damage boost of 2 doubles each shooter's damage from 10 to 20 until it runs out.
        player.DamageBoost(2f, 1f, damageEffect, 10f, 0f);
        Assert.All(player.shooters, s => Assert.Equal(20, s.damage));
        var speedEffect = new GameObject("SpeedEffect");
        player.SpeedBoost(30f, 12f, 1f, speedEffect, 10f, 0f);
        Assert.Equal(30f, player.forwardSpeed);
        // While the speed boost runs, 50 damage leaves health at 100.
        player.TakeDamage(50, false);
        Assert.Equal(100, player.health);
        bool flashedOff = false, flashedOn = false;
        // Each frame is sampled, because the flash must show the effect object both inactive and
        // active within 50 frames.
        for (int i = 0; i < 50; i++)
        {
            Game.Frames(1);
            flashedOff |= !speedEffect.activeSelf;
            flashedOn |= speedEffect.activeSelf;
        }
        Assert.True(flashedOff && flashedOn);
        // 70 frames after the boosts start, both have run out: damage back to 10, speed back to 15
        // and the boost flag cleared.
        Game.Frames(20);
        Assert.All(player.shooters, s => Assert.Equal(10, s.damage));
        Assert.Equal(15f, player.forwardSpeed);
        Assert.False(player.speedBoostActive);
        Game.NoErrors();
    }

    [Fact]
    public void Job16_LocalisationAndLinks()
    {
        Game.Launch(0, ("Reg", (object)"US"));
        Assert.Equal("placeholder", Engine.Find("Logo").GetComponent<Image>().overrideSprite.name);
        Assert.NotEqual("COMING SOON", Game.Text("ReleaseText"));
        Game.Run("click SettingsMenu");
        Game.Run("click Trailer");
        Assert.Equal("https://example.com/trailer", Application.LastURL);
        Game.Run("click MoreGames");
        Assert.Equal("https://example.com/more-games", Application.LastURL);
        var trailer = Engine.Find("TrailerLink").GetComponent<LocalisedURLOpener>();
        trailer.CSVLineNo = 9;
        trailer.RefreshText();
        Game.Run("click Trailer");
        Assert.Equal("https://example.com/trailer", Application.LastURL);
        // A second launch inside the same test, with Reg GB, shows COMING SOON.
        Game.Launch(0, ("Reg", (object)"GB"));
        Assert.Equal("COMING SOON", Game.Text("ReleaseText"));
        Game.NoErrors();
    }

    [Fact]
    public void Job17_Settings_TheMusicSliderSetsTheMixerFader()
    {
        Game.Launch();
        Game.Run("click SettingsMenu");
        Assert.Equal("MusicSlider = -20", Game.Run("slide MusicSlider -20"));
        // The slider value goes to the mixer's MusicVolume fader unchanged.
        Assert.Equal(-20f, Engine.Find("MusicSettings").GetComponent<MusicMuteFunctionality>().masterMixer.exposed["MusicVolume"]);
        Game.NoErrors();
    }

    [Fact]
    public void Job18_FpsOverlay_ToggleHidesAndShowsBothFigures()
    {
        Game.Launch();
        Game.Frames(40);
        // After 40 frames there are two labels, each with two figures at 60.0.
        Assert.Equal(new[] { "60.0\n60.0", "60.0\n60.0" }, GUI.Labels);
        Game.Run("click SettingsMenu");
        Game.Run("click FpsToggle");
        Game.Frames(1);
        // The toggle takes effect on the next frame: no labels while off, two again after it is
        // turned back on.
        Assert.Empty(GUI.Labels);
        Game.Run("click FpsToggle");
        Game.Frames(1);
        Assert.Equal(2, GUI.Labels.Count);
        Game.NoErrors();
    }

    [Fact]
    public void Job19_UiSounds_TwoDAndThreeDClips()
    {
        Game.Launch();
        Game.Run("click TapToPlay");
        // Last is used for the tap, but for Easy the test only requires UI_Start somewhere among
        // the clips played.
        Assert.Equal("UI_Click", AudioController.Played.Last());
        Game.Run("click Easy");
        Assert.Contains("UI_Start", AudioController.Played);
        Game.NoErrors();
    }

    [Fact]
    public void Job20_Camera_FollowsShakesAndTakesTheCityColours()
    {
        Game.Launch();
        Game.Frames(10);
        var cameraManager = CameraManager.instance;
        // Before any round the fog and camera background are bluish.
        Assert.True(RenderSettings.fogColor.b > 0.3f && Camera.main.backgroundColor.b > 0.5f);
        Game.StartRound();
        var camera = Camera.main.transform;
        float z = camera.position.z;
        Game.Frames(60);
        // The camera moves forward by more than 10 in 60 frames and stays within 8 units of the
        // chase point.
        Assert.True(camera.position.z > z + 10f);
        Assert.True(Vector3.Distance(camera.position, cameraManager.chasePoint.position) < 8f);
        var sun = Engine.Find("Sun").transform;
        Vector3 offset = sun.position - player.root.position;
        Game.Frames(60);
        // The sun keeps the same offset from the car to within 0.01, so it moves with the car.
        Assert.True(Vector3.Distance(offset, sun.position - player.root.position) < 0.01f);
        Time.timeScale = 0f;
        // The position from before the shake starts; one frame after time runs again it must
        // differ.
        Vector3 still = camera.position;
        CameraShake.instance.StartShake(0.5f, 1f);
        Time.timeScale = 1f;
        Game.Frames(1);
        Assert.NotEqual(still, camera.position);
        Game.NoErrors();
    }
}
