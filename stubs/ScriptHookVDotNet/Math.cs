// Stand-in for ScriptHookVDotNet's Vector3: the vector arithmetic the script uses.
using System;

namespace GTA.Math
{
    public struct Vector3 : IEquatable<Vector3>
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Zero => new Vector3(0f, 0f, 0f);

        public float Length() => (float)System.Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>The unit vector; a zero vector stays zero.</summary>
        public Vector3 Normalized => Length() == 0f ? Zero : this * (1f / Length());

        public float DistanceTo(Vector3 other) => (this - other).Length();

        /// <summary>The heading in degrees that faces along this vector, 0 facing +Y and 90 facing -X.</summary>
        public float ToHeading()
        {
            float heading = (float)(System.Math.Atan2(-X, Y) * 180.0 / System.Math.PI);
            return heading < 0f ? heading + 360f : heading;
        }

        public static float Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public static Vector3 Lerp(Vector3 from, Vector3 to, float amount) => from + (to - from) * amount;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.X * f, v.Y * f, v.Z * f);
        public static bool operator ==(Vector3 a, Vector3 b) => a.Equals(b);
        public static bool operator !=(Vector3 a, Vector3 b) => !a.Equals(b);

        public bool Equals(Vector3 other) => X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is Vector3 other && Equals(other);
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() * 397 ^ Z.GetHashCode() * 7919;
        public override string ToString() => $"X:{X:0.##} Y:{Y:0.##} Z:{Z:0.##}";
    }
}
