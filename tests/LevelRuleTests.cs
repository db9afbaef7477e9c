/*
 * Drives level scenes through the Play harness and checks the printed screen, saved PlayerPrefs
 * and live scene objects against the game's scoring, input, pooling, hazard, tutorial and pause
 * rules. Each test creates a Play in a using declaration, so the scene is torn down when the test
 * ends. An optional before callback seeds saved data before the scene starts. Play.Do then feeds
 * scripted steps such as waits, drags, taps, clicks and key presses. Almost every climb first
 * waits 3.5 seconds before any input. Drags give start and end pixel coordinates and a duration.
 * Saves supplies the prefs readers and the object look-ups.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules the level jobs rest on: score and gold, drag tracking, the pool.</summary>
public class LevelRuleTests
{
    [Fact]
    public void Score_ReplayBehindBest_KeepsBest_PaysReplayBonusOncePerDay()
    {
        // The before callback sets a best of 90 for level 5 and marks yesterday as the last replay
        // date, so today's replay bonus is still unpaid when the run ends.
        using var play = new Play("Level001", before: _ =>
        {
            Climb.SaveBest((5, 90));
            PlayerPrefs.SetString("LastReplayDateLevel5", Saves.Day(-1));
        });
        Climb.Shaft(play);
        var screen = play.Screen;
        // The climb lands 20 below the saved 90. The best stays 90, the 20 gold is the replay
        // bonus, and the replay date moves to today.
        Assert.Contains("20 points behind your best", screen);
        Assert.Contains("Gold acquired: 20", screen);
        Assert.Equal(20, Saves.Gold);
        Assert.Equal(90, Climb.Best(5));
        Assert.Equal(Saves.Day(), PlayerPrefs.GetString("LastReplayDateLevel5"));
        // Seeding Unity's random generator makes the second run repeatable.
        UnityEngine.Random.InitState(1);
        play.Do("click ReplayButton");
        Climb.Shaft(play);
        // A second replay on the same day pays 0, so the gold stays at the 20 from the first run.
        Assert.Contains("Gold acquired: 0", play.Screen);
        Assert.Equal(20, Saves.Gold);
    }

    [Fact]
    public void Score_UpsideDownLevelWithPhoneLyingFlat_IsHalved()
    {
        using var play = new Play("Level009");
        // The device is set flat before the upside-down climb. The expected best of 35 and gold of
        // 85 are the halved figures.
        play.Do("device flat");
        Climb.Shaft(play, upsideDown: true);
        Assert.Contains("Half score: the phone was lying flat.", play.Screen);
        Assert.Equal(35, Climb.Best(15));
        Assert.Equal(85, Saves.Gold);
    }

    [Fact]
    public void Score_BonusReplay_PaysOnlyTheImprovementInKills()
    {
        // The saved bonus score is 5. The scripted taps end the run with 10 kills, and the gold
        // paid is 10 − 5 = 5, the improvement only.
        using var play = new Play("Bonus001", before: _ => PlayerPrefs.SetInt("BonusLevelScore", 5));
        play.Do("wait 3.5", "tap 360 900", "tap 360 900", "tap 360 900", "wait 0.3", "tap 200 800", "wait 81");
        Assert.Contains("Gold acquired: 5", play.Screen);
        Assert.Equal(5, Saves.Gold);
        Assert.Equal(10, PlayerPrefs.GetInt("BonusLevelScore"));
    }

    [Fact]
    public void Drag_StraightUpFromTheGround_JumpsToTheRight()
    {
        using var play = new Play("Level001");
        // The drag keeps x at 91 and only raises y from 256 to 400, so it is straight up. The
        // ninja still leaves with an x velocity of +7.
        play.Do("wait 3.5", "drag 91 256 91 400 0.1", "wait 0.1");
        Assert.Contains("Ninja: MOVING", Climb.Ninja(play));
        Assert.Equal(7f, Saves.Get<Rigidbody2D>("Ninja").velocity.x);
    }

    [Fact]
    public void Drag_WithTheMouse_JumpsWhereThereIsNoTouch()
    {
        // The LinuxPlayer platform has no touch input, so the same drag must arrive through the
        // mouse. It reaches the same wall grab at x 2.5 as a touch drag does.
        using var play = new Play("Level001", RuntimePlatform.LinuxPlayer);
        play.Do("wait 3.5", "drag 91 256 151 400 0.1", "wait 0.7");
        Assert.Contains("Ninja: WALLGRABBING at (2.5", play.Screen);
    }

    [Fact]
    public void Pool_MoreStarsThanItHolds_GrowsAndTakesThemAllBack()
    {
        using var play = new Play("Bonus001");
        play.Do("wait 3.5");
        // Eight taps 0.05 s apart throw stars, and the counter then shows 32 left.
        for (int i = 0; i < 8; i++) play.Do("tap 700 256", "wait 0.05");
        Assert.Contains("WeaponCounter: 32x", play.Screen);
        play.Do("wait 3");
        var pool = Climb.Pooled("ShurikenPlayer");
        // Three seconds later the pool holds 10 stars and every one is inactive, so every thrown
        // star went back to it.
        Assert.Equal(10, pool.Length);
        Assert.All(pool, star => Assert.False(star.activeSelf));
    }

    [Fact]
    public void Pool_EnemyStarsBouncedOffTheSaw_ComeBackFlyingStraight()
    {
        using var play = new Play("Dojo002");
        play.Do("wait 9", "tap 360 640");
        // 1200 steps of 0.05 s cover 60 seconds. After every step, no star with its collider on
        // may have a non-zero velocity.
        for (int i = 0; i < 1200; i++)
        {
            play.Do("wait 0.05");
            Assert.DoesNotContain(Object.FindObjectsOfType<ShurikenController>(), s => s.GetComponent<Collider2D>().enabled && s.GetComponent<Rigidbody2D>().velocity != Vector2.zero);
        }
        Assert.Contains("Ninja: GROUND", Climb.Ninja(play));
    }

    [Fact]
    public void Shaft_SawsChainsAndWallsMove_LightningRises_BackgroundScrollsInsideOut_TrailsAndWallDustGo()
    {
        using var play = new Play("Level001");
        // A jump to the right wall, then one back to the left, starts the saws, walls and
        // lightning moving.
        play.Do("wait 3.5", "drag 91 256 151 400 0.1", "wait 0.7", "drag 629 256 569 400 0.1", "wait 0.5");
        // This read is thrown away so that the next screen's "Moved since the last show" line
        // covers only the following 0.3 s.
        _ = play.Screen;
        play.Do("wait 0.3");
        var moved = play.Screen.Split('\n').First(l => l.StartsWith("Moved since the last show"));
        foreach (var part in new[] { "Saw (", "Chain (2.20", "FlyingWall (", "Lightning (" }) Assert.Contains(part, moved);
        Assert.True(Saves.Get<SpriteRenderer>("Lightning").enabled);
        var back = Saves.Find("Background");
        // The texture offset and camera height are captured here. Their later change checks how
        // far the background scrolls.
        var (offset, cameraY) = (back.GetComponent<Renderer>().material.mainTextureOffset.y, Camera.main.transform.position.y);
        Assert.True(offset > 0);
        // The background mesh's first normal points along +z.
        Assert.Equal(new Vector3(0, 0, 1), back.GetComponent<MeshFilter>().mesh.normals[0]);
        // Between 1 and 16 trail sprites whose names end in "Ghost" exist during the climb.
        Assert.InRange(Object.FindObjectsOfType<SpriteRenderer>().Count(r => r.name.EndsWith("Ghost")), 1, 16);
        play.Do("wait 0.6");
        Assert.Equal(6, Climb.Pooled("WallHitParticles").Length);
        // The offset grows by 0.01 per world unit the camera rises. A 5-unit rise must move the
        // offset by 0.05, within 0.001.
        Assert.Equal(0.01f * (Camera.main.transform.position.y - cameraY), back.GetComponent<Renderer>().material.mainTextureOffset.y - offset, 0.001f);
    }

    [Fact]
    public void Coil_BouncesTheNinjaSlidingDownOntoIt_AndSquashesToHalfHeight()
    {
        using var play = new Play("Level001");
        // The coil's resting y scale is read before the climb starts.
        var coil = Saves.Find("Coil").transform;
        var rest = coil.localScale.y;
        play.Do("wait 3.5", "drag 91 256 151 400 0.1", "wait 2.2");
        // The ninja's upward velocity above 5 shows the bounce. The ninja line is passed as the
        // failure message.
        Assert.True(Saves.Get<Rigidbody2D>("Ninja").velocity.y > 5, Climb.Ninja(play));
        play.Do("wait 0.08");
        // 0.08 s after the bounce the coil is at half its resting height, compared to one decimal
        // place.
        Assert.Equal(rest / 2, coil.localScale.y, 1);
    }

    [Theory]
    [InlineData("Level004", true)]
    [InlineData("Level003", false)]
    public void InvisibleLevel_FadesWhatNearsTheCameraCentre_OtherLevelsDoNot(string level, bool faded)
    {
        using var play = new Play(level);
        play.Do("wait 3.5");
        // Only Level004 prints a saw at alpha 0.0 in its "See-through" line.
        Assert.Equal(faded, play.Screen.Contains("See-through: Saw 0.0"));
    }

    [Fact]
    public void Teleport_HoldInFlightWithSmokeBomb_ReappearsAndExplosionsGoBackToPool()
    {
        using var play = new Play("Level001");
        // Four alternating wall jumps, then a 0.5 s hold at (360, 700) while airborne, start the
        // teleport.
        play.Do("wait 3.5", "drag 91 256 151 400 0.1", "wait 0.7", "drag 629 256 569 400 0.1", "wait 0.7",
            "drag 91 256 151 400 0.1", "wait 0.7", "drag 629 256 569 400 0.1", "wait 0.1", "hold 360 700 0.5");
        Assert.Contains("TELEPORTING", Climb.Ninja(play));
        play.Do("wait 2");
        Assert.DoesNotContain("TELEPORTING", Climb.Ninja(play));
        // Two seconds later the teleport is over and all 6 explosions are back in their pool.
        Assert.Equal(6, Climb.Pooled("Explosion").Length);
    }

    [Fact]
    public void Pause_FreezesClimb_ResumeGoesOnWithMusic_EscapePausesAndStopsIt_QuitThenEscapeLeadsBackToMenu()
    {
        using var play = new Play("Level001");
        // The pause click comes 0.1 s into a jump, so the ninja is mid-air. A ninja line that is
        // unchanged a second later shows the climb is frozen.
        play.Do("wait 3.5", "drag 91 256 151 400 0.1", "wait 0.1", "click PauseButton");
        var ninja = Climb.Ninja(play);
        play.Do("wait 1");
        Assert.Equal(ninja, Climb.Ninja(play));
        play.Do("click ResumeButton", "wait 0.6");
        Assert.Contains("WALLGRABBING at (2.5", Climb.Ninja(play));
        Assert.True(Saves.Get<AudioSource>("Music").isPlaying);
        // Escape during play opens the pause panel and stops the music that resuming had
        // restarted.
        Assert.Contains("PausePanel", play.Do("key escape", "show"));
        Assert.False(Saves.Get<AudioSource>("Music").isPlaying);
        // Quit followed by escape loads LevelSelector. A further escape goes up to Menu.
        Assert.Contains("Scene loaded: LevelSelector", play.Do("click QuitButton", "key escape"));
        Assert.Contains("Scene loaded: Menu", play.Do("key escape"));
    }

    [Fact]
    public void Tutorial_Dojo2Demo_PickupHidesUntilNowYouTry_SwordTapKillsTheGuard()
    {
        using var play = new Play("Dojo002");
        play.Do("wait 5");
        // Five seconds into the Dojo002 demo the pickup's sprite is hidden.
        Assert.False(Saves.Get<SpriteRenderer>("PowerUpShuriken(Clone)").enabled);
        play.Do("wait 1.2");
        // By 6.2 s the guard at y 10.9 no longer has a collider on, so the demo's sword tap has
        // killed it.
        Assert.DoesNotContain(Object.FindObjectsOfType<EnemyController>(), e => e.GetComponent<Collider2D>().enabled && Mathf.Abs(e.transform.position.y - 10.9f) < 0.01f);
        play.Do("wait 2");
        // By 8.2 s the player's turn begins, and the pickup is both visible and collidable again.
        Assert.Contains("Now you try!", play.Screen);
        Assert.True(Saves.Get<SpriteRenderer>("PowerUpShuriken(Clone)").enabled && Saves.Get<Collider2D>("PowerUpShuriken(Clone)").enabled);
    }

    [Fact]
    public void Tutorial_Dojo3GuardKilledInTheDemo_ComesBackAndShoots()
    {
        using var play = new Play("Dojo003");
        play.Do("wait 9");
        Assert.Contains("Now you try!", play.Screen);
        play.Do("tap 360 640");
        var shot = false;
        // The loop polls every 0.1 s for up to 12 s and stops as soon as an enemy star exists.
        for (int i = 0; i < 120 && !shot; i++)
        {
            play.Do("wait 0.1");
            shot = Object.FindObjectsOfType<ShurikenController>().Any(s => s.name == "ShurikenEnemy");
        }
        Assert.True(shot);
    }

    [Fact]
    public void Tutorial_DemoWatchedOnce_CanBeSkippedNextTime()
    {
        using var play = new Play("Dojo001");
        // The demo is watched once and left with escape, then level 1 is picked again. The second
        // viewing offers the skip.
        play.Do("wait 8", "key escape", "click Level_1", "wait 4");
        Assert.Contains("WatchAndLearnText: Watch and learn", play.Screen);
        play.Do("click SkipButton", "wait 0.2");
        Assert.Contains("WatchAndLearnText: Now you try!", play.Screen);
    }

    [Fact]
    public void Seeker_StayingLowPastItsDelay_ItFollowsAndKillsTheNinja()
    {
        using var play = new Play("Level001");
        play.Do("wait 3.5", "drag 91 256 151 400 0.1", "wait 0.6");
        // Every drag keeps y at 256, so the ninja crosses between the walls without climbing.
        // Eight round trips of 1.2 s keep it low for 9.6 s before the final 2.5 s wait.
        for (int i = 0; i < 8; i++) play.Do("drag 629 256 569 256 0.1", "wait 0.6", "drag 91 256 151 256 0.1", "wait 0.6");
        play.Do("wait 2.5");
        Assert.Contains("Ninja: DEAD", play.Screen);
    }

    [Fact]
    public void Kusarigama_SlidingDownOntoIt_KillsTheNinja()
    {
        using var play = new Play("Level001");
        play.Do("wait 3.5");
        // The jumps alternate between the left and right walls. Only the sixth jump (i == 5) waits
        // 0.4 s instead of 0.7 s before the next.
        for (int i = 0; i < 7; i++) play.Do(i % 2 == 0 ? "drag 91 256 151 400 0.1" : "drag 629 256 569 400 0.1", i == 5 ? "wait 0.4" : "wait 0.7");
        // A flat drag from the right wall slides the ninja down onto the kusarigama, and it dies
        // at a negative x.
        play.Do("drag 629 256 569 256 0.1", "wait 1.4");
        Assert.Contains("Ninja: DEAD at (-", play.Screen);
    }

    [Fact]
    public void Sword_TapOnTheNinjaRidingTheChainWall_TurnsTheEnemyStarBackOntoItsThrower()
    {
        using var play = new Play("Level001");
        play.Do("wait 3.5");
        // Five alternating jumps leave the ninja on the chain wall. The tap at (552, 256) then
        // lands on the ninja.
        for (int i = 0; i < 5; i++) play.Do(i % 2 == 0 ? "drag 91 256 151 400 0.1" : "drag 629 256 569 400 0.1", "wait 0.7");
        play.Do("wait 0.4", "tap 552 256", "wait 1");
        Assert.Contains("Ninja: STATIC", play.Screen);
        // The guard at y 33 has no collider on afterwards, because its own star was turned back
        // onto it.
        Assert.DoesNotContain(Object.FindObjectsOfType<EnemyController>(), e => e.GetComponent<Collider2D>().enabled && Mathf.Abs(e.transform.position.y - 33f) < 0.01f);
    }
}
