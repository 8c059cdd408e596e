// Stand-in for the game and its script host: not part of the script host's API. This class holds
// the one small simulated world behind the API classes of this folder, loads a scripts assembly,
// runs its frames, and is how the host program and the tests drive that world and read its log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using GTA.Math;
using GTA.Native;

namespace GTA
{
    public static class ScriptDomain
    {
        /// <summary>
        /// One frame is 1/30 s of game time.
        /// </summary>
        public const float FrameTime = 1f / 30f;

        private static readonly List<string> log = new List<string>();
        internal static readonly List<Script> scripts = new List<Script>();
        internal static readonly List<PoolObject> objects = new List<PoolObject>();
        internal static readonly HashSet<Control> held = new HashSet<Control>();
        internal static HashSet<Control> pressed = new HashSet<Control>();
        internal static HashSet<Control> wasPressed = new HashSet<Control>();
        internal static readonly Dictionary<Control, long> disabledFrame = new Dictionary<Control, long>();
        internal static readonly HashSet<Hash> frameNatives = new HashSet<Hash>();
        internal static long frame;
        internal static int nextHandle;
        internal static int overlayDraws;
        internal static bool renderingScriptCamera;
        internal static string helpText;
        internal static long helpTextUntil;

        /// <summary>
        /// Every line that the world has logged since the last reset.
        /// </summary>
        public static IReadOnlyList<string> Log => log;

        /// <summary>
        /// Raised with each line as it is logged; the host prints it.
        /// </summary>
        public static event Action<string> Logged;

        public static IReadOnlyList<Script> Scripts => scripts;

        public static int GameTime { get; private set; }

        public static bool PoliceSeePlayer { get; set; }

        public static bool MissionActive { get; set; }

        /// <summary>
        /// The zone code that the world reports where the player is.
        /// </summary>
        public static string Zone { get; set; }

        /// <summary>
        /// Whether the player has the cinematic camera on.
        /// </summary>
        public static bool CinematicCamera { get; set; }

        static ScriptDomain() => Reset();

        /// <summary>
        /// Drops every script, object and log line and puts the player back on foot, alive, not
        /// wanted and seen by no one at the origin. Game.Player stays the same object.
        /// </summary>
        public static void Reset()
        {
            log.Clear();
            scripts.Clear();
            objects.Clear();
            held.Clear();
            pressed = new HashSet<Control>();
            wasPressed = new HashSet<Control>();
            disabledFrame.Clear();
            frameNatives.Clear();
            frame = 0;
            nextHandle = 0;
            GameTime = 0;
            overlayDraws = 0;
            renderingScriptCamera = false;
            helpText = null;
            PoliceSeePlayer = false;
            MissionActive = false;
            Zone = "DOWNT";
            CinematicCamera = false;
            GameplayCamera.FollowPedCamViewMode = CamViewMode.ThirdPersonMedium;
            Game.Player.Reset(new Ped("player_one"));
        }

