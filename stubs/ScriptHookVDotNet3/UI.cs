// Stand-in for the script host's GTA.UI and Scaleform: what the mod draws and posts is logged
// with the game time by ScriptDomain, and help text lasts its duration.
using System;
using System.Linq;

namespace GTA
{
    public sealed class Scaleform : IDisposable
    {
        private readonly string name;
        private readonly long requestFrame;
        private bool disposed;

        private Scaleform(string name)
        {
            this.name = name;
            requestFrame = ScriptDomain.frame;
        }

        /// <summary>
        /// Only the game's "breaking_news" movie is known.
        /// </summary>
        public bool IsValid => name == "breaking_news" && !disposed;

        /// <summary>
        /// A valid movie has loaded one frame after it was requested.
        /// </summary>
        public bool IsLoaded => IsValid && ScriptDomain.frame > requestFrame;

        public static Scaleform RequestMovie(string name)
        {
            ScriptDomain.Write("scaleform " + name + " requested");
            return new Scaleform(name);
        }

        public void CallFunction(string function, params object[] arguments) =>
            ScriptDomain.Write(name + "." + function + "(" + string.Join(", ", arguments.Select(a => a is string ? "\"" + a + "\"" : Convert.ToString(a, System.Globalization.CultureInfo.InvariantCulture))) + ")");

        public void Render2D()
        {
            if (IsLoaded)
            {
                ScriptDomain.overlayDraws++;
            }
        }

        public void Dispose()
        {
            disposed = true;
            ScriptDomain.Write("scaleform " + name + " disposed");
        }
    }
}

namespace GTA.UI
{
    public sealed class FeedPost
    {
        public void Delete() => ScriptDomain.Write("ticker deleted");
    }

    public static class Notification
    {
        public static FeedPost PostTicker(string message, bool isImportant, bool cacheMessage = true)
        {
            ScriptDomain.Write("ticker: " + message);
            return new FeedPost();
        }
    }

    public static class Screen
    {
        public static bool IsHelpTextDisplayed => ScriptDomain.helpText != null &&
            (ScriptDomain.helpTextUntil < 0 || ScriptDomain.GameTime < ScriptDomain.helpTextUntil);

        /// <summary>
        /// A negative duration shows the text until it is cleared.
        /// </summary>
        public static void ShowHelpText(string helpText, int duration = -1)
        {
            ScriptDomain.helpText = helpText;
            ScriptDomain.helpTextUntil = duration < 0 ? -1 : ScriptDomain.GameTime + duration;
            ScriptDomain.Write("help text: " + helpText);
        }

        public static void ClearHelpText()
        {
            ScriptDomain.helpText = null;
            ScriptDomain.Write("help text cleared");
        }

        public static void ShowSubtitle(string message, int duration = 2500) => ScriptDomain.Write("subtitle: " + message);
    }
}
