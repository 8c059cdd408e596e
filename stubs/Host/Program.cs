// Stand-in for the script host's part: loads NewsHelicopter.dll and its ini from beside this
// program as the host loads a scripts folder, runs the frames of the ScriptHookVDotNet3
// stand-in's world, and reads one command a line from standard input, printing its log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GTA;
using GTA.Math;

namespace Host
{
    public static class Program
    {
        /// <summary>
        /// The model of each kind of vehicle that the player can be put in; none is on foot.
        /// </summary>
        private static readonly Dictionary<string, string> vehicleModels = new Dictionary<string, string>
        {
            ["none"] = "",
            ["car"] = "sultan",
            ["police"] = "police",
            ["heli"] = "maverick",
            ["plane"] = "luxor",
            ["boat"] = "dinghy",
        };

        public static void Main()
        {
            ScriptDomain.Logged += Console.WriteLine;
            ScriptDomain.Load(Path.Combine(AppContext.BaseDirectory, "NewsHelicopter.dll"));
            string line;
            // Each line runs as one command until input ends or a quit command arrives; unlike the
            // host, frames advance only when a command such as wait or cam runs them, not on their
            // own.
            while ((line = Console.ReadLine()) != null && Execute(line))
            {
            }
        }

        /// <summary>
        /// Runs one command; false at quit.
        /// </summary>
        public static bool Execute(string line)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string argument = words.Length > 1 ? words[1] : "";
            bool on = argument == "on";
            switch (words.Length > 0 ? words[0] : "")
            {
                case "":
                    break;
                case "wait":
                    ScriptDomain.Run(Number(argument));
                    break;
                case "wanted":
                    Me.WantedLevel = (int)Number(argument);
                    Game.Player.Wanted.WantedLevel = Math.Min(Me.WantedLevel, 5);
                    break;
                case "seen":
                    ScriptDomain.PoliceSeePlayer = on;
                    break;
                case "at":
                    Game.Player.Character.Position = new Vector3(Number(argument), Number(words[2]), Number(words[3]));
                    break;
                case "speed":
                    ScriptDomain.SetPlayerSpeed(Number(argument));
                    break;
                case "zone":
                    ScriptDomain.Zone = argument.ToUpperInvariant();
                    break;
                case "vehicle":
                    ScriptDomain.PutPlayerInVehicle(vehicleModels[argument]);
                    break;
                case "cam":
                    ScriptDomain.CinematicCamera = argument == "cinematic";
                    GameplayCamera.FollowPedCamViewMode = argument == "first" ? CamViewMode.FirstPerson : CamViewMode.ThirdPersonMedium;
                    // The game shows the new camera from the next frame.
                    ScriptDomain.Run(ScriptDomain.FrameTime);
                    break;
                case "press":
                    ScriptDomain.Press(Enum.Parse<Control>(argument));
                    break;
                case "release":
                    ScriptDomain.Release(Enum.Parse<Control>(argument));
                    break;
                case "tap":
                    ScriptDomain.Tap(Enum.Parse<Control>(argument));
                    break;
                case "hidden":
                    ScriptDomain.SetPlayerHidden(on);
                    break;
                case "player":
                    ScriptDomain.SetPlayerState(argument == "dead", argument == "arrested");
                    break;
                case "mission":
                    ScriptDomain.MissionActive = on;
                    break;
                case "destroy":
                    ScriptDomain.Destroy(ScriptDomain.NewsHelicopter);
                    break;
                case "kill":
                    ScriptDomain.Destroy(ScriptDomain.NewsHelicopter.Driver);
                    break;
                case "status":
                    Console.WriteLine(ScriptDomain.Status());
                    break;
                case "abort":
                    ScriptDomain.Abort();
                    break;
                case "quit":
                    return false;
                default:
                    Console.WriteLine("unknown command: " + line);
                    break;
            }
            return true;
        }

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
    }
}
