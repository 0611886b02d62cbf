// Stand-in for the game's script host (GTA.Math of ScriptHookVDotNet API v3), not the real one.
using System;

namespace GTA.Math
{
    public struct Vector3 : IEquatable<Vector3>
    {
        private static readonly Random Rnd = new Random();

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
        /// <summary>
        /// A zero vector gives NaN components here, whereas the library's Normalize leaves a
        /// zero-length vector unchanged.
        /// </summary>
        public Vector3 Normalized => this / Length();

        public float Length() => (float)System.Math.Sqrt(X * X + Y * Y + Z * Z);
        public float DistanceTo(Vector3 position) => (position - this).Length();
        public static float Distance(Vector3 a, Vector3 b) => (a - b).Length();
        public static float Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        /// <summary>Degrees from north (+Y), counterclockwise: +X is 270.</summary>
        public float ToHeading() => (float)((System.Math.Atan2(-X, Y) * 180.0 / System.Math.PI + 360.0) % 360.0);

        /// <summary>A point at the given distance from this one, at a random bearing on the flat.</summary>
        public Vector3 Around(float distance)
        {
            double angle = Rnd.NextDouble() * System.Math.PI * 2.0;
            return this + new Vector3((float)System.Math.Cos(angle) * distance, (float)System.Math.Sin(angle) * distance, 0f);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator /(Vector3 a, float f) => new Vector3(a.X / f, a.Y / f, a.Z / f);
        public static bool operator ==(Vector3 a, Vector3 b) => a.Equals(b);
        public static bool operator !=(Vector3 a, Vector3 b) => !a.Equals(b);

        public bool Equals(Vector3 other) => X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is Vector3 other && Equals(other);
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() << 2) ^ (Z.GetHashCode() >> 2);
        public override string ToString() => FormattableString.Invariant($"({X:0.0}, {Y:0.0}, {Z:0.0})");
    }
}
