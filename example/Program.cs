using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The start: the server stand-in at MainValues.ServerApi (unless SERVER_API names another), the
/// platform (RUNTIME_PLATFORM, else the machine's), the scenes, the "login" scene with the splash's
/// call to NSplash.Go, then the console.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        string data = Environment.GetEnvironmentVariable("DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "familytree");
        Directory.CreateDirectory(data);
        if (Enum.TryParse(Environment.GetEnvironmentVariable("RUNTIME_PLATFORM"), out RuntimePlatform platform)) Application.platform = platform;
        using Server.WebServer server = Environment.GetEnvironmentVariable("SERVER_API") == null
            ? new Server.WebServer(MainValues.ServerApi, Path.Combine(data, "server.db")) : null;
        Scenes.Start(data);
        InputConsole.Run(Console.In);
    }
}
