/*
 * Static helpers shared across the game: a millisecond clock that can be paused, resumed or driven
 * by hand, a shared random generator, and numeric utilities for rounding, wrapping degrees,
 * stepping values toward targets and computing ratios. The clock state lives in private static
 * fields, so PauseTime and ResumeTime change what every caller of GetTime and the Elapsed methods
 * sees. The vector Target overloads call the float Target once per axis. Two reflection helpers
 * copy instance fields between objects and list a type's public static fields.
 */
using Microsoft.Xna.Framework;
using System;

namespace Vulpine
{
    public static class Data
    {
        // Time Functions
        private static int timeOffset;
        /// <summary>
        /// Game time captured by PauseTime; GetTime returns it while paused, and ResumeTime
        /// rebuilds timeOffset from it.
        /// </summary>
        private static int pauseTimeStamp;
        private static bool isPaused;
        /// <summary>
        /// When set, GetTime returns ManualTime truncated to int and ignores both the real clock
        /// and the pause state.
        /// </summary>
        public static bool IsManualTimeEnabled;
        public static double ManualTime = Environment.TickCount;
        public static bool IsTimePaused
        {
            get { return isPaused; }
        }
        /// <summary>
        /// A second call while paused is ignored, so the first timestamp is kept.
        /// </summary>
        public static void PauseTime()
        {
            if (!isPaused)
            {
                pauseTimeStamp = GetTime();
                isPaused = true;
            }
        }
        /// <summary>
        /// Sets the offset so game time resumes from the paused value: pausing at game time 5000
        /// and resuming when the real clock reads 9000 gives an offset of 4000, so GetTime returns
        /// 5000 then and counts on from there.
        /// </summary>
        public static void ResumeTime()
        {
            if (isPaused)
            {
                timeOffset = GetRealTime() - pauseTimeStamp;
                isPaused = false;
            }
        }
        /// <summary>
        /// Manual time takes priority over the pause; otherwise game time is the real tick count
        /// minus timeOffset.
        /// </summary>
        public static int GetTime()
        {
            if (IsManualTimeEnabled)
                return (int)ManualTime;
            if (isPaused)
                return pauseTimeStamp;
            return GetRealTime() - timeOffset;
        }
        /// <summary>
        /// Environment.TickCount wraps around after about 24.9 days, so only differences between
        /// readings are meaningful.
        /// </summary>
        public static int GetRealTime()
        {
            return Environment.TickCount;
        }
        public static int ElapsedTime(int timeStamp)
        {
            return GetTime() - timeStamp;
        }
        public static int ElapsedRealTime(int timeStamp)
        {
            return GetRealTime() - timeStamp;
        }
        public static float ElapsedSeconds(int timeStamp)
        {
            return ElapsedTime(timeStamp) / 1000f;
        }

        // Randomness Functions
        static Random random = new Random();
        /// <summary>
        /// Replaces the shared generator, so later calls that use it repeat the same sequence for
        /// the same seed.
        /// </summary>
        public static void RandomSeed(int seed)
        {
            random = new Random(seed);
        }
        public static void RandomReset()
        {
            random = new Random();
        }
        /// <summary>
        /// Returns 0 to valueCount - 1; a valueCount of 0 returns 0, and a negative one makes
        /// Random.Next throw.
        /// </summary>
        public static int Random(int valueCount)
        {
            return random.Next(valueCount);
        }
        public static int Random(Random rand, int valueCount)
        {
            return rand.Next(valueCount);
        }
        /// <summary>
        /// Each axis gets an independent whole number below its argument: (4, 1, 2) gives X from 0
        /// to 3, Y always 0 and Z 0 or 1.
        /// </summary>
        public static Vector3 RandomPosition(int x, int y, int z)
        {
            Vector3 v = new Vector3();
            v.X += Random(x);
            v.Y += Random(y);
            v.Z += Random(z);
            return v;
        }
        /// <summary>
        /// Sizes are truncated to int, so a width of 2.9 gives X offsets of only 0 or 1 from the
        /// cube's Position.
        /// </summary>
        public static Vector3 RandomPosition(Cube bound)
        {
            return bound.Position + RandomPosition(
                (int)bound.Width,
                (int)bound.Height,
                (int)bound.Length);
        }

