// Stand-in for the script host's GTA.Math: the vector type that the mod calls, written for the
// simulated world of this folder.
using System;
using System.Globalization;

namespace GTA.Math
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Zero => new Vector3(0f, 0f, 0f);

        public float Length() => MathF.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>
        /// The same direction with length one; the zero vector stays zero.
        /// </summary>
        public Vector3 Normalized
        {
            get
            {
                float length = Length();
                return length > 0f ? this * (1f / length) : Zero;
            }
        }

        public float DistanceTo(Vector3 other) => (this - other).Length();

        /// <summary>
        /// The game's heading of this direction in degrees: 0 is north (+Y), 90 is west (-X).
        /// </summary>
        public float ToHeading()
        {
            float heading = MathF.Atan2(-X, Y) * 180f / MathF.PI;
            return heading < 0f ? heading + 360f : heading;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static Vector3 operator *(Vector3 a, float scale) => new Vector3(a.X * scale, a.Y * scale, a.Z * scale);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.0}, {1:0.0}, {2:0.0})", X, Y, Z);
    }
}
