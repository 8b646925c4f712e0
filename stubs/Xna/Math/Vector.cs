// Stand-in for XNA 3.1 (Microsoft.Xna.Framework): Vector2, Vector3 and Vector4, written from the game's calls.
// Right-handed; matrices are row-vector (v * M), as in XNA.
using System;
using System.Globalization;
using NVector2 = System.Numerics.Vector2;
using NVector3 = System.Numerics.Vector3;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Two-component float vector.
    /// </summary>
    [Serializable]
    public struct Vector2 : IEquatable<Vector2>
    {
        /// <summary>Components.</summary>
        public float X, Y;

        /// <summary>Creates a vector from its components.</summary>
        public Vector2(float x, float y) { X = x; Y = y; }

        /// <summary>(0, 0).</summary>
        public static Vector2 Zero => new Vector2(0f, 0f);
        /// <summary>(1, 1).</summary>
        public static Vector2 One => new Vector2(1f, 1f);
        /// <summary>(1, 0).</summary>
        public static Vector2 UnitX => new Vector2(1f, 0f);
        /// <summary>(0, 1).</summary>
        public static Vector2 UnitY => new Vector2(0f, 1f);

        internal NVector2 N => new NVector2(X, Y);
        internal static Vector2 From(NVector2 v) => new Vector2(v.X, v.Y);

        /// <summary>Length of the vector.</summary>
        public float Length() { return MathF.Sqrt(X * X + Y * Y); }

        /// <summary>Unit vector in the same direction.</summary>
        public static Vector2 Normalize(Vector2 value) { float l = value.Length(); return new Vector2(value.X / l, value.Y / l); }
        /// <summary>Dot product.</summary>
        public static float Dot(Vector2 a, Vector2 b) { return a.X * b.X + a.Y * b.Y; }
        /// <summary>Distance between two points.</summary>
        public static float Distance(Vector2 a, Vector2 b) { return (a - b).Length(); }
        /// <summary>Transforms a direction by a matrix (translation ignored).</summary>

        /// <summary>Sum.</summary>
        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        /// <summary>Difference.</summary>
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        /// <summary>Negation.</summary>
        public static Vector2 operator -(Vector2 a) { return new Vector2(-a.X, -a.Y); }
        /// <summary>Component product.</summary>
        public static Vector2 operator *(Vector2 a, Vector2 b) { return new Vector2(a.X * b.X, a.Y * b.Y); }
        /// <summary>Scale.</summary>
        public static Vector2 operator *(Vector2 a, float s) { return new Vector2(a.X * s, a.Y * s); }
        /// <summary>Scale.</summary>
        public static Vector2 operator *(float s, Vector2 a) { return new Vector2(a.X * s, a.Y * s); }
        /// <summary>Division by a scalar.</summary>
        public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.X / d, a.Y / d); }
        /// <summary>Equality.</summary>
        public static bool operator ==(Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
        /// <summary>Inequality.</summary>
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }

        /// <summary>Equality.</summary>
        public bool Equals(Vector2 other) { return this == other; }
        /// <summary>Equality.</summary>
        public override bool Equals(object obj) { return obj is Vector2 v && this == v; }
        /// <summary>Hash code.</summary>
        public override int GetHashCode() { return X.GetHashCode() + Y.GetHashCode(); }
        /// <summary>"{X:x Y:y}".</summary>
        public override string ToString() { return string.Format(CultureInfo.CurrentCulture, "{{X:{0} Y:{1}}}", X, Y); }
    }

    /// <summary>
    /// Three-component float vector.
    /// </summary>
    [Serializable]
    public struct Vector3 : IEquatable<Vector3>
    {
        /// <summary>Components.</summary>
        public float X, Y, Z;

        /// <summary>Creates a vector from its components.</summary>
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        /// <summary>Creates a vector from a Vector2 and a Z.</summary>
        public Vector3(Vector2 value, float z) { X = value.X; Y = value.Y; Z = z; }

        /// <summary>(0, 0, 0).</summary>
        public static Vector3 Zero => new Vector3(0f, 0f, 0f);
        /// <summary>(1, 1, 1).</summary>
        public static Vector3 One => new Vector3(1f, 1f, 1f);
        /// <summary>(0, 1, 0).</summary>
        public static Vector3 Up => new Vector3(0f, 1f, 0f);
        /// <summary>(0, -1, 0).</summary>
        public static Vector3 Down => new Vector3(0f, -1f, 0f);
        /// <summary>(1, 0, 0).</summary>
        public static Vector3 Right => new Vector3(1f, 0f, 0f);
        /// <summary>(-1, 0, 0).</summary>
        public static Vector3 Left => new Vector3(-1f, 0f, 0f);
        /// <summary>(0, 0, -1): right-handed forward.</summary>
        public static Vector3 Forward => new Vector3(0f, 0f, -1f);
        /// <summary>(0, 0, 1).</summary>
        public static Vector3 Backward => new Vector3(0f, 0f, 1f);

        internal NVector3 N => new NVector3(X, Y, Z);
        internal static Vector3 From(NVector3 v) => new Vector3(v.X, v.Y, v.Z);

        /// <summary>Length of the vector.</summary>
        public float Length() { return MathF.Sqrt(X * X + Y * Y + Z * Z); }
        /// <summary>Squared length of the vector.</summary>
        public float LengthSquared() { return X * X + Y * Y + Z * Z; }
        /// <summary>Scales this vector to unit length.</summary>
        public void Normalize() { this = Normalize(this); }

        /// <summary>Unit vector in the same direction.</summary>
        public static Vector3 Normalize(Vector3 value) { float l = value.Length(); return new Vector3(value.X / l, value.Y / l, value.Z / l); }
        /// <summary>Dot product.</summary>
        public static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
        /// <summary>Cross product (right-handed).</summary>
        public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X); }
        /// <summary>Cross product (right-handed).</summary>
        public static void Cross(ref Vector3 a, ref Vector3 b, out Vector3 result) { result = Cross(a, b); }
        /// <summary>Distance between two points.</summary>
        public static float Distance(Vector3 a, Vector3 b) { return (a - b).Length(); }
        /// <summary>Distance squared between two points.</summary>
        public static float DistanceSquared(Vector3 a, Vector3 b) { return (a - b).LengthSquared(); }
        /// <summary>Difference.</summary>
        public static Vector3 Subtract(Vector3 a, Vector3 b) { return a - b; }
        /// <summary>Difference.</summary>
        public static void Subtract(ref Vector3 a, ref Vector3 b, out Vector3 result) { result = a - b; }
        /// <summary>Scale.</summary>
        public static Vector3 Multiply(Vector3 a, float s) { return a * s; }
        /// <summary>Component-wise minimum.</summary>
        public static Vector3 Min(Vector3 a, Vector3 b) { return new Vector3(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z)); }
        /// <summary>Component-wise maximum.</summary>
        public static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z)); }
        /// <summary>Linear interpolation.</summary>
        public static Vector3 Lerp(Vector3 a, Vector3 b, float amount) { return new Vector3(MathHelper.Lerp(a.X, b.X, amount), MathHelper.Lerp(a.Y, b.Y, amount), MathHelper.Lerp(a.Z, b.Z, amount)); }
        /// <summary>Cubic interpolation; amount is clamped to 0..1.</summary>
        public static Vector3 SmoothStep(Vector3 a, Vector3 b, float amount)
        {
            return new Vector3(MathHelper.SmoothStep(a.X, b.X, amount), MathHelper.SmoothStep(a.Y, b.Y, amount), MathHelper.SmoothStep(a.Z, b.Z, amount));
        }
        /// <summary>Hermite spline between two points with their tangents.</summary>
        public static Vector3 Hermite(Vector3 value1, Vector3 tangent1, Vector3 value2, Vector3 tangent2, float amount)
        {
            float s2 = amount * amount, s3 = s2 * amount;
            float h1 = 2f * s3 - 3f * s2 + 1f, h2 = -2f * s3 + 3f * s2, h3 = s3 - 2f * s2 + amount, h4 = s3 - s2;
            return value1 * h1 + value2 * h2 + tangent1 * h3 + tangent2 * h4;
        }
        /// <summary>Transforms a point by a matrix (translation applied).</summary>
        public static Vector3 Transform(Vector3 position, Matrix matrix) { return From(NVector3.Transform(position.N, matrix.N)); }
        /// <summary>Transforms a point by a matrix (translation applied).</summary>
        public static void Transform(ref Vector3 position, ref Matrix matrix, out Vector3 result) { result = From(NVector3.Transform(position.N, matrix.N)); }
        /// <summary>Transforms a direction by a matrix (translation ignored).</summary>
        public static Vector3 TransformNormal(Vector3 normal, Matrix matrix) { return From(NVector3.TransformNormal(normal.N, matrix.N)); }

        /// <summary>Sum.</summary>
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        /// <summary>Difference.</summary>
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        /// <summary>Negation.</summary>
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.X, -a.Y, -a.Z); }
        /// <summary>Component product.</summary>
        public static Vector3 operator *(Vector3 a, Vector3 b) { return new Vector3(a.X * b.X, a.Y * b.Y, a.Z * b.Z); }
        /// <summary>Scale.</summary>
        public static Vector3 operator *(Vector3 a, float s) { return new Vector3(a.X * s, a.Y * s, a.Z * s); }
        /// <summary>Scale.</summary>
        public static Vector3 operator *(float s, Vector3 a) { return new Vector3(a.X * s, a.Y * s, a.Z * s); }
        /// <summary>Component quotient.</summary>
        public static Vector3 operator /(Vector3 a, Vector3 b) { return new Vector3(a.X / b.X, a.Y / b.Y, a.Z / b.Z); }
        /// <summary>Division by a scalar.</summary>
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.X / d, a.Y / d, a.Z / d); }
        /// <summary>Equality.</summary>
        public static bool operator ==(Vector3 a, Vector3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        /// <summary>Inequality.</summary>
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

        /// <summary>Equality.</summary>
        public bool Equals(Vector3 other) { return this == other; }
        /// <summary>Equality.</summary>
        public override bool Equals(object obj) { return obj is Vector3 v && this == v; }
        /// <summary>Hash code.</summary>
        public override int GetHashCode() { return X.GetHashCode() + Y.GetHashCode() + Z.GetHashCode(); }
        /// <summary>"{X:x Y:y Z:z}".</summary>
        public override string ToString() { return string.Format(CultureInfo.CurrentCulture, "{{X:{0} Y:{1} Z:{2}}}", X, Y, Z); }
    }

    /// <summary>
    /// Four-component float vector.
    /// </summary>
    [Serializable]
    public struct Vector4 : IEquatable<Vector4>
    {
        /// <summary>Components.</summary>
        public float X, Y, Z, W;

        /// <summary>Creates a vector from its components.</summary>
        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }



        /// <summary>Linear interpolation.</summary>
        public static Vector4 Lerp(Vector4 a, Vector4 b, float amount)
        {
            return new Vector4(MathHelper.Lerp(a.X, b.X, amount), MathHelper.Lerp(a.Y, b.Y, amount), MathHelper.Lerp(a.Z, b.Z, amount), MathHelper.Lerp(a.W, b.W, amount));
        }

        /// <summary>Equality.</summary>
        public static bool operator ==(Vector4 a, Vector4 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W; }
        /// <summary>Inequality.</summary>
        public static bool operator !=(Vector4 a, Vector4 b) { return !(a == b); }

        /// <summary>Equality.</summary>
        public bool Equals(Vector4 other) { return this == other; }
        /// <summary>Equality.</summary>
        public override bool Equals(object obj) { return obj is Vector4 v && this == v; }
        /// <summary>Hash code.</summary>
        public override int GetHashCode() { return X.GetHashCode() + Y.GetHashCode() + Z.GetHashCode() + W.GetHashCode(); }
        /// <summary>"{X:x Y:y Z:z W:w}".</summary>
        public override string ToString() { return string.Format(CultureInfo.CurrentCulture, "{{X:{0} Y:{1} Z:{2} W:{3}}}", X, Y, Z, W); }
    }
}
