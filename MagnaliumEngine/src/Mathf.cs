/*
 * Float helpers over MathF. RoundToInt uses MathF.Round's default rounding to even, so 2.5 gives
 * 2.
 */
using System;

namespace MagnaliumEngine
{
    /// <summary>
    /// Float math helpers.
    /// </summary>
    public static class Mathf
    {
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static int RoundToInt(float f) => (int)MathF.Round(f);
        public static float Max(float a, float b) => a > b ? a : b;
    }
}
