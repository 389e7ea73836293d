// Stand-in for ScriptHookVDotNet's Game and Player: the clock, the pause menu, the keyboard and
// the player, as the stand-in host holds them.
using System.Windows.Forms;

namespace GTA
{
    public static class Game
    {
        public static Player Player => Host.Player;

        /// <summary>Milliseconds of game time, 16 a frame, counted from 0.</summary>
        public static int GameTime => Host.GameTime;

        public static bool IsPaused => Host.Paused;

        public static float TimeScale
        {
            get => Host.TimeScale;
            set => Host.SetTimeScale(value);
        }

        public static bool IsKeyPressed(Keys key) => Host.KeysDown.Contains(key);
    }

    public sealed class Player
    {
        internal Player()
        {
        }

        public Ped Character => Host.PlayerPed;

        /// <summary>The player's index, not his ped's handle.</summary>
        public int Handle => 0;

        /// <summary>A flag of the player's own, apart from his ped's IsInvincible.</summary>
        public bool IsInvincible { get; set; }

        public int WantedLevel { get; set; }
    }
}
