/*
 * Runs the news helicopter script through a scripted host and checks its rules: when a helicopter
 * spawns, what the pilot wears, which headlines fit a wanted level and zone, how sightings are
 * reported, when the helicopter is let go, and how the news view is entered, left and zoomed. Each
 * test passes a settings change to Start, then feeds Run a semicolon-separated script such as
 * "wanted 3;wait 40" and checks Heli, Shown or the Log. The headline test calls ScriptDomain.Reset
 * itself and then sets the wanted level and zone directly instead of using Start.
 */
using System.Collections.Generic;
using System.Linq;
using GTA;
using GTA.Math;
using Xunit;

namespace NewsHelicopter.Tests
{
    /// <summary>
    /// The rules that the jobs rest on.
    /// </summary>
    public class RuleTests : HostTest
    {
        [Theory]
        [InlineData("", "vehicle none", false)]
        [InlineData("CanSpawnWhenPlayerIsOnFoot=true", "vehicle none", true)]
        [InlineData("", "zone jail", false)]
        [InlineData("CanSpawnOnAnyResponseZone=true", "zone jail", true)]
        [InlineData("", "zone oceana", false)]
        [InlineData("", "vehicle boat", false)]
        [InlineData("CanSpawnWhenPlayerIsOnBoat=true", "vehicle boat;zone oceana", true)]
        [InlineData("", "vehicle heli", false)]
        [InlineData("CanSpawnWhenPlayerIsOnHelicopter=true", "vehicle heli", true)]
        [InlineData("", "vehicle plane", false)]
        [InlineData("CanSpawnWhenPlayerIsOnPlane=true", "vehicle plane", true)]
        [InlineData("", "mission on", false)]
        [InlineData("", "wanted 2", false)]
        [InlineData("", "seen off", false)]
        public void SpawnGates(string change, string setup, bool spawns)
        {
            Start(change);
            // Every case begins from a three-star car chase with the player seen, and the setup
            // string then overrides one condition. For example, "vehicle boat;zone oceana" expects
            // a helicopter only with CanSpawnWhenPlayerIsOnBoat turned on.
            Run("wanted 3;seen on;vehicle car;" + setup + ";wait 40");

            Assert.Equal(spawns, Heli != null);
        }

        [Fact]
        public void ThePilotModelNamedByHashGetsItsProp()
        {
            Start("PilotModel=s_m_m_gentransport");
            Run(Spawned);

            // The driver's handle ties the logged native call to this helicopter's own pilot.
            Assert.Contains("native SET_PED_PROP_INDEX(" + Heli.Driver.Handle + ", 0, 1, 0, 0)", Log);
        }

        [Fact]
        public void HeadlineMasksHoldTheLevelAndTheLocation()
        {
            ScriptDomain.Reset();
            Me.WantedLevel = 4;
            ScriptDomain.Zone = "SANDY";
            // These are the headlines expected for a four-star wanted level in SANDY.
            var fourStarFranklinInBlaineCountyOnFoot = new HashSet<string>
            {
                "Police In Pursuit Of Armed Fugitive", "Police In Pursuit of Dangerous Suspect", "Police Chase Armed Fugitive",
                "Police Pursue Reckless Driver", "Dangerous Driver Terrorizes The Streets", "Deranged Maniac On The Loose",
                "Specialist Teams Deployed To Apprehend Suspect", "Police Goes Weapons Free On Deranged Suspect",
                "SWAT Attempts To Take Down Unstable Criminal",
            };
            // Titles draws 400 samples, so set equality expects every allowed headline to turn up
            // among them and nothing else.
            Assert.Equal(fourStarFranklinInBlaineCountyOnFoot, Titles());

            // An unknown geography leaves out the city-only headlines.
            Me.WantedLevel = 7;
            // The same wanted level is then tried in DOWNT, so the missing headline under NOWHERE
            // is down to the zone alone.
            ScriptDomain.Zone = "NOWHERE";
            Assert.DoesNotContain("LS Turns Into Warzone As Army Hunts Down Terrorist", Titles());
            ScriptDomain.Zone = "DOWNT";
            Assert.Contains("LS Turns Into Warzone As Army Hunts Down Terrorist", Titles());
        }

        [Theory]
        [InlineData("", 3)]
        [InlineData("PilotSeeingRange=50", 0)]
        public void SightingsWithinThePilotsRangeAreReportedEvery15Seconds(string change, int reports)
        {
            Start(change);
            // The player stands unseen at 30 0 0 for 40 seconds. With the default range, 3 reports
            // are expected, one per 15 seconds, while the PilotSeeingRange=50 case expects none.
            Run(Spawned + ";seen off;vehicle none;at 30 0 0;wait 40");

            Assert.Equal(reports, Count("police told of the player"));
        }

