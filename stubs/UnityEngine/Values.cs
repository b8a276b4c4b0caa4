// Stand-in for Unity's value types and small static helpers.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);
        public static Color operator *(Color c, float f) => new Color(c.r * f, c.g * f, c.b * f, c.a * f);
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public static class Mathf
    {
        // Gradient noise on a unit grid, in 0..1: smooth, and the same for the same point.
        public static float PerlinNoise(float x, float y)
        {
            // This noise differs from Unity's for the same point, and it is clamped into 0..1,
            // whereas Unity's result may fall slightly outside that range.
            int xi = (int)Math.Floor(x), yi = (int)Math.Floor(y);
            float fx = x - xi, fy = y - yi, u = Fade(fx), v = Fade(fy);
            float bottom = Lerp(Grad(xi, yi, fx, fy), Grad(xi + 1, yi, fx - 1f, fy), u);
            float top = Lerp(Grad(xi, yi + 1, fx, fy - 1f), Grad(xi + 1, yi + 1, fx - 1f, fy - 1f), u);
            return Math.Clamp((Lerp(bottom, top, v) + 1f) / 2f, 0f, 1f);
        }

        private static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);
        private static float Lerp(float a, float b, float t) => a + (b - a) * t;

        private static float Grad(int x, int y, float dx, float dy)
        {
            int h = unchecked(x * 374761393 + y * 668265263);
            h = unchecked((h ^ (h >> 13)) * 1274126177);
            return ((h & 1) == 0 ? dx : -dx) + ((h & 2) == 0 ? dy : -dy);
        }
    }

    public static class Application
    {
        // No browser here: the address is written out instead.
        public static void OpenURL(string url) => System.Console.WriteLine("[Browser] " + url);
    }
}
