/*
 * Spawns a news helicopter crewed by scripted peds while the player is wanted, has it chase or
 * search for the player, and offers a live camera view from it with a breaking-news overlay.
 * OnTick runs every 15 seconds when idle and every second while a helicopter, camera or spawn is
 * pending; it refreshes the player's state, runs UpdateAI to drive the crew's tasks, then
 * UpdateCamera to manage the camera, and finally decides whether to spawn. Work that must happen
 * every frame (camera rendering, zoom easing, key handling) is registered as actions on a separate
 * Renderer script under numeric slots and removed by the same slots. The methods share state
 * through fields: the current TaskType, game-time deadlines in milliseconds and the camera flags.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using GTA;
using GTA.UI;
using GTA.Math;
using GTA.Native;
using TalleNia.Helpers;

namespace NewsHelicopter
{
    /// <summary>
    /// Built once by the script host; the constructor reads the settings and can abort the script
    /// before any tick runs.
    /// </summary>
    public class Main : Script
    {
        /// <summary>
        /// Cached once for the whole script; the player's ped is re-read each tick into playerPed
        /// because it can change.
        /// </summary>
        private static readonly Player player = Game.Player;
        /// <summary>
        /// Public and static so other code can read it; every debug notification in this class
        /// passes it as the flag that enables the message.
        /// </summary>
        public static bool Debug = false;
        /// <summary>
        /// Tracks what the helicopter camera is aimed at, so SetCamera only re-aims when the task
        /// changes.
        /// </summary>
        public enum CameraPointing
        {
            None,
            Player,
            LastSeenLocation
        }
        /// <summary>
        /// The crew's current behaviour as set by UpdateAI; None and Fleeing make UpdateCamera
        /// destroy the camera.
        /// </summary>
        public enum TaskType
        {
            None,
            ChasePlayer,
            LostPlayer,
            Fleeing,
        }
        /// <summary>
        /// Scrolling headlines; each one is loaded into the overlay in list order, so its position
        /// in the list is the index used to show it.
        /// </summary>
        private readonly List<string> subtitles = new List<string>(new string[] {
            "Globopol sting leads to car chase through Los Santos",
            "Police find missing submarine and unrefined Uranium intact",
            "Clay \"PG\" Jackson states \"I am not an Epsilonist\" at opening of Epsilonist Creche",
            "Chinese feel buyer's remorse after acquiring last piece of U.S. economy",
            "New video game fails to shock even most skitish politician",
            "4 of 6 Gays polled don't want to get Married anyway" });
        // Core Settings
        private readonly bool hideHUD = true;
        /// <summary>
        /// These five flags come from the "CanSpawn…" and "CanSpawnOnAnyResponseZone" settings, and
        /// each one, when true, skips one check in IsZoneAndStatusValidForSpawn.
        /// </summary>
        private readonly bool ignoreOnVehicleCheck;
        private readonly bool ignoreOnHeliCheck;
        private readonly bool ignoreOnPlaneCheck;
        private readonly bool ignoreOnBoatCheck;
        private readonly bool ignoreRestrictedZoneCheck;
        private readonly bool applyBlip;
        /// <summary>
        /// Whole-second durations below are multiplied by 1000 before they are compared with
        /// Game.GameTime, which is in milliseconds.
        /// </summary>
        private readonly int minWantedLevel = 3;
        private readonly int timeBetweenSpawnAttempts = 30;
        private readonly int timeDestroyCamera = 15;
        private readonly int spawnProbability = 100;
        private readonly int respawnTime = 300;
        private readonly int respawnTimeAfterDestroyed = 300;
        private readonly int refuelTime = 180;
        private readonly int timeForReportPolice = 15;
        private readonly int timeToChangeSubtitle = 30;
        private readonly int minTimeToChangeZoom = 5;
        private readonly int maxTimeToChangeZoom = 15;
        /// <summary>
        /// Zoom values are camera field-of-view angles, so a smaller value shows a tighter, closer
        /// picture; this one is the easing speed per second.
        /// </summary>
        private readonly float zoomAcquireSpeed = 7.5f;
        private readonly float defaultCameraZoom = 25f;
        private readonly float minCameraZoom = 2.5f;
        private readonly float maxCameraZoom = 40f;
        /// <summary>
        /// Hard floor for any configured zoom, enforced in the constructor.
        /// </summary>
        private readonly float absoluteMinZoom = 0.25f;
        /// <summary>
        /// Smallest change UseAutoZoom will make, so automatic zoom steps stay visible.
        /// </summary>
        private readonly float minCameraZoomDiff = 10f;
        private bool showOverlay = true;
        /// <summary>
        /// Distances in this group are in metres from the player.
        /// </summary>
        private readonly float despawnDistance = 650f;
        private readonly float spawnHeight = 100f;
        /// <summary>
        /// Camera can be switched on only inside this distance but is switched off only beyond the
        /// larger deactivate distance, so it does not flicker at the edge.
        /// </summary>
        private readonly float activateCameraDistance = 350f;
        private readonly float deactivateCameraDistance = 400f;
        private readonly float cameraSeeingRange = 300f;
        private readonly float seeingRange = 150f;
        private readonly float cruiseSpeed = 30f;
        private readonly float targetArriveDist = 75f;
        private readonly int heightAboveGround = 75;
        // Variables
        private readonly Model heliModel = "frogger";
        private readonly Model pilotModel = "s_m_m_pilot_01";
        private readonly Model coPilotModel = "s_m_m_pilot_01";
        private readonly Model leftPassModel = "a_m_y_business_02";
        private readonly Model rightPassModel = "a_f_y_business_02";
        /// <summary>
        /// Crew size: 1 spawns only the pilot, and each value up to 4 adds the co-pilot, then the
        /// left and then the right rear passenger.
        /// </summary>
        private readonly int numPass = 4;
        /// <summary>
        /// Every ped created for the current helicopter; UpdateAI keeps the helicopter only while
        /// its driver is one of these.
        /// </summary>
        private readonly List<Ped> heliPassengers = new List<Ped>();
        /// <summary>
        /// Scaleform movie for the news graphics; it exists only while a helicopter camera exists.
        /// </summary>
        private Scaleform newsOverlay;

        /// <summary>
        /// Index of the headline on screen; -1 means none yet, so the first random pick is always
        /// shown.
        /// </summary>
        private int currentSubtitleDisplayed = -1;
        /// <summary>
        /// Deadlines below hold Game.GameTime values in milliseconds; -1 lets the first comparison
        /// pass at once.
        /// </summary>
        private long gameTimeForSpawnAttempt = -1;
        private long gameTimeForRespawn = -1;
        private long gameTimeForRefuel = -1;
        private long gameTimeToDestroyCamera = -1;
        private long gameTimeToChangeZoom = -1;
        private long gameTimeToChangeSubtitle = -1;
        private long gameTimeToReport = -1;
        /// <summary>
        /// Game time captured at the start of each tick so every method in that tick compares
        /// against the same value.
        /// </summary>
        private long gameTime = -1;

        private bool autoZoom = true;
        private bool firstEnabled = true;
        private bool firstEnabledOnFoot = true;
        /// <summary>
        /// Target zoom saved when the player becomes occluded, to return to once the player is
        /// visible again.
        /// </summary>
        private float lastCameraZoom = -1;
        private float cameraZoom = 25f;
        private float targetCameraZoom = 25f;
        private Vector3 lastSeenLocation = Vector3.Zero;

        private Camera heliCamera;
        private Vehicle helicopter;
        private Blip heliBlip;
        private TaskType currentTask = TaskType.None;
        private CameraPointing cameraStatus = CameraPointing.None;

        /// <summary>
        /// True while the helicopter is close enough for the player to switch into its camera; set
        /// by UpdateAI and cleared by OnTick when no helicopter exists.
        /// </summary>
        private bool canCameraBeActivated = false;
        /// <summary>
        /// Copy of cameraActive from the end of the previous tick, used by UpdateCamera to tell a
        /// long-running camera from one just switched on.
        /// </summary>
        private bool wasCameraActive = false;
        private bool cameraActive = false;
        private bool staticActive = false;
        /// <summary>
        /// Set by RenderCamera while the player is not playing or is being arrested; blocks
        /// rendering, key zooming and toggling.
        /// </summary>
        private bool stopRender = false;
        private bool playerInVehicle = false;
        /// <summary>
        /// True only for the tick in which the player entered or left a vehicle.
        /// </summary>
        private bool changedInVehicleState = false;
        /// <summary>
        /// Latched when the vehicle state changes and cleared once the help text has been refreshed
        /// for the new state.
        /// </summary>
        private bool hasToChangeInstructions = false;
        private bool shouldRefocusZoomOnTargetReacquire = false;

        /// <summary>
        /// Slot numbers under which per-frame actions are registered on the Renderer.
        /// </summary>
        private readonly int renderCameraIndex = 1;
        private readonly int zoomToTargetIndex = 2;
        private readonly int tickIndex3 = 3;
        private readonly int keyUpIndex = 4;
        private readonly int keyDownIndex = 5;

        private readonly bool helpText = true;
        private readonly bool helpTextOffcamera = true;

        private readonly Renderer Renderer;

        private Ped playerPed;
        private int playerWantedLvl = 0;
        private Vector3 playerPosition = Vector3.Zero;
        private bool isPlayerPlaying;

        /// <summary>
        /// Ped model hash that gets a matched outfit and prop in SetupPed.
        /// </summary>
        private readonly PedHash civPilotHash = (PedHash)411102470;

        public Main()
        {
            Tick += OnTick;
            Aborted += OnAbort;

            // Idle polling rate; OnTick drops it to one second while anything needs attention.
            Interval = 15000;

            string sec = "NewsHelicopter";

            // Model names are read into strings and converted to Model by implicit conversion.
            Settings.TryGetValue(sec, "HeliModel", out string heliModelString);
            Settings.TryGetValue(sec, "PilotModel", out string pilotModelString);
            Settings.TryGetValue(sec, "CoPilotModel", out string coPilotModelString);
            Settings.TryGetValue(sec, "LeftPassengerModel", out string leftPassModelString);
            Settings.TryGetValue(sec, "RightPassengerModel", out string rightPassModelString);

            heliModel = heliModelString;
            pilotModel = pilotModelString;
            coPilotModel = coPilotModelString;
            leftPassModel = leftPassModelString;
            rightPassModel = rightPassModelString;

            // Only the helicopter and pilot models are validated here; the other crew models are
            // checked with IsInCdImage at spawn time and are simply skipped if missing.
            if (!heliModel.IsInCdImage || !heliModel.IsHelicopter)
            {
                Notification.PostTicker("~h~~w~News Helicopter: ~r~Helicopter Model selected is not a valid helicopter model!", true, true);
                Abort();
                return;
            }
            if (!pilotModel.IsInCdImage || !pilotModel.IsPed)
            {
                Notification.PostTicker("~h~~w~News Helicopter: ~r~Pilot Model selected is not a valid ped model!", true, true);
                Abort();
                return;
            }

            Settings.TryGetValue(sec, "MinWantedLevel", out minWantedLevel);
            Settings.TryGetValue(sec, "TimeBetweenSpawnAttempts", out timeBetweenSpawnAttempts);
            Settings.TryGetValue(sec, "SpawnProbability", out spawnProbability);
            Settings.TryGetValue(sec, "PassengersNum", out numPass);
            Settings.TryGetValue(sec, "TimeForRespawn", out respawnTime);
            Settings.TryGetValue(sec, "TimeForRespawnAfterDestroyed", out respawnTimeAfterDestroyed);
            Settings.TryGetValue(sec, "TimeForRefuel", out refuelTime);
            Settings.TryGetValue(sec, "ShowNewsOverlay", out showOverlay);
            Settings.TryGetValue(sec, "HideHUDOnCamera", out hideHUD);

            Settings.TryGetValue(sec, "SignalLostScreenTime", out timeDestroyCamera);
            Settings.TryGetValue(sec, "TimeToReportPoliceSpottedPlayer", out timeForReportPolice);
            Settings.TryGetValue(sec, "MinTimeToChangeAutoZoom", out minTimeToChangeZoom);
            Settings.TryGetValue(sec, "MaxTimeToChangeAutoZoom", out maxTimeToChangeZoom);
            Settings.TryGetValue(sec, "MinCameraAutoZoomDifference", out minCameraZoomDiff);
            Settings.TryGetValue(sec, "AcquireZoomSpeed", out zoomAcquireSpeed);
            Settings.TryGetValue(sec, "DefaultCameraZoom", out defaultCameraZoom);
            Settings.TryGetValue(sec, "MinCameraZoom", out minCameraZoom);
            Settings.TryGetValue(sec, "MaxCameraZoom", out maxCameraZoom);
            Settings.TryGetValue(sec, "DespawnDistance", out despawnDistance);
            Settings.TryGetValue(sec, "SpawnHeight", out spawnHeight);
            Settings.TryGetValue(sec, "CameraEnabledDistance", out activateCameraDistance);
            Settings.TryGetValue(sec, "CameraDisabledDistance", out deactivateCameraDistance);
            Settings.TryGetValue(sec, "CameraSeeingRange", out cameraSeeingRange);
            Settings.TryGetValue(sec, "PilotSeeingRange", out seeingRange);
            Settings.TryGetValue(sec, "CruiseSpeed", out cruiseSpeed);
            Settings.TryGetValue(sec, "HeightAboveGround", out heightAboveGround);

            Settings.TryGetValue(sec, "DebugMode", out Debug);

            Settings.TryGetValue(sec, "DisableAllHelpText", out helpText);
            Settings.TryGetValue(sec, "DisableHelpTextOffCamera", out helpTextOffcamera);
            Settings.TryGetValue(sec, "CanSpawnWhenPlayerIsOnFoot", out ignoreOnVehicleCheck);
            Settings.TryGetValue(sec, "CanSpawnWhenPlayerIsOnHelicopter", out ignoreOnHeliCheck);
            Settings.TryGetValue(sec, "CanSpawnWhenPlayerIsOnPlane", out ignoreOnPlaneCheck);
            Settings.TryGetValue(sec, "CanSpawnWhenPlayerIsOnBoat", out ignoreOnBoatCheck);
            Settings.TryGetValue(sec, "CanSpawnOnAnyResponseZone", out ignoreRestrictedZoneCheck);
            Settings.TryGetValue(sec, "EnableBlip", out applyBlip);

            // The settings keys are phrased as "Disable…", so they are inverted to mean "show".
            helpText = !helpText;
            helpTextOffcamera = !helpTextOffcamera;
            // A default below the 0.25 floor falls back to 25, e.g. a configured 0.1 becomes 25,
            // and the current and target zoom start from the result.
            defaultCameraZoom = defaultCameraZoom >= absoluteMinZoom ? defaultCameraZoom : 25f;
            cameraZoom = defaultCameraZoom;
            targetCameraZoom = defaultCameraZoom;

            // An inverted range collapses to the default: min 30 and max 20 become 25 and 25, so
            // automatic zoom then has a single value.
            if (minCameraZoom < absoluteMinZoom) minCameraZoom = absoluteMinZoom;
            if (maxCameraZoom < minCameraZoom)
            {
                maxCameraZoom = defaultCameraZoom;
                minCameraZoom = defaultCameraZoom;
            }

            // Companion script that runs the per-frame actions this class registers by slot.
            Renderer = InstantiateScript<Renderer>();
        }

        /// <summary>
        /// Shows help only when help text is enabled overall and the caller's own flag is true.
        /// </summary>
        private void WriteHelpText(string message, bool toggle, int duration = 12000)
        {
            if (helpText && toggle) Screen.ShowHelpText(message, duration);
        }

        /// <summary>
        /// Decides whether the helicopter can currently spot the player, given a camera position,
        /// heading and view angle. Beyond sensesRange it is always false. With the helicopter view
        /// on screen, an unoccluded player counts as seen, needing line of sight from source only
        /// when not chasing. With the view off, the player must fall within the given angle around
        /// the heading and have line of sight from source.
        /// </summary>
        private bool CanHeliCameraSeePlayer(Vector3 camera, Entity source, float heading, float angle, float sensesRange)
        {
            if (camera.DistanceTo(playerPosition) < sensesRange)
            {
                if (cameraActive)
                {
                    if (!playerPed.IsOccluded)
                    {
                        if (currentTask == TaskType.ChasePlayer)
                            return true;
                        else
                            return source.HasClearLineOfSightTo(playerPed);
                    }
                    else
                        return false;
                }
                else
                {
                    if (Geometry.IsAnglePointLookingAtPoint(camera, playerPosition, heading, angle))
                        return source.HasClearLineOfSightTo(playerPed);
                }
            }

            return false;
        }

        /// <summary>
        /// Prepares a freshly created helicopter to be airborne at once: gear up, engine on, blades
        /// at full speed, plus a random livery when the model has any. Returns false for a vehicle
        /// that is not alive.
        /// </summary>
        private bool SetupHelicopter(Vehicle vehicle)
        {
            if (!vehicle.IsAlive())
                return false;

            vehicle.LandingGearState = VehicleLandingGearState.Retracted;
            vehicle.IsEngineRunning = true;
            vehicle.HeliBladesSpeed = 1f;

            int liveryCount = vehicle.Mods.LiveryCount;

            if (liveryCount > 0)
            {
                vehicle.Mods.Livery = RandomNumber.Get(0, liveryCount);
            }

            return true;
        }

        /// <summary>
        /// Configures one crew ped and records it in heliPassengers; returns false without
        /// recording it when the ped is not healthy. BlockPermanentEvents keeps the ped from
        /// reacting to world events so it keeps its heli task. For the pilot it also adds the
        /// optional map blip (attached to the ped) and starts the circling mission around the
        /// player, which is what sets the task to ChasePlayer.
        /// </summary>
        private bool SetupPed(Ped ped, Model model, bool isPilot)
        {
            if (!ped.IsHealthy())
                return false;

            ped.SetIsPersistentNoClearTask(false);
            ped.SeeingRange = seeingRange;
            ped.BlockPermanentEvents = true;
            ped.KeepTaskWhenMarkedAsNoLongerNeeded = true;
            ped.Style.RandomizeOutfit();
            ped.Style.RandomizeProps();

            if (model.Hash == (int)civPilotHash)
            {
                // The same random value is used for torso and legs so both pieces match.
                int randomVariant = RandomNumber.Get(0, 3);

                ped.Style[PedComponentType.Torso].SetVariation(0, randomVariant);
                ped.Style[PedComponentType.Legs].SetVariation(0, randomVariant);

                Function.Call(Hash.SET_PED_PROP_INDEX, ped.Handle, 0, 1, 0, 0);
            }

            if (isPilot)
            {
                if (applyBlip)
                {
                    heliBlip = ped.AddBlip();
                    heliBlip.Sprite = BlipSprite.HelicopterAnimated;
                    heliBlip.Color = BlipColor.White;
                    heliBlip.Name = "News Helicopter";
                    heliBlip.Scale = 0.85f;
                    heliBlip.DisplayType = BlipDisplayType.BothMapSelectable;
                }

                ped.Task.StartHeliMission(helicopter, playerPed, VehicleMissionType.Circle, cruiseSpeed, targetArriveDist, -1, heightAboveGround);
                currentTask = TaskType.ChasePlayer;
            }

            heliPassengers.Add(ped);

            return true;
        }

        /// <summary>
        /// Removes any old blip and camera, then tries to create a helicopter in the air near the
        /// player and seat the crew in order: pilot, co-pilot, left rear, right rear. Each seat
        /// after the pilot is filled only while every earlier setup succeeded. Any failed ped setup
        /// deletes the helicopter and all created peds, so a partial crew never stays in the world.
        /// </summary>
        private void SpawnNewsHelicopter()
        {
            if (heliBlip.IsUsable())
            {
                heliBlip.Delete();
                heliBlip = null;
            }

            DestroyCamera();
            currentTask = TaskType.None;

            // Searches 250 m around the player at spawnHeight; with no point found nothing is
            // created and the next attempt waits for the spawn timer.
            if (!Dispatch.FindSpawnPointForAircraft(playerPed, 250f, 250f, spawnHeight, spawnHeight, out Vector3 position, out float heading))
            {
                return;
            }

            helicopter = World.CreateVehicle(heliModel, position, heading);
            heliModel.MarkAsNoLongerNeeded();

            if (!SetupHelicopter(helicopter))
            {
                Debugger.Notify("Failed to spawn news helicopter!", Debug, false, null);
                return;
            }

            if (!pilotModel.IsInCdImage)
            {
                Debugger.Notify("Failed to spawn news helicopter pilot!", Debug, false, null);
                return;
            }

            // Persistence keeps the game from removing the helicopter; UpdateAI clears it when the
            // helicopter should be released.
            helicopter.IsPersistent = true;
            heliPassengers.Clear();

            var heliPilot = helicopter.CreatePedOnSeat(VehicleSeat.Driver, pilotModel);
            bool invalidSetup = !SetupPed(heliPilot, pilotModel, true);
            pilotModel.MarkAsNoLongerNeeded();

            if (numPass > 1 && !invalidSetup)
            {
                if (coPilotModel.IsInCdImage)
                {
                    var coPilot = helicopter.CreatePedOnSeat(VehicleSeat.Passenger, coPilotModel);
                    invalidSetup = !SetupPed(coPilot, coPilotModel, false);
                    coPilotModel.MarkAsNoLongerNeeded();
                }
            }

            if (numPass > 2 && !invalidSetup)
            {
                if (leftPassModel.IsInCdImage)
                {
                    var leftPass = helicopter.CreatePedOnSeat(VehicleSeat.LeftRear, leftPassModel);
                    invalidSetup = !SetupPed(leftPass, leftPassModel, false);
                    leftPassModel.MarkAsNoLongerNeeded();
                }
            }

            if (numPass > 3 && !invalidSetup)
            {
                if (rightPassModel.IsInCdImage)
                {
                    var rightPass = helicopter.CreatePedOnSeat(VehicleSeat.RightRear, rightPassModel);
                    invalidSetup = !SetupPed(rightPass, rightPassModel, false);
                    rightPassModel.MarkAsNoLongerNeeded();
                }
            }

            if (invalidSetup)
            {
                if (helicopter.IsUsable())
                {
                    helicopter.Delete();
                    helicopter = null;
                }
                foreach (var pass in heliPassengers)
                {
                    if (pass.Exists())
                        pass.Delete();
                }
                heliPassengers.Clear();
                Debugger.Notify("Failed to spawn news helicopter passengers!", Debug, false, null);
                return;
            }

            // Starts the on-station timer: with refuelTime 180 the helicopter leaves 180000 ms
            // after spawning.
            gameTimeForRefuel = gameTime + (refuelTime * 1000);

            Debugger.Notify("Created news helicopter at location: " + position.ToString(), Debug, false, null);
        }

        private void RenderNewsOverlay()
        {
            if (!showOverlay) return;
            if (newsOverlay == null) return;

            newsOverlay.Render2D();
        }

        /// <summary>
        /// Called every frame the helicopter view renders, since the native only hides the HUD for
        /// the current frame.
        /// </summary>
        private void HideHUD()
        {
            if (!hideHUD) return;
            Function.Call(Hash.HIDE_HUD_AND_RADAR_THIS_FRAME);
        }

        /// <summary>
        /// Claims the four direction controls each frame so zoom and toggle keys act only on the
        /// helicopter view.
        /// </summary>
        private void SetCameraControls()
        {
            Helper.SetExclusiveControl(ControlType.FrontendControl, GTA.Control.FrontendUp);
            Helper.SetExclusiveControl(ControlType.FrontendControl, GTA.Control.FrontendDown);
            Helper.SetExclusiveControl(ControlType.FrontendControl, GTA.Control.FrontendLeft);
            Helper.SetExclusiveControl(ControlType.FrontendControl, GTA.Control.FrontendRight);
        }

        private void PreventReplayRecording()
        {
            Function.Call(Hash.REPLAY_PREVENT_RECORDING_THIS_FRAME);
        }

        /// <summary>
        /// Per-frame action while the camera is on. Frame-only effects (hidden HUD, overlay draw,
        /// replay block, pitch reset, disabled character wheel) are applied only while the
        /// rendering script camera is the helicopter camera, so another camera taking over is left
        /// alone.
        /// </summary>
        private void RenderCamera()
        {
            stopRender = !player.IsPlaying || player.IsBeingArrested();

            if (stopRender)
                return;

            if (heliCamera != null)
            {
                if (ScriptCameraDirector.RenderingCam == heliCamera)
                {
                    HideHUD();
                    RenderNewsOverlay();
                    PreventReplayRecording();
                    GameplayCamera.SetRelativePitch(0, 0.5f);
                    Game.DisableControlThisFrame(GTA.Control.CharacterWheel);
                }
            }
        }

        /// <summary>
        /// Calls into the overlay only on a change of state, so repeated requests do not restart
        /// the static effect.
        /// </summary>
        private void ToggleStatic(bool toggle)
        {
            if (newsOverlay == null) return;

            if (!staticActive && toggle)
            {
                newsOverlay.CallFunction("SHOW_STATIC", 1);
                staticActive = true;
                return;
            }

            if (staticActive && !toggle)
            {
                newsOverlay.CallFunction("SHOW_STATIC", -1);
                staticActive = false;
                return;
            }
        }

        /// <summary>
        /// Chooses which per-frame key handlers run: both while the view is on, only the toggle
        /// while it could be switched on, and none otherwise. Called at the start of each
        /// UpdateCamera so it follows range and state changes.
        /// </summary>
        private void SetupKeyInput()
        {
            if (cameraActive)
            {
                Renderer.AddActionTick(keyUpIndex, () => ToggleCameraInput());
                Renderer.AddActionTick(keyDownIndex, () => RegulateCameraKeyHandler());
            }
            else if (canCameraBeActivated)
            {
                Renderer.AddActionTick(keyUpIndex, () => ToggleCameraInput());
                Renderer.RemoveActionTick(keyDownIndex);
            }
            else
            {
                Renderer.RemoveActionTick(keyUpIndex);
                Renderer.RemoveActionTick(keyDownIndex);
            }
        }

        /// <summary>
        /// Clears any shown help first so the new list replaces it; the exit line names the
        /// cinematic-camera key in a vehicle and the next-camera key on foot.
        /// </summary>
        private void ShowHeliViewHelpText()
        {
            if (Screen.IsHelpTextDisplayed)
            {
                Screen.ClearHelpText();
            }

            string zoomInText = "~INPUT_FRONTEND_UP~ : Zoom In";
            string zoomOutText = "~INPUT_FRONTEND_DOWN~ : Zoom Out";
            string vehText = playerInVehicle ? "~INPUT_VEH_CIN_CAM~ : Exit Helicopter View" : "~INPUT_NEXT_CAMERA~ : Exit Helicopter View";
            string autoZoomText = autoZoom ? "~INPUT_FRONTEND_LEFT~ : Disable Automatic Zoom" : "~INPUT_FRONTEND_LEFT~ : Enable Automatic Zoom";
            string overlayNewsText = showOverlay ? "~INPUT_FRONTEND_RIGHT~ : Disable News Overlay" : "~INPUT_FRONTEND_RIGHT~ : Enable News Overlay";

            WriteHelpText(vehText + "~n~" + zoomInText + "~n~" + zoomOutText + "~n~" + autoZoomText + "~n~" + overlayNewsText, true);
        }

        /// <summary>
        /// Picks a random headline; if it matches the one already shown, nothing changes and the
        /// subtitle timer is not renewed, so the next UpdateCamera call tries again. With a single
        /// headline it is shown once and then stays.
        /// </summary>
        private void DisplayRandomSubtitle()
        {
            if (subtitles.Count == 0) return;

            int index = 0;
            if (subtitles.Count > 1)
                index = RandomNumber.Get(0, subtitles.Count);

            if (index != currentSubtitleDisplayed)
            {
                // The overlay takes its arguments as floats, so the index is passed as one.
                float newIndex = index;
                newsOverlay.CallFunction("DISPLAY_SCROLL_TEXT", 1f, newIndex);
                currentSubtitleDisplayed = index;
                gameTimeToChangeSubtitle = gameTime + (timeToChangeSubtitle) * 1000;
            }
        }

        /// <summary>
        /// Loads the news movie: title from the player's situation, the fixed "Live Breaking News"
        /// line in the first scroll row, and each headline at its list index in the second row.
        /// Resetting currentSubtitleDisplayed to -1 guarantees DisplayRandomSubtitle shows
        /// something.
        /// </summary>
        private void SetupOverlayText()
        {
            currentSubtitleDisplayed = -1;
            string title = ContextualTextController.GetTitle(playerPed, playerPosition);

            newsOverlay.CallFunction("SET_TEXT", title, "");
            newsOverlay.CallFunction("SET_SCROLL_TEXT", 0f, 0f, "Live Breaking News");

            float index = 0;
            foreach (var subtitle in subtitles)
            {
                newsOverlay.CallFunction("SET_SCROLL_TEXT", 1f, index, subtitle);
                index += 1f;
            }

            newsOverlay.CallFunction("DISPLAY_SCROLL_TEXT", 0f, 0f);
            DisplayRandomSubtitle();
        }

        /// <summary>
        /// Clamps a zoom into the configured range, e.g. 50 with max 40 becomes 40.
        /// </summary>
        private float NormalizeZoom(float zoom)
        {
            if (zoom < minCameraZoom) zoom = minCameraZoom;
            if (zoom > maxCameraZoom) zoom = maxCameraZoom;
            return zoom;
        }

        /// <summary>
        /// Per-frame action that eases the camera's field of view toward targetCameraZoom. The step
        /// is zoomAcquireSpeed divided by the frame rate, so the speed is per second: 7.5 at 60 FPS
        /// moves 0.125 per frame. When the remaining gap is within one step it snaps to the target.
        /// It unregisters itself if the camera is gone.
        /// </summary>
        private void ZoomToTarget()
        {
            float target = targetCameraZoom;

            if (target == cameraZoom)
                return;

            if (!heliCamera.IsUsable())
            {
                Renderer.RemoveActionTick(zoomToTargetIndex);
                return;
            }

            float maxStep = zoomAcquireSpeed / Game.FPS;

            if (target > cameraZoom + maxStep)
            {
                cameraZoom += maxStep;
                heliCamera.FieldOfView = cameraZoom;
                return;
            }

            else if (target < cameraZoom - maxStep)
            {
                cameraZoom -= maxStep;
                heliCamera.FieldOfView = cameraZoom;
                return;
            }

            cameraZoom = target;
            heliCamera.FieldOfView = cameraZoom;
        }

        /// <summary>
        /// Chooses a new automatic zoom target from the chase situation. A lost player gets the
        /// widest view. Otherwise each branch narrows the random range: with min 2.5 and max 40
        /// (span 37.5), an occluded player raises the floor by 15 to pick from 17.5–40, a still
        /// player caps it at 40−20 = 20, a player on foot at 40−10 = 30, and a player in a vehicle
        /// more than 100 m away loses more of the top as distance grows. The pick is then forced to
        /// differ from the current target by at least minCameraZoomDiff.
        /// </summary>
        private void UseAutoZoom()
        {
            float divTargetRange = 100f;

            float distance;

            float divSeen = 0f;
            float divNotCloseUp = 0f;

            if (currentTask == TaskType.LostPlayer)
            {
                targetCameraZoom = maxCameraZoom;
                return;
            }

            // The target before occlusion is saved only on the first occluded call, so later calls
            // do not overwrite it with a widened value.
            if (cameraActive && playerPed.IsOccluded)
            {
                if (!shouldRefocusZoomOnTargetReacquire)
                {
                    lastCameraZoom = targetCameraZoom;
                    shouldRefocusZoomOnTargetReacquire = true;
                }

                divSeen = (maxCameraZoom - minCameraZoom) / 2.5f;
            }
            else if (shouldRefocusZoomOnTargetReacquire)
            {
                shouldRefocusZoomOnTargetReacquire = false;

                // On reacquiring the player, a tighter saved zoom is restored directly; otherwise
                // a fresh random pick follows with no narrowing.
                if (lastCameraZoom < targetCameraZoom)
                {
                    targetCameraZoom = lastCameraZoom;
                    return;
                }
            }
            else if (playerPed.Speed < 0.5f)
            {
                divNotCloseUp = (maxCameraZoom - minCameraZoom) / 1.875f;
            }
            else if (!playerInVehicle)
            {
                divNotCloseUp = (maxCameraZoom - minCameraZoom) / 3.75f;
            }
            else if ((distance = playerPosition.DistanceTo(helicopter.Position)) > divTargetRange)
            {
                float differential = distance - divTargetRange;
                float divMax = deactivateCameraDistance > divTargetRange ?
                               deactivateCameraDistance - divTargetRange :
                               1f;

                divNotCloseUp = ((maxCameraZoom - minCameraZoom) / 1.25f) * (differential / divMax);
            }

            // The cap never drops below minCameraZoom, and the floor never rises above the cap, so
            // the random range is never inverted.
            float maxRange = (maxCameraZoom - divNotCloseUp) > minCameraZoom ?
                             (maxCameraZoom - divNotCloseUp) :
                             minCameraZoom;
            float randomZoom = RandomNumber.GetFloat(minCameraZoom + divSeen < maxRange ?
                                                     minCameraZoom + divSeen :
                                                     maxRange, maxRange);
            randomZoom = NormalizeZoom(randomZoom);

            //small zoom differential is too un noticeable.
            if (System.Math.Abs(targetCameraZoom - randomZoom) < minCameraZoomDiff)
            {
                //get the higher option at stop or the lower, constrained by min/max
                if (randomZoom > targetCameraZoom)
                {
                    // Too small a change moves the target by exactly minCameraZoomDiff toward the
                    // pick, or away from it if that would leave the range: target 25, pick 30
                    // gives 35; target 35, pick 38 would give 45, so it becomes 25. A pick equal
                    // to the target leaves it unchanged.
                    if (targetCameraZoom + minCameraZoomDiff > maxCameraZoom)
                    {
                        targetCameraZoom = NormalizeZoom(targetCameraZoom - minCameraZoomDiff);
                    }
                    else
                    {
                        targetCameraZoom = NormalizeZoom(targetCameraZoom + minCameraZoomDiff);
                    }
                }
                else if (randomZoom < targetCameraZoom)
                {
                    if (targetCameraZoom - minCameraZoomDiff < minCameraZoom)
                    {
                        targetCameraZoom = NormalizeZoom(targetCameraZoom + minCameraZoomDiff);
                    }
                    else
                    {
                        targetCameraZoom = NormalizeZoom(targetCameraZoom - minCameraZoomDiff);
                    }
                }
                return;
            }

            targetCameraZoom = randomZoom;
        }

        /// <summary>
        /// Switches the helicopter view off or on; calls that would not change the state do
        /// nothing. Turning off removes the per-frame render and zoom actions, stops script
        /// rendering only when no other usable script camera has taken over, and restores the
        /// cinematic camera key. Turning on needs canCameraBeActivated, a usable camera and no
        /// other script camera already rendering; it then disables the cinematic camera key, shows
        /// the control help and registers the per-frame actions.
        /// </summary>
        private void ToggleCamera(bool toggle)
        {
            if (cameraActive && !toggle)
            {
                Renderer.RemoveActionTick(renderCameraIndex);
                Renderer.RemoveActionTick(zoomToTargetIndex);

                if (cameraActive)
                {
                    Camera current = ScriptCameraDirector.RenderingCam;

                    if (!current.IsUsable() || current == heliCamera)
                    {
                        ScriptCameraDirector.StopRendering();
                    }

                    if (heliCamera.IsUsable())
                    {
                        heliCamera.IsActive = false;
                    }

                    cameraActive = false;
                    wasCameraActive = false;

                    Helper.SetCinematicCameraActive(false);
                    Helper.SetCinematicCameraButtonActive(true);
                }

                if (Screen.IsHelpTextDisplayed) Screen.ClearHelpText();
                Debugger.Notify("Camera deactivated", Debug, false, null);
                return;
            }

            if (!cameraActive && toggle)
            {
                if ((canCameraBeActivated == true) && (heliCamera.IsUsable()))
                {
                    if (!ScriptCameraDirector.RenderingCam.IsUsable())
                    {
                        heliCamera.IsActive = true;
                        ScriptCameraDirector.StartRendering();
                        cameraActive = true;

                        Helper.SetCinematicCameraActive(false);
                        Helper.SetCinematicCameraButtonActive(false);

                        ShowHeliViewHelpText();

                        Renderer.AddActionTick(renderCameraIndex, () => RenderCamera());
                        Renderer.AddActionTick(zoomToTargetIndex, () => ZoomToTarget());
                        Debugger.Notify("Camera activated", Debug, false, null);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the helicopter camera and its overlay once per helicopter; returns true at once
        /// when the camera already exists. The default mount point is at the front of the model's
        /// bounding box, 1.5 m below its lower edge, or half a metre below the searchlight turret
        /// bone when the helicopter has one. Each new camera starts with automatic zoom on, the
        /// first-use hints armed, static off and a fresh zoom timer.
        /// </summary>
        private bool AttachCamera(Vehicle vehicle)
        {
            if (heliCamera.IsUsable())
                return true;

            cameraZoom = defaultCameraZoom;
            heliCamera = Camera.Create("DEFAULT_SCRIPTED_CAMERA", Vector3.Zero, Vector3.Zero, cameraZoom, false, EulerRotationOrder.YXZ);

            if (!heliCamera.IsUsable())
            {
                Debugger.Notify("Failed to create camera!", Debug, false, null);
                return false;
            }

            var dim = heliModel.Dimensions;
            Vector3 offCamera = new Vector3(0f, dim.Item2.Y, dim.Item1.Z - 1.5f);

            if (Helper.HasSearchlight(vehicle) && vehicle.Bones.Contains("turret_1base"))
            {
                offCamera = vehicle.GetPositionOffset(vehicle.Bones["turret_1base"]
                    .GetOffsetPosition(new Vector3(0, 0, -0.5f)));
            }

            heliCamera.AttachTo(vehicle, offCamera);
            heliCamera.SetAffectsAiming(false);

            autoZoom = true;
            stopRender = false;
            firstEnabled = true;
            firstEnabledOnFoot = true;

            ToggleStatic(false);
            cameraStatus = CameraPointing.None;
            gameTimeToChangeZoom = gameTime + (RandomNumber.Get(minTimeToChangeZoom, maxTimeToChangeZoom) * 1000);
            newsOverlay = Scaleform.RequestMovie("breaking_news");

            // The overlay is requested on every attach. A failed request or load destroys the
            // camera and returns false, so attaching is retried on later ticks.
            if (!newsOverlay.IsValid)
            {
                DestroyCamera();
                return false;
            }

            // The load wait yields frames and counts down real frame time, so the tick is
            // suspended for at most about 2 seconds.
            float loadTimeOut = 2000f;

            while (!newsOverlay.IsLoaded)
            {
                Script.Yield();
                loadTimeOut -= Game.LastFrameTime * 1000f;
                if (loadTimeOut <= 0f)
                {
                    DestroyCamera();
                    return false;
                }
            }

            SetupOverlayText();

            Debugger.Notify("Attached camera to vehicle", Debug, false, null);
            return true;
        }

        /// <summary>
        /// Tears down the camera, its overlay and every per-frame action slot, and clears the flags
        /// tied to the camera. Returns immediately when there is no usable camera, so calling it
        /// repeatedly is harmless.
        /// </summary>
        private void DestroyCamera()
        {
            if (!heliCamera.IsUsable())
                return;

            ToggleCamera(false);
            heliCamera.Delete();
            heliCamera = null;
            staticActive = false;
            canCameraBeActivated = false;
            shouldRefocusZoomOnTargetReacquire = false;
            cameraStatus = CameraPointing.None;
            Renderer.RemoveActionTick(renderCameraIndex);
            Renderer.RemoveActionTick(zoomToTargetIndex);
            Renderer.RemoveActionTick(tickIndex3);
            Renderer.RemoveActionTick(keyUpIndex);
            Renderer.RemoveActionTick(keyDownIndex);

            newsOverlay?.Dispose();
            newsOverlay = null;

            Debugger.Notify("Destroyed camera", Debug, false, null);
        }

        /// <summary>
        /// Keeps the camera aim in line with the task, changing at most one thing per call. Chasing
        /// points at the player's ped so the camera follows it; a lost player points at the
        /// position the player had when this runs, a fixed point.
        /// </summary>
        private void SetCamera()
        {
            if (cameraStatus != CameraPointing.None)
            {
                if (currentTask == TaskType.Fleeing || currentTask == TaskType.None)
                {
                    ToggleCamera(false);
                    heliCamera.StopPointing();
                    cameraStatus = CameraPointing.None;
                    return;
                }

            }

            if ((cameraStatus != CameraPointing.Player) && (currentTask == TaskType.ChasePlayer))
            {
                heliCamera.PointAt(playerPed);
                cameraStatus = CameraPointing.Player;
                return;
            }

            if ((cameraStatus != CameraPointing.LastSeenLocation) && (currentTask == TaskType.LostPlayer))
            {
                heliCamera.PointAt(playerPosition);
                cameraStatus = CameraPointing.LastSeenLocation;
                return;
            }
        }

        /// <summary>
        /// Manages the camera each tick and returns whether the script still needs the fast tick
        /// rate. With no task or a fleeing crew the camera is destroyed. If the helicopter is gone,
        /// wrecked or its pilot hurt, static is shown until gameTimeToDestroyCamera and only then
        /// destroyed. Otherwise it renews that deadline, makes sure the camera exists, aims it,
        /// updates help text, and runs the zoom and subtitle timers.
        /// </summary>
        private bool UpdateCamera()
        {
            SetupKeyInput();

            if ((currentTask == TaskType.Fleeing) || (currentTask == TaskType.None))
            {
                DestroyCamera();
                return false;
            }
            else if (!helicopter.IsUsable())
            {
                // The deadline is renewed on every healthy call, so with a 15-second setting the
                // static screen lasts up to 15 seconds after the last healthy update, and only
                // while the player is playing and the overlay is shown.
                if (gameTime < gameTimeToDestroyCamera && isPlayerPlaying && showOverlay)
                {
                    ToggleStatic(true);
                    return true;
                }

                DestroyCamera();
                return false;
            }

            // These checks wait until the view was already on at the previous tick, so one just
            // switched on between ticks is not judged before it has taken over the screen.
            if (cameraActive && wasCameraActive)
            {
                if (GameplayCamera.IsRendering || ScriptCameraDirector.RenderingCam != heliCamera)
                {
                    ToggleCamera(false);
                    Debugger.Notify("Heli camera is not rendering, deactivating camera", Debug, false, null);
                }
                else if (playerPosition.DistanceTo(helicopter.Position) > deactivateCameraDistance)
                {
                    ToggleCamera(false);
                    Debugger.Notify("Player's too far, deactivating camera", Debug, false, null);
                }
            }

            if (!helicopter.IsDriveable(true) || !helicopter.Driver.IsHealthy())
            {
                if (gameTime < gameTimeToDestroyCamera && isPlayerPlaying && showOverlay)
                {
                    ToggleStatic(true);
                    return true;
                }

                DestroyCamera();
                return false;
            }

            gameTimeToDestroyCamera = gameTime + (timeDestroyCamera * 1000);

            // Attaching returns at once when the camera already exists, so this only creates and
            // loads once per helicopter, unless an attach fails.
            if (!AttachCamera(helicopter))
            {
                return false;
            }

            SetCamera();

            if (cameraActive)
            {
                // After a vehicle change the help is rebuilt for the new exit key; leaving a
                // vehicle waits until the ped is really out.
                if (hasToChangeInstructions)
                {
                    if (!playerInVehicle)
                    {
                        if (!playerPed.IsInVehicle())
                        {
                            hasToChangeInstructions = false;
                            ShowHeliViewHelpText();
                        }
                    }
                    else
                    {
                        hasToChangeInstructions = false;
                        ShowHeliViewHelpText();
                    }
                }
            }
            else
            {
                hasToChangeInstructions = false;

                if (!Renderer.IsPaused)
                {
                    if (canCameraBeActivated)
                    {
                        // First-use hints are shown once per camera, as AttachCamera re-arms them.
                        if (firstEnabledOnFoot == true && !playerInVehicle)
                        {
                            if (!playerPed.IsInVehicle())
                            {
                                WriteHelpText("While on foot, use ~INPUT_NEXT_CAMERA~ to cycle and enter the Helicopter Camera.", helpTextOffcamera);
                                firstEnabledOnFoot = false;
                            }
                        }
                        else if (firstEnabled == true && playerInVehicle)
                        {
                            WriteHelpText("Press ~INPUT_VEH_CIN_CAM~ to cycle between Cinematic Camera and Helicopter Camera.", helpTextOffcamera);
                            firstEnabled = false;
                        }
                    }
                }
            }

            bool refocusZoom = false;

            if (shouldRefocusZoomOnTargetReacquire)
            {
                // A refocus pending while the view is off is dropped, since occlusion only matters
                // on screen.
                if (!cameraActive)
                    shouldRefocusZoomOnTargetReacquire = false;
                else if (!playerPed.IsOccluded)
                    refocusZoom = true;
            }

            // With min 5 and max 15 the next automatic change comes 5000–15000 ms later. With
            // automatic zoom off the deadline is not renewed, so re-enabling it acts on the next
            // tick.
            if (gameTime > gameTimeToChangeZoom || refocusZoom)
            {
                if (autoZoom)
                {
                    gameTimeToChangeZoom = gameTime + (RandomNumber.Get(minTimeToChangeZoom, maxTimeToChangeZoom) * 1000);
                    UseAutoZoom();
                    if (refocusZoom) shouldRefocusZoomOnTargetReacquire = false;
                }
            }

            if (gameTime > gameTimeToChangeSubtitle)
            {
                DisplayRandomSubtitle();
            }

            return true;
        }

        /// <summary>
        /// Drives the crew each tick and returns whether a helicopter still exists. Once
        /// persistence is cleared the helicopter is left to the game and this returns true without
        /// touching it until it is gone. It releases the helicopter when the player is not playing,
        /// it is destroyed, the pilot is hurt or replaced, it is too far, its time is up or the
        /// player is no longer wanted. Otherwise it sets camera availability, reports sightings to
        /// the police, and switches between searching and chasing.
        /// </summary>
        private bool UpdateAI()
        {
            if (!helicopter.IsUsable())
            {
                helicopter = null;
                currentTask = TaskType.None;
                return false;
            }

            if (helicopter.IsPersistent == false)
                return true;

            if (!isPlayerPlaying)
            {
                Debugger.Notify("Player's dead and loading screen is active, deleting entity", Debug, false, null);
                helicopter.IsPersistent = false;
                return true;
            }

            if (!helicopter.IsAlive())
            {
                helicopter.IsPersistent = false;

                // The after-destruction delay applies only when the helicopter was still being
                // tracked by the camera deadline; otherwise the previous respawn time stands.
                if (gameTime < gameTimeToDestroyCamera)
                {
                    gameTimeForRespawn = gameTime + (respawnTimeAfterDestroyed * 1000);
                }

                return true;
            }

            var heliPilot = helicopter.Driver;

            if (!heliPilot.IsHealthy() || !heliPassengers.Contains(heliPilot))
            {
                helicopter.IsPersistent = false;
                return true;
            }

            Vector3 heliPosition = helicopter.Position;

            if (playerPosition.DistanceTo(heliPosition) > despawnDistance)
            {
                canCameraBeActivated = false;

                ToggleCamera(false);
                helicopter.IsPersistent = false;
                gameTimeForRespawn = gameTime + (respawnTime * 1000);
                Debugger.Notify("Heli is out of max range, marking as no longer needed", Debug, false, null);
                return true;
            }

            if (gameTime >= gameTimeForRefuel || playerWantedLvl < 1)
            {
                helicopter.IsPersistent = false;
                gameTimeForRespawn = gameTime + (respawnTime * 1000);

                // The blip is removed only when the wanted level is gone; a helicopter leaving to
                // refuel keeps its blip while it flees.
                if (heliBlip.IsUsable() && playerWantedLvl < 1)
                {
                    heliBlip.Delete();
                    heliBlip = null;
                }

                canCameraBeActivated = false;
                Debugger.Notify("Camera can be activated: false", Debug, false, null);

                if (currentTask != TaskType.Fleeing)
                {
                    ToggleCamera(false);

                    Debugger.Notify("Fleeing from player: " + heliPilot.Handle.ToString(), Debug, false, null);
                    heliPilot.Task.StartHeliMission(helicopter, playerPed, VehicleMissionType.Flee, cruiseSpeed, -1f, -1, heightAboveGround);
                    currentTask = TaskType.Fleeing;
                }

                return true;
            }
            else
            {
                // Checked once per tick, so availability lags the player's movement by up to one
                // second.
                canCameraBeActivated = playerPosition.DistanceTo(heliPosition) < activateCameraDistance;
                Debugger.Notify("Camera can be activated: " + (canCameraBeActivated ? "true" : "false"), Debug, false, null);
            }

            // Sight is tested only after the police have lost track of the player; while the
            // police still see the player, the crew simply chases.
            if (!player.IsWantedAndSeenByCops())
            {
                bool canSeePlayer = false;

                // A player who stays in a vehicle that is not itself wanted counts as unseen,
                // until the player gets in or out.
                if (playerInVehicle && !changedInVehicleState && !playerPed.CurrentVehicle.IsWanted)
                {
                    canSeePlayer = false;
                }
                else if (heliCamera.IsUsable())
                {
                    var cameraPosition = heliCamera.Position;
                    var cameraHeading = (lastSeenLocation - cameraPosition).Normalized.ToHeading();
                    // The view angle is twice the widest zoom, aimed from the camera toward the
                    // last place the player was seen.
                    canSeePlayer = CanHeliCameraSeePlayer(cameraPosition, helicopter, cameraHeading, maxCameraZoom * 2f, cameraSeeingRange);
                }
                else
                {
                    canSeePlayer = heliPilot.CanPedSeeOtherPed(playerPed, cameraSeeingRange, 120f);
                }

                if (!helicopter.IsAlive() || !heliPilot.IsHealthy())
                    return true;

                if (canSeePlayer)
                {
                    // Reports are rate-limited to one per timeForReportPolice seconds, except that
                    // getting into or out of a vehicle in view is reported at once.
                    if (playerPosition.DistanceTo(heliPosition) < seeingRange && (gameTime > gameTimeToReport || changedInVehicleState))
                    {
                        gameTimeToReport = gameTime + (timeForReportPolice * 1000);
                        Debugger.Notify("Player seen: " + heliPilot.Handle.ToString(), Debug, false, null);
                        player.Wanted.ReportPoliceSpottingPlayer();
                    }
                }
                else
                {
                    bool lostPlayerBefore = currentTask == TaskType.LostPlayer;

                    // Searching starts only once the player is more than 25 m from where the
                    // police last spotted them; within that distance the crew keeps chasing.
                    if (lostPlayerBefore || playerPosition.DistanceTo(player.Wanted.LastPositionSpottedByPolice) > 25f)
                    {
                        if (!lostPlayerBefore)
                        {
                            // Forces an automatic zoom on the next camera update, which widens to
                            // the maximum because the task becomes LostPlayer.
                            gameTimeToChangeZoom = gameTime;
                            Debugger.Notify("Lost player: " + heliPilot.Handle.ToString(), Debug, false, null);
                            // The search point lies targetArriveDist from the player's position at
                            // that moment, on the heading from the player toward the helicopter,
                            // at the player's height.
                            Vector3 direction = (heliPosition - playerPosition).Normalized;
                            float radians = Geometry.ToRad(direction.ToHeading());
                            Vector3 position = new Vector3
                            {
                                X = playerPosition.X - targetArriveDist * Geometry.Sin(radians),
                                Y = playerPosition.Y + targetArriveDist * Geometry.Cos(radians),
                                Z = playerPosition.Z
                            };
                            lastSeenLocation = playerPosition;

                            // The second mission flies to the same point with zero arrival
                            // distance and the heading set toward the lost position, so the
                            // helicopter ends up facing where the player was.
                            TaskSequence taskSequence = new TaskSequence();
                            taskSequence.AddTask.StartHeliMission(helicopter, position, VehicleMissionType.GoTo, cruiseSpeed, -1f, -1, heightAboveGround);
                            taskSequence.AddTask.StartHeliMission(helicopter, position, VehicleMissionType.GoTo, cruiseSpeed, 0f, -1, heightAboveGround, (playerPosition - position).Normalized.ToHeading());
                            taskSequence.Close();
                            heliPilot.Task.PerformSequence(taskSequence);
                            taskSequence.Dispose();
                            currentTask = TaskType.LostPlayer;
                        }

                        // Returning here keeps lastSeenLocation at the lost position while
                        // searching.
                        return true;
                    }
                }
            }

            if (currentTask != TaskType.ChasePlayer)
            {
                // Player has been seen and task is different from chase
                Debugger.Notify("Chasing player: " + heliPilot.Handle.ToString(), Debug, false, null);
                heliPilot.Task.StartHeliMission(helicopter, playerPed, VehicleMissionType.Circle, cruiseSpeed, targetArriveDist, -1, heightAboveGround);
                currentTask = TaskType.ChasePlayer;
            }

            lastSeenLocation = playerPosition;
            return true;
        }

        /// <summary>
        /// Per-frame action for the zoom and overlay keys while the view is on. The first zoom
        /// press turns automatic zoom off and pins the target to the current zoom. Each held frame
        /// moves the target two easing steps but never more than four steps from the current zoom,
        /// so at 60 FPS with speed 7.5 the target moves 0.25 per frame and stays within 0.5 of the
        /// picture. Up lowers the field of view (closer) and down raises it.
        /// </summary>
        private void RegulateCameraKeyHandler()
        {
            SetCameraControls();

            if (!cameraActive || stopRender)
                return;

            if (Game.IsControlPressed(GTA.Control.FrontendUp))
            {
                if (autoZoom)
                {
                    autoZoom = false;
                    targetCameraZoom = cameraZoom;
                    ShowHeliViewHelpText();
                }

                float value = targetCameraZoom;
                float maxStep = zoomAcquireSpeed / Game.FPS;

                value -= maxStep * 2f;
                value = value < cameraZoom - (maxStep * 4) ? cameraZoom - (maxStep * 4) : value;

                value = NormalizeZoom(value);

                targetCameraZoom = value;
                return;
            }

            if (Game.IsControlPressed(GTA.Control.FrontendDown))
            {
                if (autoZoom)
                {
                    autoZoom = false;
                    targetCameraZoom = cameraZoom;
                    ShowHeliViewHelpText();
                }

                float value = targetCameraZoom;
                float maxStep = zoomAcquireSpeed / Game.FPS;

                value += maxStep * 2f;
                value = value > cameraZoom + (maxStep * 4) ? cameraZoom + (maxStep * 4) : value;

                value = NormalizeZoom(value);

                targetCameraZoom = value;
                return;
            }

            if (Game.IsControlJustReleased(GTA.Control.FrontendRight))
            {
                showOverlay = !showOverlay;
                ShowHeliViewHelpText();
                return;
            }

            if (Game.IsControlJustReleased(GTA.Control.FrontendLeft))
            {
                autoZoom = !autoZoom;
                ShowHeliViewHelpText();
                // Also forces the next tick's automatic zoom check to act at once.
                gameTimeToChangeZoom = gameTime;
            }
        }

        /// <summary>
        /// Per-frame action that switches the view on or off from the camera keys. In a vehicle the
        /// cinematic camera key is used, and the view can only be entered while the cinematic
        /// camera is showing; on foot the next-camera key is used, entering only from first person,
        /// which is switched to third person near so leaving the view lands there. The game's own
        /// handling of the key is disabled for the frame before the release is checked.
        /// </summary>
        private void ToggleCameraInput()
        {
            if (playerInVehicle)
            {
                if (cameraActive)
                {
                    Game.DisableControlThisFrame(GTA.Control.VehicleCinCam);
                    if (!Game.IsControlJustReleased(GTA.Control.VehicleCinCam))
                        return;
                }
                else
                {
                    if (!CinematicCameraDirector.IsRendering)
                        return;

                    if (Game.IsEnabledControlPressed(GTA.Control.VehicleCinCam) || Game.IsEnabledControlJustReleased(GTA.Control.VehicleCinCam))
                        return;

                    Game.DisableControlThisFrame(GTA.Control.VehicleCinCam);
                    if (!Game.IsControlJustReleased(GTA.Control.VehicleCinCam))
                        return;
                }
            }
            else
            {
                if (cameraActive)
                {
                    Game.DisableControlThisFrame(GTA.Control.NextCamera);
                    if (!Game.IsControlJustReleased(GTA.Control.NextCamera))
                        return;
                }
                else
                {
                    if (GameplayCamera.FollowPedCamViewMode != CamViewMode.FirstPerson)
                        return;

                    Game.DisableControlThisFrame(GTA.Control.NextCamera);
                    if (!Game.IsControlJustReleased(GTA.Control.NextCamera))
                        return;

                    GameplayCamera.FollowPedCamViewMode = CamViewMode.ThirdPersonNear;
                }
            }

            if (stopRender)
            {
                return;
            }

            ToggleCamera(!cameraActive);
        }

        /// <summary>
        /// Returns whether the player's zone and transport allow a spawn. The listed zone names
        /// block spawning unless the response-zone check is ignored, and the ocean zone is blocked
        /// unless the boat check is ignored. Then the player must be in a vehicle unless on-foot
        /// spawning is allowed, and being in a helicopter, boat or plane blocks it unless that type
        /// is allowed: a player in a helicopter with the helicopter check active gets false.
        /// </summary>
        private bool IsZoneAndStatusValidForSpawn()
        {
            var zone = (World.GetZoneDisplayName(playerPosition)).Trim().ToLower();
            if (ignoreRestrictedZoneCheck ||
                zone != "armyb" && zone != "humlab" && zone != "jail" && zone != "elysian" &&
                zone != "prol" && zone != "isheist" && zone != "isheistzone" && zone != "sanand" &&
                (ignoreOnBoatCheck || zone != "oceana"))
            {
                bool spawn = ignoreOnVehicleCheck || playerInVehicle;
                spawn = !ignoreOnHeliCheck && spawn ? !playerPed.IsInHeli : spawn;
                spawn = !ignoreOnBoatCheck && spawn ? !playerPed.IsInBoat : spawn;
                spawn = !ignoreOnPlaneCheck && spawn ? !playerPed.IsInPlane : spawn;
                return spawn;
            }

            return false;
        }

        /// <summary>
        /// Main loop at the current Interval. Order matters: player state is refreshed first,
        /// UpdateAI runs before UpdateCamera so the camera sees this tick's task and range, and
        /// wasCameraActive is copied only after both.
        /// </summary>
        public void OnTick(object sender, EventArgs e)
        {
            gameTime = Game.GameTime;
            changedInVehicleState = false;
            playerWantedLvl = player.Wanted.WantedLevel;

            if (isPlayerPlaying = player.IsPlaying)
            {
                playerPed = player.Character;
                playerPosition = playerPed.Position;

                bool playerInAnyVehicle = playerPed.IsInVehicle();
                changedInVehicleState = playerInVehicle != playerInAnyVehicle;
                playerInVehicle = playerInAnyVehicle;
                // Stays set once raised until UpdateCamera consumes it.
                hasToChangeInstructions = hasToChangeInstructions ? hasToChangeInstructions : changedInVehicleState;
            }

            bool helicopterExists = UpdateAI();
            bool needToFocus = UpdateCamera();

            // The fast tick rate starts timeBetweenSpawnAttempts plus 15 seconds before the
            // respawn time: with a respawn at 300000 ms and 30-second attempts, from 255000 ms on.
            bool shouldRespawn = !helicopterExists && !needToFocus &&
                                 gameTime > (gameTimeForRespawn - (timeBetweenSpawnAttempts * 1000) - 15000) &&
                                 isPlayerPlaying && playerWantedLvl >= minWantedLevel &&
                                 !Game.IsMissionActive &&
                                 player.IsWantedAndSeenByCops() &&
                                 this.IsZoneAndStatusValidForSpawn();
            // Camera availability never outlives the helicopter.
            canCameraBeActivated = canCameraBeActivated && helicopterExists;

            if (!shouldRespawn && !needToFocus && !helicopterExists)
            {
                Interval = 15000;
            }
            else if (Interval > 1000)
            {
                // Moving to the fast rate pushes the next attempt a full attempt interval ahead,
                // so the first spawn comes at least that long after the switch.
                gameTimeForSpawnAttempt = gameTime + (timeBetweenSpawnAttempts * 1000);
                Interval = 1000;
            }

            wasCameraActive = cameraActive;

            if (shouldRespawn)
            {
                if (gameTime > gameTimeForSpawnAttempt && gameTime > gameTimeForRespawn)
                {
                    gameTimeForSpawnAttempt = gameTime + (timeBetweenSpawnAttempts * 1000);

                    // Each attempt rolls RandomNumber.Get(100) against spawnProbability, and only
                    // after both the attempt and respawn deadlines have passed.
                    if (RandomNumber.Get(100) < spawnProbability)
                    {
                        SpawnNewsHelicopter();
                    }
                }
                else if (Debug)
                {
                    long gameTimeDiff = Math.Max(gameTimeForSpawnAttempt, gameTimeForRespawn) - gameTime;
                    Screen.ShowSubtitle("Time remaining for attempt: " + gameTimeDiff.ToString(), 2500);
                }
            }
            else
            {
                // While spawning is not allowed the attempt deadline keeps moving ahead, so an
                // attempt never fires the moment conditions become true.
                gameTimeForSpawnAttempt = gameTime + (timeBetweenSpawnAttempts * 1000);
            }
        }

        /// <summary>
        /// Leaves nothing behind when the script stops: the blip is deleted, the helicopter is
        /// handed back to the game rather than deleted, the camera and overlay are destroyed, and
        /// the companion Renderer is stopped.
        /// </summary>
        public void OnAbort(object sender, EventArgs e)
        {
            if (heliBlip.IsUsable())
            {
                heliBlip.Delete();
                heliBlip = null;
            }

            if (helicopter.IsUsable())
            {
                helicopter.IsPersistent = false;
            }

            DestroyCamera();

            Renderer?.Abort();
        }
    }
}
