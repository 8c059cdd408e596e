/*
 * Each test resets the static world and loads the built mod through Start, optionally changing ini
 * keys, then drives it with host commands through Run. The assertions read the world's log, the
 * status text, the news helicopter and the camera being rendered. Start must come before Run,
 * because Start resets the world. The last test instead resets the world and creates the Renderer
 * directly.
 */
using System.Linq;
using GTA;
using GTA.Math;
using Xunit;

namespace NewsHelicopter.Tests
{
    /// <summary>
    /// One test for each job of the mod, through Main as the host runs it.
    /// </summary>
    public class JobTests : HostTest
    {
        /// <summary>
        /// Each ini change makes a model invalid; "PilotModel=" leaves the value empty. The mod
        /// must post a red ticker and leave no script running.
        /// </summary>
        [Theory]
        [InlineData("HeliModel=sultan", "Helicopter Model selected is not a valid helicopter model!")]
        [InlineData("PilotModel=", "Pilot Model selected is not a valid ped model!")]
        public void StartAbortsOnAnInvalidModel(string change, string ticker)
        {
            Start(change);

            Assert.Contains("ticker: ~h~~w~News Helicopter: ~r~" + ticker, Log);
            Assert.Empty(ScriptDomain.Scripts);
        }

        [Fact]
        public void SpawnsTheCrewedHelicopter250MetresAway()
        {
            Start("EnableBlip=true");
            Run("wanted 3;seen on;vehicle car;wait 31.04");

            // The offset from the player must be 250 m horizontally and 100 m vertically, each
            // checked to one decimal place.
            Vector3 offset = Heli.Position - Game.Player.Character.Position;
            Assert.Equal(250f, new Vector3(offset.X, offset.Y, 0f).Length(), 1);
            Assert.Equal(100f, offset.Z, 1);
            // Counts log lines reporting something created in this helicopter.
            Assert.Equal(4, Count("created in " + Heli));
            Assert.Contains(Heli + " livery ", Log);
            Assert.Matches(@"blip#\d+ added on ped", Log);
            Assert.Contains("task: heli Circle to ped#1 (player_one) speed 30 reached 75 min height 75", Log);
            // Scripts[0] is the first script created, Main, as the abort test's order shows; it
            // ticks every 1000 ms.
            Assert.Equal(1000, ScriptDomain.Scripts[0].Interval);
            Assert.DoesNotContain("ticker", Log);
        }

        [Fact]
        public void LosesThePlayerThenChasesAgain()
        {
            Start();
            // The player enters the camera view, leaves police sight and moves to (100, 0, 0). The
            // helicopter then switches to a GoTo sequence toward that point, and the camera zooms
            // to 40 degrees.
            Run(Spawned + ";cam cinematic;tap VehicleCinCam;seen off;at 100 0 0;wait 8");

            Assert.Contains("task sequence: heli GoTo", Log);
            Assert.Matches(@"points at \(100\.0, 0\.0, 0\.0\)", Log);
            Assert.Equal(40f, Shown.FieldOfView);

            Run("seen on;wait 1");

            // Last returns the latest log line containing " task", so the current task must be
            // Circle again.
            Assert.Contains("task: heli Circle to ped#1", Last(" task"));
        }

        [Fact]
        public void RefuelsThenComesBackAfterTheRespawnTime()
        {
            Start("EnableBlip=true");
            Run(Spawned + ";wait 180");
            Vehicle first = Heli;

            // A fleeing helicopter is not persistent. Step therefore deletes it once it is over
            // 500 m from a player who is not inside it, which the next wait shows.
            Assert.False(first.IsPersistent);
            Assert.Contains("task: heli Flee to ped#1", Last(" task"));
            Assert.DoesNotMatch(@"blip#\d+ deleted", Log);

            Run("wait 20");
            Assert.False(first.Exists());
            Run("wait 270");
            Assert.Null(Heli);
            Run("wait 30");
            Assert.NotNull(Heli);
        }

        [Fact]
        public void TheCameraViewIsEnteredAndLeftWithTheCinematicButton()
        {
            Start();
            Run(Spawned + ";cam cinematic;tap VehicleCinCam;wait 1");

            Assert.NotNull(Shown);
            Assert.Matches("SET_TEXT\\(\"[^\"]+\", \"\"\\)", Log);
            Assert.Contains("SET_SCROLL_TEXT(0, 0, \"Live Breaking News\")", Log);
            Assert.Contains("HUD hidden True overlay drawn True", Status);
            Assert.Contains("Exit Helicopter View", Last("help text: "));

            // Over 31 s the scroll text must be redisplayed at least twice.
            Run("wait 31");
            Assert.True(Count("DISPLAY_SCROLL_TEXT(1, ") >= 2);

            Run("tap VehicleCinCam");
            Assert.Null(Shown);
        }

