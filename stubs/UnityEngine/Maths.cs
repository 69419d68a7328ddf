// Stand-in for the Unity engine, not its code: the value types and maths that src/ calls, written
// from those calls. Rotations follow the engine's convention (Euler turns about Z, then X, then Y;
// a positive turn about Y takes forward to right); System.Numerics does the quaternion maths.
using System;
using Numerics = System.Numerics;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f;
        internal const float Rad2Deg = 180f / MathF.PI;

        public static float Sin(float f) => MathF.Sin(f);
    }

    public struct Vector3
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

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        /// <summary>Moves current toward target by at most maxDistanceDelta, never past it.</summary>
        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            var toTarget = target - current;
            var distance = toTarget.magnitude;
            return distance <= maxDistanceDelta || distance == 0
                ? target
                : current + toTarget / distance * maxDistanceDelta;
        }

        internal static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        internal static Vector3 Inverse(Vector3 a) => new Vector3(1 / a.x, 1 / a.y, 1 / a.z);
        internal static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(MathF.Min(a.x, b.x), MathF.Min(a.y, b.y), MathF.Min(a.z, b.z));
        internal static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(MathF.Max(a.x, b.x), MathF.Max(a.y, b.y), MathF.Max(a.z, b.z));

        internal Numerics.Vector3 ToNumerics() => new Numerics.Vector3(x, y, z);
        internal static Vector3 From(Numerics.Vector3 v) => new Vector3(v.X, v.Y, v.Z);

        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Quaternion
    {
        private readonly Numerics.Quaternion value;

        private Quaternion(Numerics.Quaternion value)
        {
            this.value = value;
        }

        public static Quaternion identity => new Quaternion(Numerics.Quaternion.Identity);

        /// <summary>Turns z degrees about Z, then x about X, then y about Y.</summary>
        public static Quaternion Euler(float x, float y, float z) =>
            new Quaternion(Numerics.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));

        /// <summary>The angles Euler takes back to this rotation, each in [0, 360).</summary>
        public Vector3 eulerAngles
        {
            get
            {
                var forward = this * Vector3.forward;
                var right = this * Vector3.right;
                var up = this * Vector3.up;
                return new Vector3(
                    Degrees(MathF.Asin(Math.Clamp(-forward.y, -1f, 1f))),
                    Degrees(MathF.Atan2(forward.x, forward.z)),
                    Degrees(MathF.Atan2(right.y, up.y)));
            }
        }

        /// <summary>Turns from toward to by at most maxDegreesDelta, never past it.</summary>
        public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
        {
            var dot = MathF.Min(MathF.Abs(Numerics.Quaternion.Dot(from.value, to.value)), 1f);
            var angle = MathF.Acos(dot) * 2 * Mathf.Rad2Deg;
            return angle <= maxDegreesDelta
                ? to
                : new Quaternion(Numerics.Quaternion.Slerp(from.value, to.value, maxDegreesDelta / angle));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.value * b.value);

        public static Vector3 operator *(Quaternion rotation, Vector3 point) =>
            Vector3.From(Numerics.Vector3.Transform(point.ToNumerics(), rotation.value));

        internal static Quaternion Inverse(Quaternion rotation) => new Quaternion(Numerics.Quaternion.Inverse(rotation.value));

        /// <summary>The rotation whose forward is the direction given, with no roll.</summary>
        internal static Quaternion LookRotation(Vector3 forward) =>
            Euler(-MathF.Atan2(forward.y, MathF.Sqrt(forward.x * forward.x + forward.z * forward.z)) * Mathf.Rad2Deg,
                MathF.Atan2(forward.x, forward.z) * Mathf.Rad2Deg, 0);

        private static float Degrees(float radians) => (radians * Mathf.Rad2Deg % 360 + 360) % 360;
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size / 2;
        }

        public Vector3 center { get; private set; }

        /// <summary>Half the size of the box.</summary>
        public Vector3 extents { get; private set; }

        internal Vector3 min => center - extents;
        internal Vector3 max => center + extents;

        /// <summary>Grows this box to hold the other one too.</summary>
        public void Encapsulate(Bounds bounds)
        {
            var low = Vector3.Min(min, bounds.min);
            var high = Vector3.Max(max, bounds.max);
            center = (low + high) / 2;
            extents = (high - low) / 2;
        }

        /// <summary>True when the boxes share volume; boxes that only touch do not overlap.</summary>
        internal bool Overlaps(Bounds other) =>
            min.x < other.max.x && other.min.x < max.x &&
            min.y < other.max.y && other.min.y < max.y &&
            min.z < other.max.z && other.min.z < max.z;
    }

    public record struct Color(float r, float g, float b, float a)
    {
        public static Color black => new Color(0, 0, 0, 1);
        public static Color white => new Color(1, 1, 1, 1);

        public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
        {
            var max = MathF.Max(rgbColor.r, MathF.Max(rgbColor.g, rgbColor.b));
            var delta = max - MathF.Min(rgbColor.r, MathF.Min(rgbColor.g, rgbColor.b));
            V = max;
            S = max == 0 ? 0 : delta / max;
            if (delta == 0)
            {
                H = 0;
            }
            else if (max == rgbColor.r)
            {
                H = ((rgbColor.g - rgbColor.b) / delta / 6 + 1) % 1;
            }
            else if (max == rgbColor.g)
            {
                H = ((rgbColor.b - rgbColor.r) / delta + 2) / 6;
            }
            else
            {
                H = ((rgbColor.r - rgbColor.g) / delta + 4) / 6;
            }
        }

        public static Color HSVToRGB(float H, float S, float V)
        {
            // Each channel is V less a part of V*S that depends on its distance from the hue.
            float Channel(float n)
            {
                var k = (n + H * 6) % 6;
                return V - V * S * MathF.Max(0, MathF.Min(MathF.Min(k, 4 - k), 1));
            }

            return new Color(Channel(5), Channel(3), Channel(1), 1);
        }
    }

    public record struct Rect(float x, float y, float width, float height);
}
