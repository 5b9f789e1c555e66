// Stand-in for the Unity engine (not the engine itself): the value types that the game's scripts use.
using System;
using System.Globalization;

namespace UnityEngine
{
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

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        /// <summary>
        /// Unlike Unity, whose Ray constructor normalizes the direction, this stub keeps the
        /// direction exactly as given.
        /// </summary>
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Transform transform;
    }

    public static class Mathf
    {
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static float Floor(float f) { return (float)Math.Floor(f); }
        /// <summary>
        /// When min exceeds max and value is below min, this gives max; Unity's Mathf.Clamp gives
        /// min in that case.
        /// </summary>
        public static float Clamp(float value, float min, float max) { return Math.Min(Math.Max(value, min), max); }
    }
}