        [Fact]
        public void TheControlsZoomAndToggleAutomaticZoomAndTheOverlay()
        {
            Start();
            // FrontendUp is held for 2 s (60 frames), so the field of view narrows to between 2.5
            // and 15.
            Run(Spawned + ";cam cinematic;tap VehicleCinCam;wait 1;press FrontendUp;wait 2;release FrontendUp");

            Assert.InRange(Shown.FieldOfView, 2.5f, 15f);
            Assert.Contains("Enable Automatic Zoom", Last("help text: "));

            Run("tap FrontendLeft");
            Assert.Contains("Disable Automatic Zoom", Last("help text: "));

            // Waiting 0.1 s runs 3 frames. Step resets overlayDraws every frame, so Status shows
            // whether the overlay was drawn in the last frame.
            Run("tap FrontendRight;wait 0.1");
            Assert.Contains("Enable News Overlay", Last("help text: "));
            Assert.Contains("overlay drawn False", Status);
        }

        [Fact]
        public void TheHeadlineFitsThePoliceModsLevelAndZone()
        {
            Start();
            Run("wanted 8;zone SANDY;seen on;vehicle car;wait 33");

            string[] fitting =
            {
                "San Andreas In State Of Emergency", "Man Hunt For Most Wanted Criminal In The US",
                "National Guard Hunts Down Armed Terrorist", "United States Under Terrorist Attack",
                "Armed Lunatic Terrorizes San Andreas",
            };
            Assert.Contains(Last("SET_TEXT").Split('"')[1], fitting);
        }

        [Fact]
        public void DebugModePostsTickersAndTheTimeToTheNextAttempt()
        {
            Start("DebugMode=true");
            Run(Spawned);

            Assert.Contains("subtitle: Time remaining for attempt: ", Log);
            Assert.Contains("ticker: Created news helicopter at location", Log);
            Assert.Contains("ticker: Attached camera to vehicle", Log);
        }

        [Fact]
        public void AbortCleansUpAndAbortsTheRenderer()
        {
            Start("EnableBlip=true");
            Run(Spawned + ";cam cinematic;tap VehicleCinCam");
            // The Renderer exists only after the camera view is entered.
            Assert.Equal(new[] { "Main", "Renderer" }, ScriptDomain.Scripts.Select(s => s.GetType().Name));

            // The host aborts every script as it unloads them; Main takes the Renderer with it.
            ScriptDomain.Scripts[0].Abort();

            Assert.Empty(ScriptDomain.Scripts);
            // Aborting Main alone must remove both scripts, release the helicopter, stop the
            // camera view and dispose the overlay.
            Assert.False(Heli.IsPersistent);
            Assert.Null(Shown);
            Assert.Matches(@"blip#\d+ deleted", Log);
            Assert.Matches(@"camera#\d+ deleted", Log);
            Assert.Contains("scaleform breaking_news disposed", Log);
        }

        [Fact]
        public void TheRendererRunsTheFirstActionOfAKeyAndPausesWhileEmpty()
        {
            // No mod is loaded here. InstantiateScript's constructor adds the Renderer to the
            // world's scripts.
            ScriptDomain.Reset();
            var renderer = Script.InstantiateScript<Renderer>();
            int first = 0;
            int second = 0;

            renderer.AddActionTick(1, () => first++);
            renderer.AddActionTick(1, () => second++);
            // One second is 30 frames. The first action ticks each frame, while the second, added
            // under the same key, never runs.
            ScriptDomain.Run(1);
            Assert.Equal(30, first);
            Assert.Equal(0, second);

            renderer.RemoveActionTick(1);
            ScriptDomain.Run(0.1);
            // Once its last action is removed, the Renderer pauses itself.
            Assert.True(renderer.IsPaused);

            renderer.AddActionTick(2, () => second++);
            Assert.False(renderer.IsPaused);
            ScriptDomain.Run(0.1);
            // Adding an action resumes the Renderer, and 0.1 s is 3 more frames, so second reaches
            // 3.
            Assert.Equal(3, second);
        }
    }
}
