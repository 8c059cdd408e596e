using System;

namespace TalleNia.Helpers
{
    /// <summary>
    /// One shared source of random numbers for the mod.
    /// </summary>
    public static class RandomNumber
    {
        private static readonly Random random = new Random();

        /// <summary>
        /// A whole number from min up to, but not including, max.
        /// </summary>
        public static int Get(int min, int max) => random.Next(min, max);

        /// <summary>
        /// A whole number from 0 up to, but not including, max.
        /// </summary>
        public static int Get(int max) => random.Next(max);

        public static float GetFloat(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }
}
