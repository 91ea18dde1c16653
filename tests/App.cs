/*
 * Gives each test its own copy of the app: a fresh temp folder, a server stub on a free loopback
 * port with its SQLite file in that folder, and a console captured into a string. Tests feed it
 * console lines through Run and read results from Output or from the database through Sql. Dispose
 * restores the console, platform and culture and resets Player, so tests share global state and
 * run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The example's start on a server stand-in of its own (free port, own database), driven as the console does.</summary>
public sealed class App : IDisposable
{
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "ft-test-" + Guid.NewGuid().ToString("N"));
    readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;
    readonly RuntimePlatform platform = Application.platform;
    readonly System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
    Server.WebServer server;

    public App(string seedSql = null, bool start = true)
    {
        Directory.CreateDirectory(Dir);
        // Port 0 makes the OS pick a free port; the listener is stopped only to hand that port to
        // the server.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        MainValues.ServerApi = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
        listener.Stop();
        // The server runs schema.sql when it is built, so the tables exist before the seed SQL
        // below runs.
        server = new Server.WebServer(MainValues.ServerApi, Db);
        if (seedSql != null) Sql(seedSql);
        // Redirected before Start so the app's messages and the server's printed SMS codes both
        // land in Output.
        Console.SetOut(output);
        if (start) Start();
    }

    string Db => Path.Combine(Dir, "server.db");
    public void Start() => Scenes.Start(Dir);
    public void StopServer() => server.Dispose();
    public string Output => output.ToString();
    public bool Shows(string text) => Output.Contains(Task.StringValue(text));
    public void Run(params string[] lines) { foreach (var l in lines) InputConsole.Execute(l); }

    /// <summary>
    /// Returns the first column of the first row; SQLite integers come back as long, hence 1L in
    /// the asserts.
    /// </summary>
    public object Sql(string sql)
    {
        using var db = new SqliteConnection("Data Source=" + Db);
        db.Open();
        var c = db.CreateCommand();
        c.CommandText = sql;
        return c.ExecuteScalar();
    }

    public string SignIn(string phone = "09121234567")
    {
        Run("LoginPop/Phone InputField.text " + phone, "LoginPop NLogin.Login");
        // Takes the last code printed, so a second sign-in reads the newest one rather than the
        // first.
        var code = Regex.Matches(Output, @"SMS to \S+: (\d+)").Last().Groups[1].Value;
        Run("LoginPop/CodeBox/Code InputField.text " + code, "LoginPop NLogin.Login");
        return code;
    }

    /// <summary>Signs in and opens the first tree: the Manager scene.</summary>
    public void OpenTree(string phone = "09121234567")
    {
        SignIn(phone);
        Run("Tree/Content/" + NEN.instance.trees[0].Id + " Button.onClick");
    }

    public static T Get<T>(string path) => GameObject.Find(path).GetComponent<T>();

    public void Dispose()
    {
        Console.SetOut(console);
        Application.platform = platform;
        System.Globalization.CultureInfo.CurrentCulture = culture;
        server.Dispose();
        Player.Reset();
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}
