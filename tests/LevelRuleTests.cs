using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules the level jobs rest on: score and gold, drag tracking, the pool.</summary>
public class LevelRuleTests
{
    [Fact]
    public void Score_ReplayBehindBest_KeepsBest_PaysReplayBonusOncePerDay()
    {
        using var play = new Play("Level001", before: _ =>
        {
            Climb.SaveBest((5, 90));
            PlayerPrefs.SetString("LastReplayDateLevel5", Saves.Day(-1));
        });
        Climb.Shaft(play);
        var screen = play.Screen;
        Assert.Contains("20 points behind your best", screen);
        Assert.Contains("Gold acquired: 20", screen);
        Assert.Equal(20, Saves.Gold);
        Assert.Equal(90, Climb.Best(5));
        Assert.Equal(Saves.Day(), PlayerPrefs.GetString("LastReplayDateLevel5"));
        UnityEngine.Random.InitState(1);
        play.Do("click ReplayButton");
        Climb.Shaft(play);
        Assert.Contains("Gold acquired: 0", play.Screen);
        Assert.Equal(20, Saves.Gold);
    }

    [Fact]
    public void Score_UpsideDownLevelWithPhoneLyingFlat_IsHalved()
    {
        using var play = new Play("Level009");
        play.Do("device flat");
        Climb.Shaft(play, upsideDown: true);
        Assert.Contains("Half score: the phone was lying flat.", play.Screen);
        Assert.Equal(35, Climb.Best(15));
        Assert.Equal(85, Saves.Gold);
    }

    [Fact]
    public void Score_BonusReplay_PaysOnlyTheImprovementInKills()
    {
        using var play = new Play("Bonus001", before: _ => PlayerPrefs.SetInt("BonusLevelScore", 5));
        play.Do("wait 3.5", "tap 360 900", "tap 360 900", "tap 360 900", "wait 0.3", "tap 200 800", "wait 81");
        Assert.Contains("Gold acquired: 5", play.Screen);
        Assert.Equal(5, Saves.Gold);
        Assert.Equal(10, PlayerPrefs.GetInt("BonusLevelScore"));
    }

    [Fact]
    public void Drag_WithTheMouse_JumpsWhereThereIsNoTouch()
    {
        using var play = new Play("Level001", RuntimePlatform.LinuxPlayer);
        play.Do("wait 3.5", "drag 91 256 151 400 0.1", "wait 0.7");
        Assert.Contains("Ninja: WALLGRABBING at (2.5", play.Screen);
    }

    [Fact]
    public void Pool_MoreStarsThanItHolds_GrowsAndTakesThemAllBack()
    {
        using var play = new Play("Bonus001");
        play.Do("wait 3.5");
        for (int i = 0; i < 8; i++) play.Do("tap 700 256", "wait 0.05");
        Assert.Contains("WeaponCounter: 32x", play.Screen);
        play.Do("wait 3");
        var pool = Climb.PoolOf("ShurikenPlayer").transform;
        Assert.Equal(10, pool.childCount);
        Assert.All(Enumerable.Range(0, pool.childCount), i => Assert.False(pool.GetChild(i).gameObject.activeSelf));
    }
}
