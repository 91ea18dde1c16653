using System;

public static class MainValues
{
    /// <summary>
    /// The web server's address, from the environment variable SERVER_API.
    /// </summary>
    public static string ServerApi = Environment.GetEnvironmentVariable("SERVER_API") ?? "http://127.0.0.1:8012/";
}
