// Stand-in for UnityEngine.Mathf.
using System;

namespace UnityEngine
{
    public static partial class Mathf
    {
        internal const float PI = (float)Math.PI;
        internal const float Deg2Rad = PI / 180f;
        internal const float Rad2Deg = 180f / PI;

        public static float Abs(float f) { return Math.Abs(f); }
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }
        // Math.Round rounds halves to even, as Unity's RoundToInt does.
        public static int RoundToInt(float f) { return (int)Math.Round(f); }
        internal static float Clamp(float v, float min, float max) { return v < min ? min : (v > max ? max : v); }
        internal static float Clamp01(float v) { return v < 0 ? 0 : (v > 1 ? 1 : v); }
    }
}
