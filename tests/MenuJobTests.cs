/*
 * Runs each menu job as a player would, from the splash screen through the menu, ad and share
 * rewards, debug actions, options, arsenal, level selector, credits and the tween samples. Saves
 * holds the helpers these tests share. They seed the level table and reward dates in the game's
 * saved format and find live objects by name. They also read gold and mixer volumes. Tests seed
 * saves in Play's before callback, so the data is in place when the scene's start code reads it.
 * After that the tests only act through Play.Do steps.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Saves and look-ups the menu tests share.</summary>
static class Saves
{
    /// <summary>Today plus days, as the game saves dates.</summary>
    public static string Day(int days = 0) => DateTime.Now.Date.AddDays(days).ToString("yyyyMMdd");

    /// <summary>Saves the first-run level table with levels 1..finished done (score 0), then the given scores.</summary>
    public static void Levels(int finished, params (int level, int score)[] scores)
    {
        // There are 50 entries. Levels 1..finished are done with a score of 0. The remaining
        // levels 1, 2, 3, 4, 6 and 8 get −1 (open but unplayed), and every other index, including
        // 0, gets −2 (locked). With finished = 4, indices 0–8 read −2, 0, 0, 0, 0, −2, −1, −2, −1.
        var a = Enumerable.Range(0, 50).Select(i => i >= 1 && i <= finished ? 0 : new[] { 1, 2, 3, 4, 6, 8 }.Contains(i) ? -1 : -2).ToArray();
        // The scores are applied last, so a listed level counts as done even when it lies above
        // finished.
        foreach (var (level, score) in scores) a[level] = score;
        PlayerPrefsX.SetIntArray("MaxScoreLevels", a);
    }

    /// <summary>The active object of that name, as the start finds what it clicks.</summary>
    public static GameObject Find(string name) => UnityEngine.Object.FindObjectsOfType<GameObject>().FirstOrDefault(g => g.name == name);

    /// <summary>
    /// When the name is not found, Find returns null and GetComponent then throws.
    /// </summary>
    public static T Get<T>(string name) where T : Component => Find(name).GetComponent<T>();

    /// <summary>
    /// GetInt yields 0 when PlayerGold was never saved, so fresh saves read as 0 gold.
    /// </summary>
    public static int Gold => PlayerPrefs.GetInt("PlayerGold");

    /// <summary>
    /// The check passes only when the distance is strictly under within, and a failure prints the
    /// actual position.
    /// </summary>
    public static void Near(Vector3 want, Vector3 got, float within) => Assert.True((got - want).magnitude < within, got.ToString());

    /// <summary>Ads open (dojo 4 done), the last ad paid value on today plus day.</summary>
    public static void Rewarded(int day, int value)
    {
        // Levels(4) marks dojo 4 done, which is what makes ads available.
        Levels(4);
        PlayerPrefs.SetString("LastRewardDate", Day(day));
        PlayerPrefs.SetInt("LastRewardValue", value);
    }

    /// <summary>The shared mixer's effects and music volumes.</summary>
    public static (float, float) Mixer => (Volume("SoundEffectsVolume"), Volume("MusicVolume"));

    /// <summary>
    /// An unknown mixer parameter gives NaN. NaN never equals an expected volume, so a missing
    /// parameter fails the test.
    /// </summary>
    static float Volume(string name) => MenuScenes.Mixer.GetFloat(name, out var v) ? v : float.NaN;
}

/// <summary>One test a job (1-9, 15, 16), driven as the player drives the game.</summary>
public class MenuJobTests
{
    [Fact]
    public void Job1_Boot_SlidesLogoIn_FadesToMenu_SavesFirstRunDate()
    {
        using var play = new Play("Splash");
        // The logo starts off-screen at x −360 and slides to x 360 within 3 seconds.
        Assert.Equal(-360, Saves.Find("Pretty").transform.position.x, 1);
        play.Do("wait 3");
        Assert.Equal(360, Saves.Find("Pretty").transform.position.x, 1);
        Assert.Equal(500, Saves.Find("Games").transform.position.y, 1);
        // At 3 s the fade is partway, with alpha between 0.1 and 0.99. One second later the menu
        // loads.
        Assert.InRange(Saves.Get<Image>("Fade").color.a, 0.1f, 0.99f);
        Assert.Contains("Scene loaded: Menu", play.Do("wait 1"));
        Assert.Equal(Saves.Day(), PlayerPrefs.GetString("FirstRunDate"));
        Assert.Contains("PlayButtonLabel: Play", play.Screen);
    }

    [Fact]
    public void Job2_Menu_CountsGradeUp_DressesNinja_OffersGift_EscapeGoesBackThenQuits()
    {
        using var play = new Play("Menu", before: _ =>
        {
            // Levels 1–5 are done with a score of 0, so the grade is 1 + 2 + 3 + 4 + 5 = 15.
            Saves.Levels(5);
            PlayerPrefs.SetInt("SelectedSkin", 2);
            PlayerPrefs.SetInt("SelectedSword", 1);
            PlayerPrefs.SetInt("SelectedTatoo", 2);
        });
        play.Do("wait 1");
        // After 1 s the grade is still counting up. By 3 s it shows 15 and has been saved as the
        // last grade.
        Assert.InRange(int.Parse(Saves.Get<Text>("GradeValue").text), 1, 14);
        Assert.True(Saves.Get<Text>("Title").color.r < 1);
        play.Do("wait 2");
        Assert.Contains("GradeValue: 15", play.Screen);
        Assert.Equal(15, PlayerPrefs.GetInt("LastNinjaGrade"));
        // The saved skin 2, sword 1 and tattoo 2 appear as the pink sprite, the golden sword and
        // the yin-yang.
        Assert.Equal("NinjaPink_0", Saves.Get<Image>("NinjaCharacter").sprite.name);
        Assert.NotNull(Saves.Find("GoldenSword"));
        Assert.NotNull(Saves.Find("YinYang"));
        // The gift is offered because level 5 is done.
        Assert.Contains("GiftPanel", play.Screen);
        Assert.Contains("Scene loaded: Arsenal", play.Do("click GiftArsenalButton"));
        // Escape in Arsenal returns to Menu. Escape in Menu quits.
        Assert.Contains("Scene loaded: Menu", play.Do("key escape"));
        Assert.Contains("Quit", play.Do("key escape"));
    }

    [Fact]
    public void Job3_RewardedAd_PaysGold_AndOffersLessNext()
    {
        using var play = new Play("Menu", before: _ => Saves.Levels(4));
        play.Do("wait 4");
        // The first video of a day offers 40 gold. After one view the next offer drops to 36, and
        // a countdown to the full reward appears.
        Assert.Contains("GainGoldLabel: Watch a video: +40 gold", play.Screen);
        Assert.Contains("Ad shown: rewardedVideo -> Finished", play.Do("click GainGoldButton"));
        Assert.Equal(40, Saves.Gold);
        var screen = play.Screen;
        Assert.Contains("RewardResultText: You earned 40 gold!", screen);
        Assert.Contains("GainGoldLabel: Watch a video: +36 gold", screen);
        Assert.Contains("ResetRewardTimerText: Full reward again in ", screen);
    }

    [Fact]
    public void Job4_Share_SendsScreenshot_PaysWhenPlayerComesBack()
    {
        // Level 4 with a score of 50 lifts the grade to 1 + 2 + 3 + 4 + 5 = 15. That is above the
        // grade of 10 needed for the share button.
        using var play = new Play("Menu", before: _ => Saves.Levels(4, (4, 50)));
        var printed = play.Do("click ShareButton", "wait 1");
        // The share intent carries the screenshot as its stream.
        Assert.Matches("Shared: .*EXTRA_STREAM.*Share.png", printed);
        Assert.Contains("ShareLoadingPanel", play.Screen);
        // Nothing is paid while the share sheet is open. The 20 gold arrives only when focus
        // returns, which also closes the loading panel.
        Assert.Equal(0, Saves.Gold);
        play.Do("focus");
        Assert.Equal(20, Saves.Gold);
        var screen = play.Screen;
        Assert.Contains("RewardResultText: Thanks for sharing! +20 gold", screen);
        Assert.DoesNotContain("ShareLoadingPanel", screen);
    }

    [Fact]
    public void Job5_DebugActions_GoldUnlockScreenshotReset()
    {
        using var play = new Play("Menu");
        // The 0.1 s wait lets the unlock finish before the screenshot is taken.
        var printed = play.Do("click Gain1000GoldButton", "click UnlockAllButton", "wait 0.1", "click ScreenshotButton");
        Assert.Equal(1000, Saves.Gold);
        var levels = PlayerPrefsX.GetIntArray("MaxScoreLevels");
        // Unlock all leaves every level 1..16 at 0 or above, which means open or done.
        Assert.All(Enumerable.Range(1, 16), i => Assert.True(levels[i] >= 0));
        var shot = Application.persistentDataPath + "/test.png";
        Assert.Contains("Screenshot saved: " + shot, printed);
        Assert.Contains("Title: " + shot, play.Screen);
        // Reset takes up to 3 s. It clears the gold, locks level 5 again and drops the grade to 0.
        play.Do("click ResetButton", "wait 3");
        Assert.Equal(0, Saves.Gold);
        Assert.True(PlayerPrefsX.GetIntArray("MaxScoreLevels")[5] < 0);
        Assert.Contains("GradeValue: 0", play.Screen);
    }

    [Fact]
    public void Job6_Options_SwitchesLanguageAtOnce_SetsVolumes_SavesOnLeaving()
    {
        using var play = new Play("Menu");
        // Dropdown entry 1 is pt-BR. The options title switches language straight away.
        play.Do("click OptionsButton", "wait 1", "choose LanguageDropdown 1");
        Assert.Contains("OptionsTitle: Opções", play.Screen);
        var source = UnityEngine.Object.FindObjectOfType<AudioSource>();
        play.Do("slide EffectsSlider -20", "slide MusicSlider -30");
        // Moving the effects slider plays a sample sound, and both sliders write to the mixer at
        // once.
        Assert.Contains(source.Played, c => c.name == "SampleSFX");
        Assert.Equal((-20f, -30f), Saves.Mixer);
        play.Do("click BackButton", "wait 0.1");
        // Language and volumes reach PlayerPrefs only on leaving through Back, after which the
        // menu label is also translated.
        Assert.Equal("pt-BR", PlayerPrefs.GetString("UILang"));
        Assert.Equal(-20f, PlayerPrefs.GetFloat("Options_EffectsVolume"));
        Assert.Equal(-30f, PlayerPrefs.GetFloat("Options_MusicVolume"));
        Assert.Contains("PlayButtonLabel: Jogar", play.Screen);
    }

    [Fact]
    public void Job7_Arsenal_BuysOnlyConfirmedAffordableItemsOnce_AndSelectsOwnedItems()
    {
        using var play = new Play("Menu", before: _ => PlayerPrefs.SetInt("PlayerGold", 500));
        // With 500 gold the flail is unaffordable and only shows the error panel.
        play.Do("click ArsenalButton", "wait 0.1", "click BuyButton_Flail");
        Assert.Contains("ErrorPanel", play.Screen);
        // The wooden sword purchase is cancelled, so it stays padlocked. The golden sword asks for
        // confirmation.
        play.Do("click CloseErrorButton", "click BuyButton_WoodSword", "click CancelBuyButton", "click BuyButton_GoldenSword");
        Assert.True(Saves.Get<Image>("Padlock_WoodSword").enabled);
        Assert.Contains("ConfirmationPanel", play.Screen);
        // Confirming spends 400 of the 500, leaving 100. The second click on the now-owned sword
        // selects it without a new confirmation.
        play.Do("click ConfirmBuyButton", "click BuyButton_GoldenSword");
        Assert.Equal(100, Saves.Gold);
        // The golden sword is index 1 of the swords table, and index 2 stays unbought.
        Assert.False(PlayerPrefsX.GetBoolArray("ArsenalSwords")[2]);
        Assert.True(PlayerPrefsX.GetBoolArray("ArsenalSwords")[1]);
        Assert.Equal(1, PlayerPrefs.GetInt("SelectedSword"));
        Assert.Contains("GoldText: Your gold: 100", play.Screen);
        Assert.False(Saves.Get<Image>("Padlock_GoldenSword").enabled);
        Assert.True(Saves.Get<Image>("Check_GoldenSword").enabled);
        // The katana, index 0, is owned already. Clicking it selects it directly, with no
        // confirmation panel.
        play.Do("click BuyButton_Katana");
        Assert.Equal(0, PlayerPrefs.GetInt("SelectedSword"));
        Assert.True(Saves.Get<Image>("Check_Katana").enabled);
        Assert.DoesNotContain("ConfirmationPanel", play.Screen);
    }

    [Fact]
    public void Job8_LevelSelector_ShowsFirstDojo_AndStartsIt()
    {
        using var play = new Play("Menu");
        play.Do("click PlayButton", "wait 0.1");
        var screen = play.Screen;
        // A fresh save lists only Dojo 1, unlocked, alongside the dojo message.
        Assert.Contains("Level_1_Name: Dojo 1", screen);
        Assert.DoesNotContain("Level_2_Name", screen);
        Assert.Contains("DojoMessagePanel", screen);
        Assert.False(Saves.Get<Image>("Level_1_Padlock").enabled);
        Assert.Contains("Scene loaded: Dojo001", play.Do("click Level_1"));
        Assert.Equal(1, GameManager.Instance.CurrentLevel);
    }

    [Fact]
    public void Job9_Credits_PaysOnce_OpensWebsite_StarsOpenSecretLevel()
    {
        using var play = new Play("Menu");
        // Opening the website from the credits pays 20 gold, and the reward message shows after
        // going back.
        Assert.Contains("URL opened: https://example.com/", play.Do("click CreditsButton", "click WebsiteButton"));
        Assert.Equal(20, Saves.Gold);
        play.Do("click BackButton");
        Assert.Contains("RewardResultText: Thanks for checking the credits! +20 gold", play.Screen);
        // Clicking all three stars does not load the secret level within 1.5 s. It loads by the
        // next second.
        var printed = play.Do("click CreditsButton", "click Star1", "click Star2", "click Star3", "wait 1.5");
        Assert.DoesNotContain("SecretLevel", printed);
        Assert.Contains("Scene loaded: SecretLevel", play.Do("wait 1"));
    }

    [Fact]
    public void Job15_Looks_LoadingLogoSpins()
    {
        using var play = new Play("Menu", before: _ => Saves.Levels(4, (4, 50)));
        play.Do("click ShareButton");
        var logo = Saves.Find("LoadingLogo").transform;
        var z = logo.eulerAngles.z;
        play.Do("wait 0.5");
        // The difference is folded into 0–360 so that a wrap past 360 still counts. 75 degrees in
        // 0.5 s is 150 degrees per second.
        Assert.Equal(75, ((logo.eulerAngles.z - z) % 360 + 360) % 360, 0);
    }

    [Fact]
    public void Job16_TweenSamples_MoveTheirTargetsAndBack()
    {
        using (var play = new Play("Basics"))
        {
            var cubes = new[] { Saves.Find("CubeA").transform, Saves.Find("CubeB").transform };
            var starts = cubes.Select(c => c.position).ToArray();
            play.Do("wait 1");
            // After 1 s both cubes are 2 left and 2 up from where they started. After 2 s they are
            // back within 0.15.
            for (int i = 0; i < 2; i++) Saves.Near(starts[i] + new Vector3(-2, 2), cubes[i].position, 0.05f);
            play.Do("wait 1");
            for (int i = 0; i < 2; i++) Saves.Near(starts[i], cubes[i].position, 0.15f);
        }
        using (var play = new Play("Sequences"))
        {
            var cube = Saves.Find("Cube").transform;
            play.Do("wait 2");
            // At 2 s the sequence has the cube at (2, 2), squashed to y scale 0.2 and turned 135°
            // about y.
            Saves.Near(new Vector3(2, 2), cube.position, 0.05f);
            Assert.Equal(0.2f, cube.localScale.y, 2);
            Assert.Equal(135, cube.eulerAngles.y, 0);
            play.Do("wait 6.5");
            // By 8.5 s the cube rests at (−2, −1) with its y scale back to 1.
            Saves.Near(new Vector3(-2, -1), cube.position, 0.01f);
            Assert.Equal(1, cube.localScale.y, 2);
        }
    }
}
