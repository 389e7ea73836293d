// Stand-in for the game's program and ScriptHookVDotNet's script loader: it makes the world and
// the player, loads the built script by reflection, constructs each of its scripts as the real
// loader does, runs the frames and plays the player's input and the world's events from text.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GTA;
using GTA.Math;

public sealed class GameHost
{
    /// <summary>The scripts the loader constructed, in the order it made them.</summary>
    public readonly List<Script> Scripts = new List<Script>();

    /// <summary>Paces each frame to 16 ms of wall-clock time, as the game does.</summary>
    public bool RealTime;

    /// <summary>Makes a new world and loads HitmanAI.dll from the folder.</summary>
    public void Load(string folder)
    {
        Host.Reset();
        Assembly script = Assembly.LoadFrom(Path.Combine(folder, "HitmanAI.dll"));
        foreach (Type type in script.GetExportedTypes().Where(t => t.IsSubclassOf(typeof(Script)) && !t.IsAbstract))
        {
            try
            {
                Scripts.Add((Script)Activator.CreateInstance(type));
            }
            catch (TargetInvocationException e)
            {
                Host.Print("could not construct " + type.Name + ": " + e.InnerException);
            }
        }
    }

    /// <summary>Plays each line of the input until its end or "quit".</summary>
    public void Run(TextReader input)
    {
        string line;
        while ((line = input.ReadLine()) != null)
        {
            try
            {
                if (!Execute(line)) return;
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is InvalidCastException)
            {
                Host.Print("bad command: " + line + " (" + e.Message + ")");
            }
        }
    }

    /// <summary>Runs one command between frames; false for "quit".</summary>
    public bool Execute(string line)
    {
        string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        switch (words[0])
        {
            case "quit":
                return false;
            case "wait":
                Advance(Number(words[1]));
                break;
            case "key":
                Keys key = (Keys)Enum.Parse(typeof(Keys), words[1], true);
                if (words[2] == "down") Host.KeysDown.Add(key);
                else Host.KeysDown.Remove(key);
                break;
            case "pause":
                Host.Paused = words[1] == "on";
                break;
            case "prop":
                new Prop(ParseModel(words[1]), Point(words, 2));
                break;
            case "vehicle":
                World.CreateVehicle(ParseModel(words[1]), Point(words, 2), 0f);
                break;
            case "damage":
                Find(words[1]).Damage(Number(words[2]) == 0 ? null : Find(words[2]), Number(words[3]));
                break;
            case "stun":
                ((Ped)Find(words[1])).stunnedUntil = Host.GameTime + 5000;
                break;
            case "move":
                Find(words[1]).Position = Point(words, 2);
                break;
            case "enter":
                ((Ped)Find(words[1])).Seat((Vehicle)Find(words[2]), VehicleSeat.Driver);
                break;
            case "leave":
                ((Ped)Find(words[1])).Unseat();
                break;
            default:
                Host.Print("unknown command: " + line);
                break;
        }
        return true;
    }

    void Advance(int ms)
    {
        Stopwatch clock = Stopwatch.StartNew();
        int start = Host.GameTime;
        while (Host.GameTime < start + ms)
        {
            Host.RunFrame();
            int ahead = Host.GameTime - start - (int)clock.ElapsedMilliseconds;
            if (RealTime && ahead > 0) Thread.Sleep(ahead);
        }
    }

    static Entity Find(string handle) => Host.Find(Number(handle)) ?? throw new ArgumentException("no entity " + handle);

    static int Number(string text) => int.Parse(text, CultureInfo.InvariantCulture);

    static Vector3 Point(string[] words, int first) => new Vector3(
        float.Parse(words[first], CultureInfo.InvariantCulture),
        float.Parse(words[first + 1], CultureInfo.InvariantCulture),
        float.Parse(words[first + 2], CultureInfo.InvariantCulture));

    /// <summary>A model hash number, or a VehicleHash name.</summary>
    static Model ParseModel(string text) =>
        int.TryParse(text, out int hash) ? new Model(hash) : (Model)(VehicleHash)Enum.Parse(typeof(VehicleHash), text, true);
}
