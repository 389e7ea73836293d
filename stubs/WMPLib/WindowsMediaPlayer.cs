// Stand-in for the Windows Media Player interop library (WMPLib). It plays no sound: each call
// sets the play state and prints a line, led by the game time, naming the file.
using System.IO;

namespace WMPLib
{
    public enum WMPPlayState
    {
        wmppsStopped = 1,
        wmppsPaused = 2,
        wmppsPlaying = 3,
    }

    public class WindowsMediaPlayer
    {
        public WindowsMediaPlayer()
        {
            controls = new Controls(this);
        }

        public string URL { get; set; } = "";
        public Settings settings { get; } = new Settings();
        public Controls controls { get; }
        public WMPPlayState playState { get; internal set; }

        public void close()
        {
            playState = 0;
        }

        public sealed class Settings
        {
            public int volume { get; set; } = 50;
        }

        public sealed class Controls
        {
            readonly WindowsMediaPlayer player;

            internal Controls(WindowsMediaPlayer player)
            {
                this.player = player;
            }

            public void play() => Set(WMPPlayState.wmppsPlaying, "play");

            public void pause() => Set(WMPPlayState.wmppsPaused, "pause");

            public void stop() => Set(WMPPlayState.wmppsStopped, "stop");

            void Set(WMPPlayState state, string action)
            {
                player.playState = state;
                GTA.Host.Print("media player " + action + ": " + Path.GetFileName(player.URL));
            }
        }
    }
}
