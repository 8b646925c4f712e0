/*
 * Turns a character's controller state into game actions once per call. ProcessControls is the
 * entry point. It first runs ProcessActionControls, which picks jumps, defends, dodges, throws,
 * attacks and techniques by mode and state. It then runs ProcessMovement, which turns the stick
 * into a yaw-rotated move force and a facing. Last come the wall, pole or track handlers, which
 * pin the character to climb surfaces or rails by writing CollidePack.VelocityAddition. Attack and
 * technique choices go through small predicates over button hold times and stick force, and all
 * persistent state lives on the Character, its Controller and its managers rather than in this
 * static class.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Vulpine;
using Vulpine.Character;
using Vulpine.Entity;
using Vulpine.Graphics;
using Vulpine.Input;
using Vulpine.Level;
using Vulpine.Mathematics;

namespace MelveTro
{
    public static class GameControl
    {
        /// <summary>
        /// B hold length, compared with ElapsedPressTime, that splits a preattack from a strong
        /// attack: below it ScanStandardAttacks marks preattacking, at or above it GetStrongAttack
        /// fires. Example: a 0.2 hold is a preattack, a 0.4 hold is strong.
        /// </summary>
        private const float StrongAttackHoldSeconds = 0.35f;

        /// <summary>
        /// True only for a near-simultaneous press: both buttons down, each with
        /// ElapsedPressTimeMilli under 50, and each last released more than 100 ago by
        /// Data.ElapsedTime. Example: A down 30 and B down 20, both released long ago, gives true;
        /// B down 60 gives false.
        /// </summary>
        public static bool DualPress(Button A, Button B)
        {
            int ProcessDualPressTolerance = 50;
            int blockCounterTolerance = 100;
            return B.IsDown &&
                        A.IsDown &&
                            A.ElapsedPressTimeMilli < ProcessDualPressTolerance &&
                                B.ElapsedPressTimeMilli < ProcessDualPressTolerance &&
                                    Data.ElapsedTime(A.ReleaseTimeStamp) > blockCounterTolerance &&
                                        Data.ElapsedTime(B.ReleaseTimeStamp) > blockCounterTolerance;
        }

        /// <summary>
        /// isDirect is true only for a positive X, so with X at zero or negative the result is true
        /// exactly when facing left. Example: facing left with X at 0 returns true; facing right
        /// with X at 0.4 returns true.
        /// </summary>
        public static bool IsPressingInDirection(Character ent)
        {
            bool isDirect = ent.Control.Analog.X > 0;  //目の前
            return isDirect != ent.IsDirectLeft;
        }

        /// <summary>
        /// Requires B up, A held over 0.03, and A's hold times 1000 below ElapsedGroundTime, so a
        /// button already held before landing does not jump again. JumpOn blocks repeats until
        /// ProcessActionControls clears it on A's release.
        /// </summary>
        public static bool RecieveJumpControl(Character ent)
        {
            double aPress = ent.Control.A.ElapsedPressTime;
            return ent.Control.B.IsUp && aPress > 0.03f && aPress * 1000 < ent.ElapsedGroundTime && !ent.JumpOn;
        }

        #region actions

        /// <summary>
        /// Computes TargetMoveForce from the stick and, when allowed, turns the character toward
        /// it. forceDirection lets jump, defend and fly callers steer outside the normal Walk
        /// rules. The force passes through a chain of multipliers, then a rotation by ent.Yaw.
        /// </summary>
        public static void ProcessMovement(Character ent, bool forceDirection)
        {
            Vector3 force = Vector3.Zero;

            // Example: axis (3,4) with force 1.3 normalizes to (0.6,0.8) scaled by 1; stick Y then
            // maps to -Z below, giving (0.6,0,-0.8) before the multipliers.
            float analogue = Math.Min(1f, ent.Control.Analog.Force);
            Vector2 moveForce = Data.Normalize(ent.Control.Analog.Axis) * analogue;
            float moveTimer = ent.Control.Analog.ElapsedMoveTime;

            // Walk mode or retreating always steers; any other mode steers only when the caller
            // forces direction.
            bool canSteer = ent.Mode == CharacterMode.Walk || ent.DamageManager.IsRetreating
                ? true
                : forceDirection;

            // Climb handlers compute their own motion, so the stick never feeds the normal move
            // force while climbing.
            if (ent.State == CharacterState.Climb)
            {
                canSteer = false;
            }

            //空中操作
            if (canSteer ||
                (
                ent.Mode == CharacterMode.Run && ent.InAir &&
                ent.AttackManager.Attack.IsAnalogThrusted

                ))
            {
                force = new Vector3(moveForce.X, 0, -moveForce.Y);

                // While dodging, sideways force survives only when the stick points against the
                // facing: facing right with X at or above 0 (or facing left with X at or below 0)
                // zeroes X and leaves only depth movement.
                if (ent.Mode == CharacterMode.Dodge)
                {
                    //回避の方向転換force制限
                    if (ent.Direct == Direct.Right && moveForce.X >= 0 ||
                        ent.Direct == Direct.Left && moveForce.X <= 0)
                    {
                        
                            force.X = 0;
                        
                    }
                }
            }

            //移動方法別の移動力微調整
            switch (ent.State)
            {
                // The multipliers stack. Example: (0.6,0,-0.8) while swimming, preattacking and
                // dodging gives 0.5*0.4*0.6 = 0.12, so (0.072,0,-0.096).
                case CharacterState.Swim: force *= 0.5f; break;
            }

            if (ent.AttackManager.IsPreattacking)
            {
                force *= 0.4f;
            }

            if (ent.Mode == CharacterMode.Dodge)
            {
                force *= 0.6f;
            }

            if (force != Vector3.Zero)
            {
                // Rotates around Y by ent.Yaw converted from degrees; TransformNormal ignores
                // translation, so only the direction changes.
                Vector3 targetForce = Vector3.TransformNormal(force, Matrix.CreateRotationY(MathHelper.ToRadians(ent.Yaw)));
                ent.TargetMoveForce = targetForce;

                bool updateDirection = canSteer;

                // In the air without flying, or during a preattack, facing stays fixed unless
                // forceDirection overrides it below.
                if (!ent.OnGround && !ent.IsFlying)
                {
                    updateDirection = false;
                }

                if (ent.AttackManager.IsPreattacking)
                {
                    updateDirection = false;
                }

                if ((forceDirection || updateDirection))
                {
                    // An unforced dodge faces away from the move vector, and only when its length
                    // exceeds 0.4. Example: a full stick scaled by the 0.6 dodge factor gives 0.6
                    // and turns; a half stick gives 0.3 and does not.
                    if (ent.Mode == CharacterMode.Dodge && !forceDirection)
                    {
                        if (ent.TargetMoveForce.Length() > 0.4f)
                        {
                            GameCharacter.SetDirection(ent, -targetForce);
                        }
                    }
                    else
                    {
                        GameCharacter.SetDirection(ent, ent.TargetMoveForce);
                    }
                }
            }
            else
            {
                // Clearing the target when there is no input keeps stale force from moving the
                // character.
                ent.TargetMoveForce = Vector3.Zero;
            }
        }

        /// <summary>
        /// Picks this call's action from mode, state and buttons and issues GameCommand calls.
        /// Branches are exclusive per mode, but the faint get-up and DesperateTimeStamp checks at
        /// the end run whatever the mode.
        /// </summary>
        private static void ProcessActionControls(Character ent)
        {
            if (ent.Mode == CharacterMode.Walk)
            {
                if (ent.State == CharacterState.Grounding)
                {
                    // Captures the previous preattack flag and then clears it. Only
                    // ScanStandardAttacks or ScanStandardTechniques set it again, so any other
                    // branch taken here leaves it false. The captured value keeps a jump or X
                    // action from cutting into a B press in progress.
                    bool isPreattacking = ent.AttackManager.IsPreattacking;
                    ent.AttackManager.IsPreattacking = false;

                    // Releasing A ends the jump hold; the release time is stamped only on the
                    // transition out of JumpOn.
                    if (ent.Control.A.IsUp)
                    {
                        if (ent.JumpOn)
                        {
                            ent.JumpReleaseTimeStamp = Data.GetTime();
                        }
                        ent.JumpOn = false;
                    }

                    // Defending needs L down, more than 100 since the last damage by
                    // Data.ElapsedTime, and nothing being carried.
                    bool isDefend = ent.Control.L.IsDown && Data.ElapsedTime(ent.DamageManager.DamageTimeStamp) > 100 && !ent.IsCarrying;

                    if (ent.OnGround)
                    {
                        // Ground contact resets the wall-jump count that the air branch limits.
                        ent.Log.WallJumpsInAir = 0;

                        if (ent.CollidePack.IsOnSlide)
                        {
                            // On a slide, a jump needs more than 200 of ground time and halves
                            // velocity first, so it starts from reduced sliding speed.
                            if (RecieveJumpControl(ent) && ent.ElapsedGroundTime > 200)
                            {
                                ent.Velocity /= 2f;

                                GameCommand.Jump(ent);
                            }
                        }
                        else
                        {
                            //地上

                            if (!isPreattacking && RecieveJumpControl(ent))
                            {
                                GameCommand.CommandJump(ent);

                                // Forced steering lets the jump take the stick direction at once.
                                ProcessMovement(ent, true);
                            }
                            else if (isDefend)
                            {
                                // Cancelling B keeps the held B from also feeding an attack while
                                // defending.
                                ent.Control.B.Cancel = true;

                                GameCommand.CommandDefend(ent);
                                // After a hit from behind, the defender may turn toward the stick
                                // for 500 after the damage.
                                if (ent.DamageManager.IsBackHit && Data.ElapsedTime(ent.DamageManager.DamageTimeStamp) < 500)
                                {
                                    ProcessMovement(ent, true);
                                }
                            }
                            else if (!isPreattacking && ent.Control.X.IsDown || ent.Control.X.Released)
                            {
                                //投げる
                                if (ent.HoldingObject != null)
                                {
                                    // With the stick nearly still (force under 0.1), releasing X
                                    // drops the object; otherwise holding X past 0.2 or releasing
                                    // it throws. Example: X held 0.25 with the stick still throws
                                    // before release; a quick tap with the stick at 0.5 throws on
                                    // release.
                                    if (ent.Control.Analog.Force < 0.1f && ent.Control.X.Released)
                                    {
                                        if (ent.HoldingObject is Weapon)
                                        {
                                            Weapon w = ent.HoldingObject as Weapon;
                                            Vector3 lockedDirection = GameCharacter.GetLockedDirection(ent.Direct, ent.Turn, ent.Yaw);
                                            // A dropped weapon gets extra velocity along the
                                            // locked facing, scaled by the summed radii of holder
                                            // and weapon.
                                            w.CollidePack.VelocityAddition += lockedDirection * (ent.CollidePack.eRadius + w.CollidePack.eRadius);
                                        }

                                        GameCommand.CommandObjectRelease(ent);
                                    }
                                    else if (ent.Control.X.ElapsedPressTime > 0.2f || ent.Control.X.Released)
                                    {
                                        GameCommand.CommandObjectThrow(ent);
                                        // Cancelling X keeps the same hold from triggering another
                                        // throw or a pickup on later calls.
                                        ent.Control.X.Cancel = true;
                                    }
                                }
                                else if (ent.IsPickupReady && ent.Control.X.Pressed && ent.Control.Analog.Force < 0.8f)
                                {
                                    GameCommand.CommandObjectPickup(ent);
                                    ent.Control.X.Cancel = true;
                                }
                                else
                                {
                                    ScanStandardTechniques(ent);
                                }
                            }
                            else
                            {
                                ScanStandardAttacks(ent);
                            }
                        }


                    }
                    else if (ent.InAir)
                    {
                        // At most five wall jumps per airborne stretch; the count resets on ground
                        // contact above.
                        bool wallJumpsLimit = ent.Log.WallJumpsInAir >= 5;
                        // A wall jump needs the ability, a fresh A press held under 0.1 that is
                        // not already a jump, a ready wall, and no wall jump in progress. Flying
                        // rules it out below.
                        bool isWallJump = ent.Status.HasWallJumpAbility &&
                                                    !wallJumpsLimit &&
                                                    !ent.JumpOn && ent.Control.A.IsDown && ent.Control.A.ElapsedPressTime < 0.1f &&
                                                    ent.CollidePack.IsWallJumpReady &&
                                            !ent.IsProcessing(CharacterProcess.WallJump);

                        if(ent.IsFlying)
                        {
                            isWallJump = false;
                        }

                        //空中

                        if (isDefend)
                        {
                            GameCommand.CommandDefend(ent);
                        }
                        else if (isWallJump && Vector3.Dot(ent.CollidePack.WallJumpVector, ent.Velocity) < 0)
                        {
                            GameCommand.CommandWallJump(ent, ent.CollidePack.WallJumpVector);
                            ent.Log.WallJumpsInAir++;
                        }
                        else if(ent.Status.HasFlyAbility && !ent.IsCarrying && RecieveJumpControl(ent))
                        {
                            GameCommand.Fly(ent);
                            ProcessMovement(ent, true);
                        }
                        else
                        {
                            // Touching ground on this call cancels an idle attack before air
                            // attacks are scanned.
                            if (ent.CollidePack.HitGround)
                            {
                                ent.AttackManager.CancelIdleAttack();
                            }
                            ScanAirAttacks(ent);
                        }

                    }
                }
                else if (ent.State == CharacterState.Swim)
                {
                    if (ent.Control.A.Pressed)
                    {
                        GameCommand.CommandSwimUp(ent);
                    }
                }
                else if (ent.State == CharacterState.Climb)
                {
                    if (ent.Control.A.Pressed)
                    {
                        // An A press lets go of a wall climb, and A is cancelled so the same press
                        // does not also jump.
                        if (ent.ClimbMode == CharacterClimbMode.Wall)
                        {
                            GameCommand.ReleaseClimb(ent);
                            ent.Control.A.Cancel = true;
                        }
                    }
                }
            }
            else if (ent.Mode == CharacterMode.Dodge)
            {
                // The dodge ends once L is up, unless the character is retreating and L has been
                // released for 0.15 or less; a slide always ends it. ResetState runs, but the rest
                // of this branch still executes on this call.
                bool endDodge = !ent.Control.L.IsDown && (!ent.DamageManager.IsRetreating || ent.Control.L.ElapsedReleaseTime > 0.15f);

                if (ent.CollidePack.IsOnSlide)
                {
                    endDodge = true;
                }

                if (endDodge)
                {
                    ent.ResetState();
                }

                if (ent.OnGround)
                {
                    if (ent.Control.L.IsDown)
                    {
                        // With L still held, an A release that came after L's press, or a normal
                        // jump input, issues the dodge command again.
                        if (ent.Control.A.Released && ent.Control.A.ReleaseTimeStamp > ent.Control.L.PressedTimeStamp ||
                            RecieveJumpControl(ent))
                        {
                            GameCommand.CommandDodge(ent);
                        }
                    }
                }

                // The stick counts as pushed backward when its axis points against the facing.
                // Example: facing left uses (-1,0), so stick (0.7,0) gives -0.7 and counts as
                // retreating.
                bool isRetreating = Vector2.Dot(ent.Control.Analog.Axis, new Vector2(ent.IsDirectLeft ? -1 : 1, 0)) < 0;

                // Retreat is flagged only after more than 200 since damage. It clears when the
                // stick has rested over 100, or when L is held without pushing back.
                if (isRetreating && Data.ElapsedTime(ent.DamageManager.DamageTimeStamp) > 200)
                {
                    ent.DamageManager.IsRetreating = true;
                }

                if (ent.Control.Analog.ElapsedStillTime > 100 || !isRetreating && ent.Control.L.IsDown)
                {
                    ent.DamageManager.IsRetreating = false;
                }
            }
            else if (ent.Mode == CharacterMode.Ledge)
            {
                // Only while the ledge process runs: A climbs up, while X lets go, marks the latch
                // released and cancels X so the press is not reused as a pickup or throw.
                if (ent.Process == CharacterProcess.Ledge)
                {
                    if (ent.Control.A.Pressed)
                    {
                        GameCommand.CommandLedgeClimb(ent);
                    }
                    else if (ent.Control.X.Pressed)
                    {
                        ent.ResetState();
                        ent.CollidePack.IsLatchReleased = true;
                        ent.Control.X.Cancel = true;
                    }
                }
            }

            // A fainted character on the ground gets up once Gp equals Grounding, and the get-up
            // time is stamped. A sideways stick adds a 20-unit roll along the camera right, signed
            // by X, and clears the back-hit flag.
            if (ent.IsFainted && ent.OnGround && !ent.IsDying && ent.Status.Gp == ent.Status.Grounding)
            {
                ent.Log.GetUpTimeStamp = Data.GetTime();

                GameCommand.CommandGetup(ent);
                if (Data.Positive(ent.Control.Analog.X) > 0)
                {
                    float force = 20f;
                    GameMechanics.RollCharacter(ent, GameCamera.Camera.Right * (ent.Control.Analog.X > 0 ? force : -force));
                    ent.IsRecoveryRoll = true;
                    ent.DamageManager.IsBackHit = false;
                }
            }

            if (ent.Mode == CharacterMode.Run ||
                (ent.Mode == CharacterMode.Attack && ent.AttackManager.IsInitiatingAttack) ||
                ent.Mode == CharacterMode.Dodge ||
                ent.Mode == CharacterMode.Walk)
            {
                // In these modes a fresh L press stamps DesperateTimeStamp only if L's previous
                // release was more than 0.1 seconds ago; a rapid re-press does not.
                if (ent.Control.L.Pressed && Data.ElapsedSeconds(ent.Control.L.ReleaseTimeStamp) > 0.1f)
                {
                    ent.DamageManager.DesperateTimeStamp = Data.GetTime();
                }
            }
        }

        
        private static void UpdateDefend(Character ent)
        {

        }

        #endregion

        /// <summary>
        /// Per-call entry point, and the order matters. Actions run first so commands can switch
        /// mode before ProcessMovement steers under the new mode. The climb and track handlers run
        /// last, so their VelocityAddition reflects this call's input.
        /// </summary>
        public static void ProcessControls(Character ent, Scene scene, float delta)
        {
                Level level = scene.Level;
            bool isOnGround = ent.CollidePack.OnGround;

            // The scan gate is set when B is up, but not on the release call itself; on that call
            // the flag keeps whatever value it already had.
            if (ent.Control.B.IsUp && !ent.Control.B.Released)
            {
                ent.AttackManager.IsAttackScanReady = true;
            }

            #region action controls

            {
                ProcessActionControls(ent);
            }

            #endregion

            #region movement controls

            {
                // Runs after the actions with forceDirection false. Branches that already called
                // it with true have set the facing, and this call recomputes TargetMoveForce under
                // the normal steering rules.
                ProcessMovement(ent, false);
            }

            #endregion

            if (ent.State == CharacterState.Climb)
            {
                if (ent.ClimbMode == CharacterClimbMode.Wall)
                {
                    UpdateWallClimbingControl(ent, scene);
                }
                else if (ent.ClimbMode == CharacterClimbMode.Rail)
                {
                    UpdatePoleClimbingControl(ent, level);
                }
            }

            if (ent.CollidePack.TrackRail != null)
            {
                UpdateTrackControl(ent, level);
            }
        }

        /// <summary>
        /// Keeps a wall climber on a climbable triangle and moves it across the wall. If a ray from
        /// the character along the negative normal misses the current triangle, nearby climbable
        /// triangles are searched for a replacement, and the climb is released when none qualifies.
        /// </summary>
        public static void UpdateWallClimbingControl(Character ent, Scene scene)
        {
            if (ent.CollidePack.ClimbTriangle == null)
            {
                return;
            }

            ent.IsLatched = true;

            // Touching ground, or standing on ground and pressing down, ends the climb.
            if (ent.HitGround || (ent.OnGround && ent.Control.Analog.PressedDown))
            {
                GameCommand.ReleaseClimb(ent);
                return;
            }

            Triangle t;

            if (!ent.CollidePack.ClimbTriangle.Value.CollideRay(new Ray(ent.Position, -ent.CollidePack.ClimbTriangle.Value.GetNormal())))
            {
                //wall climb
                {
                    // Candidates come from the scene query over the bounding cube of the current
                    // triangle.
                    List<LevelPolygon> colliders = scene.GetPotentialColliders(GameCollision.colliders, Cube.GetCube(ent.CollidePack.ClimbTriangle.Value), true, false);

                    ent.CollidePack.ClimbTriangle.Value.NearestPointOnLine(ent.Position);


                    bool noClimbWallFound = true;
                    float minDistance = 0;

                    foreach (var p in colliders)
                    {
                        if (p.IsClimbable)
                        {
                            for (int i = 0; i < p.Indices.Count / 3; i++)
                            {
                                Triangle tri;
                                Plane plane;
                                Ray ray;

                                {
                                    tri = p.GetTriangle(i);

                                    plane = new Plane(tri.P1, tri.P2, tri.P3);

                                    ray = new Ray(ent.Position, -tri.GetNormal());
                                    float? result = ray.Intersects(plane);

                                    if (result != null)
                                    {
                                        // A triangle qualifies when its plane lies within twice
                                        // the length of eRadius scaled by the normal, and the hit
                                        // point falls inside the triangle; the nearest qualifier
                                        // wins. Example: eRadius (10,20,10) with normal (0,0,1)
                                        // allows hits up to 20 away.
                                        if (result.Value <= (ent.CollidePack.eRadius * plane.Normal).Length() * 2)
                                        {
                                            // noClimbWallFound lets the first hit set minDistance,
                                            // which starts at 0.
                                            if (noClimbWallFound || result.Value < minDistance)
                                            {
                                                if (Collide.PointInTri((ray.Position + ray.Direction * result.Value), tri))
                                                {
                                                    minDistance = result.Value;

                                                    ent.CollidePack.SetClimbWall(p, i);

                                                    noClimbWallFound = false;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if(noClimbWallFound)
                    {
                        GameCommand.ReleaseClimb(ent);
                        return;
                    }
                }
            }

            {
                    t = ent.CollidePack.ClimbTriangle.Value;

                    Vector3 normal = t.GetNormal();
                    
                    Matrix frictionMatrix = ent.CollidePack.GetClimbMatrix(normal);

                    // Dividing the triangle and the position by eRadius moves the work into
                    // ellipsoid space, where the collision shape is a unit sphere.
                    Vector3 e = ent.CollidePack.eRadius;

                    Triangle collideET = (t / e);
                    bool isMoving = false;
                    bool isBaseAnimation = false;
                    Vector3 lPos = ent.Position / e;


                    Plane p = new Plane(collideET.P1, collideET.P2, collideET.P3);
                    // s is the position projected onto the wall plane plus one unit along the
                    // normal, then scaled back, so it sits one radius off the wall. Example: 3
                    // units in front of the plane in ellipsoid space becomes 1 unit, which is 10
                    // world units with a radius of 10 along the normal. This relies on XNA
                    // building a unit normal for a three-point Plane.
                    Vector3 s = e * (p.Normal + (lPos - p.Normal * MathGeo.SignedDistanceToPlane(p, lPos)));

                    // No stick input is read while an animation delay runs, so movement pauses
                    // during the landing and idle holds set below.
                    if(!ent.AnimationManager.IsDelayed)
                    {
                        Vector3 force = Vector3.Zero;

                        // At most one axis moves per call, checked in the order right, left, up,
                        // down, each beyond 0.6. For left and down the stick value is negative,
                        // and Left and Down are the negated Right and Up, so subtracting steps
                        // along Left or Down. Example: X at -0.8 gives Left times 5.6.
                        if (ent.Control.Analog.X > 0.6f)
                        {
                            force += frictionMatrix.Right * ent.Control.Analog.X * 7f;
                        }
                        else if(ent.Control.Analog.X < -0.6f)
                        {
                            force -= frictionMatrix.Left * ent.Control.Analog.X * 7f;
                        }
                        else if (ent.Control.Analog.Y > 0.6f)
                        {
                            force += frictionMatrix.Up * ent.Control.Analog.Y * 7f;
                        }
                        else if (ent.Control.Analog.Y < -0.6f)
                        {
                            force -= frictionMatrix.Down * ent.Control.Analog.Y * 7f;
                            // Only downward movement plays the animation reversed, through
                            // AnimationManager.Reversed below.
                            isBaseAnimation = true;
                        }

                        force.Z *= -1;

                        s += force;
                        isMoving = force != Vector3.Zero;

                    }

                    // Sets a delay of 25 after the landing animation's last frame and 35 after
                    // each idle cycle.
                    if(ent.AnimationManager.FinishedFrame && ent.AnimationID == CharacterAnimation.ClimbLanding)
                    {
                        ent.AnimationManager.DelayTimer = 25;
                    }

                    if (ent.AnimationManager.FinishedCycle && ent.AnimationID == CharacterAnimation.ClimbIdle)
                    {
                        ent.AnimationManager.DelayTimer = 35;
                    }
                    
                    ent.Turn = true;

                    if (isMoving)
                    {
                        // The facing flips when being left-facing disagrees with X < 0. Moving
                        // vertically with X at 0 therefore turns a left-facing climber to the
                        // right.
                        if(ent.Control.Analog.X < 0 != (ent.Direct == Direct.Left))
                        {
                            ent.ChangeDirect();
                        }
                    }

                    ent.AnimationManager.Reversed = isBaseAnimation;
                    // Dividing the offset by Delta gives the velocity that covers it in one step.
                    ent.CollidePack.VelocityAddition = (s - ent.Position) / GameManager.Delta;
                }
        }

        /// <summary>
        /// Keeps the character on a rail track. It steps TrackRailIndex between segments as the
        /// character passes their ends, and detaches on climb, ledge, faint, a sideways jump or
        /// running off either end. It also snaps the position onto the segment and redirects move
        /// force and horizontal velocity along the rail.
        /// </summary>
        public static void UpdateTrackControl(Character ent, Level level)
        {
            if (ent.CollidePack.TrackRail == null)
            {
                return;
            }

            if (ent.CollidePack.TrackRail.Points.Count < 2)
            {
                return;
            }

            bool resetTrack = false;

            int lineIndex = ent.CollidePack.TrackRailIndex;

            LevelRail rail = ent.CollidePack.TrackRail;
            int targetRailIndex = ent.CollidePack.TrackRailIndex;
            Line targetLine = rail.GetLine(targetRailIndex);

            Vector3 unitVector = targetLine.GetDirection();
            // flatDirection is the segment direction with Y removed and renormalized, so slopes
            // are compared only horizontally.
            Vector3 flatDirection = Data.Normalize(unitVector * new Vector3(1f, 0f, 1f));

            float dot = Vector3.Dot(ent.TargetMoveForce, flatDirection);

            if(ent.State == CharacterState.Climb)
            {
                resetTrack = true;
            }

            if(ent.IsProcessing(CharacterProcess.Ledge))
            {
                resetTrack = true;
            }

            if(ent.IsFainted)
            {
                resetTrack = true;
            }

            // A jump whose move force is off the rail axis (dot nonzero but under 0.5 in size)
            // leaves the track with a fixed launch of 15 along the normalized move force plus 22
            // up. Example: dot 0.3 launches; dot 0 or 0.8 does not.
            if (dot != 0 && Data.Positive(dot) < 0.5f && ent.JumpOn && ent.HitAir)
            {
                resetTrack = true;
                Vector3 force = Data.Normalize(ent.TargetMoveForce);

                ent.Velocity = force * 15f + Vector3.Up * 22f;
            }

            if (resetTrack)
            {
                ent.CollidePack.TrackRail = null;
                return;
            }

            Vector3 nextP;
            Vector3 nextP2;
            float dotP;
            float dotP2;
            bool reachedSlopeLeft;
            bool reachedSlopeRight;
            Vector3 bottom2;

            Vector3 finalP;
            

            // Uses the position one velocity step ahead, so segment changes happen before an end
            // is overshot.
            Vector3 futurePosition = ent.Position + ent.Velocity;

            // percentage is the projected progress of that future point along the flat segment
            // direction; the tests below treat 0 and 1 as the segment's ends.
            float percentage = Data.Percentage(Vector3.Dot(futurePosition - targetLine.P1, flatDirection), Vector3.Dot(flatDirection, targetLine.P2 - targetLine.P1));

            {
                int nextP0Index = Math.Max(0, lineIndex - 1);
                Line l = rail.GetLine(nextP0Index);
                nextP = l.GetDirection();

                // Neighbour indices are clamped to the rail, so the first and last segments use
                // themselves.
                int nextP1Index = Math.Min(rail.Points.Count - 2, lineIndex + 1);
                Line l2 = rail.GetLine(nextP1Index);
                nextP2 = l2.GetDirection();

                dotP = Vector3.Dot(ent.TargetMoveForce, nextP);
                dotP2 = Vector3.Dot(ent.TargetMoveForce, nextP2);

                // addP is 1.5 horizontal radii as a fraction of the segment. Example: radius 10 on
                // a 100-long segment gives 0.15, so at 0.9 progress, with move force along the
                // next segment, reachedSlopeLeft is true.
                float addP = ent.CollidePack.eRadius.X * 1.5f / targetLine.Length;
                reachedSlopeLeft = percentage + addP > 1f && dotP2 > 0;
                reachedSlopeRight = percentage - addP < 0f && dotP < 0;


                if (percentage >= 1f)
                {
                        {
                            if (dot >= 0f || reachedSlopeLeft)
                            {
                                // Steps forward only if a later segment exists. Example: with 4
                                // points (segments 0 to 2), index 1 advances to 2, while index 2
                                // detaches.
                                if (lineIndex + 2 < rail.Points.Count)
                                {
                                    lineIndex++;
                                }
                                else
                                {
                                    ent.CollidePack.TrackRail = null;
                                    return;
                                }
                            }
                    }
                }

                if (percentage <= 0f)
                {
                    
                        {
                            if (dot <= 0f || reachedSlopeRight)
                            {
                                // Stepping back past segment 0 detaches instead.
                                int prevIndex = lineIndex - 1;
                                if (prevIndex >= 0)
                                {
                                    lineIndex--;
                                }
                                else
                                {
                                    ent.CollidePack.TrackRail = null;
                                    return;
                                }
                            }
                    }
                }

                Line nextLine = rail.GetLine(lineIndex);

                unitVector = nextLine.GetDirection();
                flatDirection = Data.Normalize(unitVector * new Vector3(1f, 0f, 1f));
                finalP = nextLine.P1 + unitVector * nextLine.Length * ent.CollidePack.ClimbRailPercent;

                ent.CollidePack.TrackRailIndex = lineIndex;

                Vector3 e = ent.CollidePack.eRadius;

                // bottom is the horizontal perpendicular of the segment, the normal of a vertical
                // plane through it; bottom2 is perpendicular to both. Example: direction (1,0,0)
                // gives bottom (0,0,-1) and bottom2 (0,1,0).
                Vector3 bottom = Vector3.Cross(Vector3.Up, Data.Normalize( new Vector3(1f, 0f, 1f) * nextLine.GetDirection()));
                Plane mainPlane = new Plane(bottom, -Vector3.Dot(bottom, nextLine.P1));

                bottom2 = -Vector3.Cross(bottom, nextLine.GetDirection());
                Plane mainPlane2 = new Plane(bottom2, -Vector3.Dot(bottom2, nextLine.P1));

                finalP = ent.Position - mainPlane.Normal * MathGeo.SignedDistanceToPlane(mainPlane, ent.Position);



                    // finalP ends as the point on the segment, shifted to the future height, that
                    // is nearest the future position, so here only horizontal drift is corrected.
                    finalP = new Line(nextLine.P1.X, futurePosition.Y, nextLine.P1.Z, nextLine.P2.X, futurePosition.Y, nextLine.P2.Z).NearestPoint(futurePosition);


                // A ray drops from above that point onto the plane through the segment with normal
                // bottom2. When the character's lower edge is below that plane (isNot), finalP is
                // lifted to the hit point plus one radius along bottom2.
                Ray cast = new Ray(finalP - bottom2 * e + Vector3.Up * e, Vector3.Down);



                float? result = cast.Intersects(mainPlane2);

                bool isNot = Vector3.Dot(bottom2, ent.Position - bottom2 * ent.CollidePack.eRadius - nextLine.P1) < 0;
                if (result != null)
                {
                    if (isNot)
                    {
                        finalP = cast.Position + cast.Direction * result.Value + bottom2 * e;
                    }
                }
            }

            float speed = 1f;

            // SmoothStep with amount 1 returns the full offset, so VelocityAddition gains the
            // whole gap; its Y is then replaced by the current vertical velocity.
            ent.CollidePack.VelocityAddition += Vector3.SmoothStep(Vector3.Zero, finalP - ent.Position, speed);
            ent.CollidePack.VelocityAddition.Y = ent.Velocity.Y;

            Debug.TestVector = bottom2;

            #region flow

            // dot is recomputed against the possibly new segment. A component over 0.5, or the
            // next or previous segment's component over 0.5 when that end is near, picks forward
            // or backward; otherwise the move force becomes zero.
            dot = Vector3.Dot(ent.TargetMoveForce, flatDirection);

            Vector3? railDirection = null;

            if (dot > 0.5f || (dotP2 > 0.5f) && reachedSlopeLeft != false)
            {
                railDirection = flatDirection;
            }
            else if (dot < -0.5f || (dotP < -0.5f) && reachedSlopeRight != false)
            {
                railDirection = -flatDirection;
            }

            float moveForceLength = ent.TargetMoveForce.Length();

            // Multiplying the rail direction by the original length keeps analog strength.
            // Example: force length 0.8 stays 0.8 but loses its sideways part.
            ent.TargetMoveForce = (railDirection ?? Vector3.Zero) * moveForceLength;

            if (railDirection != null)
            {

                // Horizontal speed is kept but turned onto the rail, following the current
                // velocity's sense. Example: speed 8 while moving toward -flatDirection gives 8
                // along -flatDirection, with Y unchanged.
                if (Vector3.Dot( ent.Velocity, railDirection.Value) < 0 )
                {
                    railDirection = -railDirection;
                }

                Vector3 hVec = railDirection.Value * ent.VelocityHorizontal.Length();

                ent.Velocity = new Vector3(hVec.X, ent.Velocity.Y, hVec.Z);
            }

            #endregion

            ent.IsLatched = true;

        }

        /// <summary>
        /// Moves a climber along a pole or bar rail made of segments. It reads the stick relative
        /// to the camera, advances ClimbRailPercent along the segment, hops segments at joints and
        /// clamps near the rail's ends. It then sets facing and roll and pulls the body toward a
        /// pivot beside the rail through VelocityAddition; an A press dismounts.
        /// </summary>
        private static void UpdatePoleClimbingControl(Character ent, Level level)
        {
            if (ent.CollidePack.ClimbRail == null)
            {
                return;
            }

            if (ent.CollidePack.ClimbRail.Points.Count < 2)
            {
                return;
            }

            Vector3 flatForward = Data.Normalize(GameCamera.Camera.Forward * new Vector3(1f, 0f, 1f));
            Vector3 flatRight = Data.Normalize(GameCamera.Camera.Right * new Vector3(1f, 0f, 1f));
            ent.IsLatched = true;

            // Ends the climb on hitting ground while pushing down, or when standing on ground and
            // pressing down.
            if (ent.HitGround && ent.Control.Analog.Y < 0 || (ent.OnGround && ent.Control.Analog.PressedDown))
            {
                GameCommand.ReleaseClimb(ent);
                return;
            }

            LevelRail rail = ent.CollidePack.ClimbRail;
            int targetRailIndex = ent.CollidePack.ClimbRailIndex;

            Line targetLine = rail.GetLine(targetRailIndex);
            // worldPosition is the point at ClimbRailPercent along the current segment.
            Vector3 worldPosition = (targetLine.P1 + (targetLine.GetDirection() * targetLine.Length * ent.CollidePack.ClimbRailPercent));
            Vector3 worldPosition2 = worldPosition;


            Vector3 p1 = rail.Points[targetRailIndex];
            Vector3 p2 = rail.Points[targetRailIndex + 1];

            Vector3 unitVector = Data.Normalize( p2 - p1);
            float lineLength = targetLine.Length;



            bool isBar = GameWorld.IsPoleBar(unitVector);

            Debug.IsBar = isBar;
            Vector2 dir = ent.Control.Analog.Axis;
            // On bars, for the first 200 after an animation starts, the latest move direction
            // stands in for the stick unless the idle animation plays.
            if (isBar && Data.ElapsedTime(ent.AnimationManager.StartTimeStamp) < 200 && ent.AnimationID != CharacterAnimation.PoleClimbIdle)
            {
                dir = ent.Control.Analog.LatestMoveDirection;
            }
            // No movement happens within 300 of a state change.
            if (dir.Length() > 0 && Data.ElapsedTime(ent.StateChangeTimeStamp) > 300)
            {
                //move
                float speed = 10f / lineLength;

                Vector3 front;
                Vector3 frontByCamera;

                {
                    front = new Vector3(dir.X, dir.Y, 0);
                    // The stick is lifted into a vector and rotated by the camera's yaw and pitch,
                    // so stick directions follow the screen.
                    frontByCamera =  Vector3.Transform(front, Matrix.CreateFromYawPitchRoll(GameCamera.Camera.YawRadians, GameCamera.Camera.PitchRadians, 0));
                }


                float forward = Vector3.Dot(frontByCamera, unitVector);
                bool directUp = false;
                bool directDown = false;
                // A projection over 0.5 in size enables movement; its sign picks the side. A
                // positive value raises the percent toward P2, a negative one lowers it toward P1,
                // and anything in between does not move.
                if (Data.Positive(forward) > 0.5f)
                {
                    directUp = forward < 0;
                    directDown = true;
                }



                {
                    float distanceNext = Vector3.Distance(worldPosition, p1);
                    float distanceNext2 = Vector3.Distance(worldPosition, p2);


                    // Within 200 of P2, with a following segment that the input matches by over
                    // 0.5: at under 1 away the index advances and the percent resets to 0,
                    // otherwise movement is forced toward P2. The P1 check mirrors this backward
                    // with a percent of 1, and both use worldPosition from before any index
                    // change.
                    if (distanceNext2 < 200 && targetRailIndex + 2 < rail.Points.Count)
                    {
                        Vector3 unitVector2 = Data.Normalize(rail.Points[targetRailIndex + 2].Position - rail.Points[targetRailIndex + 1].Position);
                        float forward2 = Vector3.Dot(frontByCamera, unitVector2);

                        if(forward2 > 0.5f)
                        {
                            if (distanceNext2 < 1)
                            {
                                targetRailIndex++;
                                ent.CollidePack.ClimbRailPercent = 0f;
                            }
                            else
                            {
                                directDown = true;
                                directUp = false;
                            }
                        }
                    }

                    if (distanceNext < 200 && targetRailIndex - 1 >= 0)
                    {
                        Vector3 unitVector2 = Data.Normalize(rail.Points[targetRailIndex - 1].Position - rail.Points[targetRailIndex].Position);
                        float forward2 = Vector3.Dot(frontByCamera, unitVector2);

                        if (forward2 > 0.5f)
                        {
                            if (distanceNext < 1)
                            {
                                targetRailIndex--;
                                ent.CollidePack.ClimbRailPercent = 1f;
                            }
                            else
                            {
                                directDown = true;
                                directUp = true;
                            }
                        }
                    }

                    if (directDown)
                    {
                        if (directUp)
                        {
                            ent.CollidePack.ClimbRailPercent -= speed;
                        }
                        else
                        {
                            ent.CollidePack.ClimbRailPercent += speed;
                        }
                    }
                }

                
            }

            // footSpace is half the vertical radius as a fraction of this segment, and the percent
            // is kept that far from the rail's outer ends only. Example: radius 20 on a 100-long
            // segment gives 0.1, so 0.05 on segment 0 becomes 0.1.
            float footSpace = ent.CollidePack.eRadius.Y / lineLength / 2f;

            if (targetRailIndex == 0 && ent.CollidePack.ClimbRailPercent - footSpace < 0)
            {
                ent.CollidePack.ClimbRailPercent = 0f + footSpace;
            }

            if(targetRailIndex == rail.LastLineIndex &&  ent.CollidePack.ClimbRailPercent + footSpace > 1)
            {
                ent.CollidePack.ClimbRailPercent = 1f - footSpace;
            }

            ent.CollidePack.ClimbRailIndex = targetRailIndex;
            // The final clamp keeps the percent within 0 to 1 after moves on interior segments.
            ent.CollidePack.ClimbRailPercent = MathHelper.Clamp( ent.CollidePack.ClimbRailPercent, 0, 1);

            //方向転換
            {
                // The ternary has the lowest precedence, so for bars the test is the sign of X, or
                // any stick force with TrueVelocity along the camera right; poles use the
                // pressed-side flags.
                bool detectTurnRight = !isBar ? ent.Control.Analog.PressedRight : ent.Control.Analog.X > 0  || ent.Control.Analog.Force > 0 && Vector3.Dot(GameCamera.Camera.Right,ent.TrueVelocity) > 0;
                bool detectTurnLeft = !isBar ? ent.Control.Analog.PressedLeft : ent.Control.Analog.X < 0 || ent.Control.Analog.Force > 0 && Vector3.Dot(GameCamera.Camera.Right, ent.TrueVelocity) < 0;

                if (detectTurnRight || detectTurnLeft)
                {
                    // Evaluated left to right as (right != facingLeft) != isBar. On poles the
                    // facing flips when the pressed side matches the current facing, on bars when
                    // it differs. Example: on a pole, facing right and pressing right flips.
                    if(detectTurnRight != ent.IsDirectLeft != isBar)
                    {
                        ent.ChangeDirect();
                    }
                }
            }

            // adjustedDirection is perpendicular to both the camera's flat forward and the rail.
            // The facing sign picks the hang side, while bars use straight up.
            Vector3 adjustedDirection = Data.Normalize(Vector3.Cross(flatForward, unitVector));

            Vector3 testDir = adjustedDirection * (ent.IsDirectLeft ? -1 : 1);

            if (isBar)
            {
                testDir = Vector3.Up;
            }
            else
            {
                ent.AnimationManager.ManualRoll = true;

                // Poles roll the body to the rail's tilt on screen: the 2D vector uses the rail's
                // camera-right component and its height, and Roll moves toward that angle through
                // Data.Target with step 10.
                Vector2 vc2 = new Vector2(Vector3.Dot(unitVector, GameCamera.Camera.Right), unitVector.Y);

                float target = Data.ToAngle(-vc2);
                ent.Roll = Data.Target(ent.Roll, Data.GetOrientedDegree(target, ent.Roll), 10f);
            }

            Vector3 pivot = Vector3.Zero;
            // railOffset is the rail radius interpolated at the current percent, minus 15.
            float railOffset = MathHelper.Lerp(rail.Points[targetRailIndex].Radius, rail.Points[targetRailIndex + 1].Radius, ent.CollidePack.ClimbRailPercent) - 15;

            // ClimbPoleDirection eases toward the hang direction with factor 0.25 instead of
            // snapping.
            ent.CollidePack.ClimbPoleDirection = Data.Target(ent.CollidePack.ClimbPoleDirection, testDir, 0.25f);

            if (isBar)
            {
                pivot -= ent.CollidePack.ClimbPoleDirection * railOffset;
                ent.DrawOffset = Vector3.Up * 15f;


                // When the body is farther than the offset (plus the radius and draw offset, for
                // bars), the pivot shifts perpendicular to the rail by twice the offset, signed by
                // Turn.
                if (Vector3.Distance(ent.Position, worldPosition) >= railOffset + ent.CollidePack.eRadius.Length() + ent.DrawOffset.Length())
                {
                    pivot += Vector3.Cross(  adjustedDirection, unitVector) * railOffset * 2 * (ent.Turn ? 1 : -1);
                    
                }
            }
            else
            {
                pivot -= ent.CollidePack.ClimbPoleDirection * railOffset;
                ent.DrawOffset = Data.Normalize(worldPosition2 - ent.Position) * ent.CollidePack.eRadius / 2;

                if (Vector3.Distance(ent.Position, worldPosition) >= railOffset)
                {
                    pivot += Vector3.Cross(adjustedDirection, unitVector) * railOffset * 2 * (ent.Turn ? 1 : -1);
                }
            }

            

            // Halving the per-Delta velocity closes half the gap to the target on each call.
            // Example: a 10-unit gap moves 5 now and 2.5 next.
            ent.CollidePack.VelocityAddition = ((worldPosition + (pivot - ent.CollidePack.ClimbPoleDirection * ent.CollidePack.eRadius) - ent.Position) / GameManager.Delta) / 2;



            #region action

            // An A press always releases the climb; only poles then launch.
            if (ent.Control.A.Pressed)
            {
                GameCommand.ReleaseClimb(ent);

                if (!isBar)
                {
                    // Vector3.Forward is (0,0,-1), so forward is minus the stick Y. Above 0.5 in
                    // size, the jump goes along the camera's flat forward or back and Turn is set
                    // to match; otherwise it goes sideways away from the facing and the facing
                    // flips.
                    float forward = Vector2.Dot(ent.Control.Analog.Axis, new Vector2(Vector3.Forward.X, Vector3.Forward.Z));
                    Vector3 worldDirection;

                    if (forward != 0f && Data.Positive(forward) > 0.5f)
                    {
                        worldDirection = ent.Control.Analog.Axis.Y < 0 ? -flatForward : flatForward;

                        if(forward < 0 != ent.Turn)
                        {
                            ent.ChangeTurn();
                        }

                        // Unlike the climb pull, this VelocityAddition is a plain offset, not
                        // divided by Delta, placing the body railOffset out along the launch
                        // direction.
                        ent.CollidePack.VelocityAddition = (worldPosition + railOffset * worldDirection) - ent.Position;
                    }
                    else
                    {
                        worldDirection = ent.IsDirectLeft ? flatRight : -flatRight;
                        ent.ChangeDirect();

                        ent.CollidePack.VelocityAddition = (worldPosition + railOffset * worldDirection + ent.CollidePack.eRadius * worldDirection) - ent.Position;
                    }


                    
                    // The launch is 20 up plus 15 along the chosen direction.
                    GameMechanics.TargetJump(ent, Vector3.Up * 20 + worldDirection * 15f);
                }
            }

            #endregion
        }


        #region controls

        /// <summary>
        /// A B release is split by stick force at 0.5: 0.5 or less is basic and above is standard,
        /// while the general check accepts any release.
        /// </summary>
        public static bool GetBasicAttack(Controller control)
        {
            return control.Analog.Force <= 0.5f && control.B.Released;
        }
        public static bool GetStandardAttack(Controller control)
        {
            return control.Analog.Force > 0.5f && control.B.Released;
        }
        public static bool GetGeneralAttack(Controller control)
        {
            return control.B.Released;
        }
        /// <summary>
        /// Fires on every call while B stays held past StrongAttackHoldSeconds, not just once.
        /// </summary>
        public static bool GetStrongAttack(Controller control)
        {
            return control.B.IsDown && control.B.ElapsedPressTime >= StrongAttackHoldSeconds;
        }

        /// <summary>
        /// Same test with a threshold chosen by the caller; ScanAirAttacks uses 0.245.
        /// </summary>
        public static bool GetStrongAttack(Controller control, float secondsHeld)
        {
            return control.B.IsDown && control.B.ElapsedPressTime >= secondsHeld;
        }
        public static bool GetSpecialAttack(Controller control)
        {
            return DualPress(control.A, control.B);
        }
        /// <summary>
        /// An A press while B is held, when the two do not qualify as a dual press. Example: B held
        /// 0.3, then A pressed.
        /// </summary>
        public static bool GetSpecialAttackB(Controller control)
        {
            return !DualPress(control.A, control.B) &&
                control.B.IsDown && control.A.Pressed;
        }

        /// <summary>
        /// Forwards to the Controller overload.
        /// </summary>
        private static bool GetBasicAttack(Character ent, bool isQueuing)
        {
            return GetBasicAttack(ent.Control);
        }

        private static bool GetStandardAttack(Character ent, bool isQueuing)
        {
            return GetStandardAttack(ent.Control);
        }

        
        private static bool GetStrongAttack(Character ent, bool isQueuing)
        {
            return GetStrongAttack(ent.Control);
        }

        #endregion

        /// <summary>
        /// With nothing carried, basic gives Swing, standard gives Noop and strong gives Stab.
        /// While carrying, basic gives StabHold, standard gives Clash and strong gives nothing.
        /// </summary>
        private static void CheckStandardWeaponAttacks(Character ent, bool isAttackQueued)
        {
            bool isHolding = ent.IsCarrying;

            if (GetBasicAttack(ent, isAttackQueued))
            {
                if (!isHolding)
                {
                    GameCommand.CommandAttack(ent, AttackID.Swing);
                }
                else
                {
                    GameCommand.CommandAttack(ent, AttackID.StabHold);
                }
            }
            else if (GetStandardAttack(ent, isAttackQueued))
            {
                if (!isHolding)
                {
                    GameCommand.CommandAttack(ent, AttackID.Noop);
                }
                else if (isHolding)
                {
                    GameCommand.CommandAttack(ent, AttackID.Clash);
                }
            }
            else if (GetStrongAttack(ent, isAttackQueued))
            {
                if (!isHolding)
                {
                    GameCommand.CommandAttack(ent, AttackID.Stab);
                }
            }
        }

        /// <summary>
        /// Queues the current attack's follow-up, at most one per call, with light checked first.
        /// Nothing is queued when the attack has no matching combo.
        /// </summary>
        public static void ScanAttackCombination(Character ent, bool gotLightAttack, bool gotStandardAttack)
        {
            if (gotLightAttack && ent.AttackManager.Attack.HasLightComboAttack)
            {
                ent.AttackManager.EnqueueAttack(ent.AttackManager.Attack.LightComboAttackID.Value);
                return;
            }

            if (gotStandardAttack && ent.AttackManager.Attack.HasStandardComboAttack)
            {
                ent.AttackManager.EnqueueAttack(ent.AttackManager.Attack.StandardComboAttackID.Value);
                return;
            }
        }

        /// <summary>
        /// Ground attack selection, where the first match wins: a recently queued attack, weapon
        /// attacks, belly flop, then basic, standard and strong, then the two A+B routines. It runs
        /// only while the scan gate is open.
        /// </summary>
        public static void ScanStandardAttacks(Character ent)
        {
            if (!ent.AttackManager.IsAttackScanReady)
            {
                return;
            }

            bool isHoldingWeapon = ent.IsHoldingWeapon;
            bool isHolding = ent.IsHoldingCharacter;

            // Preattack holds while B is down under the strong threshold. Meanwhile
            // ProcessMovement scales force by 0.4 and freezes facing.
            ent.AttackManager.IsPreattacking = ent.Control.B.IsDown && ent.Control.B.ElapsedPressTime < StrongAttackHoldSeconds;

            bool gotLightAttack = GetBasicAttack(ent.Control);
            bool gotStandardAttack = GetStandardAttack(ent.Control);
            bool gotStrongAttack = GetStrongAttack(ent.Control);

            // A B release within 300 of attack mode ending queues the current attack's combo
            // follow-up.
            if (Data.ElapsedTime(ent.AttackManager.AttackModeEndTimeStamp) < 300)
            {
                ScanAttackCombination(ent, gotLightAttack, gotStandardAttack);
            }

            // A queue entry younger than 250 runs first. QueuedAttackID must then hold a value,
            // since .Value on an empty nullable throws.
            bool isAttackQueued = Data.ElapsedTime(ent.AttackManager.QueuedAttackTimeStamp) < 250;

            if (isAttackQueued)
            {
                GameCommand.CommandAttack(ent, ent.AttackManager.QueuedAttackID.Value);
            }
            else if (isHoldingWeapon)
            {
                CheckStandardWeaponAttacks(ent, isAttackQueued);
            }
            else if (ent.IsGroundAttackReady && ent.OnGround && GetGeneralAttack(ent.Control))
            {
                GameCommand.CommandAttack(ent, AttackID.BellyFlop);
            }
            else if (GetBasicAttack(ent, isAttackQueued))
            {
                GameCommand.CommandAttack(ent, AttackID.LightXHold);
            }
            else if (GetStandardAttack(ent, isAttackQueued))
            {
                GameCommand.CommandAttack(ent, AttackID.Chop);
            }
            else if (GetStrongAttack(ent, isAttackQueued))
            {
                if (!isHolding)
                {
                    // With a strong attack and nothing held, the forward variant is picked when
                    // the stick is over 0.5 and toward the facing; holding a character throws it
                    // instead.
                    AttackID attackID = ent.Control.Analog.Force > 0.5f && IsPressingInDirection(ent) ? AttackID.StrongXForward : AttackID.StrongXHold;
                    GameCommand.CommandAttack(ent, attackID);
                }
                else if (isHolding)
                {
                    GameCommand.CommandAttack(ent, AttackID.Throw);
                }
            }
            else if (GetSpecialAttack(ent.Control))
            {
                GameCommand.CommandAttack(ent, AttackID.CommonRoutine01);
            }
            else if (GetSpecialAttackB(ent.Control))
            {
                GameCommand.CommandAttack(ent, AttackID.CommonRoutine02);
            }
        }

        /// <summary>
        /// Air attacks need the scan gate and 100 of air time. With a weapon, any B release gives
        /// PogoStick, or Divingdown while carrying. Otherwise a release gives hkick and a hold past
        /// 0.245 gives vkick; because the release check comes first, a release call never yields
        /// vkick.
        /// </summary>
        public static void ScanAirAttacks(Character ent)
        {
            if (!ent.AttackManager.IsAttackScanReady)
            {
                return;
            }

            if (ent.ElapsedAirTime < 100)
            {
                return;
            }

            if (ent.IsHoldingWeapon)
            {
                if (GetGeneralAttack(ent.Control))
                {
                    bool isHolding = ent.IsCarrying;
                    if (!isHolding)
                    {
                        GameCommand.CommandAttack(ent, AttackID.PogoStick);
                    }
                    else if (isHolding)
                    {
                        GameCommand.CommandAttack(ent, AttackID.Divingdown);
                    }
                }
            }
            else if (GetGeneralAttack(ent.Control))
            {
                GameCommand.CommandAttack(ent, AttackID.hkick);
            }
            else if (GetStrongAttack(ent.Control, 0.245f))
            {
                GameCommand.CommandAttack(ent, AttackID.vkick);
            }
        }

        public static bool GetLightTechnique(Controller control)
        {
            return control.X.Released;
        }

        /// <summary>
        /// Needs the X release, a stick over 0.5 and a push toward the facing.
        /// </summary>
        public static bool GetLightTechniqueForward(Character ent)
        {
            return GetLightTechnique(ent.Control) && IsPressingInDirection(ent) && ent.Control.Analog.Force > 0.5f;
        }

        /// <summary>
        /// Nothing happens while holding a weapon or a character. Both checks run in sequence, so a
        /// forward release first sets Whirlwind and then overwrites it with Abeshuuraniky. Either
        /// one sets Technique mode and marks initiation without attacking yet.
        /// </summary>
        public static void ScanStandardTechniques(Character ent)
        {
            bool isHoldingWeapon = ent.IsHoldingWeapon;
            bool isHolding = ent.IsHoldingCharacter;
            bool isHoldingAnything = isHoldingWeapon ? true : isHolding;

            if (isHoldingAnything)
            {
                return;
            }

            // The preattack flag is refreshed here too, because ProcessActionControls cleared it
            // before this branch ran.
            ent.AttackManager.IsPreattacking = ent.Control.B.IsDown && ent.Control.B.ElapsedPressTime < StrongAttackHoldSeconds;

            if (GetLightTechnique(ent.Control))
            {
                ent.AttackManager.TechniqueID = TechniqueID.Whirlwind;

                ent.SetState(CharacterState.Grounding, CharacterMode.Technique);
                ent.AttackManager.IsInitiatingAttack = true;
                ent.AttackManager.IsAttacking = false;
            }

            if (GetLightTechniqueForward(ent))
            {
                ent.AttackManager.TechniqueID = TechniqueID.Abeshuuraniky;

                ent.SetState(CharacterState.Grounding, CharacterMode.Technique);
                ent.AttackManager.IsInitiatingAttack = true;
                ent.AttackManager.IsAttacking = false;
            }
        }
    }
}
