/*
 * Maps an EasingType to a curve returned as an EasingFunction delegate, which callers invoke with
 * a progress value. Each curve maps 0 to 0 and 1 to 1.
 */
using System;
using UnityEngine;

namespace Echo.Shared {
    public delegate float EasingFunction(float percentage);

    public static class EasingFunctions {
        /// <summary>
        /// NONE, or an unknown type, gives the linear function.
        /// </summary>
        public static EasingFunction GetFunction(EasingType type) {
            return type switch {
                EasingType.EASE_OUT_SINE => EaseOutSine,
                EasingType.EASE_IN_SINE => EaseInSine,
                EasingType.EASE_IN_OUT_SINE => EaseInOutSine,
                _ => Linear
            };
        }

        /// <summary>
        /// Returns its input unchanged, including values outside 0 to 1.
        /// </summary>
        private static float Linear(float percentage) => percentage;
        /// <summary>
        /// Starts fast and ends slow: 0.5 gives sin(π/4) ≈ 0.707.
        /// </summary>
        private static float EaseOutSine(float percentage) => MathF.Sin(percentage * MathF.PI / 2f);
        /// <summary>
        /// Starts slow: 0.5 gives 1 − cos(π/4) ≈ 0.293.
        /// </summary>
        private static float EaseInSine(float percentage) => 1f - MathF.Cos(percentage * MathF.PI / 2f);
        /// <summary>
        /// Slow at both ends and symmetric: 0.5 gives 0.5, and 0.25 gives (1 − 0.707)/2 ≈ 0.146.
        /// </summary>
        private static float EaseInOutSine(float percentage) => -(MathF.Cos(MathF.PI * percentage) - 1f) / 2f;
    }
}