        // Even Functions
        public static bool IsEven(int intValue)
        {
            // The low bit also works for negatives, since two's complement keeps it set for odd
            // values such as -3.
            return (intValue & 1) == 0;
        }

        // Odd Functions
        public static bool IsOdd(int intValue)
        {
            return (intValue & 1) == 1;
        }

        // Simple Float Functions
        public static float GetUnitDirection(float source, float direction)
        {
            // The sign of direction - source: 5 toward 8 gives 1, 8 toward 5 gives -1.
            if (source > direction)
                return -1;
            if (source < direction)
                return 1;
            return 0;
        }

        // Wave Effect Functions
        public static float WaverPercent(float value, float duration)
        {
            // Folds value into a triangle wave with period twice duration, rising from 0 to 1 and
            // falling back. With duration 1000, value 1500 gives time 500 and 0.5, the same as
            // value 500.
            float time = value % (duration * 2);
            if (time > duration)
                time = (duration * 2) - (time);
            return Percentage(time, duration);
        }
        public static float WaverTimePercent(int time, int duration)
        {
            return WaverPercent(time, duration);
        }
        public static float WaverTimePercent(int time, int duration, float delayPercent)
        {
            // The wave runs on the given time with the given duration as its half period.
            float percent = WaverTimePercent(time, duration);
            // Below delayPercent the result stays 0; above it, the second WaverPercent maps the
            // rest to a rising 0 to 1. With delayPercent 0.5, percent 0.5 gives 0, 0.75 gives 0.5
            // and 1.0 gives 1.
            if (percent < delayPercent)
                return 0;
            return 1 - WaverPercent(percent, delayPercent);
        }

