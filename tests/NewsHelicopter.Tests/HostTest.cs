using System;
using System.IO;
using System.Linq;
using GTA;
using Xunit;

// The stand-in's world is static: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NewsHelicopter.Tests
{
    /// <summary>
    /// Runs the built mod in the ScriptHookVDotNet3 stand-in's domain and drives it with the host's
    /// commands, as the host program does.
    /// </summary>
    public abstract class HostTest
    {
        /// <summary>
        /// A news helicopter chasing the player, who drives a car; its camera is attached.
        /// </summary>
        protected const string Spawned = "wanted 3;seen on;vehicle car;wait 33";

        private static readonly string dll = Path.Combine(AppContext.BaseDirectory, "NewsHelicopter.dll");

        protected static string Log => string.Join("\n", ScriptDomain.Log);

        protected static Vehicle Heli => ScriptDomain.NewsHelicopter;

        protected static Camera Shown => ScriptCameraDirector.RenderingCam;

        protected static string Status => ScriptDomain.Status();

        /// <summary>
        /// Resets the world and loads the mod with the shipped ini, but for the "Key=value" changes.
        /// </summary>
        protected static void Start(params string[] changes)
        {
            ScriptDomain.Reset();
            Me.WantedLevel = 0;
            string ini = Path.ChangeExtension(dll, ".ini");
            string shipped = File.ReadAllText(ini);
            try
            {
                File.WriteAllLines(ini, shipped.Split('\n').Select(
                    line => changes.FirstOrDefault(change => line.StartsWith(change.Split('=')[0] + "=")) ?? line));
                ScriptDomain.Load(dll);
            }
            finally
            {
                File.WriteAllText(ini, shipped);
            }
        }

        /// <summary>
        /// Host commands separated by ';'.
        /// </summary>
        protected static void Run(string commands)
        {
            foreach (string command in commands.Split(';'))
            {
                Host.Program.Execute(command);
            }
        }

        protected static int Count(string text) => ScriptDomain.Log.Count(line => line.Contains(text));

        protected static string Last(string text) => ScriptDomain.Log.Last(line => line.Contains(text));
    }
}