        [Theory]
        [InlineData("destroy heli")]
        [InlineData("kill pilot")]
        [InlineData("player dead")]
        [InlineData("at 1000 0 0")]
        public void TheHelicopterIsReleased(string command)
        {
            Start();
            Run(Spawned);
            // Kept before the command so that the check applies to the vehicle that was spawned,
            // whatever Heli returns afterwards.
            Vehicle heli = Heli;

            Run(command + ";wait 1");

            Assert.False(heli.IsPersistent);
        }

        [Fact]
        public void ClearedWantedLevelMakesTheCrewFleeAndRemovesTheBlip()
        {
            Start("EnableBlip=true");
            Run(Spawned + ";wanted 0;wait 1");

            // The last task line in the log must send the helicopter fleeing from the player's
            // ped.
            Assert.Contains("task: heli Flee to ped#1", Last(" task"));
            Assert.Matches(@"blip#\d+ deleted", Log);
        }

        [Fact]
        public void ADestroyedHelicopterShowsStaticThenRespawnsAfterItsOwnCooldown()
        {
            Start("TimeForRespawnAfterDestroyed=120");
            // Timeline after destruction: static after 2 seconds, view closed by 16, no helicopter
            // at 86, one back by 131. This fits the 120-second cooldown.
            Run(Spawned + ";cam cinematic;tap VehicleCinCam;destroy heli;wait 2");
            Assert.Contains("breaking_news.SHOW_STATIC(1)", Log);
            Assert.NotNull(Shown);

            Run("wait 14");
            Assert.Null(Shown);
            Assert.Matches(@"camera#\d+ deleted", Log);

            Run("at 2000 0 0;wait 70");
            Assert.Null(Heli);
            Run("wait 45");
            Assert.NotNull(Heli);
        }

        [Fact]
        public void OnFootTheViewIsEnteredOnlyFromFirstPerson()
        {
            Start();
            // In third person, NextCamera leaves the view closed. From first person it opens the
            // view, and a second tap closes it again.
            Run(Spawned + ";vehicle none;wait 1;cam third;tap NextCamera");
            Assert.Null(Shown);

            Run("cam first;tap NextCamera");
            Assert.NotNull(Shown);

            Run("tap NextCamera");
            Assert.Null(Shown);
        }

        [Fact]
        public void TheViewLeavesBeyondTheDisabledDistance()
        {
            Start();
            // A 550-unit move closes the view, yet the helicopter stays persistent, unlike the
            // 1000-unit move that releases it.
            Run(Spawned + ";cam cinematic;tap VehicleCinCam;wait 8;at 550 0 0;wait 1");

            Assert.Null(Shown);
            Assert.True(Heli.IsPersistent);
        }

        [Fact]
        public void AutomaticZoomStaysInBoundsAndChangesByTheMinimumDifference()
        {
            // A very large acquire speed lets each automatic zoom step finish quickly, so 3600
            // frames yield many distinct fields of view.
            Start("AcquireZoomSpeed=100000");
            Run(Spawned + ";cam cinematic;tap VehicleCinCam");
            var zooms = new List<float> { Shown.FieldOfView };
            for (int frame = 0; frame < 120 * 30; frame++)
            {
                ScriptDomain.Run(ScriptDomain.FrameTime);
                if (Shown.FieldOfView != zooms.Last())
                {
                    zooms.Add(Shown.FieldOfView);
                }
            }

            Assert.True(zooms.Count > 5);
            Assert.All(zooms, zoom => Assert.InRange(zoom, 2.5f, 40f));
            // Zip pairs each recorded field of view with the one before it. Each change must be at
            // least 10, with a small float tolerance.
            Assert.All(zooms.Skip(1).Zip(zooms), pair => Assert.True(System.Math.Abs(pair.First - pair.Second) >= 9.999f));
        }

        [Fact]
        public void ManualZoomEasesToTheBoundsAndSnapsOntoThem()
        {
            Start("AcquireZoomSpeed=7");
            Run(Spawned + ";cam cinematic;tap VehicleCinCam;wait 1;press FrontendUp;wait 10;release FrontendUp");
            // Exact equality after 10 seconds of holding shows that the eased zoom snaps onto the
            // bound instead of stopping near it.
            Assert.Equal(2.5f, Shown.FieldOfView);

            Run("press FrontendDown;wait 10;release FrontendDown");
            Assert.Equal(40f, Shown.FieldOfView);
        }

        /// <summary>
        /// Headlines depend on the player's wanted level and ScriptDomain.Zone, and repeated calls
        /// can pick different ones, so the result is gathered as a set.
        /// </summary>
        private static HashSet<string> Titles() =>
            Enumerable.Range(0, 400).Select(_ => ContextualTextController.GetTitle(Game.Player.Character, Vector3.Zero)).ToHashSet();
    }
}
