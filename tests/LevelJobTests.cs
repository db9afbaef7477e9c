/*
 * Each test plays a whole scene the way a player would: it opens the scene with Play, feeds it
 * script lines through play.Do (waits, taps, drags, clicks, device turns) and then checks the
 * printed screen text, the saved values and the live objects. Climb holds the steps that several
 * tests share: the full wall-jump climb, the best-score table kept under MaxScoreLevels, the Ninja
 * line of the screen and the contents of an object pool. Each Play is disposed by its using
 * declaration when the test ends.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The climb and the look-ups the level tests share.</summary>
static class Climb
{
    /// <summary>Seconds after each wall-to-wall jump (the chain wall, the button wall and the flying wall included) up to the roof.</summary>
    static readonly float[] Waits = { 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.4f, 0.7f, 0.7f, 0.7f, 0.7f };

    /// <summary>Waits out the intro, jumps up the whole shaft (drags mirrored on the upside-down level) and waits for the end panel.</summary>
    public static string Shaft(Play play, bool upsideDown = false)
    {
        var printed = play.Do("wait 3.5");
        for (int i = 0; i < Waits.Length; i++)
        {
            // Jumps alternate sides: even steps drag from the left wall (x 91) and odd steps from
            // the right wall (x 629).
            var left = i % 2 == 0;
            // The upside-down drags mirror the normal ones on the 720 by 1280 screen: x becomes
            // 720 - x and y becomes 1280 - y, so 91 256 → 151 400 turns into 629 1024 → 569 880.
            var drag = upsideDown ? (left ? "drag 629 1024 569 880 0.1" : "drag 91 1024 151 880 0.1")
                                  : (left ? "drag 91 256 151 400 0.1" : "drag 629 256 569 400 0.1");
            // Invariant formatting keeps the decimal point, so the step always reads "wait 0.7"
            // and never "wait 0,7" under a culture that uses commas.
            printed += play.Do(drag, FormattableString.Invariant($"wait {Waits[i]}"));
        }
        return printed + play.Do("wait 2.5");
    }

    /// <summary>The saved best score of a level (its number in the level table).</summary>
    public static int Best(int level) => PlayerPrefsX.GetIntArray("MaxScoreLevels")[level];

    /// <summary>Saves the first-run table with the given best scores.</summary>
    public static void SaveBest(params (int level, int score)[] scores)
    {
        // Fills 50 entries: indices 1 to 6 and 8 get -1 and all others get -2. The given pairs
        // then overwrite their entries, so SaveBest((5, 70)) leaves a[5] = 70.
        var a = Enumerable.Range(0, 50).Select(i => new[] { 1, 2, 3, 4, 5, 6, 8 }.Contains(i) ? -1 : -2).ToArray();
        foreach (var (level, score) in scores) a[level] = score;
        PlayerPrefsX.SetIntArray("MaxScoreLevels", a);
    }

    /// <summary>
    /// First throws if no screen line starts with "Ninja:".
    /// </summary>
    public static string Ninja(Play play) => play.Screen.Split('\n').First(l => l.StartsWith("Ninja:"));

    /// <summary>What the pool of the prefab holds, in use or not.</summary>
    public static GameObject[] Pooled(string prefab)
    {
        // Searching with true includes inactive objects, so pooled objects that are not in use are
        // found too. First throws if no child has the prefab's name.
        var holder = PoolManager.Instance.GetComponentsInChildren<Transform>(true).First(t => t.name == prefab);
        // Keeps only the direct children of the holder. The holder itself, which
        // GetComponentsInChildren also returns, and anything nested deeper inside a pooled object
        // are left out.
        return holder.GetComponentsInChildren<Transform>(true).Where(t => t.parent == holder).Select(t => t.gameObject).ToArray();
    }
}

/// <summary>One test a job (10-14), driven as the player drives the game.</summary>
public class LevelJobTests
{
    [Fact]
    public void Job10_Level_ClimbToRoof_PaysFirstFinish_SavesBest_NextGoesToSelector()
    {
        using var play = new Play("Level001");
        Climb.Shaft(play);
        var screen = play.Screen;
        Assert.Contains("Ninja: INACTIVE", screen);
        Assert.Contains("EndLevelMsgPanel", screen);
        Assert.Contains("Time: 8 s", screen);
        Assert.Contains("First finish", screen);
        Assert.Contains("Gold acquired: 120", screen);
        Assert.Contains("Camera: (-2.", screen);
        Assert.Equal(120, Saves.Gold);
        Assert.Equal(70, Climb.Best(5));
        Assert.Contains("Scene loaded: LevelSelector", play.Do("click NextButton"));
    }

    [Fact]
    public void Job11_Tutorial_DemoThenNowYouTry_FinishedDojoChainsToNext()
    {
        using var play = new Play("Dojo001");
        play.Do("wait 5");
        Assert.Contains("WatchAndLearnText: Watch and learn", play.Screen);
        Assert.Contains("WALLGRABBING", Climb.Ninja(play));
        play.Do("wait 3");
        Assert.Contains("WatchAndLearnText: Now you try!", play.Screen);
        var printed = play.Do("drag 91 256 151 400 0.1", "wait 0.7", "drag 629 256 569 400 0.1", "wait 0.7",
            "drag 91 256 151 400 0.1", "wait 0.7", "drag 629 256 569 400 0.1", "wait 3");
        Assert.Contains("Scene loaded: Dojo002", printed);
    }

    [Fact]
    public void Job12_Bonus_FloatsWithoutGravity_EndsAt79s_PaysScoreByKills()
    {
        using var play = new Play("Bonus001");
        play.Do("wait 3.5");
        Assert.Contains("Ninja: GROUND at (0.00, 4.00", play.Screen);
        play.Do("tap 360 900", "tap 360 900", "tap 360 900", "wait 0.3", "tap 200 800", "wait 74");
        // The waits so far add up to 3.5 + 0.3 + 74 = 77.8 s, which is short of the 79 s in the
        // test's name, so the end message must not be shown yet. The next 8 s carry the run past
        // that point.
        Assert.DoesNotContain("Well done", play.Screen);
        play.Do("wait 8");
        var screen = play.Screen;
        Assert.Contains("Ninja: INACTIVE", screen);
        Assert.Contains("First finish: <color=#0000cd> 100 </color> / Enemies penalty: <color=red>-90", screen);
        Assert.Equal(10, Saves.Gold);
        Assert.Equal(10, PlayerPrefs.GetInt("BonusLevelScore"));
    }

    [Fact]
    public void Job13_UpsideDownLevel_TurnsCamera_MirrorsDrags_TurnsBackWhenPhoneIsTurned()
    {
        using var play = new Play("Level009");
        play.Do("wait 3.5");
        // A precision of 0 compares both values rounded to whole degrees.
        Assert.Equal(180, Camera.main.transform.eulerAngles.z, 0);
        play.Do("drag 629 1024 569 880 0.1", "wait 0.7");
        Assert.Contains("Ninja: WALLGRABBING at (2.5", play.Screen);
        play.Do("device upsidedown", "wait 3.5");
        // Adding 1 and wrapping at 360 accepts angles close to 0 from either side: 359.5 gives 0.5
        // and 0.4 gives 1.4, both within 0 to 2.
        Assert.InRange((Camera.main.transform.eulerAngles.z + 1) % 360, 0, 2);
    }

    [Fact]
    public void Job14_ThrownStar_KillsEnemy_ThenGoesBackToPool()
    {
        using var play = new Play("Level001");
        play.Do("wait 3.5", "drag 91 256 151 400 0.1", "wait 0.6", "tap 117 653", "wait 1");
        Assert.Contains("WeaponCounter: 2x", play.Screen);
        // Passes only if no EnemyController is left within 0.01 of y = 9.2.
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<EnemyController>(), e => Math.Abs(e.transform.position.y - 9.2f) < 0.01f);
        Assert.Equal(6, Climb.Pooled("ShurikenPlayer").Length);
    }
}
