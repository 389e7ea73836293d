// Stand-in for Grand Theft Auto V behind ScriptHookVDotNet: not the game, but its clock, the
// script scheduler, the world's state with plain rules, and one printed line for what a player
// would see or hear. The program in stubs/Game drives it; the public GTA types read and change it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GTA.Math;
using GTA.Native;

namespace GTA
{
    internal static class Host
    {
        internal const int FrameMs = 16;
        internal const float GroundZ = 30f;

        internal static int GameTime;
        internal static bool Paused;
        internal static float TimeScale = 1f;
        internal static Player Player;
        internal static Ped PlayerPed;
        internal static readonly HashSet<Keys> KeysDown = new HashSet<Keys>();
        internal static readonly List<Script> Scripts = new List<Script>();
        internal static readonly List<Entity> Entities = new List<Entity>();
        internal static readonly List<Blip> Blips = new List<Blip>();
        internal static readonly Dictionary<int, CameraState> Cameras = new Dictionary<int, CameraState>();
        /// <summary>The last arguments of each native that was only remembered.</summary>
        internal static readonly Dictionary<Hash, object[]> Natives = new Dictionary<Hash, object[]>();
        /// <summary>The natives' random numbers: the same series in every new world.</summary>
        internal static Random Random;
        internal static int RenderingCamera;
        internal static int ActiveCamera;
        static int nextHandle;
        static readonly List<Blip> unannouncedBlips = new List<Blip>();

        /// <summary>A new world: the clock at 0 and the player standing at (50, 50, 30).</summary>
        internal static void Reset()
        {
            GameTime = 0;
            Paused = false;
            TimeScale = 1f;
            KeysDown.Clear();
            Scripts.Clear();
            Entities.Clear();
            Blips.Clear();
            Cameras.Clear();
            Natives.Clear();
            unannouncedBlips.Clear();
            RenderingCamera = ActiveCamera = 0;
            nextHandle = 1;
            Random = new Random(1);
            Player = new Player();
            PlayerPed = new Ped(new Model("player_zero"), new Vector3(50f, 50f, GroundZ), 0f);
        }

        internal static int NewHandle() => nextHandle++;

        internal static void Print(string text)
        {
            lock (Scripts) Console.WriteLine("[" + GameTime + "] " + text);
        }

        /// <summary>Text as the screen shows it: colour codes dropped, ~n~ as a space.</summary>
        internal static string Plain(string text) => Regex.Replace((text ?? "").Replace("~n~", " "), "~[^~\\s]*~", "");

        /// <summary>One frame: every script whose wait is over runs until it yields, in turn.</summary>
        internal static void RunFrame()
        {
            foreach (Ped ped in Entities.OfType<Ped>().Where(p => p.parachuteOpening))
            {
                ped.parachuteOpening = false;
                ped.parachute = ParachuteState.Deploying;
            }
            foreach (Script script in Scripts.ToArray()) script.Resume();
            AnnounceBlips();
            GameTime += FrameMs;
        }

        internal static void NewBlip(Blip blip)
        {
            Blips.Add(blip);
            unannouncedBlips.Add(blip);
        }

        /// <summary>A blip is printed once it is named, or else when its creator yields.</summary>
        internal static void AnnounceBlips()
        {
            foreach (Blip blip in unannouncedBlips.ToArray()) AnnounceBlip(blip);
        }

        internal static void AnnounceBlip(Blip blip)
        {
            if (unannouncedBlips.Remove(blip))
                Print("blip " + blip.Handle + " created: " + blip.Name + (blip.entity != null ? " on " + blip.entity : ""));
        }

        internal static void SetTimeScale(float scale)
        {
            if (scale != TimeScale) Print("time scale " + scale);
            TimeScale = scale;
        }

        internal static void SetRenderingCamera(int handle)
        {
            if (handle != RenderingCamera) Print(handle == 0 ? "rendering the game camera" : "rendering camera " + handle);
            RenderingCamera = handle;
        }

        internal static int CreateCamera(Vector3 position)
        {
            int handle = NewHandle();
            Cameras[handle] = new CameraState { Position = position };
            Print("camera " + handle + " created");
            return handle;
        }

        internal static Entity Find(int handle) => Entities.FirstOrDefault(e => e.Handle == handle);

        // Roads are the lines x = 100k and y = 100k, 10 m wide.
        static float NearestLine(float v) => (float)System.Math.Round(v / 100f) * 100f;

        internal static bool IsOnRoad(Vector3 p) =>
            System.Math.Min(System.Math.Abs(p.X - NearestLine(p.X)), System.Math.Abs(p.Y - NearestLine(p.Y))) <= 5f;

        /// <summary>The nearest point that lies the given distance from a road's centre line.</summary>
        internal static Vector3 NearRoad(Vector3 p, float distance)
        {
            float dx = p.X - NearestLine(p.X), dy = p.Y - NearestLine(p.Y);
            if (System.Math.Abs(dx) <= System.Math.Abs(dy))
                return new Vector3(NearestLine(p.X) + (dx < 0 ? -distance : distance), p.Y, GroundZ);
            return new Vector3(p.X, NearestLine(p.Y) + (dy < 0 ? -distance : distance), GroundZ);
        }
    }

    internal sealed class CameraState
    {
        internal Vector3 Position;
    }
}
