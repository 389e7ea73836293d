using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The stand-in's world is one state for the process, as the game's is.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Loads the built script through the stand-in exactly as stubs/Game does, plays input lines
/// between its frames, and reads what it printed and what the script logged.
/// </summary>
sealed class Session
{
    static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
    static readonly string LogFile = Path.Combine(Folder, "GTA5HitmanAI", "debuglog", "AIChopperTactics.log");
    readonly StringWriter output = new StringWriter();
    readonly long logStart = File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;

    public readonly GameHost Game = new GameHost();

    public Session(bool realTime = false)
    {
        Console.SetOut(output);
        Game.RealTime = realTime;
        Game.Load(Folder);
    }

    public string Output => output.ToString();

    /// <summary>What the script's Log() wrote since this session began.</summary>
    public string Log
    {
        get
        {
            using (FileStream file = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                file.Seek(logStart, SeekOrigin.Begin);
                return new StreamReader(file).ReadToEnd();
            }
        }
    }

    public Session Play(params string[] lines)
    {
        foreach (string line in lines) Assert.True(Game.Execute(line));
        return this;
    }

    /// <summary>Holds a key down for 100 ms of game time.</summary>
    public Session Press(string key) => Play("key " + key + " down", "wait 100", "key " + key + " up");

    /// <summary>The number in the first group of the first printed match, such as a handle.</summary>
    public int First(string pattern) => int.Parse(Regex.Match(Output, pattern).Groups[1].Value);

    /// <summary>The number in the first group of the last printed match.</summary>
    public int Last(string pattern) =>
        int.Parse(Regex.Matches(Output, pattern).Cast<Match>().Last().Groups[1].Value);

    /// <summary>A hit placed by a missed insurance call, then the hitman's arrival and intro played out.</summary>
    public static Session AfterArrival(params string[] before)
    {
        Session game = new Session().Play(before).Play("prop 1171614426 60 60 30");
        game.Play("damage " + game.Last(@"prop (\d+) created") + " 1 5", "wait 11000", "key I down", "wait 200", "key I up", "wait 20000");
        game.Shows("rendering the game camera");
        return game;
    }

    /// <summary>After an arrival the hitman bails out beside the player, and is hurt to 300 with an empty car parked on a road.</summary>
    public static Session HurtAfterBailOut()
    {
        Session game = AfterArrival().Play("wait 8000");
        return game.Play("damage " + game.Heli + " 1 800", "wait 5000", "vehicle Fugitive 0 60 30", "damage " + game.Hitman + " 1 600");
    }

    /// <summary>In debug mode, NumPad4 spawns a hitman 60 m ahead of the player.</summary>
    public static Session WithDebugHitman() => new Session().Press("NumPad8").Press("NumPad4").Play("wait 1000");

    public int Heli => First(@"vehicle (\d+) created: Maverick");
    public int Pilot => First(@"ped (\d+) seated in vehicle " + Heli + @" \(Driver\)");
    public int Hitman => First(@"ped (\d+) seated in vehicle \d+ \(LeftRear\)");

    /// <summary>Steps frames until a line is printed, for at most a minute of game time; its index.</summary>
    public int Until(string text)
    {
        for (int frame = 0; frame < 3750 && Output.IndexOf(text, StringComparison.Ordinal) < 0; frame++) Play("wait 16");
        return Shows(text);
    }

    /// <summary>The index of a printed line's first occurrence at or after a point, or fails.</summary>
    public int Shows(string text, int from = 0)
    {
        int at = Output.IndexOf(text, from, StringComparison.Ordinal);
        Assert.True(at >= 0, "not shown after " + from + ": " + text + "\n" + Output.Substring(Math.Max(0, Output.Length - 4000)));
        return at;
    }
}
