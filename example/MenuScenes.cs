using UnityEngine;

/// <summary>The menu scenes, built as the editor laid them out.</summary>
public static class MenuScenes
{
    public static void Splash() { }
    public static void Menu() { }
    public static void Options() { }
    public static void Arsenal() { }
    public static void LevelSelector() { }
    public static void Credits() { }
    public static void Basics() { }
    public static void Sequences() { }
}
