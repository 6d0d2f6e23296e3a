// Runs the program the way the README does: the game server stand-in and the game (the example host) as Mono
// processes, the game fed with typed commands; a test reads what they print.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class ServerProcess : IDisposable
{
    readonly Process process;
    readonly StringBuilder output = new StringBuilder();

    public int Port { get; }

    public ServerProcess(params string[] args)
    {
        // Port 0 lets the OS pick a free loopback port. The listener is stopped at once so the
        // server process can bind that port itself.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // The port goes first on the server's command line, and the caller's arguments follow it.
        process = Mono.Start("GameServer.exe", Port + " " + string.Join(" ", args), null, output);
        // The constructor returns only once the server has printed its banner. After 20 s it
        // throws TimeoutException instead.
        Wait(() => Log.Contains("game server stand-in on"), 20);
    }

    /// <summary>
    /// Output is appended from the reader threads, so it is read under the same lock.
    /// </summary>
    public string Log { get { lock (output) return output.ToString(); } }

    /// A line typed into the server's console (ban X, maintenance on, ...).
    public void Type(string line) { process.StandardInput.WriteLine(line); process.StandardInput.Flush(); Thread.Sleep(200); }

    /// A player registered straight at the server (no game running): offline, listed in the community.
    public void Register(string name)
    {
        using (var http = new WebClient())
        {
            string url = "http://127.0.0.1:" + Port + "/";
            // pre_guest_register hands out an id. guest_register takes that id both as id and as
            // token.
            var id = (string)Newtonsoft.Json.Linq.JObject.Parse(Encoding.UTF8.GetString(http.UploadValues(url + "pre_guest_register",
                new System.Collections.Specialized.NameValueCollection { ["register"] = "guest" })))["id"];
            // The device id is the name, so each registered name counts as its own device.
            http.UploadValues(url + "guest_register", new System.Collections.Specialized.NameValueCollection
                { ["id"] = id, ["name"] = name, ["token"] = id, ["locale"] = "en", ["device_id"] = name });
        }
    }

    /// <summary>
    /// Polls every 50 ms and throws TimeoutException after the given seconds. A condition already
    /// true returns without sleeping.
    /// </summary>
    public static void Wait(Func<bool> condition, int seconds)
    {
        var until = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.Now > until) throw new TimeoutException("condition not met in " + seconds + " s");
            Thread.Sleep(50);
        }
    }

    public void Dispose() { Mono.Stop(process); }
}

/// One start of the game (the example host) against a server, with its own saved data (PlayerPrefs, device id).
public sealed class GameProcess : IDisposable
{
    readonly Process process;
    readonly StringBuilder output = new StringBuilder();
    public string DataDir { get; }

    public GameProcess(ServerProcess server, string dataDir = null, Dictionary<string, string> env = null)
    {
        // A fresh directory means fresh saved data, so the game starts as a new guest. Passing an
        // older DataDir starts it again as the same player.
        DataDir = dataDir ?? NewDataDir();
        var vars = new Dictionary<string, string> { ["SPADES_SERVER"] = "127.0.0.1:" + server.Port, ["SPADES_DATA_DIR"] = DataDir };
        // Entries in env override the two defaults.
        if (env != null) foreach (var kv in env) vars[kv.Key] = kv.Value;
        process = Mono.Start("Example.exe", "", vars, output);
    }

    public static string NewDataDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "spades-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public string Output { get { lock (output) return output.ToString(); } }

    /// The program has ended (Application.Quit).
    public bool Exited { get { return process.HasExited; } }

    /// Types a command, then "show"; returns what the game printed for both (or up to its end).
    public string Do(string command, int seconds = 20)
    {
        // Only output printed after this point belongs to this call.
        int start = Output.Length;
        // "wait 0" is a marker: its echo "> wait 0" closes what the command and "show" printed.
        foreach (var line in new[] { command, "show", "wait 0" }) process.StandardInput.WriteLine(line);
        process.StandardInput.Flush();
        // An exited game also ends the wait, so Application.Quit does not run into the timeout.
        ServerProcess.Wait(() => Output.IndexOf("> wait 0\n", start, StringComparison.Ordinal) >= 0 || process.HasExited, seconds);
        return Output.Substring(start);
    }

    /// Lets frames run until the screen shows the text (or fails after some seconds); returns the screen.
    public string WaitFor(string text, int seconds = 20)
    {
        var until = DateTime.Now.AddSeconds(seconds);
        string screen;
        // Each round lets half a second of frames run before the screen is checked again.
        while (!(screen = Do("wait 0.5")).Contains(text))
            if (DateTime.Now > until) throw new TimeoutException("the screen did not show \"" + text + "\":\n" + screen);
        return screen;
    }

    /// A guest signs up with the nickname from the register scene; returns once the screen shows what follows.
    public GameProcess SignUp(string name, string next = "MenuSceneController")
    {
        WaitFor("RegisterSceneController", 30);
        Do("call RegisterScene RegisterSceneController.GuestLogin");
        WaitFor("guestInputPanel");
        Do("type guestInputPanel " + name);
        Do("call guestInputPanel GuestInputPanel.didTapToContinue");
        WaitFor(next, 30);
        return this;
    }

    public void Dispose() { Mono.Stop(process); }
}

static class Mono
{
    public static Process Start(string exe, string args, Dictionary<string, string> env, StringBuilder output)
    {
        // The exe path is quoted and resolved against the test assembly's directory, so a path
        // with spaces stays one argument.
        var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + args)
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        if (env != null) foreach (var kv in env) info.EnvironmentVariables[kv.Key] = kv.Value;
        var p = new Process { StartInfo = info };
        // Standard output and standard error go into one builder in arrival order. Null Data marks
        // the end of a stream and is skipped.
        p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        p.Start();
        // Asynchronous reading can only begin after Start.
        p.BeginOutputReadLine();
        p.BeginErrorReadLine();
        return p;
    }

    public static void Stop(Process p)
    {
        // Kill only a running process, then give it up to 5 s to end. InvalidOperationException is
        // swallowed so Dispose never throws.
        try { if (!p.HasExited) p.Kill(); p.WaitForExit(5000); } catch (InvalidOperationException) { }
    }
}
