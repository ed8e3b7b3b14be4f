// Stand-in for the game's API (the UnityEngine part): only the members the mod calls.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A screen rectangle. The stand-in draws no pixels, so only its numbers are kept.
    /// </summary>
    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);

        public static int Min(int a, int b) => Math.Min(a, b);

        public static int RoundToInt(float f) => (int)Math.Round(f);

        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Max(0f, Math.Min(1f, t));
    }
}