        /// <summary>
        /// Loads a scripts assembly as the host does and creates each of its scripts that is not
        /// marked NoDefaultInstance.
        /// </summary>
        public static void Load(string assemblyPath)
        {
            var assembly = Assembly.LoadFrom(assemblyPath);
            foreach (var type in assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Script)) && !t.IsAbstract))
            {
                var attributes = type.GetCustomAttribute<ScriptAttributes>();
                if (attributes == null || !attributes.NoDefaultInstance)
                {
                    Activator.CreateInstance(type);
                }
            }
        }

        /// <summary>
        /// Runs frames for the given seconds of game time.
        /// </summary>
        public static void Run(double seconds)
        {
            for (int i = (int)System.Math.Round(seconds / FrameTime); i > 0; i--)
            {
                Step(true);
            }
        }

        /// <summary>
        /// Unloads the scripts: each gets Aborted.
        /// </summary>
        public static void Abort()
        {
            foreach (var script in scripts.ToList())
            {
                script.Abort();
            }
        }

        public static void Press(Control control) => held.Add(control);

        public static void Release(Control control) => held.Remove(control);

        /// <summary>
        /// The control is pressed for one frame and released in the next.
        /// </summary>
        public static void Tap(Control control)
        {
            Press(control);
            Step(true);
            Release(control);
            Step(true);
        }

        /// <summary>
        /// Puts the player on foot (null) or in a new vehicle of the model, in the driver's seat.
        /// </summary>
        public static void PutPlayerInVehicle(Model model)
        {
            Ped ped = Game.Player.Character;
            Vehicle old = ped.CurrentVehicle;
            Vector3 position = ped.Position;
            old?.seats.Remove(VehicleSeat.Driver);
            ped.vehicle = null;
            ped.Position = position;
            if (model.IsInCdImage)
            {
                var vehicle = World.CreateVehicle(model, position, ped.Heading);
                vehicle.seats[VehicleSeat.Driver] = ped;
                ped.vehicle = vehicle;
            }
        }

        public static void SetPlayerSpeed(float speed) => Game.Player.Character.Speed = speed;

        public static void SetPlayerHidden(bool hidden) => Game.Player.Character.hidden = hidden;

        /// <summary>
        /// Sets the player dead, alive (which also ends an arrest) or arrested.
        /// </summary>
        public static void SetPlayerState(bool dead, bool arrested)
        {
            Game.Player.Character.dead = dead;
            Game.Player.arrested = arrested;
            Write("player " + (dead ? "dead" : arrested ? "being arrested" : "alive"));
        }

        /// <summary>
        /// Destroys a vehicle or kills a ped where it is.
        /// </summary>
        public static void Destroy(Entity entity)
        {
            entity.dead = true;
            Write(entity + (entity is Vehicle ? " destroyed" : " killed"));
        }

        /// <summary>
        /// The news helicopter: the last helicopter created that the player is not in.
        /// </summary>
        public static Vehicle NewsHelicopter => objects.OfType<Vehicle>().LastOrDefault(
            v => v.Exists() && v.Model.IsHelicopter && v != Game.Player.Character.CurrentVehicle);

        internal static void Write(string text)
        {
            string line = string.Format(CultureInfo.InvariantCulture, "[{0,8:0.000}] {1}", GameTime / 1000.0, text);
            log.Add(line);
            Logged?.Invoke(line);
        }

        internal static bool IsDisabled(Control control) =>
            disabledFrame.TryGetValue(control, out long disabled) && disabled >= frame - 1;

        /// <summary>
        /// One frame: time passes, controls are read, the world moves, then the scripts tick
        /// (not while a script yields).
        /// </summary>
        internal static void Step(bool tickScripts)
        {
            frame++;
            GameTime = (int)(frame * 1000 / 30);
            wasPressed = pressed;
            pressed = new HashSet<Control>(held);
            frameNatives.Clear();
            overlayDraws = 0;
            Player player = Game.Player;
            if (PoliceSeePlayer && player.Wanted.WantedLevel > 0)
            {
                player.Wanted.LastPositionSpottedByPolice = player.Character.Position;
            }
            foreach (var vehicle in objects.OfType<Vehicle>().Where(v => v.Exists()).ToList())
            {
                vehicle.Fly();
                if (!vehicle.IsPersistent && vehicle != player.Character.CurrentVehicle &&
                    vehicle.Position.DistanceTo(player.Character.Position) > 500f)
                {
                    Write("game cleared " + vehicle + " and the peds in it");
                    foreach (var ped in vehicle.seats.Values)
                    {
                        ped.deleted = true;
                    }
                    vehicle.deleted = true;
                }
            }
            if (!tickScripts)
            {
                return;
            }
            foreach (var script in scripts.ToList())
            {
                if (scripts.Contains(script) && !script.IsPaused && GameTime >= script.nextTick)
                {
                    script.RaiseTick();
                    script.nextTick = GameTime + script.Interval;
                }
            }
        }

        /// <summary>
        /// The player, the news helicopter, its crew and task, the blip, the camera and what shows.
        /// </summary>
        public static string Status()
        {
            var text = new StringBuilder();
            Player player = Game.Player;
            Ped ped = player.Character;
            text.AppendLine($"player: {ped.Position} speed {ped.Speed} zone {Zone} wanted {player.Wanted.WantedLevel}" +
                $" seen {PoliceSeePlayer} {(ped.IsInVehicle() ? "in " + ped.CurrentVehicle : "on foot")}" +
                $" playing {player.IsPlaying} arrested {player.arrested} hidden {ped.hidden} mission {MissionActive}");
            Vehicle heli = NewsHelicopter;
            if (heli == null)
            {
                text.AppendLine("helicopter: none");
            }
            else
            {
                text.AppendLine($"helicopter: {heli} at {heli.Position} {heli.Position.DistanceTo(ped.Position):0.0} m away" +
                    $" alive {heli.IsAlive} persistent {heli.IsPersistent} livery {heli.Mods.Livery}");
                foreach (var seat in heli.seats)
                {
                    text.AppendLine($"  {seat.Key}: {seat.Value} alive {seat.Value.IsAlive} task {seat.Value.mission?.ToString() ?? "none"}");
                }
            }
            foreach (var blip in objects.OfType<Blip>().Where(b => b.Exists()))
            {
                text.AppendLine($"blip: {blip} \"{blip.Name}\" on {blip.entity}");
            }
            foreach (var camera in objects.OfType<Camera>().Where(c => c.Exists()))
            {
                text.AppendLine($"camera: {camera} at {camera.Position} fov {camera.FieldOfView:0.00} active {camera.IsActive} pointing at {camera.target ?? "nothing"}");
            }
            string showing = ScriptCameraDirector.RenderingCam?.ToString() ?? (CinematicCamera ? "cinematic camera" : "gameplay camera " + GameplayCamera.FollowPedCamViewMode);
            text.AppendLine($"showing: {showing}; HUD hidden {frameNatives.Contains(Hash.HIDE_HUD_AND_RADAR_THIS_FRAME)}" +
                $" overlay drawn {overlayDraws > 0} help text {(GTA.UI.Screen.IsHelpTextDisplayed ? "\"" + helpText + "\"" : "none")}");
            text.Append("scripts: " + string.Join(", ", scripts.Select(s => s.GetType().Name + (s.IsPaused ? " (paused)" : $" (every {s.Interval} ms)"))));
            return text.ToString();
        }
    }
}
