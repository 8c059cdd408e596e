using System;
using GTA.Math;

namespace TalleNia.Helpers
{
    /// <summary>
    /// Angles in the game's heading convention: 0 faces north (+Y), and a heading points along
    /// X = -sin, Y = +cos.
    /// </summary>
    public static class Geometry
    {
        public static float ToRad(float degrees) => degrees * MathF.PI / 180f;

        public static float Sin(float radians) => MathF.Sin(radians);

        public static float Cos(float radians) => MathF.Cos(radians);

        /// <summary>
        /// True when the bearing from source to target lies within angle / 2 degrees of heading.
        /// </summary>
        public static bool IsAnglePointLookingAtPoint(Vector3 source, Vector3 target, float heading, float angle)
        {
            float difference = ((target - source).ToHeading() - heading) % 360f;
            if (difference > 180f) difference -= 360f;
            if (difference < -180f) difference += 360f;
            return Math.Abs(difference) <= angle / 2f;
        }
    }
}
