/*
 * Fills the engine's build list in call order, which Engine.SceneIndex uses as each scene's index:
 * menu scenes first, then every name in Levels through the shared LevelScenes.Level builder, then
 * two more menus.
 */
using System;
using UnityEngine;

/// <summary>The build list: each scene the game loads, with the code that builds it.</summary>
public static class Scenes
{
    public static readonly string[] Levels =
    {
        "Dojo001", "Dojo002", "Dojo003", "Dojo004", "Dojo005", "Dojo006",
        "Level001", "Level002", "Level003", "Level004", "Level005", "Level006", "Level007", "Level008", "Level009", "Level010",
        "SecretLevel", "Bonus001"
    };

    public static void Register()
    {
        Engine.RegisterScene("Splash", MenuScenes.Splash);
        Engine.RegisterScene("Menu", MenuScenes.Menu);
        Engine.RegisterScene("Options", MenuScenes.Options);
        Engine.RegisterScene("Arsenal", MenuScenes.Arsenal);
        Engine.RegisterScene("LevelSelector", MenuScenes.LevelSelector);
        Engine.RegisterScene("Credits", MenuScenes.Credits);
        foreach (var level in Levels)
        {
            // The builder runs only when the scene loads, and each lambda holds its own name, so
            // loading "Level003" calls LevelScenes.Level("Level003").
            var name = level;
            Engine.RegisterScene(name, () => LevelScenes.Level(name));
        }
        Engine.RegisterScene("Basics", MenuScenes.Basics);
        Engine.RegisterScene("Sequences", MenuScenes.Sequences);
    }
}
