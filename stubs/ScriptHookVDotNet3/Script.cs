// Stand-in for the script host's scripts, settings, game and player API, over the simulated world
// of ScriptDomain.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GTA.Math;

namespace GTA
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ScriptAttributes : Attribute
    {
        /// <summary>
        /// The host does not create this script by itself.
        /// </summary>
        public bool NoDefaultInstance { get; set; }
    }

    public abstract class Script
    {
        private ScriptSettings settings;
        internal long nextTick;

        protected Script()
        {
            ScriptDomain.scripts.Add(this);
            ScriptDomain.Write("script " + GetType().Name + " created");
        }

        public event EventHandler Tick;

        public event EventHandler Aborted;

        /// <summary>
        /// Milliseconds between ticks; 0 ticks every frame.
        /// </summary>
        public int Interval { get; set; }

        public bool IsPaused { get; private set; }

        /// <summary>
        /// The ini file of the script's assembly, beside it.
        /// </summary>
        public ScriptSettings Settings => settings ??= ScriptSettings.Load(Path.ChangeExtension(GetType().Assembly.Location, ".ini"));

        public void Pause()
        {
            if (!IsPaused)
            {
                IsPaused = true;
                ScriptDomain.Write("script " + GetType().Name + " paused");
            }
        }

        public void Resume()
        {
            if (IsPaused)
            {
                IsPaused = false;
                ScriptDomain.Write("script " + GetType().Name + " resumed");
            }
        }

        /// <summary>
        /// Stops the script: Aborted is raised once and the script no longer ticks.
        /// </summary>
        public void Abort()
        {
            if (ScriptDomain.scripts.Remove(this))
            {
                ScriptDomain.Write("script " + GetType().Name + " aborted");
                Aborted?.Invoke(this, EventArgs.Empty);
            }
        }

        public static T InstantiateScript<T>() where T : Script => Activator.CreateInstance<T>();

        /// <summary>
        /// Lets one frame of game time pass before the calling script goes on.
        /// </summary>
        public static void Yield() => ScriptDomain.Step(false);

        internal void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);
    }

    public sealed class ScriptSettings
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads "[section]" and "key=value" lines; a missing file gives no values.
        /// </summary>
        public static ScriptSettings Load(string path)
        {
            var result = new ScriptSettings();
            string section = "";
            foreach (string raw in File.Exists(path) ? File.ReadAllLines(path) : Array.Empty<string>())
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                }
                else if (equals > 0)
                {
                    result.values[section + "/" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
            return result;
        }

        /// <summary>
        /// False and the default value when the key is missing or its value does not parse.
        /// </summary>
        public bool TryGetValue<T>(string section, string name, out T value)
        {
            value = default;
            if (!values.TryGetValue(section + "/" + name, out string text))
            {
                return false;
            }
            try
            {
                value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }

    public static class Game
    {
        /// <summary>
        /// One object for the whole run.
        /// </summary>
        public static Player Player { get; } = new Player();

        public static int GameTime => ScriptDomain.GameTime;

        public static float LastFrameTime => ScriptDomain.FrameTime;

        public static float FPS => 1f / ScriptDomain.FrameTime;

        public static bool IsMissionActive => ScriptDomain.MissionActive;

        public static bool IsControlPressed(Control control) => ScriptDomain.pressed.Contains(control);

        public static bool IsControlJustReleased(Control control) =>
            ScriptDomain.wasPressed.Contains(control) && !ScriptDomain.pressed.Contains(control);

        public static bool IsEnabledControlPressed(Control control) => !ScriptDomain.IsDisabled(control) && IsControlPressed(control);

        public static bool IsEnabledControlJustReleased(Control control) => !ScriptDomain.IsDisabled(control) && IsControlJustReleased(control);

        /// <summary>
        /// As in the game, the disable holds for this frame and the next.
        /// </summary>
        public static void DisableControlThisFrame(Control control) => ScriptDomain.disabledFrame[control] = ScriptDomain.frame;
    }

    public sealed class Player
    {
        internal bool arrested;

        public int Handle => 1;

        public Ped Character { get; private set; }

        public bool IsPlaying => Character.IsAlive;

        public Wanted Wanted { get; private set; }

        internal void Reset(Ped character)
        {
            Character = character;
            arrested = false;
            Wanted = new Wanted();
        }
    }

    public sealed class Wanted
    {
        public int WantedLevel { get; set; }

        public Vector3 LastPositionSpottedByPolice { get; internal set; }

        public void ReportPoliceSpottingPlayer()
        {
            LastPositionSpottedByPolice = Game.Player.Character.Position;
            ScriptDomain.Write("police told of the player at " + LastPositionSpottedByPolice);
        }
    }

    public static class World
    {
        /// <summary>
        /// Null for a model that is not in the game.
        /// </summary>
        public static Vehicle CreateVehicle(Model model, Vector3 position, float heading = 0f)
        {
            if (!model.IsInCdImage)
            {
                return null;
            }
            var vehicle = new Vehicle(model) { position = position, heading = heading };
            ScriptDomain.Write(vehicle + " created at " + position);
            return vehicle;
        }

        public static string GetZoneDisplayName(Vector3 position) => ScriptDomain.Zone;
    }
}
