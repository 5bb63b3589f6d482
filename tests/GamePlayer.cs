using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

/// <summary>
/// The game run by the Unity player stand-in (stubs/UnityPlayer) as a child process, with its own
/// PlayerPrefs folder: the constructor waits for "ready", Send writes one command and returns the
/// lines it printed before "ok". The player's log (standard error) is kept in Log; Dispose fails the test
/// when it holds an error.
/// </summary>
public sealed class GamePlayer : IDisposable
{
    readonly Process m_process;
    readonly BlockingCollection<string> m_lines = new BlockingCollection<string>();
    readonly StringBuilder m_log = new StringBuilder();
    readonly TimeSpan m_timeout;

    public GamePlayer(string prefs, IDictionary<string, string> env = null, int timeoutSeconds = 60)
    {
        m_timeout = TimeSpan.FromSeconds(timeoutSeconds);
        var info = new ProcessStartInfo("dotnet", "\"" + BuiltDll("UnityPlayer") + "\"")
        {
            WorkingDirectory = RepoRoot(),
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            StandardInputEncoding = new UTF8Encoding(false),
            StandardOutputEncoding = Encoding.UTF8,
            StandardErrorEncoding = Encoding.UTF8,
        };
        info.Environment["GARDEREL_PREFS"] = prefs;
        if (env != null)
            foreach (var kv in env)
                info.Environment[kv.Key] = kv.Value;
        m_process = Process.Start(info);
        m_process.OutputDataReceived += (s, e) =>
        {
            if (e.Data == null) m_lines.CompleteAdding();
            else m_lines.Add(e.Data);
        };
        m_process.ErrorDataReceived += (s, e) =>
        {
            if (e.Data != null) lock (m_log) m_log.AppendLine(e.Data);
        };
        m_process.BeginOutputReadLine();
        m_process.BeginErrorReadLine();
        try { ReadUntil("ready"); }
        catch
        {
            Stop();
            throw;
        }
    }

    /// <summary>What the player wrote to standard error so far (the game's log).</summary>
    public string Log
    {
        get { lock (m_log) return m_log.ToString(); }
    }

    /// <summary>Runs one command; throws on "error: ..." or "frame error: ...", on the player's exit or on timeout.</summary>
    public List<string> Send(string command)
    {
        m_process.StandardInput.WriteLine(command);
        m_process.StandardInput.Flush();
        return ReadUntil("ok");
    }

    List<string> ReadUntil(string end)
    {
        var lines = new List<string>();
        var deadline = DateTime.UtcNow + m_timeout;
        while (true)
        {
            string line;
            var left = deadline - DateTime.UtcNow;
            if (left < TimeSpan.Zero || !m_lines.TryTake(out line, left))
                throw new InvalidOperationException((m_lines.IsCompleted ? "the player exited" : "no \"" + end + "\" in time")
                    + " after:\n" + string.Join("\n", lines) + "\nlog:\n" + Log);
            if (line == end)
                return lines;
            if (line.StartsWith("error:") || line.StartsWith("frame error:"))
                throw new InvalidOperationException(line + "\nlog:\n" + Log);
            lines.Add(line);
        }
    }

    /// <summary>The repository root: the first folder up from the tests that holds Garderel.sln.</summary>
    public static string RepoRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Garderel.sln")))
            dir = dir.Parent;
        return dir.FullName;
    }

    /// <summary>A stand-in program as built in the tests' configuration: stubs/<name>/bin/<Configuration>/net10.0/<name>.dll.</summary>
    public static string BuiltDll(string name)
    {
        var config = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
        return Path.Combine(RepoRoot(), "stubs", name, "bin", config, "net10.0", name + ".dll");
    }

    /// <summary>The rows of a shipped table (garderel/data/<table>.txt): no header, no blank lines, cells split on tabs.</summary>
    public static string[][] Rows(string table)
    {
        return File.ReadAllLines(Path.Combine(RepoRoot(), "garderel", "data", table + ".txt"))
            .Skip(1).Where(l => l.Trim().Length > 0).Select(l => l.Split('\t')).ToArray();
    }

    /// <summary>Names the player on the first start's CreatePlayerFrame and confirms it.</summary>
    public void CreatePlayer(string name)
    {
        Send("type CreatePlayerFrame/@name " + name);
        Send("click CreatePlayerFrame/@confirm");
    }

    /// <summary>The text shown at a path in a "screens" listing; null when there is none.</summary>
    public static string Text(List<string> screens, string path)
    {
        var head = "  text " + path + " = ";
        var line = screens.FirstOrDefault(l => l.StartsWith(head));
        return line == null ? null : line.Substring(head.Length);
    }

    /// <summary>Runs a test with a new PlayerPrefs folder, removed afterwards.</summary>
    public static void InTempPrefs(Action<string> test)
    {
        var prefs = Directory.CreateTempSubdirectory("garderel-prefs").FullName;
        try { test(prefs); }
        finally { Directory.Delete(prefs, true); }
    }

    // Ends the player and waits for the end of its output, so Log holds all it wrote.
    void Stop()
    {
        if (!m_process.HasExited)
            m_process.Kill(true);
        m_process.WaitForExit();
        m_process.Dispose();
    }

    public void Dispose()
    {
        Stop();
        // An error in the log fails the test: the interpreter's "[Fatal]", or the engine's "Error: " (an exception
        // in a script's message).
        var log = Log;
        Assert.False(log.Contains("[Fatal]") || log.Split('\n').Any(l => l.StartsWith("Error: ")), "an error in the log:\n" + log);
    }
}
