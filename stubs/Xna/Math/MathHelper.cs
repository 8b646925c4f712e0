// Stand-in for XNA 3.1 (Microsoft.Xna.Framework): MathHelper, written from the game's calls.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Common float helpers.
    /// </summary>
    public static class MathHelper
    {
        /// <summary>Pi.</summary>
        public const float Pi = MathF.PI;
        /// <summary>Two times Pi.</summary>
        public const float TwoPi = MathF.PI * 2f;

        /// <summary>Restricts a value to the range min..max.</summary>
        public static float Clamp(float value, float min, float max)
        {
            value = value > max ? max : value;
            return value < min ? min : value;
        }

        /// <summary>Linear interpolation between two values.</summary>
        public static float Lerp(float value1, float value2, float amount)
        {
            return value1 + (value2 - value1) * amount;
        }

        /// <summary>Cubic (smooth) interpolation between two values; amount is clamped to 0..1.</summary>
        public static float SmoothStep(float value1, float value2, float amount)
        {
            float t = Clamp(amount, 0f, 1f);
            return Lerp(value1, value2, t * t * (3f - 2f * t));
        }

        /// <summary>Absolute difference of two values.</summary>
        public static float Distance(float value1, float value2)
        {
            return Math.Abs(value1 - value2);
        }

        /// <summary>The lesser of two values.</summary>
        public static float Min(float value1, float value2)
        {
            return Math.Min(value1, value2);
        }


        /// <summary>Degrees to radians.</summary>
        public static float ToRadians(float degrees)
        {
            return degrees * (MathF.PI / 180f);
        }

        /// <summary>Radians to degrees.</summary>
        public static float ToDegrees(float radians)
        {
            return radians * (180f / MathF.PI);
        }
    }
}
