// The rules, branches and error paths that the jobs rest on, grouped by part.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RuleTests
{
    /// <summary>
    /// Read afresh on each use, so it follows the player of whichever scene is loaded.
    /// </summary>
    static Player player => Player.instance;

    [Fact]
    public void Experience_LevelsFollowTheTableAndAreSafePastTheTop()
    {
        Game.Launch(0, ("Experience", (object)3199));
        var xp = ExperienceManager.instance;
        // Level 2 starts at exactly 100 experience.
        Assert.Equal(1, xp.GetLevelAtExperience(99));
        Assert.Equal(2, xp.GetLevelAtExperience(100));
        // 3199 experience is level 9 and not yet the top level.
        Assert.Equal(9, xp.level);
        Assert.False(xp.maxLevel);
        // Any amount beyond the table gives level 10, and asking for the experience of level 11
        // gives 3200 rather than failing.
        Assert.Equal(10, xp.GetLevelAtExperience(999999));
        Assert.Equal(0, xp.GetExperienceToLevel(1));
        Assert.Equal(3200, xp.GetExperienceToLevel(11));
        // Adding one point reaches 3200, the start of level 10: maxLevel turns true and the level
        // text updates right away.
        xp.AddExperience(1);
        Assert.True(xp.maxLevel);
        Assert.Equal("10", LevelText.instance.GetComponent<Text>().text);
    }

    [Fact]
    public void EndOfRound_TheBarStartsAtLastExperiencesShareOfItsLevel()
    {
        Game.Launch(0, ("Experience", (object)150));
        Game.StartRound();
        player.TakeDamage(player.health, true);
        Assert.True(Game.Until(() => Game.Panels.Contains("EOR"), 400));
        // At 150 experience in level 2 (100 to 250), the bar starts at (150 - 100) / (250 - 100) =
        // 1/3, compared to 3 decimal places.
        Assert.Equal((150f - 100f) / (250f - 100f), Engine.Find("XPBar").GetComponent<Image>().fillAmount, 3);
        Assert.Equal("2", Game.Text("EORLevel"));
        // A failed round pays no bonus.
        Assert.Equal("0", Game.Text("BonusCash"));
    }

    [Theory]
    [InlineData(0, true, true)]
    [InlineData(700, false, true)]
    [InlineData(3200, false, false)]
    public void DifficultyLocks_OpenAtLevelsFiveAndTen(int experience, bool mediumLocked, bool hardLocked)
    {
        Game.Launch(0, ("Experience", (object)experience));
        Game.Run("click TapToPlay");
        // With 0 experience both locks remain; 700 is enough to open Medium, and 3200 (level 10)
        // opens Hard too.
        Assert.Equal(mediumLocked, Engine.Find("MediumLock") != null);
        Assert.Equal(hardLocked, Engine.Find("HardLock") != null);
    }

    [Fact]
    public void Cash_ExactlyEnoughBuysAndTheLastUpgradeIsTheCap()
    {
        Game.Launch(0, ("Cash", (object)800), ("healthUpgrade", 3));
        Game.Run("click UpgradesMenu");
        // With three health upgrades bought, the fourth costs 800, exactly the cash held.
        Assert.Equal("800", Game.Text("HealthCost"));
        Game.Run("click BuyHealth");
        Assert.Equal(0, CashManager.instance.cash);
        // After the last upgrade the buy button is gone, HealthFull shows, and HealthIcon0 to
        // HealthIcon4 (Range gives 0 to 4) all exist.
        Assert.Null(Engine.Find("BuyHealth"));
        Assert.NotNull(Engine.Find("HealthFull"));
        Assert.All(Enumerable.Range(0, 5), i => Assert.NotNull(Engine.Find("HealthIcon" + i)));
        CashManager.instance.AddCash(5000);
        // Four is the cap: even with 5000 cash a further upgrade is refused, takes no cash and
        // leaves the saved count at 4.
        Assert.False(UpgradeManager.instance.Upgrade(UpgradeType.HEALTH));
        Assert.Equal(5000, CashManager.instance.cash);
        Assert.Equal(4, PlayerPrefs.GetInt("healthUpgrade"));
        Game.Launch(0, ("healthUpgrade", (object)4));
        Game.Run("click UpgradesMenu");
        Assert.NotNull(Engine.Find("HealthFull"));
        // Upgrade costs are kept per type: with health full, damage still costs its first price of
        // 100.
        Assert.Equal("100", Game.Text("DamageCost"));
        Game.NoErrors();
    }

    [Fact]
    public void Difficulty_ValuesAreReadAndCountedDownPerDifficulty()
    {
        // 3200 experience unlocks Hard.
        Game.Launch(0, ("Experience", (object)3200));
        Game.StartRound("Hard");
        var road = RoadManager.instance;
        Assert.NotNull(Engine.Find("BankHard"));
        Assert.Null(Engine.Find("BankEasy"));
        // The live value has already been counted down by the frames of the start, while the entry
        // at index 0 stays at 20: only the value changes, never the table.
        Assert.InRange(road.timeBeforeBridge.value, 36f, 39f);
        Assert.Equal(20f, road.timeBeforeBridge.values[0]);
        int spawned = EnemyManager.instance.enemiesSpawned;
        Assert.True(Game.Until(() => EnemyManager.instance.enemiesSpawned > spawned, 600));
        Game.Frames(2);
        // Police spawned on Hard have 50 health, against 30 on Easy (see the pooling test below).
        Assert.Equal(50, EnemyManager.instance.enemies.Last().health);
    }

    [Fact]
    public void Tutorials_OpenOnlyOnTheFirstRound()
    {
        // Tutorial1Played covers both of the first two tutorials: none open and time keeps
        // running.
        Game.Launch(0, ("Tutorial1Played", (object)1), ("Tutorial3Played", 1));
        Game.Run("click TapToPlay");
        Game.Run("click Easy");
        EnemyManager.instance.maxObstacleCarsAtOnce = 0;
        Game.Frames(260);
        Assert.Equal(new[] { "HUD" }, Game.Panels);
        Assert.Equal(1f, Time.timeScale);
        player.health = 100000;
        Assert.True(Game.Until(() => ShootModeManager.instance.shootModeStarted, 2400));
        Game.Frames(200);
        // Tutorial3Played keeps Tutorial_3 from opening on the bridge, so only the Revive panel
        // joins the HUD and time is not frozen.
        Assert.Equal(new[] { "HUD", "Revive" }, Game.Panels);
        Assert.Equal(1f, Time.timeScale);
    }

    static TrackSegment InitialisedJunction()
    {
        // Waits until some segment's first connection point is linked to its side road, then
        // returns the first segment that has connection points.
        Assert.True(Game.Until(() => RoadManager.instance.existingTrackSegments.Any(t => t.connectionPoints.Count > 0 && t.connectionPoints[0].trackSegment != null), 900));
        return RoadManager.instance.existingTrackSegments.First(t => t.connectionPoints.Count > 0);
    }

    [Fact]
    public void Junction_SwipeAndHintWindowsAndTheSideOfTheRoad()
    {
        Game.Launch();
        Game.StartRound();
        var junction = InitialisedJunction();
        var left = junction.connectionPoints.Single(p => p.onLeft);
        var right = junction.connectionPoints.Single(p => !p.onLeft);
        // edge is the x of the left spline's first node, the road's left edge; the road is 12 wide
        // (track points at -6 and 6).
        float edge = junction.leftSpline.splineNodesArray[0].Position.x, z = left.point.position.z;
        bool hint;
        // 66 units before the point is outside both windows; 16 before gives only the hint, and 10
        // before allows the turn with no hint, so turns open within 15 units and hints reach 50
        // further.
        Assert.False(left.CanPointTurn(new Vector3(edge + 1, 0, z - 15 - 50 - 1), out hint));
        Assert.False(hint);
        Assert.False(left.CanPointTurn(new Vector3(edge + 1, 0, z - 16), out hint));
        Assert.True(hint);
        Assert.True(left.CanPointTurn(new Vector3(edge + 1, 0, z - 10), out hint));
        Assert.False(hint);
        // A left turn needs the car in the left 60% of the road: 7.7 from the edge is past 12 ×
        // 0.6 = 7.2 and is refused, as is a point 3.5 past the junction.
        Assert.False(left.CanPointTurn(new Vector3(edge + 12 * 0.6f + 0.5f, 0, z - 10), out hint));
        Assert.False(left.CanPointTurn(new Vector3(edge + 1, 0, z + 3.5f), out hint));
        float rightZ = right.point.position.z;
        // A right turn needs the car past 40% of the width: 11 from the edge is allowed, while 4.3
        // (12 × 0.4 - 0.5) is refused.
        Assert.True(right.CanPointTurn(new Vector3(edge + 11, 0, rightZ - 10), out hint));
        Assert.False(right.CanPointTurn(new Vector3(edge + 12 * 0.4f - 0.5f, 0, rightZ - 10), out hint));
    }

    [Fact]
    public void TurnSpline_NodeZeroSitsTheEntryLengthShortAndARightTurnDropsHalfAWidth()
    {
        Game.Launch();
        Game.StartRound();
        var junction = InitialisedJunction();
        var left = junction.connectionPoints.Single(p => p.onLeft);
        var right = junction.connectionPoints.Single(p => !p.onLeft);
        left.SpawnTurnSpline();
        right.SpawnTurnSpline();
        var leftNodes = left.spawnedTurnSpline.moveSpline.splineNodesArray;
        var rightNodes = right.spawnedTurnSpline.moveSpline.splineNodesArray;
        Vector3 l = left.point.position, r = right.point.position;
        // The left turn's node 0 is 4 ahead of its point less 6, a net 2 behind; its node 2 is 8
        // left and 4 ahead.
        Assert.Equal(l + new Vector3(0, 0, 4 - 6), leftNodes[0].Position);
        Assert.Equal(l + new Vector3(-8, 0, 4), leftNodes[2].Position);
        // The right turn's node 0 is 12 behind less 6, so 18 behind; its node 2 is 12 right and 6
        // behind.
        Assert.Equal(r + new Vector3(0, 0, -12 - 6), rightNodes[0].Position);
        Assert.Equal(r + new Vector3(12, 0, -6), rightNodes[2].Position);
        var spawned = left.spawnedTurnSpline;
        // DestroyTurnSpline clears the field at once, but the object is gone only after a frame,
        // and == null is true for a destroyed Unity object.
        left.DestroyTurnSpline();
        Game.Frames(1);
        Assert.True(spawned == null);
        Assert.Null(left.spawnedTurnSpline);
    }

    [Fact]
    public void Road_TrackPointsCollisionPointsAndTheDeadEnd()
    {
        Game.Launch();
        var road = RoadManager.instance;
        // On the starting straight at z = 10: the track runs from -6 to 6, the left collision
        // point lies half a unit outside, the right stop-turning point is at 8 and the angle is 0.
        Assert.Equal(-6f, road.GetLeftTrackPoint(10f), 3);
        Assert.Equal(6f, road.GetRightTrackPoint(10f), 3);
        Assert.Equal(-6.5f, road.GetLeftCollisionPoint(10f), 3);
        Assert.Equal(8f, road.GetRightStopTurningPoint(10f), 3);
        Assert.Equal(0f, road.GetTrackAngle(10f, 0f), 3);
        // z = 30 falls in the second segment, and a point far beyond the road gives no segment.
        Assert.Same(road.existingTrackSegments[1], road.GetCurrentTrackSegment(30f));
        Assert.Null(road.GetCurrentTrackSegment(10000f));
        var last = road.existingTrackSegments.Last();
        // Going past a segment's front counts as a dead end only once killAtEnd is set, and then
        // only for points beyond FrontZ.
        Assert.False(road.GetPointPastDeadEnd(last.FrontZ + 1));
        last.killAtEnd = true;
        Assert.False(road.GetPointPastDeadEnd(last.FrontZ - 1));
        Assert.True(road.GetPointPastDeadEnd(last.FrontZ + 1));
    }

    [Fact]
    public void ThinRoad_EndsInATIntersectionWhenTheBridgeIsDueAndItsEndKills()
    {
        Game.Launch();
        Game.StartRound();
        EnemyManager.instance.maxEnemiesAtOnce.value = 0;
        var indicator = SwipeIndicator.instance;
        // The car is steered to the left side first, so it can take the left turn when the arrow
        // shows.
        Game.Run("press LeftTapZone");
        Assert.True(Game.Until(() => player.root.position.x < -1f, 300));
        Game.Run("release LeftTapZone");
        Assert.True(Game.Until(() => indicator.leftArrow.gameObject.activeSelf, 900));
        Game.Run("swipe left");
        Assert.True(Game.Until(() => !RoadManager.instance.isTurning, 120));
        // The side road is thin; setting timeBeforeBridge to 0 makes the bridge due.
        Assert.Equal(TrackSegment.WidthType.THIN, RoadManager.instance.existingTrackSegments[0].width);
        RoadManager.instance.timeBeforeBridge.value = 0f;
        Assert.True(Game.Until(() => RoadManager.instance.existingTrackSegments.Any(t => t.killAtEnd), 300));
        // On a thin road a due bridge gives a killing end instead of a shoot-mode segment.
        Assert.DoesNotContain(RoadManager.instance.existingTrackSegments, t => t is ShootModeTrackSegment);
        var intersection = RoadManager.instance.existingTrackSegments.Single(t => t.killAtEnd);
        // The intersection offers a right turn before its end; since no swipe is made, the player
        // dies past its FrontZ with health 0.
        Assert.True(Game.Until(() => indicator.rightArrow.gameObject.activeSelf || player.isDead, 900));
        Assert.False(player.isDead);
        Assert.True(Game.Until(() => player.isDead, 900));
        Assert.True(player.root.position.z > intersection.FrontZ);
        Assert.Equal(0, player.health);
    }

    [Fact]
    public void Police_RemovedCarsArePooledAndOnlyDeadOnesCountAsKilled()
    {
        Game.Launch();
        Game.StartRound();
        var enemies = EnemyManager.instance;
        Assert.True(Game.Until(() => enemies.enemies.Count > 0, 300));
        var police = enemies.enemies[0];
        Game.Frames(2);
        // Removing a live police car deactivates it without counting a kill.
        enemies.RemoveEnemy(police);
        Assert.Equal(0, enemies.enemiesKilled);
        Assert.False(police.gameObject.activeSelf);
        // The same object comes back within 400 frames, taken from the pool, with its health reset
        // to 30.
        Assert.True(Game.Until(() => enemies.enemies.Contains(police), 400));
        Game.Frames(2);
        Assert.Equal(30, police.health);
        int xp = ExperienceManager.instance.experience;
        // Only the killing hit pays 20 experience; a second hit on the dead car adds none.
        police.TakeDamage(100);
        police.TakeDamage(100);
        Assert.Equal(xp + 20, ExperienceManager.instance.experience);
        // Removing a killed car twice still counts one kill.
        enemies.RemoveEnemy(police);
        enemies.RemoveEnemy(police);
        Assert.Equal(1, enemies.enemiesKilled);
    }

    [Fact]
    public void Localisation_LinesExistEmptyOrMissing()
    {
        Game.Launch();
        var loc = LocManager.Instance;
        Assert.True(loc.Get(LocManager.Categories.URLs, 1, out string value, out bool flag, out float? number));
        Assert.Equal("", value);
        Assert.False(flag);
        Assert.Null(number);
        Assert.False(loc.Get(LocManager.Categories.URLs, 9, out value, out flag, out number));
        Assert.True(loc.Get(LocManager.Categories.Images, 1, out value, out flag, out number));
        Assert.Equal("Images/placeholder", value);
        var logo = Engine.Find("Logo").GetComponent<LocalisedImageSwitch>();
        // On a missing line the image switch clears its override sprite, while the URL opener in
        // Job16 keeps its old address.
        logo.CSVLineNo = 9;
        logo.UpdateImage();
        Assert.Null(logo.imageToSwitch.overrideSprite);
    }

    [Fact]
    public void Reload_OpensThePanelQueuedByTheEndOfRound()
    {
        Game.Launch();
        // The static survives the scene load, so the reloaded scene opens Upgrades with the menu
        // shown instead of Splash.
        EndOfRound.panelToLoadOnRestart = PanelID.Upgrades;
        Game.Run("click TapToPlay");
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        Game.Frames(2);
        Assert.Equal(new[] { "Upgrades" }, Game.Panels);
        Assert.True(player.menuDisplayed);
    }

    [Fact]
    public void EndOfRound_ContinueGoesToTheMenu()
    {
        Game.Launch();
        Game.StartRound();
        player.TakeDamage(player.health, true);
        Assert.True(Game.Until(() => Game.Panels.Contains("EOR"), 400));
        // Continue goes back to the menu and lets time run again.
        Game.Run("click Continue");
        Game.Frames(10);
        Assert.Equal(new[] { "Splash" }, Game.Panels);
        Assert.Equal(1f, Time.timeScale);
    }

    [Theory]
    [InlineData(200, -200, Swipe.DownRight)]
    [InlineData(30, 0, Swipe.None)]
    public void Swipe_TheNearestOfEightDirectionsPastTheMinimumLength(float dx, float dy, Swipe expected)
    {
        Game.Launch();
        var seen = new List<Swipe>();
        // The event is static, so the handler is removed again below; otherwise the list would
        // keep collecting swipes in later tests.
        SwipeManager.OnSwipeDetected += seen.Add;
        // Five positions from (900, 500) to (900 + dx, 500 + dy) in quarter steps; (200, -200)
        // must be read as DownRight and 30 across as too short.
        for (int i = 0; i <= 4; i++)
        {
            Input.SetFinger(new Vector2(900 + dx * i / 4, 500 + dy * i / 4));
            Engine.Frame();
        }
        // Lifting the finger with null, then two frames, gives the swipe time to be reported.
        Input.SetFinger(null);
        Game.Frames(2);
        SwipeManager.OnSwipeDetected -= seen.Add;
        Assert.Equal(expected == Swipe.None ? new Swipe[0] : new[] { expected }, seen);
    }

    [Fact]
    public void Panels_DisableAllKeepsTheHudUnlessIncluded()
    {
        Game.Launch();
        Game.StartRound();
        PanelManager.Instance.EnableScreen(PanelID.Pause);
        // With false the HUD stays while Pause closes; with true the HUD closes too.
        PanelManager.Instance.DisableAllScreens(false);
        Assert.Equal(new[] { "HUD" }, Game.Panels);
        PanelManager.Instance.DisableAllScreens(true);
        Assert.Empty(Game.Panels);
    }

    [Fact]
    public void Projectiles_StopAtAColliderButNotTheIgnoredOneAndExpire()
    {
        Game.Launch();
        var blocker = new GameObject("Blocker");
        // A box at z = 20 in the path of bullets fired from z = 10.
        blocker.transform.position = new Vector3(0, 1, 20);
        var box = blocker.AddComponent<BoxCollider>();
        var projectiles = ProjectileManager.instance;
        // Within 15 frames this bullet hits the box and is deactivated.
        projectiles.AddProjectile(new Vector3(0, 1, 10), Quaternion.identity, Vector3.zero, null);
        var stopped = Engine.Find("Bullet(Clone)");
        Game.Frames(15);
        Assert.False(stopped.activeSelf);
        // Passing the box as the last argument lets this bullet fly through it, past z = 25, until
        // it expires within 60 more frames.
        projectiles.AddProjectile(new Vector3(0, 1, 10), Quaternion.identity, new Vector3(0, 0, 10), box);
        var passing = Engine.Find("Bullet(Clone)");
        Game.Frames(15);
        Assert.True(passing.activeSelf);
        Assert.True(passing.transform.position.z > 25f);
        Game.Frames(60);
        Assert.False(passing.activeSelf);
    }

    [Fact]
    public void Shooter_AClipThatTheShotsDoNotDivideStillRunsOutAndReloads()
    {
        Game.Launch();
        var weapon = ShootModeManager.instance.shooterWeaponToUse;
        // A clip of 5 fired two at a time does not divide evenly.
        weapon.clipSize = 5;
        weapon.numberOfShotsAtATime = 2;
        // 70 frames before shooting, so the weapon is ready when the loop starts.
        Game.Frames(70);
        var aim = new Ray(Vector3.zero, Vector3.forward);
        int shots = 0;
        for (int i = 0; i < 50; i++, Game.Frames(1))
            if (weapon.ManualShoot(aim)) shots++;
        // Three calls succeed (2 + 2 + 1 covers 5), so the odd round left over still fires and the
        // clip empties; a reload follows within 60 frames.
        Assert.Equal(3, shots);
        Assert.True(Game.Until(() => weapon.ManualShoot(aim), 60));
        Game.NoErrors();
    }
}
