/*
 * Builds the menu scenes in code. Each scene is a canvas plus one controller, whose fields are
 * wired to the objects made here. The item name arrays are shared: the menu's preview parts and
 * the arsenal's buy buttons are made from the same lists, so an index names the same item in both.
 * LevelNames gives the level selector each level's scene. Mixer is created once, when the class is
 * first used, so every Options scene gets the same mixer.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>The menu scenes, built as the editor laid them out.</summary>
public static class MenuScenes
{
    /// <summary>The game's one mixer asset, with its exposed volumes at 0 dB.</summary>
    public static readonly AudioMixer Mixer = NewMixer();

    static AudioMixer NewMixer()
    {
        var mixer = new AudioMixer { name = "MainMixer" };
        // 0 dB is the top of the volume sliders' -80 to 0 range.
        mixer.SetFloat("SoundEffectsVolume", 0);
        mixer.SetFloat("MusicVolume", 0);
        return mixer;
    }

    /// <summary>
    /// Each kind has four items. Position in the array is the index the arsenal and the menu use
    /// for that item.
    /// </summary>
    static readonly string[] SwordNames = { "Katana", "GoldenSword", "WoodSword", "Flail" };
    static readonly string[] ShurikenNames = { "Shuriken", "GoldenShuriken", "StarfishShuriken", "MagicShuriken" };
    static readonly string[] ArrowNames = { "Arrow", "GoldenArrow", "SwordfishArrow", "MagicArrow" };
    static readonly string[] SkinNames = { "BlackSkin", "GreenSkin", "PinkSkin", "WhiteSkin" };
    static readonly string[] EyeNames = { "DefaultEyes", "TacticalGlasses", "RageEyes", "HeartGlasses" };
    /// <summary>
    /// NoTattoo has no menu part because the menu skips it. So menu.Tatoos index is the arsenal
    /// index minus one: YinYang is arsenal index 2 but menu.Tatoos[1].
    /// </summary>
    static readonly string[] TatooNames = { "NoTattoo", "Injuries", "YinYang", "RedBelt" };

    /// <summary>GameManager's level table: the scene of levels 1 to 16.</summary>
    static readonly string[] LevelNames =
    {
        "Dojo001", "Dojo002", "Dojo003", "Dojo004", "Level001", "Dojo005", "Level002", "Dojo006",
        "Level003", "Level004", "Level005", "Level006", "Level007", "Level008", "Level009", "Level010"
    };

    public static void Splash()
    {
        var canvas = Make.Canvas().transform;
        var pretty = Make.Image("Pretty", canvas, 360, 780);
        var standard = Make.Image("Standard", canvas, 360, 640);
        var games = Make.Image("Games", canvas, 360, 500);
        var fade = Make.Image("Fade", canvas, 360, 640);
        ((RectTransform)fade.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        fade.color = new Color(0, 0, 0, 0);
        Make.Add<SplashScreenController>(Make.Obj("Splash"), s =>
        {
            s.Pretty = pretty; s.Standard = standard; s.Games = games; s.PanelFade = fade;
            s.MainGameScene = "Menu";
            // Pretty is placed 720 to the left, Standard 720 to the right, and Games 640 below.
            s.PrettyOffset = new Vector2(-720, 0);
            s.StandardOffset = new Vector2(720, 0);
            s.GamesOffset = new Vector2(0, -640);
            s.Duration = 0.6f; s.DelayBefore = 0.5f; s.DelayAfter = 1f;
        });
    }

    public static void Menu()
    {
        var sprites = new Dictionary<string, Sprite>();
        // Caches sprites by name, so SetSprites and SkinSprites share one Sprite object for each
        // name.
        Sprite Art(string name) => sprites.TryGetValue(name, out var s) ? s : sprites[name] = Make.Art(name);

        var canvas = Make.Canvas().transform;
        var go = Make.Obj("MenuManager");
        var menu = go.AddComponent<MenuManager>();
        go.AddComponent<NativeShare>();
        SetSprites(menu, Art);

        var area = Make.UI("SharableArea", canvas, 360, 820, 720, 900);
        var t = area.transform;
        menu.SharableArea = area;
        menu.Title = Make.Text("Title", t, "Menu_Title", 0, 380);
        // MiniTitle uses the same text key as Title.
        menu.MiniTitle = Make.Text("MiniTitle", t, "Menu_Title", 0, -420, false).gameObject;
        menu.GradeText = Make.Text("GradeText", t, null, -80, 280);
        menu.GradeValue = Make.Text("GradeValue", t, null, 80, 280);
        menu.GradeValue.gameObject.AddComponent<Outline>().enabled = false;
        menu.SharableIcon = Make.Button("ShareButton", t, menu.Share, "Menu_Share", 260, 380).gameObject;

        var ninja = Make.Image("NinjaCharacter", t, 0, 0);
        menu.NinjaCharacter = ninja.gameObject;
        // Skin sprite names are built from SpriteColor values 0 to 3, "Ninja" + the enum name +
        // "_0", the same pattern the level uses for "NinjaBlack_0".
        menu.SkinSprites = Enumerable.Range(0, 4).Select(i => Art("Ninja" + (NinjaController.SpriteColor)i + "_0")).ToList();
        List<GameObject> Parts(IEnumerable<string> names) => names.Select(n => Make.Image(n, ninja.transform, 0, 0, false).gameObject).ToList();
        menu.Swords = Parts(SwordNames);
        menu.Shurikens = Parts(ShurikenNames);
        menu.Arrows = Parts(ArrowNames);
        menu.Eyes = Parts(EyeNames);
        // Skips NoTattoo, so this list has three parts.
        menu.Tatoos = Parts(TatooNames.Skip(1));

        Make.Button("PlayButton", canvas, menu.GoToLevelSelector, "Menu_Play", 360, 300);
        Make.Button("ArsenalButton", canvas, menu.GoToArsenal, "Menu_Arsenal", 200, 220);
        Make.Button("OptionsButton", canvas, menu.GoToOptions, "Menu_Options", 520, 220);
        Make.Button("CreditsButton", canvas, menu.GoToCredits, "Menu_Credits", 360, 140);
        // The gain gold button and RewardStatusText share the position (360, 380).
        menu.GainGoldButton = Make.Button("GainGoldButton", canvas, menu.ShowRewardedAd, null, 360, 380);
        Make.Text("GainGoldLabel", menu.GainGoldButton.transform);
        menu.RewardStatusText = Make.Text("RewardStatusText", canvas, null, 360, 380);
        menu.ResetRewardTimerText = Make.Text("ResetRewardTimerText", canvas, null, 360, 340);

        // The four debug buttons run along the bottom at x 90, 270, 450 and 630.
        Make.Button("ResetButton", canvas, menu.ResetPlayerPrefs, "Menu_DebugReset", 90, 40);
        Make.Button("Gain1000GoldButton", canvas, menu.Gain1000Gold, "Menu_DebugGold", 270, 40);
        Make.Button("UnlockAllButton", canvas, menu.UnlockAllLevels, "Menu_DebugUnlock", 450, 40);
        Make.Button("ScreenshotButton", canvas, menu.PrintScreenTest, "Menu_DebugScreenshot", 630, 40);

        menu.GiftPanel = Popup("GiftPanel", canvas, "Menu_Gift", ("GiftArsenalButton", menu.GoToArsenal, "Menu_Arsenal"));
        menu.RewardResultPanel = Popup("RewardResultPanel", canvas, null, ("CloseRewardButton", menu.CloseRewardResultPanel, "UI_Ok"));
        // The share panel is assigned to both menu.ShareLoadingPanel and `share` in one statement.
        var share = menu.ShareLoadingPanel = Make.Panel("ShareLoadingPanel", canvas);
        share.transform.localPosition = new Vector3(360, 640);
        Logo(share.transform);
        menu.ShareWaitingText = Make.Text("ShareWaitingText", share.transform, "Menu_ShareWaiting", 0, -100).gameObject;
        menu.CloseSharePanelButton = Make.Button("CloseShareButton", share.transform, menu.CloseSharePanelByButton, "UI_Close", 0, -300, false).gameObject;
    }

    /// <summary>Sets each Sprite field of a script to the shared art of that name.</summary>
    static void SetSprites(MonoBehaviour script, System.Func<string, Sprite> art)
    {
        // GetFields() with no flags returns only public fields.
        foreach (var f in script.GetType().GetFields().Where(f => f.FieldType == typeof(Sprite)))
            f.SetValue(script, art(f.Name));
    }

    /// <summary>A hidden panel with its message text (translated when a key is given) first, then its buttons.</summary>
    static GameObject Popup(string name, Transform parent, string key, params (string name, UnityAction onClick, string label)[] buttons)
    {
        var panel = Make.Panel(name, parent);
        panel.transform.localPosition = new Vector3(360, 640);
        // The text is named after the panel: GiftPanel gets GiftText. It is made before the
        // buttons, so GetComponentInChildren<Text> finds it first.
        Make.Text(name.Replace("Panel", "Text"), panel.transform, key, 0, 100);
        for (int i = 0; i < buttons.Length; i++)
            Make.Button(buttons[i].name, panel.transform, buttons[i].onClick, buttons[i].label, (i - (buttons.Length - 1) / 2f) * 220, -200);
        return panel;
    }

    /// <summary>The spinning loading logo.</summary>
    static void Logo(Transform parent) => Make.Image("LoadingLogo", parent, 0, 100).gameObject.AddComponent<LoadingLogoController>();

    public static void Options()
    {
        var canvas = Make.Canvas().transform;
        var go = Make.Obj("Options");
        go.AddComponent<AudioSource>();
        var options = go.AddComponent<OptionsController>();
        options.AudioMixer = Mixer;
        options.SampleSFX = Make.Clip("SampleSFX");

        Make.Text("OptionsTitle", canvas, "Options_Title", 360, 1150);
        Make.Text("LanguageLabel", canvas, "Options_Language", 360, 900);
        options.UILanguageDropDown = Make.UI("LanguageDropdown", canvas, 360, 840, 300, 60).AddComponent<Dropdown>();
        // The listeners drop the value passed in and only call the controller's handler.
        options.UILanguageDropDown.onValueChanged.AddListener(_ => options.OnLangDropDownChange());
        Make.Text("EffectsLabel", canvas, "Options_Effects", 360, 700);
        options.EffectsVolumeSlider = Volume("EffectsSlider", canvas, 640);
        options.EffectsVolumeSlider.onValueChanged.AddListener(_ => options.OnSoundEffectsSliderChange());
        Make.Text("MusicLabel", canvas, "Options_Music", 360, 540);
        options.MusicVolumeSlider = Volume("MusicSlider", canvas, 480);
        options.MusicVolumeSlider.onValueChanged.AddListener(_ => options.OnMusicSliderChange());
        Make.Button("BackButton", canvas, options.GoBack, "UI_Back", 360, 150);
    }

    /// <summary>A volume slider in decibels.</summary>
    static Slider Volume(string name, Transform parent, float y)
    {
        var slider = Make.UI(name, parent, 360, y, 500, 40).AddComponent<Slider>();
        // The slider works in decibels from -80 to 0, matching the mixer's starting 0 dB.
        slider.minValue = -80;
        slider.maxValue = 0;
        return slider;
    }

    public static void Arsenal()
    {
        var canvas = Make.Canvas().transform;
        var arsenal = Make.Add<ArsenalController>(Make.Obj("Arsenal"));
        Make.Text("ArsenalTitle", canvas, "Arsenal_Title", 360, 1220);
        arsenal.GoldText = Make.Text("GoldText", canvas, null, 360, 1160);

        var kinds = new (ArsenalController.ArsenalItem type, string key, string[] names, int[] costs)[]
        {
            (ArsenalController.ArsenalItem.SWORD, "Arsenal_Swords", SwordNames, new[] { 0, 400, 150, 800 }),
            (ArsenalController.ArsenalItem.SHURIKEN, "Arsenal_Shurikens", ShurikenNames, new[] { 0, 400, 250, 900 }),
            (ArsenalController.ArsenalItem.ARROW, "Arsenal_Arrows", ArrowNames, new[] { 0, 300, 250, 900 }),
            (ArsenalController.ArsenalItem.SKIN, "Arsenal_Skins", SkinNames, new[] { 0, 200, 200, 300 }),
            (ArsenalController.ArsenalItem.EYE, "Arsenal_Eyes", EyeNames, new[] { 0, 250, 250, 350 }),
            (ArsenalController.ArsenalItem.TATOO, "Arsenal_Tattoos", TatooNames, new[] { 0, 150, 200, 250 }),
        };
        for (int row = 0; row < kinds.Length; row++)
        {
            var kind = kinds[row];
            // Rows sit at y 1060, 900, 740, 580, 420 and 260, each with its label 60 above.
            float y = 1060 - row * 160;
            // Substring(8) removes "Arsenal_": "Arsenal_Swords" becomes "SwordsLabel".
            Make.Text(kind.key.Substring(8) + "Label", canvas, kind.key, 360, y + 60);
            for (int i = 0; i < 4; i++)
            {
                var name = kind.names[i];
                // The four buttons per row sit at x 90, 270, 450 and 630. Item 0 of every kind
                // costs 0.
                var button = Make.Button("BuyButton_" + name, canvas, null, null, 90 + i * 180, y);
                var item = Make.Add<ArsenalItemController>(button.gameObject, it =>
                {
                    it.Type = kind.type; it.Index = i; it.Cost = kind.costs[i];
                    it.CheckMark = Make.Image("Check_" + name, button.transform, 50, 30);
                    it.Padlock = Make.Image("Padlock_" + name, button.transform, -50, 30);
                    it.Text = Make.Text("Price_" + name, button.transform, null, 0, -40);
                });
                // The listener is added after the controller is made and calls SelectItem with
                // that button's object.
                button.onClick.AddListener(() => arsenal.SelectItem(item.gameObject));
            }
        }
        Make.Button("BackButton", canvas, arsenal.BackToMenu, "UI_Back", 360, 80);

        arsenal.ConfirmationPanel = Popup("ConfirmationPanel", canvas, "Arsenal_ConfirmBuy",
            ("ConfirmBuyButton", arsenal.ConfirmBuy, "Arsenal_Buy"), ("CancelBuyButton", arsenal.CancelBuy, "UI_Cancel"));
        arsenal.ErrorPanel = Popup("ErrorPanel", canvas, "Arsenal_NotEnoughGold", ("CloseErrorButton", arsenal.CloseErrorPanel, "UI_Ok"));
        arsenal.GiftPanel = Popup("GiftPanel", canvas, null, ("CloseGiftButton", arsenal.CloseGiftPanel, "UI_Ok"));
        // The true argument also finds the text while the panel is hidden. It returns the message
        // text, because Popup makes that text first.
        arsenal.GiftText = arsenal.GiftPanel.GetComponentInChildren<Text>(true);
    }

    public static void LevelSelector()
    {
        var canvas = Make.Canvas().transform;
        // Only the level selector scene gets an EventSystem.
        Make.Add<EventSystem>(Make.Obj("EventSystem"));
        var manager = Make.Add<LevelSelectorManager>(Make.Obj("LevelSelector"));
        Make.Text("LevelSelectorTitle", canvas, "LevelSelector_Title", 360, 1220);
        manager.GoldPanel = Make.UI("GoldPanel", canvas, 360, 1150, 400, 60);
        manager.GoldText = Make.Text("GoldText", manager.GoldPanel.transform);
        manager.DojoMessagePanel = Make.UI("DojoMessagePanel", canvas, 360, 1080, 600, 60, false);
        Make.Text("DojoMessageText", manager.DojoMessagePanel.transform, "LevelSelector_DojoMessage");

        manager.Scroll = Make.UI("LevelScroll", canvas, 360, 560, 720, 900).AddComponent<ScrollRect>();
        // Content is 18 × 110 = 1980 tall, room for the 16 levels and the bonus.
        var content = Make.UI("Content", manager.Scroll.transform, 0, 0, 720, 18 * 110);
        // Only levels 7 and 9 to 16 cost gold. Any level missing from this table, level 8
        // included, costs 0.
        var costs = new Dictionary<int, int> { { 7, 100 }, { 9, 150 }, { 10, 200 }, { 11, 250 }, { 12, 300 }, { 13, 350 }, { 14, 400 }, { 15, 450 }, { 16, 500 } };
        for (int level = 1; level <= 16; level++)
            LevelButton(manager, content.transform, "Level_" + level, level, LevelNames[level - 1], costs.TryGetValue(level, out var cost) ? cost : 0, false);
        LevelButton(manager, content.transform, "BonusLevel", 0, "Bonus001", 0, true);
        Make.Button("BackButton", canvas, manager.BackToMenu, "UI_Back", 360, 60);

        manager.ErrorLevelSelectorPanel = Popup("ErrorLevelSelectorPanel", canvas, null, ("CloseErrorButton", manager.CloseErrorLevelSelectorPanel, "UI_Ok"));
        manager.ErrorLevelSelectorText = manager.ErrorLevelSelectorPanel.GetComponentInChildren<Text>(true);
        manager.LoadingPanel = Make.Panel("LoadingPanel", canvas);
        manager.LoadingPanel.transform.localPosition = new Vector3(360, 640);
        Logo(manager.LoadingPanel.transform);
        Make.Text("LoadingText", manager.LoadingPanel.transform, "LevelSelector_Loading", 0, -60);
    }

    static void LevelButton(LevelSelectorManager manager, Transform content, string name, int level, string key, int cost, bool bonus)
    {
        // y = 1900 - slot × 110: level 1 sits at 1790, level 16 at 140, and the bonus in slot 17
        // at 30.
        float y = 1900 - (bonus ? 17 : level) * 110;
        // The bonus button calls StartBonusLevel directly. Level buttons get a StartLevel listener
        // below instead.
        UnityAction start = bonus ? manager.StartBonusLevel : null;
        var button = Make.Button(name, content, start, null, 360, y);
        var selector = Make.Add<LevelSelectorController>(button.gameObject, s =>
        {
            s.Level = level; s.Name = key; s.Cost = cost; s.Bonus = bonus;
            s.TextName = Make.Text(name + "_Name", button.transform, null, -60, 0);
            s.TextCost = Make.Text(name + "_Cost", button.transform, null, 200, 0);
            s.CheckMark = Make.Image(name + "_Check", button.transform, 280, 0);
            s.PadLock = Make.Image(name + "_Padlock", button.transform, 280, 0);
        });
        if (!bonus) button.onClick.AddListener(() => manager.StartLevel(selector.gameObject));
    }

    public static void Credits()
    {
        var canvas = Make.Canvas().transform;
        var credits = Make.Add<CreditsController>(Make.Obj("Credits"));
        Make.Text("CreditsTitle", canvas, "Credits_Title", 360, 1150);
        Make.Text("CreditsText", canvas, "Credits_Text", 360, 800);
        Make.Button("WebsiteButton", canvas, () => credits.OpenURL("https://example.com/"), "Credits_Website", 360, 400);
        Make.Button("BackButton", canvas, credits.BackToMenu, "UI_Back", 360, 80);
        for (int i = 1; i <= 3; i++)
        {
            // The three stars sit at (210, 400), (360, 700) and (510, 1000).
            var star = Make.Button("Star" + i, canvas, null, null, 150 * i + 60, 300 * i + 100);
            Make.Add<CreditsObjectController>(star.gameObject, c => { c.Move = true; c.Rotate = true; });
            star.onClick.AddListener(() => credits.StarClicked(star.gameObject));
        }
        string[] flying = { "FlyingShuriken", "FlyingSword", "FlyingArrow", "FlyingBow" };
        for (int i = 0; i < flying.Length; i++)
            Make.Add<CreditsObjectController>(Make.Image(flying[i], canvas, 120 + i * 160, 1000 - i * 200).gameObject, c => { c.Move = true; c.Rotate = true; });
    }

    public static void Basics()
    {
        var basics = Make.Add<Basics>(Make.Obj("Basics"));
        // Two small demo scenes follow, each one script with sprite targets at fixed positions.
        basics.cubeA = Make.Sprite("CubeA", null, 1, -1).transform;
        basics.cubeB = Make.Sprite("CubeB", null, 1, -2).transform;
    }

    public static void Sequences()
    {
        Make.Add<Sequences>(Make.Obj("Sequences")).target = Make.Sprite("Cube", null, -2, -1).transform;
    }
}
