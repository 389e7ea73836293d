// Stand-in for ScriptHookVDotNet's screen text: help text, subtitles, notifications, tickers and
// text elements are printed as the player would read them.
using System.Drawing;

namespace GTA.UI
{
    public static class Screen
    {
        public static void ShowHelpText(string helpText, int duration = -1, bool beep = true, bool looped = false) =>
            Host.Print("help: " + Host.Plain(helpText));

        public static void ShowSubtitle(string message, int duration = 2500) => Host.Print("subtitle: " + Host.Plain(message));
    }

    public static class Notification
    {
        static int nextHandle;

        public static int Show(string message, bool blinking = false)
        {
            Host.Print("notification: " + Host.Plain(message));
            return ++nextHandle;
        }

        public static int PostTicker(string message, bool isImportant, bool cacheMessage = true)
        {
            Host.Print("ticker: " + Host.Plain(message));
            return ++nextHandle;
        }
    }

    public enum Font
    {
        HouseScript = 1,
    }

    /// <summary>Drawing prints the caption whenever it differs from the one drawn last.</summary>
    public sealed class TextElement
    {
        string drawn;

        public TextElement(string caption, Point position, float scale)
        {
            Caption = caption;
            Position = position;
            Scale = scale;
        }

        public string Caption { get; set; }
        public Point Position { get; set; }
        public float Scale { get; set; }
        public Font Font { get; set; }
        public bool Outline { get; set; }
        public Color Color { get; set; }

        public void Draw()
        {
            // Instead of drawing on screen on every call as the game does, this stub only prints a
            // caption that changed.
            if (Caption != drawn) Host.Print("text: " + Host.Plain(Caption));
            drawn = Caption;
        }
    }
}