        // Comparison Functions
        public static int Compare(float valueA, float valueB)
        {
            if (valueA == valueB)
                return 0;
            if (valueB > valueA)
                return -1;
            return 1;
        }
        public static void Swap(ref int a, ref int b)
        {
            int t = a;
            a = b;
            b = t;
        }
        public static void Swap(ref bool a, ref bool b)
        {
            bool t = a;
            a = b;
            b = t;
        }
        public static void Swap(ref float a, ref float b)
        {
            float t = a;
            a = b;
            b = t;
        }
        /// <summary>
        /// Swaps the array references held by the two variables; the elements stay where they are.
        /// </summary>
        public static void Swap(ref Vertex[] a, ref Vertex[] b)
        {
            Vertex[] t = a;
            a = b;
            b = t;
        }
        public static void Swap(ref Vector3 a, ref Vector3 b)
        {
            Vector3 t = a;
            a = b;
            b = t;
        }
        public static void Swap(ref ColorSet a, ref ColorSet b)
        {
            ColorSet t = a;
            a = b;
            b = t;
        }
        public static void Swap(ref Cube a, ref Cube b)
        {
            Cube t = a;
            a = b;
            b = t;
        }
        public static float NearestMultiple(float number, float i)
        {
            // Math.Round rounds midpoints to even: 7 with step 2 gives 8 (3.5 rounds to 4), but 5
            // gives 4 (2.5 rounds to 2).
            return (float)Math.Round(number / i) * i;
        }
        public static float NearestMultipleFloor(float number, float i)
        {
            // Rounds down to a multiple; 7 with step 2 gives 6.
            return (float)Math.Round(Math.Floor(number / i)) * i;
        }
        public static float NearestMultipleCeiling(float number, float i)
        {
            // Rounds up to a multiple; 7 with step 2 gives 8, and 8 stays 8.
            return (float)Math.Round(Math.Ceiling(number / i)) * i;
        }
        public static Vector3 NearestMultiple(Vector3 v, float i)
        {
            return new Vector3((float)Math.Round(v.X / i) * i,
                (float)Math.Round(v.Y / i) * i,
                (float)Math.Round(v.Z / i) * i);
        }
        public static float GetLockedDegree(float degree)
        {
            // Wraps by whole turns into 0 to 360 inclusive: -30 gives 330 and 725 gives 5, while
            // 360 stays 360 because only values above it are reduced.
            while (degree < 0)
                degree += 360f;
            while (degree > 360)
                degree -= 360f;
            return degree;
        }
        public static float GetOrientedDegree(float degree, float source)
        {
            // Shifts degree by whole turns into source ± 180 so the two can be compared directly;
            // 350 with source 10 becomes -10.
            while (degree < source - 180f)
                degree += 360f;
            while (degree > source + 180f)
                degree -= 360f;
            return degree;
        }
        public static bool Target(ref float num, float target, float move)
        {
            // True when num already equals target or when a step would pass it and num is snapped
            // onto it. A step landing exactly on target returns false until the next call: num 0,
            // target 2, move 1 gives 1 (false), 2 (false), then true.
            if (num == target)
                return true;
            if (move == 0)
                return false;
            if (num < target)
            {
                num += move;
                if (num > target)
                {
                    num = target;
                    return true;
                }
            }
            else if (num > target)
            {
                num -= move;
                if (num < target)
                {
                    num = target;
                    return true;
                }
            }
            return false;
        }
        public static float Target(float num, float target, float move)
        {
            float n = num;
            Target(ref n, target, move);
            return n;
        }
        public static Vector3 Target(Vector3 num, Vector3 target, float move)
        {
            Target(ref num, target, move);
            return num;
        }
        public static void Target(ref Vector3 num, Vector3 target, float move)
        {
            Target(ref num, target, new Vector3(move, move, move));
        }
        public static void Target(ref Vector3 num, Vector3 target, Vector3 move)
        {
            // Returns before Vector3.Normalize would receive a zero vector when num already equals
            // target.
            if (move == Vector3.Zero || target - num == Vector3.Zero)
                return;
            // Scales each axis step by that axis's share of the unit direction, so a uniform move
            // heads along the straight line to target with combined step length move; each axis
            // then snaps on its own when it would pass its target.
            move *= Positive(Vector3.Normalize(target - num));
            Target(ref num.X, target.X, move.X);
            Target(ref num.Y, target.Y, move.Y);
            Target(ref num.Z, target.Z, move.Z);
        }
        public static void Target(ref Vector2 num, Vector2 target, float move)
        {
            Target(ref num, target, new Vector2(move, move));
        }
        public static void Target(ref Vector2 num, Vector2 target, Vector2 move)
        {
            if (move == Vector2.Zero || target - num == Vector2.Zero)
                return;
            move *= Positive(Vector2.Normalize(target - num));
            Target(ref num.X, target.X, move.X);
            Target(ref num.Y, target.Y, move.Y);
        }
        static bool CrossRotation(float a, float lasta, float cross)
        {
            // True when a and lasta lie strictly on opposite sides of cross or of cross + 360, so
            // an angle that lands exactly on the mark does not count.
            if ((a < cross && lasta > cross) ||
                (a > cross && lasta < cross) ||
                (a < cross + 360 && lasta > cross + 360) ||
                (a > cross + 360 && lasta < cross + 360))
                return true;
            return false;
        }
        public static int WindNumber(int num, int min, int max)
        {
            // With min 0 and max 9, 11 becomes 2 and -1 becomes 8, so min and max act as the same
            // position.
            if (num > max)
                return min + (num - max);
            if (num < min)
                return max - (min - num);
            return num;
        }
        public static int WindNumberFixed(int num, int min, int max)
        {
            // Inclusive wrap: with min 0 and max 9, 10 becomes 0 and -1 becomes 9. The result
            // lands in range only when num is at most one span outside it.
            if (num > max)
                return min + (num - max) - 1;
            if (num < min)
                return max - (min - num) + 1;
            return num;
        }
        public static float TargetRotation(float num, float target, bool lockTarget, float move)
        {
            float n = num;
            TargetRotation(ref n, target, lockTarget, move);
            return n;
        }
        public static void TargetRotation(ref float num, float target, float move)
        {
            TargetRotation(ref num, target, true, move);
        }
        public static void TargetRotation(ref float num, float target, bool lockTarget, float move)
        {
            bool n = true;
            if (num == target)
                return;
            // Puts num into 0 to 360 and target within 180 degrees of it, so the step below takes
            // the short way round.
            while (num < 0)
                num += 360f;
            while (num > 360)
                num -= 360f;
            while (target < num - 180f)
                target += 360f;
            while (target > num + 180f)
                target -= 360f;
            float m = num - 180f;
            float p = num + 180f;
            // A target within 5 degrees of the exact opposite is pinned to num + 180, because n is
            // always true, so near-opposite turns always go upward. For num 0 and target 182,
            // target becomes -178, which is 2 from -180, so it is replaced by 180.
            if (MathHelper.Distance(target, p) < 5f ||
                MathHelper.Distance(target, m) < 5f)
                target = n ? p : m;
            if (target < num)
            {
                num -= move;
                // Without lockTarget the step may pass the target by up to move.
                if (lockTarget && num < target)
                {
                    num = target;
                }
            }
            else if (target > num)
            {
                num += move;
                if (lockTarget && num > target)
                {
                    num = target;
                }
            }
            while (num < 0)
                num += 360f;
            while (num > 360)
                num -= 360f;
        }
        public static float Positive(float num)
        {
            if (num < 0)
                return -num;
            return num;
        }
        public static Vector3 Positive(Vector3 num)
        {
            return new Vector3(Positive(num.X), Positive(num.Y), Positive(num.Z));
        }
        public static Vector2 Positive(Vector2 num)
        {
            return new Vector2(Positive(num.X), Positive(num.Y));
        }
        public static Direct OpposingDirect(Direct direct)
        {
            if (direct == Direct.Right)
                return Direct.Left;
            return Direct.Right;
        }
        public static bool DirectionMatch(Vector2 dirA, Vector2 dirB)
        {
            // True when no axis points in opposite directions; a zero component on either vector
            // matches anything.
            if (dirA.X * dirB.X >= 0f && dirA.Y * dirB.Y >= 0f)
                return true;
            return false;
        }
        public static bool DirectionMatch(this Vector3 dirA, Vector3 dirB)
        {
            if (dirA.X * dirB.X >= 0f && dirA.Y * dirB.Y >= 0f &&
                dirA.Z * dirB.Z >= 0f)
                return true;
            return false;
        }
        public static bool InRange(float value, float min, float max)
        {
            if (value >= min && value <= max)
                return true;
            return false;
        }
        /// <summary>
        /// Clamps num between -|range| and |range|, so the sign of range does not matter.
        /// </summary>
        public static void Lock(ref float num, float range)
        {
            float r = Positive(range);
            if (num > r)
                num = r;
            if (num < -r)
                num = -r;
        }
        public static Vector2 ToVector2(Vector3 v, bool isHorizontal)
        {
            // The horizontal projection takes X and Z and drops height; otherwise it takes X and
            // Y.
            return new Vector2(v.X, isHorizontal ? v.Z : v.Y);
        }
        public static Vector3 Normalize(Vector3 v)
        {
            // A zero vector is returned as it is instead of being normalized.
            if (v != Vector3.Zero)
                return Vector3.Normalize(v);
            return v;
        }
        public static Vector2 Normalize(Vector2 v)
        {
            if (v != Vector2.Zero)
                return Vector2.Normalize(v);
            return v;
        }
        public static Vector3 Normalize(float x, float y, float z)
        {
            return Normalize(new Vector3(x, y, z));
        }
        public static Vector3 SetLength(this Vector3 v, float l)
        {
            // A zero length returns before the division by the old length.
            if (l == 0f)
                return Vector3.Zero;
            var oldLength = (float)Math.Sqrt(v.X * v.X + v.Y * v.Y + v.Z * v.Z);
            v.X = v.X * (l / oldLength);
            v.Y = v.Y * (l / oldLength);
            v.Z = v.Z * (l / oldLength);
            return v;
        }
        public static float HorizontalDistance(Vector3 v)
        {
            return (v * new Vector3(1f, 0f, 1f)).Length();
        }
        public static Vector3 HorizontalNormal(Vector3 normal)
        {
            // Drops Y and renormalizes; a purely vertical normal becomes zero through the guarded
            // Normalize.
            return Normalize(normal * new Vector3(1f, 0f, 1f));
        }
        public static float GetLockedRadian(double radian)
        {
            // The same whole-turn wrap as GetLockedDegree, using 2π and done in double before the
            // cast.
            while (radian < 0)
                radian += MathHelper.Pi * 2.0;
            while (radian > MathHelper.Pi * 2.0)
                radian -= MathHelper.Pi * 2.0;
            return (float)radian;
        }
        public static float ToAngle(Vector2 dir)
        {
            // Atan2 gets X as its y argument and -Y as its x argument, so 0 points along -Y: (1,
            // 0) gives 90, (0, 1) gives 180 and (-1, 0) gives -90.
            return MathHelper.ToDegrees((float)Math.Atan2(
                (double)dir.X, (double)-dir.Y));
        }
        public static float DegreeDistance(float source, float dest)
        {
            // Signed shortest turn within ±180: source 350 to dest 10 gives 20, and source 10 to
            // dest 350 gives -20.
            while (dest > source + 180f)
                dest -= 360f;
            while (dest < source - 180f)
                dest += 360f;
            return dest - source;
        }
        public static float Percentage(float value, float maxValue)
        {
            if (maxValue == 0)
                return 0;
            return value / maxValue;
        }
        public static float Percentage(float minValue, float maxValue, float value)
        {
            // Position within the range: min 10, max 20, value 15 gives 0.5; values outside the
            // range give results below 0 or above 1.
            return Percentage(value - minValue, maxValue - minValue);
        }
        public static float PercentageClamp(float minValue, float maxValue, float value)
        {
            // Only values outside the range are clamped; for a zero-width range, value equal to
            // min still gives 0 through Percentage.
            if (value < minValue)
                return 0;
            if (value > maxValue)
                return 1;
            return Percentage(minValue, maxValue, value);
        }
        public static Vector3 Percentage(Vector3 value, Vector3 maxValue)
        {
            // An axis with a zero maximum gets value 0 and divisor 1, so that component comes out
            // 0 and no division by zero happens.
            if (maxValue.X == 0)
            {
                value.X = 0f;
                maxValue.X = 1f;
            }
            if (maxValue.Y == 0)
            {
                value.Y = 0f;
                maxValue.Y = 1f;
            }
            if (maxValue.Z == 0)
            {
                value.Z = 0f;
                maxValue.Z = 1f;
            }
            return value / maxValue;
        }


        // Reflection Functions
        public static void DeepCopy(object copy, object original)
        {
            // Assigns each instance field of copy's runtime type, public or not, the value read
            // from original. References are assigned, so reference-type fields end up shared; if
            // original lacks these fields, FieldInfo.GetValue throws.
            var fields = copy.GetType().GetFields(
                System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.NonPublic);
            foreach (var f in fields)
                f.SetValue(copy, f.GetValue(original));
        }
        public static System.Reflection.FieldInfo[] GetFields(Type type)
        {
            return type.GetFields(
                System.Reflection.BindingFlags.Static |
                System.Reflection.BindingFlags.Public);
        }
    }
}
