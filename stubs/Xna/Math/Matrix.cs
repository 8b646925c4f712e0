// Stand-in for XNA 3.1 (Microsoft.Xna.Framework): Matrix and Quaternion, written from the game's calls.
// Row-vector convention (v * M), translation in M41..M43, right-handed; the heavy work is System.Numerics',
// whose Matrix4x4 uses the same layout and conventions.
using System;
using System.Globalization;
using NMatrix = System.Numerics.Matrix4x4;
using NQuaternion = System.Numerics.Quaternion;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// 4x4 float matrix, row-vector convention.
    /// </summary>
    [Serializable]
    public struct Matrix : IEquatable<Matrix>
    {
        /// <summary>Elements, row by row.</summary>
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        /// <summary>Creates a matrix from its sixteen elements.</summary>
        public Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
            float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14;
            M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34;
            M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        internal NMatrix N => new NMatrix(M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);
        internal static Matrix From(NMatrix m) => new Matrix(m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
            m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44);

        /// <summary>The identity matrix.</summary>
        public static Matrix Identity => new Matrix(1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f);

        /// <summary>First row (M11, M12, M13).</summary>
        public Vector3 Right { get { return new Vector3(M11, M12, M13); } set { M11 = value.X; M12 = value.Y; M13 = value.Z; } }
        /// <summary>Negated first row.</summary>
        public Vector3 Left { get { return new Vector3(-M11, -M12, -M13); } set { M11 = -value.X; M12 = -value.Y; M13 = -value.Z; } }
        /// <summary>Second row (M21, M22, M23).</summary>
        public Vector3 Up { get { return new Vector3(M21, M22, M23); } set { M21 = value.X; M22 = value.Y; M23 = value.Z; } }
        /// <summary>Negated second row.</summary>
        public Vector3 Down { get { return new Vector3(-M21, -M22, -M23); } set { M21 = -value.X; M22 = -value.Y; M23 = -value.Z; } }
        /// <summary>Third row (M31, M32, M33).</summary>
        public Vector3 Backward { get { return new Vector3(M31, M32, M33); } set { M31 = value.X; M32 = value.Y; M33 = value.Z; } }
        /// <summary>Negated third row.</summary>
        public Vector3 Forward { get { return new Vector3(-M31, -M32, -M33); } set { M31 = -value.X; M32 = -value.Y; M33 = -value.Z; } }
        /// <summary>Translation row (M41, M42, M43).</summary>
        public Vector3 Translation { get { return new Vector3(M41, M42, M43); } set { M41 = value.X; M42 = value.Y; M43 = value.Z; } }

        /// <summary>Translation matrix.</summary>
        public static Matrix CreateTranslation(Vector3 position)
        {
            Matrix m = Identity;
            m.M41 = position.X; m.M42 = position.Y; m.M43 = position.Z;
            return m;
        }
        /// <summary>Scale matrix.</summary>
        public static Matrix CreateScale(float x, float y, float z)
        {
            Matrix m = Identity;
            m.M11 = x; m.M22 = y; m.M33 = z;
            return m;
        }
        /// <summary>Rotation about the X axis (radians).</summary>
        public static Matrix CreateRotationX(float radians) { return From(NMatrix.CreateRotationX(radians)); }
        /// <summary>Rotation about the Y axis (radians).</summary>
        public static Matrix CreateRotationY(float radians) { return From(NMatrix.CreateRotationY(radians)); }
        /// <summary>Rotation about the Z axis (radians).</summary>
        public static Matrix CreateRotationZ(float radians) { return From(NMatrix.CreateRotationZ(radians)); }
        /// <summary>Rotation from yaw (Y), pitch (X) and roll (Z).</summary>
        public static Matrix CreateFromYawPitchRoll(float yaw, float pitch, float roll) { return From(NMatrix.CreateFromYawPitchRoll(yaw, pitch, roll)); }
        /// <summary>Rotation matrix from a quaternion.</summary>
        public static Matrix CreateFromQuaternion(Quaternion quaternion) { return From(NMatrix.CreateFromQuaternion(quaternion.N)); }
        /// <summary>Right-handed view matrix.</summary>
        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            return From(NMatrix.CreateLookAt(cameraPosition.N, cameraTarget.N, cameraUpVector.N));
        }
        /// <summary>Right-handed perspective projection.</summary>
        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            return From(NMatrix.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance));
        }
        /// <summary>Right-handed orthographic projection.</summary>
        public static Matrix CreateOrthographic(float width, float height, float zNearPlane, float zFarPlane)
        {
            return From(NMatrix.CreateOrthographic(width, height, zNearPlane, zFarPlane));
        }
        /// <summary>Right-handed off-centre orthographic projection.</summary>
        public static Matrix CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNearPlane, float zFarPlane)
        {
            return From(NMatrix.CreateOrthographicOffCenter(left, right, bottom, top, zNearPlane, zFarPlane));
        }
        /// <summary>Flattens geometry onto a plane as seen from a light direction.</summary>
        public static Matrix CreateShadow(Vector3 lightDirection, Plane plane) { return From(NMatrix.CreateShadow(lightDirection.N, plane.N)); }
        /// <summary>Reflection about a plane.</summary>
        public static Matrix CreateReflection(Plane value) { return From(NMatrix.CreateReflection(value.N)); }

        /// <summary>Inverse of a matrix.</summary>
        public static Matrix Invert(Matrix matrix) { NMatrix r; NMatrix.Invert(matrix.N, out r); return From(r); }
        /// <summary>Inverse of a matrix.</summary>
        public static void Invert(ref Matrix matrix, out Matrix result) { result = Invert(matrix); }
        /// <summary>Product a * b (a applied first); result may alias either input.</summary>
        public static void Multiply(ref Matrix a, ref Matrix b, out Matrix result) { result = From(a.N * b.N); }

        /// <summary>Product a * b (a applied first).</summary>
        public static Matrix operator *(Matrix a, Matrix b) { return From(a.N * b.N); }
        /// <summary>Equality.</summary>
        public static bool operator ==(Matrix a, Matrix b) { return a.N == b.N; }
        /// <summary>Inequality.</summary>
        public static bool operator !=(Matrix a, Matrix b) { return !(a == b); }

        /// <summary>Equality.</summary>
        public bool Equals(Matrix other) { return this == other; }
        /// <summary>Equality.</summary>
        public override bool Equals(object obj) { return obj is Matrix m && this == m; }
        /// <summary>Hash code.</summary>
        public override int GetHashCode() { return N.GetHashCode(); }
        /// <summary>Rows as "{ {M11:.. M12:.. ..} .. }".</summary>
        public override string ToString()
        {
            CultureInfo c = CultureInfo.CurrentCulture;
            return string.Format(c, "{{ {{M11:{0} M12:{1} M13:{2} M14:{3}}} {{M21:{4} M22:{5} M23:{6} M24:{7}}} {{M31:{8} M32:{9} M33:{10} M34:{11}}} {{M41:{12} M42:{13} M43:{14} M44:{15}}} }}",
                M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);
        }
    }

    /// <summary>
    /// Rotation quaternion.
    /// </summary>
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>
    {
        /// <summary>Components (W is the scalar part).</summary>
        public float X, Y, Z, W;

        /// <summary>Creates a quaternion from its components.</summary>
        public Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

        internal NQuaternion N => new NQuaternion(X, Y, Z, W);
        internal static Quaternion From(NQuaternion q) => new Quaternion(q.X, q.Y, q.Z, q.W);


        /// <summary>Rotation from yaw (Y), pitch (X) and roll (Z).</summary>
        public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll) { return From(NQuaternion.CreateFromYawPitchRoll(yaw, pitch, roll)); }

        /// <summary>Equality.</summary>
        public static bool operator ==(Quaternion a, Quaternion b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W; }
        /// <summary>Inequality.</summary>
        public static bool operator !=(Quaternion a, Quaternion b) { return !(a == b); }

        /// <summary>Equality.</summary>
        public bool Equals(Quaternion other) { return this == other; }
        /// <summary>Equality.</summary>
        public override bool Equals(object obj) { return obj is Quaternion q && this == q; }
        /// <summary>Hash code.</summary>
        public override int GetHashCode() { return X.GetHashCode() + Y.GetHashCode() + Z.GetHashCode() + W.GetHashCode(); }
        /// <summary>"{X:x Y:y Z:z W:w}".</summary>
        public override string ToString() { return string.Format(CultureInfo.CurrentCulture, "{{X:{0} Y:{1} Z:{2} W:{3}}}", X, Y, Z, W); }
    }
}
