// Stand-in for UnityEngine.Mathf (Unity): float maths helpers.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Infinity = float.PositiveInfinity;
        public const float Rad2Deg = 180f / PI;

        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int value) => Math.Abs(value);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Log10(float f) => (float)Math.Log10(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        // Math.Round rounds halves to even, as Unity's does: RoundToInt(2.5f) is 2.
        public static int RoundToInt(float f) => (int)Math.Round(f);

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;
        // The shortest signed turn from current to target, in degrees from -180 to 180.
        public static float DeltaAngle(float current, float target) => ((target - current) % 360f + 540f) % 360f - 180f;

        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;

        public static int Max(params int[] values)
        {
            if (values.Length == 0)
            {
                return 0;
            }
            int max = values[0];
            foreach (int value in values)
            {
                max = value > max ? value : max;
            }
            return max;
        }
    }
}
