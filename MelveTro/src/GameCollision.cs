/*
 * Moves characters through level geometry by treating each one as an ellipsoid: positions and
 * velocities are divided by its radii so the sweep becomes a unit sphere against scaled triangles,
 * and results are multiplied back. UpdateCollision drives each update. CheckCollision sweeps the
 * move horizontally, then vertically, with recursive sliding, clamps it to the level's side
 * bounds, rebuilds ground, wall, groove, climb, wall-jump and ledge state in the collision pack,
 * may cancel a blocked ledge latch, and eases a visual draw offset. UpdateCharacterEnvironment
 * then handles water flags, pole and track rails, portals and path nodes, and the draw matrices
 * are built last. The colliders list and the collisionVerts buffer are shared static scratch
 * storage that every query reuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vulpine;
using Microsoft.Xna.Framework;
using Vulpine.Mathematics;
using Vulpine.Entity;
using Vulpine.Level;
using Vulpine.Character;

namespace MelveTro
{
    public static partial class GameCollision
    {
        private static float t = 0f;

        /// <summary>
        /// Scratch list handed to scene.GetPotentialColliders by every query here (sliding, draw
        /// offset, ledge cancel and contact passes), so its contents only mean something until the
        /// next query runs; 20 is an initial capacity, not a limit.
        /// </summary>
        public static System.Collections.Generic.List<LevelPolygon> colliders = new System.Collections.Generic.List<LevelPolygon>(20);

        /// <summary>
        /// Skin distance in ellipsoid-scaled space, where the character is a unit sphere. 0.01 is
        /// one percent of each radius, e.g. 0.2 world units sideways and 0.4 vertically for radii
        /// (20, 40, 20). It shrinks test spheres and backs resolved positions off contacts, so the
        /// next sweep does not start out touching the surface.
        /// </summary>
        private static float CloseDistance = 0.01f;

        /// <summary>
        /// Runs after CheckCollision, so it reads the position after the move and the ground and
        /// air flags that SetSpecialData just derived. Water flags are cleared and partly rebuilt,
        /// a controlled idle character may start pole climbing or attach to a track, and the portal
        /// and path-node lookups are refreshed on every call.
        /// </summary>
        public static void UpdateCharacterEnvironment(Vulpine.Character.Character ent, Vulpine.Level.Level level)
        {
            bool lastInWater = ent.InWater;

            Microsoft.Xna.Framework.Vector3 cpos = ent.Position;

            // cpos sits 20 percent of the vertical radius above the position, e.g. 8 units up for
            // a radius of 40; its height becomes wlvl for the floating test below.
            cpos.Y += ent.CollidePack.eRadius.Y * 0.20f;
            Cube fa = new Cube(ent.Position);
            fa.Expand(ent.CollidePack.eRadius * 0.3f);
            float wlvl = cpos.Y;
            // Both flags start each update false; below, only IsFloating can be set back to true,
            // and only for a swimming character.
            ent.CollidePack.InWater = false;
            ent.CollidePack.IsFloating = false;

            if (ent.State == CharacterState.Swim && ent.Y + ent.CollidePack.eRadius.Y > wlvl)
            {
                ent.CollidePack.IsFloating = true;
            }

            // The splash plays only on the update where InWater differs from the value captured on
            // entry, and only when Data.Positive of the vertical velocity exceeds 3.
            if (ent.InWater != lastInWater)
            {
                if (Data.Positive(ent.Velocity.Y) > 3f)
                {
                    GameSound.PlaySound("Splash", ent.Position);
                }
            }
            bool noClimb;

            int ind = 0;
            float per;
            float railRadius;
            float distToEnt;

            // Rails are only considered for a player-controlled idle character; AI characters and
            // characters that are climbing or swimming skip both pole grabs and track latching.
            if (ent.Mode == CharacterMode.Controlled && ent.State == CharacterState.Idle)
            {
                // noClimb blocks pole grabs when the character is not airborne, is carrying, has
                // been airborne for under 100, or had climbing disabled under 250 ago, in the
                // units of ElapsedAirTime and Data.ElapsedTime. Track rails are still checked when
                // noClimb is true.
                noClimb = !ent.InAir;
                noClimb = noClimb || ent.IsCarrying;
                noClimb = noClimb || ent.CollidePack.ElapsedAirTime < 100;
                noClimb = noClimb || Data.ElapsedTime(ent.ClimbDisabledTimeStamp) < 250;

                #region Rail Climbing

                // Rails are scanned in list order, and the loop stops at the first pole grabbed or
                // the first track CheckTrack attaches, so earlier rails win when several qualify.
                foreach (LevelRail levelRail in level.PhysicalRails)
                {
                    if (levelRail.Type == LevelRailType.Pole)
                    {
                        if (!noClimb)
                        {
                            // ind is the index of the segment holding the nearest point; that
                            // segment runs from Points[ind] to Points[ind + 1].
                            Vector3 p = levelRail.NearestPoint(ent.Position, out ind);
                            Line l = levelRail.GetLine(ind);
                            Vector3 railDir = l.GetDirection();
                            bool sideways = GameWorld.IsPoleBar(railDir);

                            // A positive dot product means the velocity points partly toward the
                            // nearest rail point, so a character moving away from a pole, or
                            // sliding parallel past it, never grabs it.
                            float dDot = Vector3.Dot(ent.Velocity, p - ent.Position);

                            if (dDot > 0)
                            {
                                bool inReach = false;

                                // per places p along the segment and is the Lerp weight between
                                // the two end radii: with radii 10 and 20 and per 0.25, the rail
                                // radius is 12.5. It is clamped to 0..1 only when stored below.
                                per = Data.Percentage(Vector3.Distance(p, l.P1), l.Length);
                                railRadius = MathHelper.Lerp(levelRail.Points[ind].Radius, levelRail.Points[ind + 1].Radius, per);
                                distToEnt = Vector3.Distance(p, ent.Position);
                                // Reach is the rail radius plus the horizontal radius, or plus the
                                // larger vertical radius for bars GameWorld.IsPoleBar calls
                                // sideways. With rail radius 5 and radii (20, 40, 20), a pole
                                // needs distToEnt under 25 and a bar under 45.
                                if (distToEnt < railRadius + ent.CollidePack.eRadius.X ||
                                    (distToEnt < railRadius + ent.CollidePack.eRadius.Y && sideways))
                                {
                                    // A character that reaches a bar from above is dropped to the
                                    // bar's height, so it hangs from the bar instead of hovering
                                    // over it.
                                    if (sideways && ent.Y > p.Y)
                                    {
                                        ent.Y = p.Y;
                                    }

                                    inReach = true;
                                }

                                if (inReach)
                                {
                                    // Stores the rail, the segment index and the clamped fraction
                                    // along the segment for the climb code, plus the normalized
                                    // horizontal velocity as the approach direction.
                                    ent.ClimbMode = CharacterClimbMode.Pole;
                                    ent.SetState(CharacterState.Climb, CharacterMode.Controlled);
                                    ent.CollidePack.ClimbRail = levelRail;
                                    ent.CollidePack.ClimbRailIndex = ind;
                                    ent.CollidePack.ClimbRailPercent = MathHelper.Clamp(per, 0f, 1f);
                                    ent.CollidePack.ClimbPoleDirection = Data.Normalize(ent.VelocityHorizontal);
                                    break;
                                }
                            }
                        }
                    }
                    else if (levelRail.Type == LevelRailType.Track)
                    {
                        // Latching is only tried when no track rail is stored on the pack, so a
                        // character already riding a track is not reattached.
                        if (ent.CollidePack.TrackRail == null)
                        {
                            if (CheckTrack(ent, levelRail))
                            {
                                break;
                            }
                        }
                    }
                }
                #endregion
            }
            // IdlePortal is refreshed on every call to the first portal whose bound contains the
            // position, and the path node lookup then runs whatever the character's mode.
            ent.IdlePortal = level.Portals.Find(portal => portal.Bound.Contains(ent.Position));
            UpdatePathNode(ent, ent.Scene);
        }

        /// <summary>
        /// Attaches a falling character to a track segment and returns true. Every test must pass:
        /// horizontal (X, Z) distance to the nearest rail point under the interpolated radius,
        /// ellipsoid bottom within 70 units of rail height, center above the rail, negative
        /// vertical velocity, and a position that projects horizontally between the segment's ends.
        /// </summary>
        private static bool CheckTrack(Character ent, LevelRail rail)
        {
            int pointIndex = 0;
            Vector3 p = rail.NearestPoint(ent.Position, out pointIndex);
            // per is the distance from the segment's first point over the segment's length, the
            // same fraction the pole code uses, and it is later stored unclamped in
            // ClimbRailPercent.
            float per = Data.Percentage(Vector3.Distance(p, (Vector3)rail.Points[pointIndex]), Vector3.Distance((Vector3)rail.Points[pointIndex], (Vector3)rail.Points[pointIndex + 1]));
            float railRadius = MathHelper.Lerp(rail.Points[pointIndex].Radius, rail.Points[pointIndex + 1].Radius, per);

            Vector2 rp = new Vector2(p.X, p.Z);
            Vector2 ep = new Vector2(ent.Position.X, ent.Position.Z);

            if (Vector2.Distance(ep, rp) < railRadius)
            {
                // yt is the bottom of the ellipsoid: Y 140 with a vertical radius of 40 gives 100,
                // which must be within 70 of the rail height.
                float yt = ent.Position.Y - ent.CollidePack.eRadius.Y;
                if (MathHelper.Distance(yt, p.Y) < 70f)
                {
                    if (ent.Position.Y > p.Y)
                    {
                        if (ent.Velocity.Y < 0f)
                        {
                            Line rl = rail.GetLine(pointIndex);
                            // Multiplying by (1, 0, 1) drops the vertical part of the direction;
                            // it is not renormalized because the dot tests below only use signs.
                            Vector3 lineDirH = rl.GetDirection() * new Vector3(1f, 0f, 1f);

                            // The point is between the ends when it is ahead of P1 and behind P2
                            // along the direction. For a segment from x 0 to x 100 along +X, x 40
                            // gives 40 and -60 and passes; x 120 fails the second test.
                            if (Vector3.Dot(lineDirH, ent.Position - rl.P1) > 0f)
                            {
                                if (Vector3.Dot(lineDirH, ent.Position - rl.P2) < 0f)
                                {
                                    ent.CollidePack.TrackRail = rail;
                                    ent.CollidePack.TrackRailIndex = pointIndex;
                                    ent.CollidePack.TrackSetTime = Data.GetTime();
                                    ent.CollidePack.ClimbRailPercent = per;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// CheckCollision moves the character and rebuilds its contact flags before
        /// UpdateCharacterEnvironment reads them; the drawing matrices then come from the resolved
        /// position.
        /// </summary>
        public static void UpdateCollision(Vulpine.Character.Character ent)
        {
            CheckCollision(ent, ent.Scene);
            UpdateCharacterEnvironment(ent, ent.Scene.Level);

            // Calculate matrices to be used for drawing
            Matrix euler;
            Vector3 off = Vector3.Zero;
            // off.Y is the position's height minus the bound center's height, so the translate,
            // rotate, translate-back sequence pivots about the bound center. With Y 100 and center
            // 140, off.Y is -40 and the pivot sits 40 units up locally. A held character pivots at
            // its position.
            off.Y = -(ent.Bound.Center.Y - ent.Y);

            if (ent.Holder != null) { off.Y = 0f; }

            euler = Matrix.CreateTranslation(off);
            // XNA matrices apply left to right: shift by off, pitch about X, yaw about Y, shift
            // back. Pitch and Yaw are in degrees.
            euler *= Matrix.CreateRotationX(MathHelper.ToRadians(ent.Pitch)) * 
                Matrix.CreateRotationY(MathHelper.ToRadians(ent.Yaw));
            euler *= Matrix.CreateTranslation(-off);

            // Matrix places the rotated model at the world position; RotationMatrix keeps the same
            // pivoted rotation without that last translation.
            ent.Matrix = euler * Matrix.CreateTranslation(ent.Position);
            ent.RotationMatrix = euler;
        }

        /// <summary>
        /// CurrentPathNode becomes null off the node graph, while LatestKnownPathNode only changes
        /// on a non-null result, so it keeps the last node the entity stood on.
        /// </summary>
        public static void UpdatePathNode(Vulpine.Entity.Entity ent, Vulpine.Entity.Scene scene)
        {
            ent.CollidePack.CurrentPathNode = scene.GetPathNode(ent.Position);
            if (ent.CollidePack.CurrentPathNode != null)
            {
                ent.CollidePack.LatestKnownPathNode = ent.CollidePack.CurrentPathNode;
            }
        }

        /// <summary>
        /// Reversed obstacles close a quarter of the remaining gap to PositionB on each call and
        /// only approach it: a gap of 100 becomes 75, then 56.25. Every obstacle's matrix is
        /// rebuilt, whether it moved or not.
        /// </summary>
        public static void UpdateObstacles(Scene scene)
        {
            foreach (Obstacle obs in scene.Level.Obstacles)
            {
                if (obs.IsMovementReversed)
                {
                    obs.Position = Vector3.Lerp(obs.Position, obs.PositionB, 0.25f);
                }
                obs.Matrix = Matrix.CreateTranslation(obs.Position);
            }
        }

        /// <summary>
        /// GetIsFloor and GetIsWall are exact complements on the normal's Y against
        /// Level.SteepPercent; a Y equal to the threshold counts as a wall.
        /// </summary>
        public static bool GetIsFloor(Vector3 normal)
        {
            return normal.Y > Level.SteepPercent;
        }

        public static bool GetIsWall(Vector3 normal)
        {
            return normal.Y <= Level.SteepPercent;
        }

        /// <summary>
        /// tri is in scaled space. Scaling it back first matters because non-uniform scaling tilts
        /// normals, so a slope's floor or wall class can differ between the two spaces.
        /// </summary>
        public static bool GetToR3IsWall(Triangle tri, Vector3 eRadius)
        {
            return GetIsWall(GetR3Normal(tri, eRadius));
        }

        /// <summary>
        /// Builds the ellipsoid from InitialHeight: the vertical radius is half the height and the
        /// horizontal radii a quarter, e.g. height 80 gives (20, 40, 20).
        /// </summary>
        public static Vector3 GetEllipseRadius(Vulpine.Character.Character ent)
        {
            float rad = ent.InitialHeight / 2;
            return new Vector3(rad / 2, rad, rad / 2);
        }

        
        /// <summary>
        /// Sweeps the current velocity plus the one-shot VelocityAddition through WorldCollision;
        /// TrueVelocity becomes the displacement actually achieved. A latched character ignores its
        /// own velocity but still receives the addition, which is cleared after use.
        /// </summary>
        public static void BasicCollision(Vulpine.Character.Character ent, Scene scene)
        {
            if (Debug.IsCollisionDisabled) { return; }
            Vector3 lastPos = ent.Position;
            Vector3 lastVel = ent.IsLatched ? Vector3.Zero : ent.Velocity;
            lastVel += ent.CollidePack.VelocityAddition;
            Vector3 eRadius = GetEllipseRadius(ent);
            ent.Position = WorldCollision(ent.CollidePack, scene, lastPos, lastVel, eRadius);
            ent.CollidePack.VelocityAddition = Vector3.Zero;
            Vector3 trueVel = ent.Position - lastPos;
            ent.TrueVelocity = trueVel;

            float lastVelLen = new Vector2(trueVel.X, trueVel.Z).Length();
            float currVelLen = new Vector2(ent.Velocity.X, ent.Velocity.Z).Length();

            // Only when the requested horizontal speed beats the achieved speed does Velocity ease
            // 10 percent toward TrueVelocity: a requested X of 10 with 4 achieved becomes 9.4.
            if (currVelLen > lastVelLen)
            {
                // Fix SetOffset pushing player in direction of Velocity for 1 frame
                ent.Velocity = Vector3.Lerp(ent.Velocity, ent.TrueVelocity, 0.1f);
            }
        }

        /// <summary>
        /// Order matters. The old velocities are captured before BasicCollision overwrites
        /// TrueVelocity. SetSpecialData then reads the new position, CancelLedgeLatch can veto a
        /// latch just set, and the draw offset is smoothed last.
        /// </summary>
        public static void CheckCollision(Vulpine.Character.Character ent, Vulpine.Entity.Scene scene)
        {
            if (Debug.IsCollisionDisabled) { return; }

            // Same velocity BasicCollision uses, minus VelocityAddition; SetSpecialData gets it
            // together with the previous update's TrueVelocity, which it passes to
            // CollidePack.Update.
            Vector3 lastVel = ent.IsLatched ? Vector3.Zero : ent.Velocity;
            Vector3 lastTrueVel = ent.TrueVelocity;
            Vector3 eRadius = GetEllipseRadius(ent);

            BasicCollision(ent, scene);
            SetSpecialData(ent, scene, eRadius, lastVel, lastTrueVel);
            CancelLedgeLatch(ent, scene);

            #region Visual Ellipse Position

            Vector2 lastDrawOffsetHorz = new Vector2(ent.DrawOffset.X, ent.DrawOffset.Z);
            float lastDrawOffsetVert = ent.DrawOffset.Y;

            SetOffset(ent, scene);

            Vector2 currDrawOffsetHorz = new Vector2(ent.DrawOffset.X, ent.DrawOffset.Z);

            // Only a shrinking horizontal draw offset is eased, with rate argument 1 for AI and 5
            // otherwise; a growing one is kept as SetOffset computed it. The vertical part is
            // always eased from its old value with rate 14.
            if (lastDrawOffsetHorz.Length() > currDrawOffsetHorz.Length())
            {
                if (ent.Mode == CharacterMode.AI)
                {
                    Data.Target(ref lastDrawOffsetHorz, currDrawOffsetHorz, 1f);
                    ent.DrawOffset = new Vector3(lastDrawOffsetHorz.X, ent.DrawOffset.Y, lastDrawOffsetHorz.Y);
                }
                else
                {
                    Data.Target(ref lastDrawOffsetHorz, currDrawOffsetHorz, 5f);
                    ent.DrawOffset = new Vector3(lastDrawOffsetHorz.X, ent.DrawOffset.Y, lastDrawOffsetHorz.Y);
                }
            }

            ent.DrawOffset.Y = Data.Target(lastDrawOffsetVert, ent.DrawOffset.Y, 14f);

            #endregion
        }

        /// <summary>
        /// Pairs a triangle scaled into ellipsoid space, where sweeps run against a unit sphere,
        /// with the unscaled world normal that floor, wall and wall-jump tests classify.
        /// </summary>
        public struct TrianglePack
        {
            public Triangle Triangle;
            public Vector3 R3Normal;
            public TrianglePack(LevelPolygon tri, int triID, Vector3 eRadius)
            {
                Triangle t = tri.GetTriangle(triID);
                Triangle = t / eRadius;
                R3Normal = t.GetNormal();
            }
        }

        /// <summary>
        /// Returns the resolved world position. The horizontal part is swept first with
        /// gravityCheck false, then the vertical part from that result with gravityCheck true, each
        /// with its own recursion budget. For vel (3, -5, 0) and radii (20, 40, 20), the passes
        /// sweep (0.15, 0, 0), then (0, -0.125, 0).
        /// </summary>
        public static Vector3 WorldCollision(CollisionPack collisionPackage, Scene scene, Vector3 origin, Vector3 vel, Vector3 eRadius)
        {
            Vector3 gravityVel = new Vector3(0f, vel.Y, 0f);
            vel.Y = 0f;

            collisionPackage.Debug.ClearPack();
            collisionPackage.eRadius = eRadius;

            collisionPackage.R3Position = origin;
            collisionPackage.R3Velocity = vel;

            Vector3 R3Position = collisionPackage.R3Position / collisionPackage.eRadius;
            Vector3 R3Velocity = collisionPackage.R3Velocity / collisionPackage.eRadius;

            // RECURSION
            collisionPackage.collisionRecursionDepth = 0;
            Vector3 finalPosition = CollideWithWorld(collisionPackage, scene, R3Position, R3Velocity);

            // Y AXIS
            collisionPackage.gravityCheck = true;
            collisionPackage.collisionRecursionDepth = 0;
            // The pack's R3Position holds world units, while the sweep continues from
            // finalPosition, which is still in scaled space.
            collisionPackage.R3Position = finalPosition * collisionPackage.eRadius;
            collisionPackage.R3Velocity = gravityVel;
            R3Velocity = collisionPackage.R3Velocity / collisionPackage.eRadius;
            finalPosition = CollideWithWorld(collisionPackage, scene, finalPosition, R3Velocity);

            collisionPackage.gravityCheck = false;
            finalPosition *= collisionPackage.eRadius;
            
            finalPosition = BoundCollision(scene.Level, origin, finalPosition, eRadius);

            return finalPosition;
        }

        /// <summary>
        /// Keeps the ellipsoid inside the level's scaled bound on the sides (X and Z). A move
        /// that would leave it stops at the edge, or where it started if it was already outside,
        /// so it can walk back in. Below and above stay open, so ring-outs still fall.
        /// </summary>
        private static Vector3 BoundCollision(Vulpine.Level.Level level, Vector3 origin, Vector3 destination, Vector3 eRadius)
        {
            Cube bound = level.Bound;

            // Each axis is clamped only on the side being crossed. With Left 0, radius 20 and
            // origin X 50, a destination of 10 becomes 20. With origin X -30, already outside,
            // moving to 10 is allowed and moving to -40 stops at -30.
            destination.X = Math.Max(destination.X, Math.Min(origin.X, bound.Left + eRadius.X));
            destination.X = Math.Min(destination.X, Math.Max(origin.X, bound.Right - eRadius.X));
            destination.Z = Math.Max(destination.Z, Math.Min(origin.Z, bound.Far + eRadius.Z));
            destination.Z = Math.Min(destination.Z, Math.Max(origin.Z, bound.Near - eRadius.Z));

            return destination;
        }

        /// <summary>
        /// Tests each triangle of each nearby polygon against the sweep stored in the pack;
        /// CollideTriangle keeps only the nearest hit. The query box is built in world units by
        /// scaling the sweep back by eRadius.
        /// </summary>
        private static void CheckCollisionWithWorld(CollisionPack pack, Scene scene)
        {
            Vertex[] verts;

            Cube moveBound = GetMovingBound(pack.BasePoint * pack.eRadius, (pack.BasePoint + pack.Velocity) * pack.eRadius, pack.eRadius);
            bool entIsDead = pack.Entity is Character && (pack.Entity as Character).IsDead;

            scene.GetPotentialColliders(colliders, moveBound, false, entIsDead);

            foreach (LevelPolygon poly in colliders)
            {
                verts = poly.Vertices;

                // A polygon tied to an entity is swapped onto the shared collisionVerts buffer,
                // with its vertices moved by the parent's matrix, so the sweep sees it where it is
                // drawn; its own array is restored at the end of the loop. Array.CopyTo throws if
                // the target is shorter, so such polygons need at most 16 vertices.
                if (poly.IsGroupedWithEntity)
                {
                    poly.Vertices.CopyTo(collisionVerts, 0);
                    poly.Vertices = collisionVerts;
                    Matrix m = (poly.MeshGroup.Parent as EntityBase).Matrix;
                    for (int i = 0; i < verts.Length; i++)
                    {
                        Vector3.Transform(ref poly.Vertices[i].Position, ref m, out poly.Vertices[i].Position);
                    }
                }

                for (int i = 0; i < poly.Indices.Count / 3; i++)
                {                    
                    CollideTriangle(pack, poly, i);
                }

                poly.Vertices = verts;
            }
        }

        /// <summary>
        /// World box that holds the ellipsoid at both ends of the move, with each end expanded by
        /// eRadius and the whole box padded 5 units.
        /// </summary>
        private static Cube GetMovingBound(Vector3 pos, Vector3 dest, Vector3 eRadius)
        {
            Cube a = new Cube(pos);
            Cube b = new Cube(dest);
            b.Expand(eRadius);
            a.Expand(eRadius);
            a.Union(b);
            a.Expand(5f);
            return a;
        }

        /// <summary>
        /// Recursive collide-and-slide in unit-sphere space: on a hit it stops just short of
        /// contact, projects the leftover motion onto the sliding plane and sweeps again. Callers
        /// reset collisionRecursionDepth to 0; depths 0 to 3 sweep, so a pass makes at most four
        /// sweeps and drops any motion left after that.
        /// </summary>
        private static Vector3 CollideWithWorld(
            Vulpine.Entity.CollisionPack collidePack,
            Vulpine.Entity.Scene scene,
            Vector3 pos,
            Vector3 vel)
        {
            if (vel == Vector3.Zero)
            {
                return pos;
            }
            if (collidePack.collisionRecursionDepth > 3)
            {
                return pos;
            }
            collidePack.collisionRecursionDepth++;
            // These pack fields are what CollideTriangle reads; FoundCollision is cleared so the
            // nearest-hit search starts fresh.
            collidePack.NormalizedVelocity = Data.Normalize(vel);
            collidePack.BasePoint = pos;
            collidePack.NewBasePoint = pos;

            collidePack.Velocity = vel;
            collidePack.FoundCollision = false;

            CheckCollisionWithWorld(collidePack, scene);

            if (!collidePack.FoundCollision)
            {
                return pos + vel;
            }
            else
            {
                // NewBasePoint is the sphere center at impact and NearestIntersectionPoint the
                // contact point; with radius 1, the direction between them is the contact normal.
                Vector3 destinationPoint = collidePack.NewBasePoint;

                // Collision Responses
                Vector3 slidePlaneOrigin = collidePack.NearestIntersectionPoint;
                
                Vector3 slidePlaneNormal = Data.Normalize(destinationPoint - collidePack.NearestIntersectionPoint);

                bool newPlacementCheck = false;

                // Walking is weird on sloped ground, unless this is done
                if (!collidePack.gravityCheck && collidePack.Entity is Character)
                {
                    // Walls and sliding polygons are judged by their world normal; for these the
                    // slide normal is made horizontal, so the horizontal pass slides along them
                    // without lifting or sinking.
                    if (collidePack.LastHitPolygon.IsSlidingType || GetToR3IsWall(collidePack.LastHitTriangle, collidePack.eRadius))
                    {
                        // Avoid placing on walls when hit is hard enough
                        if (Debug.IsDebugEnabled)
                        {
                            collidePack.Debug.LastHillWall = collidePack.LastHitTriangle * collidePack.eRadius;
                        }
                        slidePlaneNormal.Y = 0f;
                        slidePlaneNormal = Data.Normalize(slidePlaneNormal);
                        newPlacementCheck = true;
                    }
                }

                Plane slidingPlane = new Plane(slidePlaneNormal, -Vector3.Dot(slidePlaneNormal, slidePlaneOrigin));
                if (newPlacementCheck)
                {
                    // The contact point moves to the foot of the perpendicular from the sphere
                    // center onto the flattened plane, so the slide vector starts level with the
                    // center.
                    float placementDistance = MathGeo.SignedDistanceToPlane(slidingPlane, collidePack.NewBasePoint);
                    collidePack.NearestIntersectionPoint = collidePack.NewBasePoint - placementDistance * slidePlaneNormal;
                    slidingPlane = new Plane(slidePlaneNormal, -Vector3.Dot(slidePlaneNormal, collidePack.NearestIntersectionPoint));
                }

                // The intended end point is projected onto the sliding plane, and the new velocity
                // runs from the contact to that projection. With a plane normal (-1, 0, 0) through
                // x 1 and an end point (2, 0, 1), the signed distance is -1, the projection is (1,
                // 0, 1), and from contact (1, 0, 0) the new velocity is (0, 0, 1).
                Vector3 newDestinationPoint = pos + vel;

                float sig = MathGeo.SignedDistanceToPlane(slidingPlane, newDestinationPoint);

                Vector3 slideDestinationPoint = newDestinationPoint - sig * slidePlaneNormal;

                // Convert destination and intersection points to slide vector, to get new velocity vector
                Vector3 newVelocityVector = slideDestinationPoint - collidePack.NearestIntersectionPoint;
                
                // In the vertical pass a grounded sphere outside a groove keeps only vertical
                // slide, so standing on a slope does not creep downhill.
                bool gro = collidePack.OnGround && !collidePack.InGroove;

                if (gro)
                {
                    if (collidePack.gravityCheck)
                    {
                        newVelocityVector.X = 0f;
                        newVelocityVector.Z = 0f;
                    }

                    if (!collidePack.gravityCheck && Debug.IsDebugEnabled)
                    {
                        collidePack.Debug.SlidePlaneNormal = slidingPlane.Normal;
                        collidePack.Debug.NewVelNorm = GetR3Normal(newVelocityVector, collidePack.eRadius);
                    }
                }

                // The result backs off CloseDistance against the motion, then moves CloseDistance
                // away from the contact, except in the grounded vertical pass, where that push
                // would lift the character off the floor.
                destinationPoint = destinationPoint + -collidePack.NormalizedVelocity * CloseDistance;

                if (!collidePack.gravityCheck || !gro)
                {
                    Vector3 awayFromContact = Vector3.Normalize(destinationPoint - collidePack.NearestIntersectionPoint);
                    destinationPoint = destinationPoint + awayFromContact * CloseDistance;
                }

                // A further CloseDistance nudge along the slide normal applies while the pack is
                // not flagged as placed.
                if (!collidePack.IsPlaced)
                {
                    destinationPoint += slidePlaneNormal * CloseDistance;
                }

                // A slide shorter than CloseDistance ends the recursion, so a resting contact does
                // not use up all four sweeps.
                if (newVelocityVector.Length() < CloseDistance)
                {
                    return destinationPoint;
                }
                // An airborne character in the horizontal pass never slides upward, so running
                // into a slope mid-jump cannot gain height.
                if (!collidePack.gravityCheck && !collidePack.OnGround && newVelocityVector.Y > 0f)
                {
                    newVelocityVector.Y = 0f;
                }
                return CollideWithWorld(collidePack, scene, destinationPoint, newVelocityVector);
            }
        }

        /// <summary>
        /// Sweeps the unit sphere against one triangle and records the hit in the pack when it is
        /// the nearest so far; returns true only in that case.
        /// </summary>
        private static bool CollideTriangle(CollisionPack pack, LevelPolygon poly, int triID)
        {
            Debug.CollisionChecks++;

            bool didCollision = false;
            TrianglePack checker = new TrianglePack(poly, triID, pack.eRadius);
            Triangle tri = checker.Triangle;

            Vector3 origin = pack.BasePoint;
            Vector3 velocity = pack.Velocity;
            Vector3 velNorm = pack.NormalizedVelocity;
            Plane trianglePlane = new Plane(tri.P1, tri.P2, tri.P3);

            #region Collision Check

            // Early reject
            if (trianglePlane.DotNormal(velNorm) < 0f)
            {
                float? dist;
                // Only triangles whose plane faces against the motion are tested; back faces and
                // planes parallel to the motion are skipped. The ray finds where the center's path
                // crosses the plane.
                Ray ray = new Ray(origin, velNorm);
                
                ray.Intersects(ref trianglePlane, out dist);

                // Early reject
                if (dist != null)
                {
                    Vector3 intersectionPoint = ray.Position + ray.Direction * dist.Value;
                    Vector3 eSPos;
                    Vector3 nip = origin - trianglePlane.Normal;
                    Vector3 nearestPoint = tri.NearestPoint(intersectionPoint);
                    

                    // A crossing inside the triangle is a face hit; otherwise the else branch
                    // handles an edge or corner.
                    bool trig = Collide.PointInTriRef(ref intersectionPoint, ref tri);
                    bool corner = false;

                    if (trig || corner)
                    {
                        // Intersection point just so happens to hit inside a triangle
                        ray = new Ray(intersectionPoint - trianglePlane.Normal, -velNorm);
                        ray.Intersects(ref trianglePlane, out dist);
                        if (dist != null)
                        {
                            // The backward ray from intersectionPoint minus the normal follows the
                            // path of the sphere's point nearest the plane, so it meets the plane
                            // where the sphere first touches the face; the center is one normal
                            // above that contact.
                            nearestPoint = ray.Position + ray.Direction * dist.Value;
                            if (corner)
                            {
                                eSPos = intersectionPoint + Vector3.Up;
                            }
                            else
                            {
                                eSPos = nearestPoint + trianglePlane.Normal;
                            }
                        }
                        else
                        {
                            return false;
                        }
                        if (!pack.gravityCheck && Debug.IsDebugEnabled)
                        {
                            pack.Debug.SIPoint = (ray.Position + ray.Direction * dist.Value) * pack.eRadius;
                        }
                    }
                    else
                    {
                        // For edge and corner hits, the triangle point nearest the start is cast
                        // back against a sphere just under radius 1 (0.95 when grounded in the
                        // vertical pass, 0.99 otherwise). nip is the surface point that will reach
                        // it, and eSPos is the center at that moment.
                        nearestPoint = tri.NearestPoint(origin);
                        ray = new Ray(nearestPoint, -velNorm);
                        dist = Collide.RaySphereSurface(ray, origin, 1f - (pack.gravityCheck && pack.OnGround && !pack.InGroove ? 0.05f : CloseDistance));
                        if (dist != null)
                        {
                            nip = ray.Position + ray.Direction * dist.Value;
                            eSPos = nearestPoint - Data.Normalize(nip - origin);
                        }
                        else
                        {
                            return false;
                        }
                        if (!pack.gravityCheck && Debug.IsDebugEnabled)
                        {
                            pack.Debug.SIPoint = nearestPoint * pack.eRadius;
                            pack.Debug.XLine.P1 = ray.Position * pack.eRadius;
                            pack.Debug.XLine.P2 = intersectionPoint * pack.eRadius;
                        }
                    }

                    if (!pack.gravityCheck && Debug.IsDebugEnabled)
                    {
                        pack.Debug.IntersectionPoint = intersectionPoint * pack.eRadius;
                    }
                    
                    // eDist is how far the center travels to impact; newEsPos snaps the impact
                    // center onto the swept segment, which starts CloseDistance behind the origin
                    // so a slightly sunken start still resolves.
                    float eDist = Vector3.Dot(eSPos - origin, velNorm);
                    // Time Of Impact
                    Line toi = new Line(origin - velNorm * CloseDistance, origin + velocity);
                    Vector3 newEsPos = toi.NearestPoint(eSPos);

                    bool isOverlapping = Collide.SphereTriangle(origin, 1f - CloseDistance, tri);
                    
                    // A hit counts when it is reachable this step and either the contact is within
                    // step length of nip or the sphere already overlaps the triangle; the smallest
                    // eDist across triangles wins.
                    if (eDist <= velocity.Length())
                    {
                        bool validPoint = Vector3.Distance(nearestPoint, nip) < velocity.Length() || isOverlapping;

                        if (validPoint)
                        {
                            if (!pack.FoundCollision || eDist < pack.NearestDistance)
                            {
                                pack.FoundCollision = true;
                                pack.NearestDistance = eDist;
                                pack.LastHitTriangle = tri;
                                pack.LastHitPolygon = poly;
                                pack.NewBasePoint = newEsPos;
                                pack.NearestIntersectionPoint = nearestPoint;

                                if (!pack.gravityCheck)
                                {
                                    pack.Debug.LastHorzHitTri = tri;
                                }

                                didCollision = true;
                            }
                        }
                    }
                }
            }
            #endregion
            return didCollision;
        }

        /// <summary>
        /// Both overloads go back to world proportions before taking a direction: one scales the
        /// whole triangle, the other scales a vector and normalizes it.
        /// </summary>
        private static Vector3 GetR3Normal(Triangle tri, Vector3 eRadius)
        {
            return (tri * eRadius).GetNormal();
        }

        private static Vector3 GetR3Normal(Vector3 norm, Vector3 eRadius)
        {
            return Data.Normalize(norm * eRadius);
        }

        /// <summary>
        /// Only wall-class normals mark the pack as touching a wall; floor normals leave it
        /// unchanged.
        /// </summary>
        public static void SetOffsetTouch(CollisionPack pack, Vector3 normal)
        {
            if (GetIsWall(normal))
            {
                pack.IsBoundTouchingWall = true;
                pack.BoundWallNormal = normal;
            }
        }

        /// <summary>
        /// Computes DrawOffset, a visual shift that keeps the drawn body out of geometry without
        /// moving the collision position. A sphere from the bound grown by 1 is pushed out of each
        /// triangle it overlaps, and the summed push becomes the offset. Controlled pole climbers
        /// are skipped and keep their old offset.
        /// </summary>
        public static void SetOffset(Vulpine.Character.Character ent, Vulpine.Entity.Scene scene)
        {
            if (ent.Mode == CharacterMode.Controlled && ent.State == CharacterState.Climb && ent.ClimbMode == CharacterClimbMode.Pole)
            {
                return;
            }
            
            Vector3 lastDrawOffset = ent.DrawOffset;
            ent.DrawOffset = Vector3.Zero;

            Cube c = ent.Bound;
            // eInitialRadius is half the expanded bound's size and scales triangles so that this
            // visual bound is a unit sphere.
            c.Expand(1f);
            Vector3 eRadius = c.Size * 0.5f;
            Vector3 eInitialRadius = eRadius;
            // offset keeps only the vertical gap between position and bound center, so the final
            // offset is measured from where the body is drawn.
            Vector3 offset = ent.Position - ent.Bound.Center;
            offset.X = 0f; offset.Z = 0f;
            c.Center = ent.Position;
            // When grounded, the box drops by the collision vertical radius minus half the visual
            // one, so it reaches into narrow grooves under the feet.
            float grooveDrop = ent.CollidePack.eRadius.Y - eInitialRadius.Y * 0.5f;

            // This is for groove testing
            if (ent.OnGround)
            {
                c.Y -= grooveDrop;
            }

            Vector3 r3e = ent.Position / eInitialRadius;

            bool ent_fixed = false;

            scene.GetPotentialColliders(colliders, c, false, ent.IsDead);

            foreach (LevelPolygon poly in colliders)
            {
                for (int i = 0; i < poly.Indices.Count / 3; i++)
                {
                    Triangle t = poly.GetTriangle(i);

                    if (poly.IsGroupedWithEntity)
                    {
                        t = Triangle.Transform(t, (poly.MeshGroup.Parent as EntityBase).Matrix);
                    }

                    Triangle nTri = t / eInitialRadius;
                    Vector3 eOrigin = c.Center / eInitialRadius;
                    Vector3 tNorm = nTri.GetNormal();
                    Vector3 bp = r3e;
                    Vector3 ne = nTri.NearestPoint(eOrigin);
                    Vector3 nipx = Data.Normalize(eOrigin - ne);

                    // A triangle pushes only when its nearest point lies inside the sphere and the
                    // unmoved position is on its front side; later triangles see the center
                    // already moved, so pushes add up in collider order.
                    if (Collide.PointInSphere(ne, eOrigin, 1f) && Vector3.Dot(bp - ne, tNorm) > 0f)
                    {
                        // ne plus the unit direction toward the center is where the center would
                        // just touch; the gap to the current center, in world units, is weighted
                        // per axis by Data.Positive of the scaled normal.
                        Vector3 nip = ((ne + nipx) * eInitialRadius - c.Center) * Data.Positive(tNorm);
                        c.Center += nip;
                        SetOffsetTouch(ent.CollidePack, t.GetNormal());
                        ent_fixed = true;
                    }
                }
            }

            // In a groove the pushes are discarded but ent_fixed stays set, so DrawOffset becomes
            // only the vertical offset.
            if (ent.CollidePack.InGroove)
            {
                c.Center = ent.Position;
            }

            if (ent_fixed)
            {
                ent.DrawOffset = c.Center - ent.Position + offset;
            }
            else
            {
                // With no push, a grounded character keeps its old offset and an airborne one
                // keeps the zero set above.
                if (ent.OnGround)
                {
                    ent.DrawOffset = lastDrawOffset;
                }
            }
        }


        /// <summary>
        /// Marks a wall-jump surface when a near-vertical triangle is close and faces against the
        /// character's motion or stick input. nearest carries the best facing value across
        /// triangles and is only replaced by a smaller one.
        /// </summary>
        private static void CheckTriangleWallJump(CollisionPack entPack, TrianglePack triPack, ref float? nearest)
        {
            Vector3 facing = triPack.Triangle.GetNormal();

            // World normal Y between -0.1 and 0.2 admits walls that lean slightly over or slope
            // slightly up.
            if ((triPack.R3Normal.Y > -0.1f && triPack.R3Normal.Y < 0.2f))
            {
                // tEx is half a world unit per axis in scaled space; radii (20, 40, 20) give about
                // 0.0375.
                float tEx = (Vector3.One * 0.5f / entPack.eRadius).Length();
                Vector3 op = Vector3.Zero;
                float nearestdotvelocity = Vector3.Dot(facing, entPack.NormalizedVelocity);

                //
                // Determine Projected Nearest
                //
                if ((entPack.Entity is Vulpine.Character.Character))
                {
                    Vulpine.Character.Character ch = entPack.Entity as Vulpine.Character.Character;
                    // With stick input, the facing test uses the camera-relative stick direction;
                    // values above 0.5, pushing away from the wall, are negated so that also
                    // qualifies.
                    if (ch.Control.Analog.Force > 0f)
                    {
                        nearestdotvelocity = Vector3.Dot(facing, GameCamera.Camera.Right * ch.Control.Analog.X + GameCamera.Camera.Forward * ch.Control.Analog.Y);
                        if (nearestdotvelocity > 0.5f)
                        {
                            nearestdotvelocity = -nearestdotvelocity;
                        }
                    }
                }

                if (!nearest.HasValue || nearestdotvelocity < nearest.Value)
                {
                    // The wall must face against that direction, a horizontal ray into it must hit
                    // the triangle, and the hit must lie within 2 scaled units, two radii, of the
                    // center.
                    bool behindWall = nearestdotvelocity <= 0f;
                    bool touchWall = Collide.RayTriangleOffset(
                        new Ray(entPack.BasePoint, -new Vector3(facing.X, 0f, facing.Z)),
                        triPack.Triangle,
                        tEx, ref op);

                    if (touchWall)
                    {
                        if (behindWall)
                        {
                            if (Vector3.Distance(op, entPack.BasePoint) < 2f)
                            {
                                nearest = nearestdotvelocity;
                                entPack.SetWallJump(triPack.R3Normal);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the climb wall when the sphere is within 1.1 along the triangle's normal and a ray
        /// from one vertical radius above the center, toward TargetMoveForce, hits the triangle.
        /// Characters with HasFlyAbility never climb.
        /// </summary>
        private static void CheckTriangleWallClimb(Character ent, LevelPolygon poly, int triID)
        {
            if (ent.Status.HasFlyAbility) { return; }
            TrianglePack triPack = new TrianglePack(poly, triID, ent.CollidePack.eRadius);
            Vector3 point = ent.CollidePack.BasePoint;
            Vector3 near = triPack.Triangle.NearestPoint(point);
            float? dist = Collide.UnsegmentedLineSphere(new Ray(near, triPack.Triangle.GetNormal()), point, 1.1f);
            if (dist != null && dist.Value < 1.1f)
            {
                CollisionPack pack = ent.CollidePack;
                float touchReach = (Vector3.One * 0.5f / ent.CollidePack.eRadius).Length();
                bool touch = Collide.RayTriangleOffset(
                    new Ray(pack.BasePoint + Vector3.Up, Data.Normalize(ent.TargetMoveForce / pack.eRadius)),
                    triPack.Triangle,
                    touchReach);
                if (touch)
                {
                    pack.SetClimbWall(poly, triID);
                }
            }
        }

        private static bool[] ledgeIDs = new bool[3];
        private static Ray[] ln = new Ray[3];

        private static bool[] GetTriangleLedges(Triangle tri, Vector3 normal)
        {
            float x = 1.0f;
            float z = 1.0f;

            if (normal.X < 0f) { z *= -1f; }
            if (normal.Z < 0f) { x *= -1f; }

            ln[0] = new Ray(tri.P1, Data.Normalize(tri.P2 - tri.P1));
            ln[1] = new Ray(tri.P2, Data.Normalize(tri.P3 - tri.P2));
            ln[2] = new Ray(tri.P3, Data.Normalize(tri.P1 - tri.P3));

            for (int ind = 0; ind < 3; ind++)
            {
                if (Data.Positive(ln[ind].Direction.Y) < 0.5f && ln[ind].Direction.X * x >= 0f && ln[ind].Direction.Z * z <= 0f)
                {
                    ledgeIDs[0] = true;
                }
            }
            return ledgeIDs;
        }
        
        private static bool CheckLineLedgeLatch(CollisionPack entPack, TrianglePack triPack, int lineID)
        {
            Line line;

            switch (lineID)
            {
                case 1: line = new Line(triPack.Triangle.P2, triPack.Triangle.P3); break;
                case 2: line = new Line(triPack.Triangle.P3, triPack.Triangle.P1); break;
                default: line = new Line(triPack.Triangle.P1, triPack.Triangle.P2); break;
            }

            return false;
        }

        /// <summary>
        /// Finds a ledge edge on a floor polygon, in scaled space. For each edge, the point nearest
        /// a probe one radius above the previous center is taken, and the edge with that point
        /// closest to the current center wins; closest is read with .Value, so the polygon needs an
        /// edge.
        /// </summary>
        private static void CheckPolygonLedgeLatch(CollisionPack entPack, LevelPolygon poly, ref float nearestLatchDistance)
        {
            if (GetIsFloor(poly.GetTriangle(0).GetNormal()))
            {
                // Everything is in R3 relative coordinates.
                float stepHeight = 1f;
                Vector3 origin = entPack.BasePoint;
                Vector3 startPre = origin - entPack.Velocity;
                Vector3 step = startPre + (Vector3.Up * stepHeight);
                int resultIndex = 0;
                Vector3 result = Vector3.Zero;
                float? closest = null;

                for (int i = 0; i < poly.LineIndices.Count / 2; i++)
                {
                    // R3 Relative
                    Line line = poly.GetLine(i) / entPack.eRadius;
                    Vector3 nearestPoint = line.NearestPoint(step);
                    float dist = (origin - nearestPoint).Length();

                    if (closest.HasValue && dist >= (float)closest)
                    {
                        continue;
                    }

                    result = nearestPoint;
                    resultIndex = i;
                    closest = dist;
                }

                // Once a latch is set this update, a candidate no closer than the stored distance
                // is ignored.
                if (entPack.IsLedgeLatchReady && nearestLatchDistance <= closest.Value)
                {
                    return;
                }

                // The edge must be 0.5 to 1.4 scaled units away horizontally, within 0.5 of one
                // radius above the current center, and over 0.25 from one radius above the
                // previous center, so it has just passed that height. With a vertical radius of 40
                // that is 20 to 60 world units up.
                if (Data.HorizontalDistance(result - origin) < 1.4f)
                {
                    if (MathHelper.Distance(result.Y, origin.Y + stepHeight) < 0.5f)
                    {
                        if (MathHelper.Distance(result.Y, startPre.Y + stepHeight) > 0.25f)
                        {
                            if (Data.HorizontalDistance(result - origin) > 0.5f)
                            {
                                nearestLatchDistance = closest.Value;
                                entPack.SetLedgeLatch(poly, origin * entPack.eRadius, resultIndex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears a pending latch when the space above the ledge is blocked. An ellipsoid-sized
        /// box, a little wider in X and Z, sits 1.1 vertical radii above the latch line's point
        /// nearest LedgeLatchPosition, and any static polygon whose first triangle meets that box's
        /// unit sphere cancels it. Climbers ignore invisible polygons.
        /// </summary>
        private static void CancelLedgeLatch(Vulpine.Character.Character ent, Scene scene)
        {
            if (ent.CollidePack.IsLedgeLatchReady)
            {
                Vector3 eRadius = ent.CollidePack.eRadius;
                Cube moveBound;
                moveBound = new Cube();
                moveBound.Collapse(
                    Vector3.Up * (eRadius.Y * 1.1f) +
                    ent.CollidePack.GetLedgeLatchLine().NearestPoint(ent.CollidePack.LedgeLatchPosition));

                moveBound.Expand(new Vector3(eRadius.X * (1f + CloseDistance), eRadius.Y, eRadius.Z * (1f + CloseDistance)));

                Vector3 eCenter = moveBound.Center;
                Vector3 eOriginal = moveBound.Size / 2f;
                bool entIsClimbing = ent.State == CharacterState.Climb;

                foreach (LevelPolygon poly in scene.GetPotentialColliders(colliders, moveBound, false, false))
                {
                    if (!entIsClimbing || !poly.IsInvisible)
                    {
                        if (!poly.IsGroupedWithEntity && Collide.SphereTriangle((eCenter) / eOriginal,
                            1f,
                            poly.GetTriangle(0) / eOriginal))
                        {
                            ent.CollidePack.IsLedgeLatchReady = false;
                            break;
                        }
                    }
                }

                if (Debug.IsDebugEnabled && ent.CollidePack.IsLedgeLatchReady)
                {
                    ent.CollidePack.Debug.LedgeCube = moveBound;
                }
            }
        }

        /// <summary>
        /// Updates ground and wall contact from one triangle; faceLen is half a world unit in
        /// scaled space. A floor or sliding triangle is probed downward only while the entity is
        /// not rising, and then the method returns without the wall test.
        /// </summary>
        private static void BasicTriangleCheck(CollisionPack entPack, LevelPolygon poly, TrianglePack triPack,
            ref float? nearestGroundDist)
        {
            Vector3 faceN3Pos = Vector3.One * 0.5f / entPack.eRadius;
            float faceLen = faceN3Pos.Length();
            Vector3 facing = triPack.Triangle.GetNormal();
            Vector3 op = new Vector3();
            Vector3 origin = entPack.BasePoint;
            
            if (GetIsFloor(triPack.R3Normal) || poly.IsSlidingType)
            {
                if (entPack.Velocity.Y <= 0)
                {
                    Ray ray = new Ray(origin, Vector3.Down);
                    
                    // A ground hit must be within 1.2 below the center, just past the sphere's
                    // bottom at 1, nearer than earlier hits, and within faceLen of the triangle.
                    if (Collide.RayTriangleOffset(ray, triPack.Triangle, 1f - CloseDistance, ref op))
                    {
                        float dist = Vector3.Distance(ray.Position, op);

                        // Determine Nearest Ground
                        if (dist <= 1.2f && (!nearestGroundDist.HasValue || dist < nearestGroundDist.Value))
                        {
                            bool groundCheck = Vector3.Distance(
                                    triPack.Triangle.NearestPoint(op),
                                    op) < faceLen;

                            if (groundCheck)
                            {
                                nearestGroundDist = dist;
                                entPack.FloorNormal = triPack.R3Normal;
                                entPack.OnGround = true;
                                
                                // IsOnSlide needs a sliding polygon, HitGround false and more than
                                // 50 of ground time.
                                entPack.IsOnSlide = poly.IsSlidingType && !entPack.HitGround && entPack.ElapsedGroundTime > 50;

                                // Only static, non-sliding floors are saved as the last standing
                                // position, in world units.
                                if (!poly.IsGroupedWithEntity && !poly.IsSlidingType)
                                {
                                    entPack.SetLastStandingPosition(poly, entPack.BasePoint * entPack.eRadius);
                                }
                            }

                            // InGroove becomes true when a near downward hit failed the
                            // on-triangle check while OnGround was still false; each later
                            // qualifying hit rewrites it.
                            entPack.InGroove = !entPack.OnGround;
                        }
                    }
                    return;
                }
            }
            // Facing wall?
            if (GetIsWall(triPack.R3Normal) && Vector3.Dot(facing, entPack.NormalizedVelocity) <= 0f)
            {
                // A wall touch needs a wall-class triangle facing against or across the motion,
                // with a ray into it hitting within faceLen and within 1.2 of the center.
                Ray ray = new Ray(origin, -facing);
                if (Collide.RayTriangleOffset(ray, triPack.Triangle, faceLen, ref op))
                {
                    float dist = (ray.Position - op).Length();

                    if (dist <= 1.2f)
                    {
                        entPack.WallNormal = triPack.R3Normal;
                        entPack.IsTouchingWall = true;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the pack's contact state after a move: it resets the pack, checks every
        /// triangle of nearby polygons for ground, walls, climb walls, ledges and wall jumps, then
        /// settles the groove flag and calls CollidePack.Update.
        /// </summary>
        public static void SetSpecialData(Entity ent, Vulpine.Entity.Scene scene, Vector3 eRadius, Vector3 lastVel, Vector3 lastTrueVel)
        {
            // GetType equality excludes subclasses, which skip the climb, ledge and wall-jump
            // checks like plain entities.
            bool entIsChar = ent.CollidePack.Entity.GetType() == typeof(Character);
            Character ch = entIsChar ? (Character)ent : null;

            CollisionPack entPack = ent.CollidePack;
            ent.CollidePack.Reset();
            Vector3 point = ent.Position / eRadius;
            Vector3 velocity = lastVel / eRadius;

            // The query box grows by twice eRadius, then 5 units, then 30 percent of eRadius, in
            // world units.
            Cube move = new Cube(ent.Position);
            move.Expand(eRadius * 2f);
            move.Expand(5f);
            move.Expand(new Vector3(1f, 1f, 1f) * eRadius * 0.3f);

            entPack.BasePoint = point;
            entPack.Velocity = velocity;
            entPack.eRadius = eRadius;
            // NormalizedVelocity comes from the displacement BasicCollision just achieved, not
            // from the requested velocity.
            entPack.NormalizedVelocity = Data.Normalize(ent.TrueVelocity);

            // Ledge grabs are armed while climbing or while falling after more than 20 of air
            // time, unless ch.IsProcessing(CharacterProcess.GrabComplete) is true.
            bool entIsPrimedForGrab = entIsChar && !ch.IsProcessing(CharacterProcess.GrabComplete) &&
                (ch.State == CharacterState.Climb ||
                (ch.InAir && ch.ElapsedAirTime > 20 && ch.Velocity.Y < 0));

            bool entIsJumping = entIsChar && (ch.InAir && ch.Mode == CharacterMode.Controlled && ch.State == CharacterState.Idle);

            float? wallDist = null;
            float? groundDist = null;

            float nearestLatchDistance = 0.0f;

            foreach (LevelPolygon poly in scene.GetPotentialColliders(colliders, move, true, false))
            {
                Vertex[] verts = poly.Vertices;
                bool isGrouped = poly.IsGroupedWithEntity;

                // Tied polygons pass through the shared buffer as in CheckCollisionWithWorld, here
                // with GetParentMatrix, and are restored after their triangles.
                if (isGrouped)
                {
                    poly.Vertices.CopyTo(collisionVerts, 0);
                    poly.Vertices = collisionVerts;
                    for (int i = 0; i < verts.Length; i++)
                    {
                        poly.Vertices[i].Position =
                            Vector3.Transform(poly.Vertices[i].Position, poly.MeshGroup.GetParentMatrix());
                    }
                }

                // Wall jumps are only tested against polygons whose first triangle is a wall.
                bool entIsJumpingAtWall = entIsJumping && GetIsWall(poly.GetTriangle(0).GetNormal());

                for (int i = 0; i < poly.Indices.Count / 3; i++)
                {
                    if (entIsChar)
                    {
                        if (!isGrouped)
                        {
                            if (poly.IsClimbable)
                            {
                                CheckTriangleWallClimb(ch, poly, i);
                            }

                            if (entIsPrimedForGrab)
                            {
                                CheckPolygonLedgeLatch(ch.CollidePack, poly, ref nearestLatchDistance);
                            }
                        }

                        if (entIsJumpingAtWall)
                        {
                            CheckTriangleWallJump(entPack, new TrianglePack(poly, i, entPack.eRadius), ref wallDist);
                        }
                    }

                    BasicTriangleCheck(entPack, poly, new TrianglePack(poly, i, entPack.eRadius), ref groundDist);
                }
                poly.Vertices = verts;
            }

            // A groove survives only while falling is requested and actual vertical motion exceeds
            // it, e.g. Velocity.Y -5 with TrueVelocity.Y 0; it then counts as ground for
            // characters not in ragdoll mode.
            entPack.InGroove = entPack.InGroove && ent.Velocity.Y < 0f && ent.TrueVelocity.Y > ent.Velocity.Y;
            if (entPack.InGroove)
            {
                if (entIsChar && ch.Mode != CharacterMode.Ragdoll)
                {
                    entPack.OnGround = true;
                }
            }
            ent.CollidePack.eRadius = eRadius;
            // lastTrueVel is the previous update's displacement, captured by CheckCollision before
            // BasicCollision replaced it.
            ent.CollidePack.Update(lastTrueVel);
            
        }

        /// <summary>
        /// Shared 16-vertex buffer holding transformed copies of entity-tied polygon vertices
        /// during a scan.
        /// </summary>
        static Vertex[] collisionVerts = new Vertex[16];
    }
}
