/*
 * A value type holding three floats, with the usual arithmetic operators, distance, a clamped
 * Lerp, and Approach, which steps toward a target and lands exactly on it. Equality compares each
 * component exactly, and ==, Equals and GetHashCode all use the same three fields.
 */
using System;

namespace MagnaliumEngine
{
    /// <summary>
    /// A position or direction in world space, compared by value.
    /// </summary>
    public struct Vector3 : IEquatable<Vector3>
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);

        public static float Distance(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
            return MathF.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            // The clamp stops Lerp from extrapolating: t = 1.5 gives b and t = -0.2 gives a.
            t = Math.Clamp(t, 0f, 1f);
            return a + (b - a) * t;
        }

        /// <summary>
        /// Moves at most <paramref name="maxDistanceDelta"/> toward <paramref name="to"/>, and returns
        /// exactly <paramref name="to"/> once it is within reach, so arrival can be tested with ==.
        /// </summary>
        public static Vector3 Approach(Vector3 from, Vector3 to, float maxDistanceDelta)
        {
            var distance = Distance(from, to);

            // The distance == 0 test also covers a negative maxDistanceDelta at the target, so the
            // division below never divides by zero.
            if (distance <= maxDistanceDelta || distance == 0f)
                return to;

            // Dividing by distance makes the direction unit length. From (0,0,0) to (3,4,0) with
            // delta 2 the distance is 5, which gives (1.2, 1.6, 0).
            return from + (to - from) / distance * maxDistanceDelta;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => a.Equals(b);
        public static bool operator !=(Vector3 a, Vector3 b) => !a.Equals(b);

        /// <summary>
        /// The comparison is exact, with no tolerance, so a vector holding NaN is never equal to
        /// itself.
        /// </summary>
        public bool Equals(Vector3 other) => x == other.x && y == other.y && z == other.z;
        public override bool Equals(object obj) => obj is Vector3 other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        /// <summary>
        /// Each component is rounded to at most two decimals: (1.234, 2, 0.5) prints as "(1.23, 2,
        /// 0.5)".
        /// </summary>
        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }
}
