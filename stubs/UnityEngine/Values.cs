// Stand-in for Unity's value types and helpers: Vector2, Vector3, Quaternion, Color, Mathf, Random,
// Ray, Bounds, LayerMask, Debug, Time, Cursor, Application and Gizmos.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => default;
        public override string ToString() => $"({x:0.##}, {y:0.##})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => default;
        public static Vector3 one => new(1, 1, 1);
        public static Vector3 up => new(0, 1, 0);
        public static Vector3 forward => new(0, 0, 1);
        public static Vector3 back => new(0, 0, -1);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => MathF.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && v == this;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
        /// <summary>
        /// Trailing zeros are dropped, so this prints (1, 2, 3) where Unity prints fixed decimals.
        /// </summary>
        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new(0, 0, 0, 1);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            var t = 2f * Vector3.Cross(u, v);
            return v + q.w * t + Vector3.Cross(u, t);
        }

        public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);
        static Quaternion Axis(Vector3 axis, float degrees)
        {
            float h = degrees * Mathf.Deg2Rad / 2, s = MathF.Sin(h);
            return new(axis.x * s, axis.y * s, axis.z * s, MathF.Cos(h));
        }

        // Unity's order: z, then x, then y.
        public static Quaternion Euler(float x, float y, float z) => Axis(Vector3.up, y) * Axis(new Vector3(1, 0, 0), x) * Axis(Vector3.forward, z);
        public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);

        public Vector3 eulerAngles
        {
            get
            {
                var f = this * Vector3.forward;
                var u = this * Vector3.up;
                float pitch = MathF.Asin(Math.Clamp(-f.y, -1f, 1f)) * Mathf.Rad2Deg;
                float yaw = MathF.Atan2(f.x, f.z) * Mathf.Rad2Deg;
                var rest = Inverse(Euler(pitch, yaw, 0)) * u;
                float roll = MathF.Atan2(-rest.x, rest.y) * Mathf.Rad2Deg;
                return new Vector3(Mathf.Repeat(pitch, 360), Mathf.Repeat(yaw, 360), Mathf.Repeat(roll, 360));
            }
        }

        public static Quaternion LookRotation(Vector3 forward)
        {
            var f = forward.normalized;
            float yaw = MathF.Atan2(f.x, f.z) * Mathf.Rad2Deg;
            float pitch = -MathF.Asin(Math.Clamp(f.y, -1f, 1f)) * Mathf.Rad2Deg;
            return Euler(pitch, yaw, 0);
        }

        public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        public static float Angle(Quaternion a, Quaternion b) => MathF.Acos(Math.Min(Math.Abs(Dot(a, b)), 1f)) * 2f * Mathf.Rad2Deg;

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            float dot = Dot(a, b);
            if (dot < 0) { b = new(-b.x, -b.y, -b.z, -b.w); dot = -dot; }
            float wa = 1 - t, wb = t;
            if (dot < 0.9995f)
            {
                float th = MathF.Acos(dot), s = MathF.Sin(th);
                wa = MathF.Sin((1 - t) * th) / s;
                wb = MathF.Sin(t * th) / s;
            }
            var q = new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb);
            float n = MathF.Sqrt(Dot(q, q));
            return new(q.x / n, q.y / n, q.z / n, q.w / n);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color clear => new(0, 0, 0, 0);
        public static Color white => new(1, 1, 1);
        public static Color red => new(1, 0, 0);
        public static Color blue => new(0, 0, 1);
        public static Color yellow => new(1, 0.92f, 0.016f);
        public static Color orangeRed => new(1, 0.27f, 0);
        public override string ToString() => $"RGBA({r:0.##}, {g:0.##}, {b:0.##}, {a:0.##})";
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f, Rad2Deg = 180f / MathF.PI;
        /// <summary>
        /// The tolerance is a fixed absolute one, unlike Unity's, which grows with the larger
        /// magnitude. So 1000000 and 1000000.1 differ here but match in Unity.
        /// </summary>
        public static bool Approximately(float a, float b) => MathF.Abs(a - b) < 1e-6f;
        public static float Clamp01(float v) => Math.Clamp(v, 0f, 1f);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Repeat(float t, float length) => t - MathF.Floor(t / length) * length;
    }

    public static class Random
    {
        static readonly System.Random rng = new();
        public static int Range(int minInclusive, int maxExclusive) => rng.Next(minInclusive, maxExclusive);
    }

    // Values that UniTask's equality comparers name; nothing here computes with them.
    public struct Vector4 { public float x, y, z, w; }
    public struct Color32 { public byte r, g, b, a; }
    public struct Rect { public float x, y, width, height; }
    public struct Vector2Int { public int x, y; }
    public struct Vector3Int { public int x, y, z; }
    public struct RangeInt { public int start, length; }
    public struct RectInt { public int x, y, width, height; }
    public struct BoundsInt { public Vector3Int position, size; }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 extents => size / 2;
        public Vector3 min => center - size / 2;
        public Vector3 max => center + size / 2;
        public bool Contains(Vector3 p) => p.x > min.x && p.x < max.x && p.y > min.y && p.y < max.y && p.z > min.z && p.z < max.z;
        public bool Intersects(Bounds o) => min.x <= o.max.x && max.x >= o.min.x && min.y <= o.max.y && max.y >= o.min.y && min.z <= o.max.z && max.z >= o.min.z;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new() { value = v };
        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        /// <summary>
        /// Only the built-in names are known, so a project's own layer names give -1 here, unlike
        /// Unity.
        /// </summary>
        public static int NameToLayer(string layerName) => Array.IndexOf(builtIn, layerName);
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
        /// <summary>
        /// Printed as an error here, while Unity logs it with the Assert type.
        /// </summary>
        public static void LogAssertion(object message) => LogError(message);
    }

    public static class Time
    {
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        /// <summary>
        /// This is the frame's unscaled time here, so it stays fixed within a frame. In Unity it
        /// reads the real clock and advances during the frame.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; internal set; }
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor { public static CursorLockMode lockState { get; set; } }

    /// <summary>
    /// The working directory here, unlike Unity, where in the editor it is the project's Assets
    /// folder.
    /// </summary>
    public static class Application { public static string dataPath => Environment.CurrentDirectory; }

    // Editor only in Unity: draws nothing here.
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
