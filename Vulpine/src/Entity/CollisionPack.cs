/*
 * Holds one entity's collision results and contact state: sweep values, ground, wall, climb and
 * ledge flags, the polygons last touched, and timestamps for landing, leaving the ground and
 * starting a fall. Each step, Reset copies OnGround into oldOnGround and clears the contact flags,
 * collision code then sets flags and calls the Set methods, and Update reads the ground transition
 * to raise HitGroundEvent and refresh the timestamps. HitGround and HitAir compare the saved and
 * current ground state, so they only mean something between one Reset and the next. While
 * IsLatchReleased is set, climb and ledge setters are ignored.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using System.Net.Sockets;
using Vulpine.Level;
using Vulpine.Animation;
using Vulpine.Character;
using Vulpine;
using Vulpine.Entity;
using Triangle = Vulpine.Triangle;

namespace Vulpine.Entity
{
    public class CollisionPack
    {
        public object Entity;

        public CollisionDebugPack Debug = new CollisionDebugPack();

        public Vector3 VelocityAddition;

        /// <summary>
        /// Defaults to 20 on each axis.
        /// </summary>
        public Vector3 eRadius = Vector3.One * 20;

        public bool IsPlaced;

        public Vector3 R3Velocity;

        public Vector3 R3Position;

        public Vector3 Velocity;

        public Vector3 NormalizedVelocity;

        public Vector3 BasePoint;

        public Vector3 NewBasePoint;

        public bool FoundCollision;
        public float NearestDistance;
        public Vector3 NearestIntersectionPoint;

        public Triangle LastHitTriangle;
        public LevelPolygon LastHitPolygon;

        public PathNode CurrentPathNode;
        public PathNode LatestKnownPathNode;

        /// <summary>
        /// The position is stored relative to the polygon's first vertex so the returned standing
        /// position follows the polygon when its vertices move.
        /// </summary>
        private KeyValuePair<LevelPolygon, Vector3> lastStandingPositionPair;

        public byte collisionRecursionDepth = 0;

        public bool IsWallJumpReady
        {
            // A pending wall jump is suppressed while touching a climb wall.
            get { return isWallJumpReady && !isTouchingClimbWall; }
        }
        public bool IsTouchingClimbWall
        {
            get { return isTouchingClimbWall; }
        }
        public bool IsLedgeLatchReady
        {
            get { return isLedgeLatchReady; }
            set { isLedgeLatchReady = value; }
        }
        public bool HitGround
        {
            get { return !oldOnGround && OnGround; }
        }
        public bool HitAir
        {
            get { return oldOnGround && !OnGround; }
        }
        public int FallStartTimeStamp
        {
            get { return fallStartTimeStamp; }
        }
        public int ElapsedAirTime
        {
            get { return Data.ElapsedTime(airTimeStamp); }
        }
        public int ElapsedGroundTime
        {
            get { return Data.ElapsedTime(groundTimeStamp); }
        }
        public Triangle? ClimbTriangle
        {
            // A null polygon key means no climb wall has been recorded; Reset does not clear
            // climbTriangle, so the last triangle can still be returned after contact ends.
            get { return climbTriangle.Key == null ? (Triangle?)null : climbTriangle.Key.GetTriangle(climbTriangle.Value); }
        }

        public bool gravityCheck = false;

        public Vector3 WallJumpVector;

        public Vector3 FloorNormal;
        public Vector3 WallNormal;
        public Vector3 BoundWallNormal;

        public LevelRail ClimbRail;

        KeyValuePair<LevelPolygon, int> climbTriangle;

        public LevelPolygon LedgePolygon;

        public Vector3 ClimbPoleDirection;

        public int ClimbRailIndex;

        public float ClimbRailPercent;

        public LevelRail TrackRail;

        public int TrackRailIndex;

        public int TrackSetTime;

        bool oldOnGround;
        public bool OnGround;

        public bool InGroove;

        public bool IsOnSlide;

        bool isTouchingClimbWall;
        public bool InWater;
        public bool IsFloating;
        public bool IsTouchingWall;
        public bool IsBoundTouchingWall;

        bool isLedgeLatchReady;

        int ledgeLatchLineID;
        public Vector3 LedgeLatchPosition;
        public bool IsLatchReleased;

        bool isWallJumpReady;

        int airTimeStamp;
        int groundTimeStamp;
        int fallStartTimeStamp;

        public delegate void HitGroundEventHandler(object sender, float impact);
        public event Vulpine.Entity.HitGroundEventHandler HitGroundEvent;
        protected virtual void OnHitGround(object sender, float impact)
        {
            if (HitGroundEvent != null)
                HitGroundEvent(sender, impact);
        }

        public CollisionPack(object host)
        {
            Entity = host;

        }

        public void SetClimbWall(LevelPolygon poly, int triID)
        {
            // While a latch is released, climb walls are ignored until Update clears
            // IsLatchReleased.
            if (IsLatchReleased)
                return;

            isTouchingClimbWall = true;
            climbTriangle = new KeyValuePair<LevelPolygon, int>(poly, triID);

            // Only Character hosts have their ClimbMode switched; other hosts just get the flag
            // and triangle.
            if (Entity is Character.Character)
                ((Character.Character)Entity).ClimbMode = Character.CharacterClimbMode.Wall;
        }

        #region wj ll
        public void SetLedgeLatch(LevelPolygon poly, Vector3 posR3, int lineID)
        {
            if (IsLatchReleased)
                return;

            isLedgeLatchReady = true;
            LedgePolygon = poly;
            ledgeLatchLineID = lineID;

            // The latch point is the nearest point on the ledge line, then moved one unit toward
            // posR3 using the normalized direction.
            LedgeLatchPosition = GetLedgeLatchLine().NearestPoint(posR3);
            LedgeLatchPosition += Data.Normalize(posR3 - LedgeLatchPosition);
        }
        public void SetWallJump(Vector3 vector)
        {
            isWallJumpReady = true;
            WallJumpVector = vector;
        }
        #endregion

        #region moving platform code
        public void SetLastStandingPosition(LevelPolygon polygon, Vector3 position)
        {
            // The polygon must be non-null with at least one vertex, since vertex 0 is read for
            // the offset.
            lastStandingPositionPair = new KeyValuePair<LevelPolygon, Vector3>(polygon, position - polygon.Vertices[0].Position);
        }
        #endregion

        #region get angles
        public Line GetLedgeLatchLine()
        {
            // With no ledge polygon a default Line is returned.
            return LedgePolygon == null ? new Line() : LedgePolygon.GetLine(ledgeLatchLineID);
        }
        public Vector3? GetLastStandingPosition()
        {
            // For example vertex 0 at (10,0,0) and stored offset (2,1,0) give (12,1,0); if the
            // polygon later moves to (15,0,0) the result is (17,1,0).
            return lastStandingPositionPair.Key == null ? (Vector3?)null : lastStandingPositionPair.Key.Vertices[0].Position + lastStandingPositionPair.Value;
        }
        #endregion

        #region Generics
        public Matrix GetClimbMatrix(Triangle? tri)
        {
            // A null triangle yields Identity.
            return tri == null ? Matrix.Identity : GetClimbMatrix(((Triangle)tri).GetNormal());
        }
        public Matrix GetClimbMatrix(Vector3 normal)
        {
            // Looks from the origin toward -normal with world up, so the matrix faces into the
            // climb surface.
            return Matrix.CreateLookAt(Vector3.Zero, -normal, Vector3.Up);
        }

        public void Reset()
        {
            // The previous ground state is saved before clearing so HitGround and HitAir can see
            // this step's transition.
            oldOnGround = OnGround;
            OnGround = false;
            InGroove = false;
            IsOnSlide = false;
            isTouchingClimbWall = false;
            isWallJumpReady = false;

            IsBoundTouchingWall = false;
            IsTouchingWall = false;

            isLedgeLatchReady = false;
        }

        public void Update(Vector3 previousTrueVelocity)
        {
            // The cast throws InvalidCastException if the host object is not an Entity.
            var host = (Entity)Entity;

            // IsPlaced gates the event, so the first landing after creation only sets IsPlaced
            // below and raises nothing.
            if (HitGround && IsPlaced)
            {
                float impact = 0;

                // Impact is the previous vertical velocity only if a fall began after the last
                // landing; otherwise 0 is reported.
                if (fallStartTimeStamp > groundTimeStamp)
                    impact = previousTrueVelocity.Y;

                OnHitGround(Entity, impact);

                groundTimeStamp = Data.GetTime();
            }
            if (HitAir)
                airTimeStamp = Data.GetTime();

            // The fall timestamp keeps refreshing while airborne and not descending, so it ends up
            // marking the moment descent begins.
            if (previousTrueVelocity.Y >= 0 && !OnGround)
                fallStartTimeStamp = Data.GetTime();

            if (!IsPlaced && OnGround)
            {
                IsPlaced = true;
                // Copying OnGround here keeps HitGround false for the rest of this step.
                oldOnGround = OnGround;
            }

            if (IsLatchReleased)
            {
                // && binds tighter than ||: the latch is re-armed on landing, or when descending
                // more than 100 ms after the fall began.
                if (OnGround || previousTrueVelocity.Y < 0 && Data.ElapsedTime(fallStartTimeStamp) > 100)
                    IsLatchReleased = false;
            }
        }
        #endregion
    }
}
