using UnityEngine;

/// <summary>The level scenes: one shaft layout serves every level.</summary>
public static class LevelScenes
{
    /// <summary>Assets outside the scenes: the pool configuration with its prefabs.</summary>
    public static void RegisterAssets() { }

    public static void Level(string name) { }
}
