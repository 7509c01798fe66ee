// Stand-in for Unity's value types and math helpers: only what the game's scripts use, about the z axis only.
using System;

namespace UnityEngine {
    public record struct Vector2(float x, float y) {
        public static Vector2 up => new Vector2(0, 1);
        public float magnitude => MathF.Sqrt(x * x + y * y);
        public Vector2 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : default;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

        public static float SignedAngle(Vector2 from, Vector2 to) {
            return MathF.Atan2(from.x * to.y - from.y * to.x, from.x * to.x + from.y * to.y) / Mathf.Deg2Rad;
        }
    }

    public record struct Vector3(float x, float y, float z) {
        public static Vector3 up => new Vector3(0, 1, 0);
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion {
        public Vector3 eulerAngles;
        public static Quaternion Euler(float x, float y, float z) => Euler(new Vector3(x, y, z));
        public static Quaternion Euler(Vector3 euler) => new Quaternion { eulerAngles = euler };
    }

    public record struct Color(float r, float g, float b, float a) {
        public static Color yellow => new Color(1f, 0.92f, 0.016f, 1f);
    }

    public struct Rect {
        public float height;
    }

    public static class Mathf {
        public const float Deg2Rad = MathF.PI / 180f;
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
    }

    public static class Random {
        static readonly System.Random random = new System.Random();
        public static float value => (float)random.NextDouble();
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);

        public static Vector2 insideUnitCircle {
            get {
                float angle = value * 2 * MathF.PI, radius = MathF.Sqrt(value);
                return new Vector2(radius * MathF.Cos(angle), radius * MathF.Sin(angle));
            }
        }
    }
}
