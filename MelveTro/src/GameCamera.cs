/*
 * Runs a static camera rig: every frame it picks a view volume, chooses a target position and
 * angles, and then eases the shared Camera toward them. PrepareCamera resets the rig and runs one
 * update. UpdateCamera then runs each frame, sets the target through the tutorial, battle or
 * follow path, and hands off to TransitionCamera for the smoothing. Every field is static, so
 * there is a single camera state for the whole game. The oriented-box helpers project barrier
 * points onto the camera's flattened right and back axes and keep their points in one shared
 * scratch list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Vulpine;
using Vulpine.Entity;
using Vulpine.Character;
using Vulpine.Level;
using Vulpine.Camera;
namespace MelveTro
{
    public partial class GameCamera
    {
        public static Camera Camera = new Camera();

        public static Vector3 CameraOffsetTarget;
        public static Character CustomCameraTarget;

        public static bool IsCameraDisabled;
        private static CollisionPack camCollidePack;

        private static Vector3 targetPosition;
        private static float targetPitch;
        private static float targetYaw;

        /// <summary>
        /// Starts at the debug distance. The debug branch in TransitionCamera keeps copying that
        /// value back in.
        /// </summary>
        private static float targetDistance = Debug.CameraDistance;

        private static float cameraDistance;

        private static Vector3 cameraOffset;

        public static ViewVolume CurrentVolume;
        public static BoundingBox LastOrientedBound;

        public static bool cameraTestEnabled = true;

        private static ViewVolume defaultVolume = new ViewVolume();

        private static bool isTightCamera;

        private static int PrepTime;

        private static float cameraAcceleration;
        /// <summary>
        /// Default easing rate for yaw, pitch and distance. isTightCamera raises it to .15.
        /// </summary>
        private static float cameraStrictness = .05f;

        public static float CameraDistance
        {
            get
            {
                return cameraDistance;
            }
        }

        public static void PrepareCamera()
        {
            // PrepTime is set just before the first update, so that update and those in the next
            // 200 time units snap straight to the target. CurrentVolume is cleared again
            // afterwards so that the next frame searches for a view volume from scratch.
            Camera = new Camera();

            cameraOffset = Vector3.Zero;
            CurrentVolume = null;
            camCollidePack = null;
            IsCameraDisabled = false;

            PrepTime = Data.GetTime();

            UpdateCamera();
            CurrentVolume = null;

        }
        /// <summary>
        /// Per-frame camera step. Keeps the view volume holding the followed character (the
        /// default one when none does), then aims: the tutorial framing, every fighter in
        /// Battle, or the followed character (CustomCameraTarget, else the player) from
        /// targetDistance back, led by its motion. It then eases there and refreshes the view.
        /// </summary>
        public static void UpdateCamera()
        {
            if (IsCameraDisabled)
                return;

            Scene scene = GameManager.Player.Scene;
            Character target = CustomCameraTarget ?? GameManager.Player.Character;

            // The volume is sticky. It is searched for again only when there is none, when it is
            // the default, or when the target has walked out of it, and the default is used if no
            // scene volume holds the target.
            if (CurrentVolume == null || CurrentVolume == defaultVolume || !CurrentVolume.Contains(target.Position))
                CurrentVolume = scene.ViewVolumes.Find(v => v.Contains(target.Position)) ?? defaultVolume;

            if (CustomCameraTarget == null && GameSession.Mode == GameMode.Tutorial)
                HardcodeTutorialCam();
            else if (CustomCameraTarget == null && GameSession.Mode == GameMode.Battle)
                ShareCam(scene);
            else
            {
                TargetCam(target);
                // The camera sits targetDistance back along its own view direction from the drawn
                // position plus the smoothed lead offset, so the followed character stays centred.
                targetPosition = target.PositionDrawn + cameraOffset - Camera.Dir * targetDistance;
            }

            TransitionCamera();
            Camera.GetUpdatedViewMatrix();
        }
        private static void TransitionCamera()
        {
            Vector3 oldPos = Camera.Position;
            float strictness = cameraStrictness;
            float transStrictness = .15f;
            if (isTightCamera)
            {
                strictness = .15f;
            }
            // During the first 200 time units after PrepareCamera, every value jumps to its target
            // and the offset is cleared, so a new scene does not sweep in from the old position.
            if (Data.ElapsedTime(PrepTime) < 200)
            {
                Camera.Position = targetPosition;
                Camera.SetPitchYawRoll(targetPitch, targetYaw, 0);
                cameraDistance = targetDistance;
                cameraOffset = Vector3.Zero;
                return;
            }
            // Each axis first moves 15% of the way toward the target. For example, a gap of 100
            // gives a step of 15.
            oldPos.Y = MathHelper.Lerp(Camera.Y, targetPosition.Y, transStrictness);
            oldPos.X = MathHelper.Lerp(Camera.X, targetPosition.X, transStrictness);
            oldPos.Z = MathHelper.Lerp(Camera.Z, targetPosition.Z, transStrictness);

            float distPoint = Vector3.Distance(oldPos, Camera.Position);

            // The speed builds up gradually, taking 15% of the new step each frame, and is capped
            // at the step itself, so starting from rest the camera trails and then catches up.
            cameraAcceleration = MathHelper.Min(distPoint, MathHelper.Lerp(cameraAcceleration, distPoint, transStrictness));

            // The fraction moved is whatever Data.Percentage gives for the ramped speed against
            // this frame's step, and it is capped at 1 so the camera never goes past oldPos.
            Camera.Position = Vector3.Lerp(Camera.Position, oldPos, Math.Min(Data.Percentage(cameraAcceleration, distPoint), 1));

            cameraOffset = Vector3.Lerp(cameraOffset, CameraOffsetTarget, .05f * GameManager.Delta);

            // With the default strictness of .05 the rate is .075, and with a tight camera it is
            // .225. These rates drive only the angles and distance, not the position.
            float newCamControl = strictness * 1.5f;
            // The target angle is passed through Data.GetOrientedDegree relative to the current
            // angle before the smoothing.
            Camera.Yaw = MathHelper.SmoothStep(Camera.Yaw, Data.GetOrientedDegree(targetYaw, Camera.Yaw), newCamControl);
            Camera.Pitch = MathHelper.SmoothStep(Camera.Pitch, Data.GetOrientedDegree(targetPitch, Camera.Pitch), newCamControl);
            cameraDistance = MathHelper.Lerp(cameraDistance, targetDistance, newCamControl);

            // In debug with the camera unlocked, the targets follow the camera's current angles
            // and the debug distance, so angles changed by hand are not pulled back.
            if (Debug.IsDebugEnabled && !GameManager.CameraLocked)
            {
                targetPitch = Camera.Pitch;
                targetYaw = Camera.Yaw;
                targetDistance = Debug.CameraDistance;
            }
        }

        private static void TargetCam(Character felix)
        {
            // While a cinematic plays, the lead offset target is left as it is.
            if (!GamePresentation.IsCinemaPlaying)
            {
                // The sideways part of the input is weighted by Data.Positive of the camera's left
                // axis and then scaled by horizontal speed, so the offset leads further the faster
                // the character moves.
                Vector3 push = felix.TargetMoveForce * Data.Positive(Camera.Left);

                CameraOffsetTarget = felix.TrueVelocity * 1.25f;
                CameraOffsetTarget += push * felix.VelocityHorizontal.Length();
            }
        }
        public static void UpdateCinematicCam(List<Character> actors)
        {
        }
        public static void ShareCam(Scene scene)
        {
            Vector3? averagePos = null;

            foreach (Character a in scene.Characters)
            {
                // This is a running pairwise average, not a true mean, so later characters weigh
                // more. For positions A, B, C it gives A/4 + B/4 + C/2.
                if (averagePos !=  null)
                {
                    averagePos = (averagePos.Value + a.Position) / 2;
                }
                else
                {
                    averagePos = a.Position;
                }

            }


            if (averagePos != null)
            {
                // The camera pulls back 3000 units along its view direction and rises 100 units.
                // With no characters, the previous target is kept.
                targetPosition = averagePos.Value + (-Camera.Dir * 2000 * 1.5f);
                targetPosition.Y += 100;
            }
        }
        public static void HardcodeTutorialCam()
        {
            // The position is reset to the origin first, so a level with no spawn positions frames
            // the origin.
            targetPosition = Vector3.Zero;

            Vector3? averagePos = null;

            foreach (LevelPosition a in GameManager.Player.Scene.Level.SpawnPositions)
            {
                if (averagePos != null)
                {
                    averagePos = (averagePos.Value + a.Position) / 2;
                }
                else
                {
                    averagePos = a.Position;
                }

            }
            if (averagePos != null)
            {
                // This uses the same pairwise spawn average as ShareCam but pulls back further,
                // 3300 units.
                targetPosition = averagePos.Value + (-Camera.Dir * 2200 * 1.5f);
                targetPosition.Y += 100;
            }

            CameraOffsetTarget = Vector3.Up * 10;
        }

        /// <summary>
        /// Each vertex is projected onto the right, up and back axes, so the box is aligned to
        /// those axes and not to the world. pos is used as the box only when the list is empty.
        /// </summary>
        public static BoundingBox GetOrientedBarrierSize(List<DistanceVector> vertices, Vector3 right, Vector3 back, Vector3 pos)
        {
            Vector3 min = pos;
            Vector3 max = pos;
            for (int i = 0; i < vertices.Count; i++)
            {
                Vector3 v = vertices[i].V;
                float x = Vector3.Dot(v, right);
                float y = Vector3.Dot(v, Vector3.Up);
                float z = Vector3.Dot(v, back);

                if (i == 0)
                {
                    min = new Vector3(x, y, z);
                    max = min;
                }
                else
                {
                    min.X = Math.Min(x, min.X);
                    max.X = Math.Max(x, max.X);

                    min.Y = Math.Min(y, min.Y);
                    max.Y = Math.Max(y, max.Y);

                    min.Z = Math.Min(z, min.Z);
                    max.Z = Math.Max(z, max.Z);
                }
            }

            BoundingBox box = new BoundingBox(min, max);
            return box;

        }
        public static BoundingBox GetOrientedBarrierSize(Vector3[] vertices, Vector3 right, Vector3 back, Vector3 pos)
        {
            Vector3 Min = pos;
            Vector3 Max = pos;
            for (int i = 0; i < vertices.Length; i++)
            {
                Vector3 v = vertices[i];
                float x = Vector3.Dot(v, right);
                float y = Vector3.Dot(v, Vector3.Up);
                float z = Vector3.Dot(v, back);

                if (i == 0)
                {
                    Min = new Vector3(x, y, z);
                    Max = Min;
                }
                else
                {
                    Min.X = Math.Min(x, Min.X);
                    Max.X = Math.Max(x, Max.X);

                    Min.Y = Math.Min(y, Min.Y);
                    Max.Y = Math.Max(y, Max.Y);

                    Min.Z = Math.Min(z, Min.Z);
                    Max.Z = Math.Max(z, Max.Z);
                }
            }

            BoundingBox box = new BoundingBox(Min, Max);
            return box;

        }
        public static BoundingBox GetOrientedBarrierSize(ViewBarrier barrier, Vector3 center, Vector3 pos, float w)
        {
            // The camera's right and back vectors are flattened to the ground plane and then
            // normalised, so the box ignores camera pitch.
            Vector3 dir = Camera.Right * new Vector3(1, 0, 1);
            Vector3 side = -Camera.Dir * new Vector3(1, 0, 1);
            dir = Data.Normalize(dir);
            side = Data.Normalize(side);
            // The shared scratch list is cleared and refilled on every call, so each call replaces
            // the points of the one before.
            nearest.Clear();
            // Each pair of neighbouring points forms a segment, so n points give n-1 segments.
            // Each segment is levelled to pos's height before its nearest point is taken.
            for (int i = 0; i < barrier.Points.Count - 1; i++)
            {
                Line line = barrier.GetLine(i);
                line.P1.Y = pos.Y;
                line.P2.Y = pos.Y;
                Vector3 near = line.NearestPoint(pos);
                nearest.Add(new DistanceVector(near));
                if (barrier.Points[i].IsOpen && MathGeo.IsPointInLineSegement(line, pos, 200))
                {
                    {
                        // Crossing Up with the flattened segment direction gives a horizontal
                        // normal to the segment.
                        Vector3 n = Vector3.Cross(Vector3.Up, Data.Normalize((line.P2 - line.P1) * new Vector3(1, 0, 1)));

                        //Just make sure were normalizing it away
                        if (Vector3.Dot(n, center - near) > 0)
                        {
                            n = -n;
                        }
                        // For an open point near pos, an extra point 2w past the segment, on the
                        // side away from center, widens the box so the camera can pass through the
                        // opening.
                        nearest.Add(new DistanceVector(near + (n * w * 2)));
                    }
                }
            }
            BoundingBox bounds = GetOrientedBarrierSize(nearest, dir, side, pos);
            return bounds;
        }

        /// <summary>
        /// Wraps a single Vector3 in a class, which is what the scratch list and the first overload
        /// work with.
        /// </summary>
        public class DistanceVector
        {
            public Vector3 V;
            public DistanceVector(Vector3 v)
            {
                V = v;
            }
        }

        private static List<DistanceVector> nearest = new List<DistanceVector>(10);

        private static Line? GetNearestPointsLine(List<CameraPoint> viewPoints, Vector3 pos, out CameraPoint p1,
            out CameraPoint p2)
        {
            // With no points there is no line, and both out values are null.
            if (viewPoints.Count < 1)
            { 
                p1 = null;
                p2 = null;

                return null;
            }
                p1 = viewPoints[0];
                // With a single point, p1 and p2 are the same point and the line has no length.
                p2 = viewPoints[Math.Min(1, viewPoints.Count - 1)];

                float len1 = Vector3.Distance(p1.Position, pos);
                float len2 = Vector3.Distance(p2.Position, pos);

                // Index 0 is already p1, so the scan starts at 1. A closer point pushes the old
                // nearest down to second place.
                for (int i = 1; i < viewPoints.Count; i++)
                {
                    float len = Vector3.Distance(pos, viewPoints[i]);
                    if (len < len1)
                    {
                        p2 = p1;
                        len2 = len1;
                        p1 = viewPoints[i];
                        len1 = len;
                        continue;
                    }
                    if (len < len2)
                    {
                        p2 = viewPoints[i];
                        len2 = len;
                        continue;
                    }
                }
                return new Line(p1.Position, p2.Position);

        }
    }
}
