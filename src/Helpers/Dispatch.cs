using GTA;
using GTA.Math;

namespace TalleNia.Helpers
{
    public static class Dispatch
    {
        /// <summary>
        /// A point at a random bearing from the target, between the two distances from it and
        /// between the two heights above it, with the heading that faces the target. False when
        /// the target is not usable.
        /// </summary>
        public static bool FindSpawnPointForAircraft(Entity target, float minDistance, float maxDistance, float minHeight, float maxHeight, out Vector3 position, out float heading)
        {
            position = Vector3.Zero;
            heading = 0f;
            if (target == null || !target.Exists())
                return false;

            Vector3 center = target.Position;
            float bearing = Geometry.ToRad(RandomNumber.GetFloat(0f, 360f));
            float distance = RandomNumber.GetFloat(minDistance, maxDistance);
            position = new Vector3(
                center.X - distance * Geometry.Sin(bearing),
                center.Y + distance * Geometry.Cos(bearing),
                center.Z + RandomNumber.GetFloat(minHeight, maxHeight));
            heading = (center - position).ToHeading();
            return true;
        }
    }
}
