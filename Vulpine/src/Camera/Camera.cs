/*
 * Keeps a camera's position and pitch, yaw and roll angles (stored in radians), and builds view
 * and rotation matrices from them. GetUpdatedViewMatrix is the only place the rotation matrix and
 * view matrix are rebuilt; both are cached in fields. The Up, Forward, Right and Left vectors,
 * Translate and RotationMatrix all read that cached rotation matrix, so after changing angles they
 * lag until GetUpdatedViewMatrix is called again. The Rotate methods add degrees through the
 * degree properties.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Vulpine;
using Vulpine.Camera;

namespace Vulpine.Camera
{
    public class Camera
    {
        public Vector3 Position = new Vector3();
        /// <summary>
        /// Angles are held in radians; the degree properties convert on every get and set, so Pitch
        /// += 10 round-trips through both conversions.
        /// </summary>
        float pitch, yaw, roll;
        public float X
        {
            get { return Position.X; }
            set { Position.X = value; }
        }

        public float Y
        {
            get { return Position.Y; }
            set { Position.Y = value; }
        }

        public float Z
        {
            get { return Position.Z; }
            set { Position.Z = value; }
        }

        public float Pitch
        {
            get { return MathHelper.ToDegrees(pitch); }
            set { pitch = MathHelper.ToRadians(value); }
        }

        public float Yaw
        {
            get { return MathHelper.ToDegrees(yaw); }
            set { yaw = MathHelper.ToRadians(value); }
        }

        public float Roll
        {
            get { return MathHelper.ToDegrees(roll); }
            set { roll = MathHelper.ToRadians(value); }
        }

        public float PitchRadians
        {
            get { return pitch; }
            set { pitch = value; }
        }

        public float YawRadians
        {
            get { return yaw; }
            set { yaw = value; }
        }

        public Vector3 Dir
        {
            get { return Forward; }
        }

        public Vector3 Up
        {
            get { return quaternionMatrix.Up; }
        }

        public Vector3 Forward
        {
            get { return quaternionMatrix.Forward; }
        }

        public Vector3 Right
        {
            get { return quaternionMatrix.Right; }
        }

        public Vector3 Left
        {
            get { return quaternionMatrix.Left; }
        }

        public void TranslateX(float x)
        {
            Translate(new Vector3(x, 0, 0));
        }

        public void TranslateY(float y)
        {
            Translate(new Vector3(0, y, 0));
        }

        /// <summary>
        /// The z argument is negated before Translate subtracts the rotated vector, so
        /// TranslateZ(z) moves Position by -z times Forward: TranslateZ(3) moves 3 units opposite
        /// Forward.
        /// </summary>
        public void TranslateZ(float z)
        {
            Translate(new Vector3(0, 0, -z));
        }

        public void Translate(Vector3 distance)
        {
            // The offset is rotated into camera space by the cached rotation matrix and then
            // subtracted; for example TranslateX(2) moves the camera 2 units along Left, not
            // Right.
            Position -= Vector3.Transform(distance, quaternionMatrix);
        }

        public void RotateX(float degree)
        {
            Pitch += degree;
        }

        public void RotateY(float degree)
        {
            Yaw += degree;
        }

        public void RotateZ(float degree)
        {
            Roll += degree;
        }

        public Matrix RotationMatrix
        {
            get { return quaternionMatrix; }
        }

        public Matrix ViewMatrix
        {
            get { return matrix; }
        }

        public void SetPitchYawRoll(float x, float y, float z)
        {
            Pitch = x;
            Yaw = y;
            Roll = z;
        }

        public void SetPitchYaw(Vector3 dir)
        {
            // The out parameters write straight into the radian fields, bypassing the degree
            // setters; roll is left unchanged.
            MathVulpine.DirectionToPitchYaw(dir, out pitch, out yaw);
        }

        public Vector3 GetForwardYaw()
        {
            // Multiplying by (1,0,1) drops the vertical part of Forward before normalizing; for
            // example Forward (0.6,0.8,0) becomes (0.6,0,0), then (1,0,0).
            return Data.Normalize(quaternionMatrix.Forward * new Vector3(1, 0, 1));
        }

        /// <summary>
        /// Both matrices stay Identity until the first GetUpdatedViewMatrix call.
        /// </summary>
        Matrix quaternionMatrix = Matrix.Identity;
        Matrix matrix = Matrix.Identity;
        public Matrix GetUpdatedViewMatrix()
        {
            // All three angles are negated before the quaternion is built, so positive yaw, pitch
            // and roll turn opposite to the quaternion's own sense.
            quaternionMatrix = Matrix.CreateFromQuaternion(Quaternion.CreateFromYawPitchRoll(-yaw, -pitch, -roll));

            // The look target is one unit ahead along the rotated Forward, and the up vector is
            // the rotated Up, so roll tilts the view.
            matrix = Matrix.CreateLookAt(Position, Position + (Vector3.Transform(Vector3.Forward, quaternionMatrix)),
                Vector3.Transform(Vector3.Up, quaternionMatrix));

            return matrix;
        }
    }
}
