using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The start: dotnet run --project example [-- --scene NAME] [--data DIR] [--platform Android|Linux] [FILE]
/// reads commands from FILE or standard input, one a line.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string scene = "Splash", data = Path.Combine(Environment.CurrentDirectory, "save"), file = null;
        var platform = RuntimePlatform.Android;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--scene": scene = args[++i]; break;
                case "--data": data = args[++i]; break;
                case "--platform": platform = args[++i] == "Linux" ? RuntimePlatform.LinuxPlayer : RuntimePlatform.Android; break;
                default: file = args[i]; break;
            }
        }
        var host = new Host(Console.Out, Path.GetFullPath(data), platform, scene);
        var input = file == null ? Console.In : new StreamReader(file);
        string line;
        while ((line = input.ReadLine()) != null)
        {
            if (file != null) Console.WriteLine("> " + line);
            if (!host.Run(line)) break;
        }
        return 0;
    }
}
