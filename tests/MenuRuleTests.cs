/*
 * Checks the numeric and branching rules behind the menu jobs. It seeds PlayerPrefs directly and
 * reads the results from the screen, the saved values and the UI components. The grade tests seed
 * level scores, progress percentages and arsenal ownership, then check the sum the menu counts up
 * to. The reward tests seed reward and share dates relative to today and check the amount paid,
 * the daily decrease and the countdown. Level selector and arsenal tests cover visibility, locks,
 * grade gates, gold costs and the one-time gift. Theories run the same flow over several saved
 * states or platforms.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The rules the menu jobs rest on: grade, daily rewards, level and arsenal shops, gift, language.</summary>
public class MenuRuleTests
{
    /// <summary>
    /// Builds a 50-entry progress table. Unlisted levels take the default tuple, so their percent
    /// is 0, and for a repeated level the first entry wins.
    /// </summary>
    static int[] Progress(params (int level, int percent)[] values) =>
        Enumerable.Range(0, 50).Select(i => values.FirstOrDefault(v => v.level == i).percent).ToArray();

    /// <summary>
    /// Only the character '1' means owned. Any other character reads as not owned.
    /// </summary>
    static bool[] Owned(string flags) => flags.Select(c => c == '1').ToArray();

    [Fact]
    public void NinjaGrade_AddsFinishedLevelsWithScore_PartialProgress_AndArsenalItemsBeyondTheFirst()
    {
        using var play = new Play("Menu", before: _ =>
        {
            // Each finished level adds its number plus score / 10. Levels 1–3 with score 0 give 6,
            // and level 4 with 120 gives 4 + 12 = 16.
            Saves.Levels(4, (4, 120)); // 1+2+3 + 4+12
            PlayerPrefsX.SetIntArray("ProgressionLevels", Progress((4, 100), (5, 40), (6, 100))); // +2 for level 5 at 40%
            // beyond the first: skins 1x5, eyes 2x15, swords 1x15, throwing stars 1x15, arrows 1x10, tattoos 3x8
            foreach (var (kind, owned) in new[] { ("Skins", "1100"), ("Eyes", "1110"), ("Swords", "1010"), ("Shurikens", "1001"), ("Arrows", "1100"), ("Tatoos", "1111") })
                PlayerPrefsX.SetBoolArray("Arsenal" + kind, Owned(owned));
        });
        // The grade is 22 from finished levels, plus 2 for level 5's progress, plus 5 + 30 + 15 +
        // 15 + 10 + 24 = 99 for items, making 123. Level 4's and level 6's 100% progress add
        // nothing.
        play.Do("wait 3");
        Assert.Contains("GradeValue: 123", play.Screen);
        Assert.Equal(123, PlayerPrefs.GetInt("LastNinjaGrade"));
    }

    [Theory]
    [InlineData(0, 9, 900, "white")]     // counts up to 99
    [InlineData(0, 10, 900, "green")]    // counts up through 100
    [InlineData(0, 14, 3000, "black")]   // counts up through 314
    [InlineData(100, 10, 900, "green")]  // starts at a saved 100
    [InlineData(314, 14, 3000, "black")] // starts at a saved 314
    public void BeltColour_GreenFrom100_BlackWithOutlineFrom314(int lastGrade, int level, int score, string belt)
    {
        // Only the given level is marked done. Its grade is level + score / 10, for example 14 +
        // 300 / 10 = 314.
        using var play = new Play("Menu", before: _ => { Saves.Levels(0, (level, score)); PlayerPrefs.SetInt("LastNinjaGrade", lastGrade); });
        // Six seconds allow the count-up to finish.
        play.Do("wait 6");
        var value = Saves.Get<Text>("GradeValue");
        Assert.Equal((level + score / 10).ToString(), value.text);
        Assert.Equal(belt == "white" ? Color.white : belt == "green" ? Color.green : Color.black, value.color);
        Assert.Equal(belt == "black", value.GetComponent<Outline>().enabled);
    }

    [Fact]
    public void RewardedAd_After32Today_Pays4LessEachView_DownTo20_ThenWaitsForTomorrow()
    {
        // Today's last ad paid 32, so the next views pay 28, 24 and 20 and then stop for the day.
        using var play = new Play("Menu", before: _ => Saves.Rewarded(0, 32));
        play.Do("wait 4");
        foreach (var reward in new[] { 28, 24, 20 })
        {
            var gold = Saves.Gold;
            Assert.Contains($"GainGoldLabel: Watch a video: +{reward} gold", play.Screen);
            play.Do("click GainGoldButton", "click CloseRewardButton");
            Assert.Equal(gold + reward, Saves.Gold);
        }
        Assert.Contains("GainGoldLabel: Come back tomorrow for more gold", play.Screen);
        Assert.Contains("Button is not interactable", play.Do("click GainGoldButton"));
        // Total gold is 28 + 24 + 20 = 72, and the disabled button adds nothing.
        Assert.Equal(72, Saves.Gold);
    }

    [Fact]
    public void RewardedAd_APreviousDaysRewards_StartAgainAt40()
    {
        // The last reward was yesterday, so today's first view pays the full 40. Today's date and
        // 40 are saved.
        using var play = new Play("Menu", before: _ => Saves.Rewarded(-1, 20));
        play.Do("wait 4", "click GainGoldButton");
        Assert.Equal(40, Saves.Gold);
        Assert.Equal((Saves.Day(), 40), (PlayerPrefs.GetString("LastRewardDate"), PlayerPrefs.GetInt("LastRewardValue")));
    }

    [Fact]
    public void RewardTimer_BelowFullReward_CountsDownToMidnight()
    {
        using var play = new Play("Menu", before: _ => Saves.Rewarded(0, 40));
        play.Do("wait 4");
        // The timer prints hh:mm:ss.
        var shown = Regex.Match(play.Screen, @"ResetRewardTimerText: Full reward again in (\d\d):(\d\d):(\d\d)");
        Assert.True(shown.Success, play.Screen);
        var left = new TimeSpan(int.Parse(shown.Groups[1].Value), int.Parse(shown.Groups[2].Value), int.Parse(shown.Groups[3].Value));
        // The time shown must be within 2 seconds of the time left until midnight.
        Assert.InRange((left - (DateTime.Today.AddDays(1) - DateTime.Now)).TotalSeconds, -2, 2);
    }

    [Theory]
    [InlineData("skipped", "The video was skipped, so no gold this time.")]
    [InlineData("failed", "The video failed to play. Try again later.")]
    public void RewardedAd_NotWatchedToTheEnd_PaysNothing(string result, string message)
    {
        using var play = new Play("Menu", before: _ => Saves.Levels(4));
        // The "ad" step sets how the next video ends.
        play.Do("wait 4", "ad " + result, "click GainGoldButton");
        Assert.Equal(0, Saves.Gold);
        Assert.Contains("RewardResultText: " + message, play.Screen);
        // A skipped or failed video leaves the 40-gold offer unchanged.
        Assert.Contains("GainGoldLabel: Watch a video: +40 gold", play.Screen);
    }

    [Fact]
    public void RewardStatus_NoConnection_ThenConnecting_ThenTheButton()
    {
        using var play = new Play("Splash", before: _ => Saves.Levels(4));
        // Starting from Splash, the network is cut before the menu appears. After 5 s the status
        // shows no connection and no button.
        play.Do("network off", "wait 5");
        Assert.Contains("RewardStatusText: No connection", play.Screen);
        Assert.DoesNotContain("GainGoldLabel", play.Screen);
        // When the network returns, the status reads "Connecting..." after 3.5 s, and 3 s later
        // the button replaces it.
        play.Do("network on", "wait 3.5");
        Assert.Contains("RewardStatusText: Connecting...", play.Screen);
        play.Do("wait 3");
        Assert.DoesNotContain("RewardStatusText", play.Screen);
        Assert.Contains("GainGoldLabel: Watch a video: +40 gold", play.Screen);
    }

    [Fact]
    public void RewardedAd_NotOfferedBeforeDojo4IsDone()
    {
        // With only three levels done, neither the ad status nor its button appears, even after 7
        // s.
        using var play = new Play("Menu", before: _ => Saves.Levels(3));
        play.Do("wait 7");
        Assert.DoesNotMatch("RewardStatusText|GainGoldLabel", play.Screen);
    }

    [Fact]
    public void Share_AlreadyPaidToday_SharesAgain_ClosesByButton_PaysNothing()
    {
        // A share was already paid today, so this share opens the sheet again and pays nothing.
        using var play = new Play("Menu", before: _ => { Saves.Levels(4, (4, 50)); PlayerPrefs.SetString("LastShareDate", Saves.Day()); });
        var printed = play.Do("click ShareButton", "wait 6", "click CloseShareButton");
        Assert.Contains("EXTRA_TEXT, I'm climbing to the top as a ninja! Can you beat me?)", printed);
        Assert.Equal(0, Saves.Gold);
        Assert.DoesNotMatch("RewardResultPanel|ShareLoadingPanel", play.Screen);
    }

    [Theory]
    [InlineData(0, -1, 20)]  // shared today, last paid yesterday: paid when the menu opens
    [InlineData(-1, -2, 0)]  // last shared yesterday: nothing today
    public void ShareReward_WhenTheMenuOpens_OnlyForAShareOfToday(int sharedDay, int paidDay, int gold)
    {
        // ShareDate is the day of the last share, and LastShareDate is the day it was last paid.
        // The gold is read before any step runs, so payment happens while the menu starts.
        using var play = new Play("Menu", before: _ => { PlayerPrefs.SetString("ShareDate", Saves.Day(sharedDay)); PlayerPrefs.SetString("LastShareDate", Saves.Day(paidDay)); });
        Assert.Equal(gold, Saves.Gold);
        Assert.Equal(gold > 0, play.Screen.Contains("RewardResultText: Thanks for sharing! +20 gold"));
    }

    [Theory]
    [InlineData(RuntimePlatform.Android, 11, true)]
    [InlineData(RuntimePlatform.Android, 10, false)]
    [InlineData(RuntimePlatform.IPhonePlayer, 11, false)] // no share sheet opens there
    [InlineData(RuntimePlatform.LinuxPlayer, 11, false)]
    public void ShareButton_OnlyOnAndroid_AboveGrade10(RuntimePlatform platform, int grade, bool shown)
    {
        // Only the given level is done, with score 0, so the grade equals that level number. Grade
        // 11 is above 10, and grade 10 is not.
        using var play = new Play("Menu", platform, _ => Saves.Levels(0, (grade, 0)));
        play.Do("wait 3");
        Assert.Equal(shown, play.Screen.Contains("ShareButtonLabel"));
    }

    [Theory]
    [InlineData(0, 1)] // nothing done: the first dojo only
    [InlineData(4, 6)] // dojo 4 done: two unfinished levels show
    [InlineData(5, 8)] // level 5 done: three unfinished levels show
    public void LevelSelector_HidesLevelsPastTheOpenOnes(int finished, int lastShown)
    {
        // The level selector opens with no menu in between. Levels past the last shown one must
        // have no name row.
        using var play = new Play("LevelSelector", before: _ => Saves.Levels(finished));
        var screen = play.Screen;
        for (int level = 1; level <= 16; level++)
            Assert.True(level <= lastShown == screen.Contains($"Level_{level}_Name:"), "Level " + level);
    }

    [Fact]
    public void LevelSelector_ChecksDoneLevels_LocksPaidOnes_ShowsProgressAndGold()
    {
        // Level 5 is done, level 6 is open at 40%, and level 7 is still locked.
        using var play = new Play("LevelSelector", before: _ => { Saves.Levels(5); PlayerPrefsX.SetIntArray("ProgressionLevels", Progress((6, 40))); });
        var screen = play.Screen;
        Assert.True(Saves.Get<Image>("Level_5_Check").enabled);
        Assert.False(Saves.Get<Image>("Level_6_Check").enabled);
        Assert.False(Saves.Get<Image>("Level_6_Padlock").enabled);
        Assert.Contains("Level_6_Name: Dojo 5 ( 40% )", screen);
        Assert.True(Saves.Get<Image>("Level_7_Padlock").enabled);
        Assert.Contains("Level_7_Cost: 100", screen);
        Assert.Contains("GoldPanel", screen);
        Assert.DoesNotContain("DojoMessagePanel", screen);
        // The list scrolls to level 5, giving a normalised position of 1 − 5/16 = 0.6875.
        Assert.Equal(1 - 5 / 16f, Saves.Get<ScrollRect>("LevelScroll").verticalNormalizedPosition, 3);
    }

    [Theory]
    [InlineData(10, "Level_11", "ErrorLevelSelectorText: This level needs ninja grade 100. / Your grade: 55")]
    [InlineData(16, "Level_16", "ErrorLevelSelectorText: This level needs ninja grade 314. / Your grade: 136")]
    [InlineData(16, "Level_11", "Scene loaded: Level005")]
    public void LevelSelector_GradeGates_Level11Needs100_Level16Needs314(int finished, string button, string expected)
    {
        // Ten levels done give a grade of 1 + … + 10 = 55, and sixteen give 136. Level 11 needs
        // 100 and level 16 needs 314.
        using var play = new Play("LevelSelector", before: _ => Saves.Levels(finished));
        var printed = play.Do("click " + button);
        Assert.Contains(expected, printed + play.Screen);
    }

    [Theory]
    [InlineData(50, 50, -2, "ErrorLevelSelectorText: You don't have enough gold for this level.")]
    [InlineData(150, 50, -1, "Scene loaded: Level002")]
    public void LevelSelector_BuysALockedLevel_OnlyWithEnoughGold(int gold, int goldAfter, int state, string expected)
    {
        // Level 7 costs 100 gold. With 50 gold it stays locked at −2. With 150 gold it is bought,
        // leaving 50, and set to −1 before it loads.
        using var play = new Play("LevelSelector", before: _ => { Saves.Levels(5); PlayerPrefs.SetInt("PlayerGold", gold); });
        var printed = play.Do("click Level_7");
        Assert.Contains(expected, printed + play.Screen);
        Assert.Equal(goldAfter, Saves.Gold);
        Assert.Equal(state, PlayerPrefsX.GetIntArray("MaxScoreLevels")[7]);
    }

    [Fact]
    public void LevelSelector_BonusLevel_CheckedOnceScored_StartsWithoutGradeOrGold()
    {
        // A saved bonus score of 30 checks the bonus entry. The bonus level runs as level 1001.
        using var play = new Play("LevelSelector", before: _ => PlayerPrefs.SetInt("BonusLevelScore", 30));
        Assert.True(Saves.Get<Image>("BonusLevel_Check").enabled);
        Assert.Contains("Scene loaded: Bonus001", play.Do("click BonusLevel"));
        Assert.Equal(1001, GameManager.Instance.CurrentLevel);
    }

    [Fact]
    public void Options_OpenWithTheSavedLanguageAndVolumes()
    {
        using var play = new Play("Menu", before: _ =>
        {
            PlayerPrefs.SetString("UILang", "es-ES");
            PlayerPrefs.SetFloat("Options_EffectsVolume", -40);
            PlayerPrefs.SetFloat("Options_MusicVolume", -10);
        });
        play.Do("click OptionsButton");
        // Saved es-ES selects dropdown entry 2, and the sliders show the saved volumes.
        Assert.Equal(2, Saves.Get<Dropdown>("LanguageDropdown").value);
        Assert.Equal((-40f, -10f), (Saves.Get<Slider>("EffectsSlider").value, Saves.Get<Slider>("MusicSlider").value));
    }

    [Fact]
    public void Gift_IsGivenOnce_ThenNeitherMenuNorArsenalOffersIt()
    {
        // Entering Arsenal directly shows the gift. It is not shown again on the way back to the
        // menu, nor on returning to the arsenal.
        using var play = new Play("Arsenal", before: _ => Saves.Levels(5));
        Assert.Contains("GiftPanel", play.Screen);
        play.Do("click BackButton");
        Assert.DoesNotContain("GiftPanel", play.Screen);
        play.Do("click ArsenalButton");
        Assert.DoesNotContain("GiftPanel", play.Screen);
    }

    [Theory]
    [InlineData(4, "1000", "1000", "1000", null)]            // level 5 not done: no gift yet
    [InlineData(5, "1000", "1000", "1000", "Wooden sword")]
    [InlineData(5, "1010", "1000", "1000", "Golden sword")]
    [InlineData(5, "1110", "1100", "1000", "Golden arrow")]
    [InlineData(5, "1111", "1111", "1111", null)]            // all owned: nothing, but given
    public void Gift_IsTheFirstItemNotOwned(int finished, string swords, string shurikens, string arrows, string gift)
    {
        // The gift is the first unowned item, searching swords, then throwing stars, then arrows.
        // The Gift flag is set once level 5 is done, even when everything is already owned.
        using var play = new Play("Arsenal", before: _ =>
        {
            Saves.Levels(finished);
            foreach (var (kind, owned) in new[] { ("Swords", swords), ("Shurikens", shurikens), ("Arrows", arrows) })
                PlayerPrefsX.SetBoolArray("Arsenal" + kind, Owned(owned));
        });
        var screen = play.Screen;
        Assert.Equal(gift != null, screen.Contains("GiftPanel"));
        if (gift != null) Assert.Contains($"GiftText: A gift for your progress: / <color=#003366>{gift}</color> / Find it in the arsenal.", screen);
        Assert.Equal(finished >= 5, PlayerPrefsX.GetBool("Gift"));
    }

    [Theory]
    [InlineData("pt-BR", null, "Jogar")]
    [InlineData("es-ES", null, "Jugar")]
    [InlineData("fr-FR", null, "Play")]
    [InlineData("pt-BR", "es-ES", "Jugar")] // the saved choice wins
    public void Language_SavedChoiceWins_ElseSystemPortugueseOrSpanish_ElseEnglish(string culture, string saved, string label)
    {
        var was = CultureInfo.CurrentUICulture;
        // The UI culture is set for the whole process, and the finally block restores it so that
        // later tests see the previous culture.
        CultureInfo.CurrentUICulture = new CultureInfo(culture);
        try
        {
            using var play = new Play("Splash", before: _ => { if (saved != null) PlayerPrefs.SetString("UILang", saved); });
            play.Do("wait 4");
            Assert.Contains("PlayButtonLabel: " + label, play.Screen);
        }
        finally { CultureInfo.CurrentUICulture = was; }
    }

    [Fact]
    public void Credits_PayOnce_EachStarCountsOnce_AndStopsWhenClicked()
    {
        using var play = new Play("Credits");
        var star = Saves.Find("Star1").transform;
        var printed = play.Do("click Star1");
        var at = star.position;
        // The first click stops Star1. Repeat clicks and a second star add nothing, so the secret
        // level does not load.
        printed += play.Do("click Star1", "click Star1", "click Star2", "wait 3");
        Assert.Equal(at, star.position);
        Assert.DoesNotContain("SecretLevel", printed);
        play.Do("click BackButton", "click CreditsButton", "click BackButton");
        // Reopening the credits does not pay again, and the total stays at 20 with no reward
        // panel.
        Assert.Equal(20, Saves.Gold);
        Assert.DoesNotContain("RewardResultPanel", play.Screen);
    }

    [Fact]
    public void CreditsObjects_KeepMoving_AndBounceOffTheScreenEdges()
    {
        using var play = new Play("Credits");
        var objects = UnityEngine.Object.FindObjectsOfType<CreditsObjectController>().Select(c => c.transform).ToArray();
        // 240 steps of 0.5 s cover 120 seconds. Each object must move every step and stay within
        // 10 pixels of the screen.
        for (int i = 0; i < 240; i++)
        {
            var before = objects.Select(t => t.position).ToArray();
            play.Do("wait 0.5");
            for (int k = 0; k < objects.Length; k++)
            {
                var p = objects[k].position;
                Assert.True(p != before[k] && p.x > -10 && p.x < Screen.width + 10 && p.y > -10 && p.y < Screen.height + 10, objects[k].name + " at " + p);
            }
        }
    }
}
