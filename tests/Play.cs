using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The game started as the player starts it, with a fresh save folder.</summary>
public sealed class Play : IDisposable
{
    readonly StringWriter _out = new StringWriter();
    readonly string _data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
    public Host Host { get; private set; }

    public Play(string scene = "Splash", RuntimePlatform platform = RuntimePlatform.Android, Action<Play> before = null)
    {
        Directory.CreateDirectory(_data);
        Application.persistentDataPath = _data;
        before?.Invoke(this);
        Host = new Host(_out, _data, platform, scene);
    }

    /// <summary>Runs the commands and gives what they printed.</summary>
    public string Do(params string[] commands)
    {
        var start = _out.GetStringBuilder().Length;
        foreach (var c in commands) Host.Run(c);
        return _out.ToString().Substring(start);
    }

    /// <summary>What the screen shows now.</summary>
    public string Screen => Host.Show();

    public void Dispose()
    {
        Engine.Reset();
        try { Directory.Delete(_data, true); } catch (IOException) { }
    }
}
