/*
 * Extension and static wrappers over game natives and entity checks, used for wanted-level,
 * perception, camera and input handling. Most members pass a handle and arguments to a single
 * native call and return its result directly, and none of them hold state. The null-checking
 * predicates give false for missing entities instead of throwing.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using TalleNia.Helpers;

namespace NewsHelicopter
{
    public static class Helper
    {
        /// <summary>
        /// Exists is only called after the null check, so a null reference yields false rather than
        /// an exception.
        /// </summary>
        public static bool IsUsable(this PoolObject e) => e != null && e.Exists();

        public static bool IsAlive(this Entity e) => e != null && e.IsAlive;

        public static bool IsHealthy(this Ped e) => e != null && !e.IsInjured;

        public static bool IsBeingArrested(this Player player, bool onArrestTask = false) => Function.Call<bool>(Hash.IS_PLAYER_BEING_ARRESTED, player.Handle, onArrestTask);

        public static bool IsWantedAndSeenByCops(this Player player) => Function.Call<bool>(Hash.IS_WANTED_AND_HAS_BEEN_SEEN_BY_COPS, player.Handle);

        /// <summary>
        /// Both natives act only for the current frame, so this must run on each tick while
        /// suppression is wanted.
        /// </summary>
        public static void SuppressLosingWantedLvlIfHiddenThisFrame(this Player player, bool allowEvasionHUD = false)
        {
            Function.Call(Hash.SUPPRESS_LOSING_WANTED_LEVEL_IF_HIDDEN_THIS_FRAME, player.Handle);

            if (allowEvasionHUD)
            {
                Function.Call(Hash.UPDATE_WANTED_POSITION_THIS_FRAME, player.Handle);
            }
        }

        public static bool CanPedSeeOtherPed(this Ped source, Ped target, float sensesRange, float angle, IntersectFlags LOSFlags = IntersectFlags.Map | IntersectFlags.Vehicles | IntersectFlags.Objects | IntersectFlags.Foliage)
        {
            // The && chain stops early, so the line-of-sight test runs only when the target is in
            // range and inside the heading cone.
            return source.IsInRange(target.Position, sensesRange) && Geometry.IsAnglePointLookingAtPoint(source.Position, target.Position, source.Heading, angle) && source.HasClearLineOfSightToAdjustForCover(target, LOSFlags);
        }

        public static bool IsTargetInPerceptionArea(this Ped source, Ped target, float angle = -1, float range = -1, float peripheralAngle = -1, float peripheralRange = -1)
        {
            return Function.Call<bool>(Hash.IS_TARGET_PED_IN_PERCEPTION_AREA, source.Handle, target.Handle, angle, range, peripheralAngle, peripheralRange);
        }

        public static bool HasSearchlight(this Vehicle vehicle) => Function.Call<bool>(Hash.DOES_VEHICLE_HAVE_SEARCHLIGHT, vehicle.Handle);

        public static bool IsSphereVisibleToPlayer(Vector3 vCenter, float fRadius) => Function.Call<bool>(Hash.IS_SPHERE_VISIBLE, vCenter.X, vCenter.Y, vCenter.Z, fRadius);

        public static void SetAffectsAiming(this Camera camera, bool toggle) => Function.Call(Hash.SET_CAM_AFFECTS_AIMING, camera.Handle, toggle);

        public static void SetCinematicCameraActive(bool toggle) => Function.Call(Hash.SET_CINEMATIC_MODE_ACTIVE, toggle);

        public static void SetCinematicCameraButtonActive(bool toggle) => Function.Call(Hash.SET_CINEMATIC_BUTTON_ACTIVE, toggle);

        /// <summary>
        /// The enums are cast to int because the native takes raw control group and control ids.
        /// </summary>
        public static void SetExclusiveControl(ControlType type, Control key) => Function.Call(Hash.SET_INPUT_EXCLUSIVE, (int)type, (int)key);
    }
}
