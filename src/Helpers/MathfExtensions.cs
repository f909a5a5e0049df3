using UnityEngine;

namespace Galbetro.Helpers
{
    /// <summary>
    /// Eased interpolation from a to b; t is clamped to 0..1 as in Mathf.Lerp.
    /// </summary>
    public static class MathfExtensions
    {
        /// <summary>
        /// Starts slowly and speeds up: t is raised to power.
        /// </summary>
        public static float EaseIn(float a, float b, float t, float power)
        {
            return Mathf.Lerp(a, b, Mathf.Pow(Mathf.Clamp01(t), power));
        }

        /// <summary>
        /// Starts fast and slows down: the mirror of EaseIn.
        /// </summary>
        public static float EaseOut(float a, float b, float t, float power)
        {
            return Mathf.Lerp(a, b, 1 - Mathf.Pow(1 - Mathf.Clamp01(t), power));
        }

        /// <summary>
        /// Eases out from a to the halfway value until t reaches mid, then eases in from there to
        /// b.
        /// </summary>
        public static float EaseOutIn(float a, float b, float t, float mid, float outPower, float inPower)
        {
            var half = (a + b) / 2;
            return t < mid
                ? EaseOut(a, half, t / mid, outPower)
                : EaseIn(half, b, (t - mid) / (1 - mid), inPower);
        }
    }
}
