/*
 * Advances a game character by one frame and keeps its facing tied to the camera. UpdateCharacter
 * runs three stages in a fixed order. BasicUpdate handles timers, wetness, HP/SP recovery,
 * camera-based yaw and pitch, and roll. UpdateStates then runs the current mode or process,
 * applies pending damage and settles fainting and ground contact. UpdateWorldInteraction last
 * starts ledge latches, wall climbing and swimming. Facing is stored as a left/right Direct plus a
 * Turn flag, and the helpers convert between vectors and that pair. UpdateHitGround has an
 * object-sender signature and handles landing damage and landing style.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Vulpine;
using Vulpine.Entity;
using Vulpine.Character;

namespace MelveTro
{
    public static class GameCharacter
    {
        /// <summary>
        /// Only the start of a ledge latch in UpdateWorldInteraction checks this flag, so
        /// LedgeLatch and LedgeClimb processes that are already running keep updating while it is
        /// false.
        /// </summary>
        public static bool IsLedgeGrabbingEnabled = false;

        #region Processes

        /// <summary>
        /// Runs each frame while the process is LedgeLatch. It holds the character still against
        /// the ledge and turns it to face the wall. It drops out when the character has slid below
        /// the ledge, and hands off to a climb once it touches ground.
        /// </summary>
        private static void UpdateLedgeLatchProcess(Character ent)
        {
            var wallPoint = ent.CollidePack.LedgeLatchPosition;
            ent.CollidePack.GetLedgeLatchLine();

            // The top of the collision ellipsoid (Position.Y plus the vertical radius) below the
            // latch point means the character has fallen past the ledge.
            if (ent.Position.Y + ent.CollidePack.eRadius.Y < wallPoint.Y)
            {
                ent.ResetState();
                return;
            }

            // BasicUpdate clears IsLatched every frame before UpdateStates runs, so the latch has
            // to be set again on each frame the process lasts.
            ent.IsLatched = true;
            ent.Velocity = Vector3.Zero;

            // The (1,0,1) mask drops height, so this is a horizontal unit vector pointing from the
            // character to the latch point. It is then nudged by 20% of the camera direction
            // before choosing the facing.
            Vector3 wallDirection = -Data.Normalize(
                (ent.Position - wallPoint) * new Vector3(1f, 0f, 1f));
            var cameraDir = GameCamera.Camera.Dir;
            var direction = Data.Normalize(new Vector2(wallDirection.X + cameraDir.X * 0.2f, wallDirection.Z + cameraDir.Z * 0.2f));

            SetDirection(ent, direction);

            if (ent.OnGround)
                GameCommand.CommandLedgeClimb(ent);
        }

        /// <summary>
        /// Runs each frame while the process is LedgeClimb. It pulls the character toward a point
        /// just over the ledge and resets the state when it arrives, settles on ground or runs too
        /// long.
        /// </summary>
        private static void UpdateLedgeClimbProcess(Character ent)
        {
            ent.IsLatched = true;
            ent.Velocity = Vector3.Zero;
            var position = ent.CollidePack.LedgeLatchPosition;

            // The target is only recomputed while the character is still below the ledge. Once
            // above, the last target is kept. The offset points from the ledge toward the
            // character, so subtracting it moves the target past the edge by one radius, raised to
            // 1.1 vertical radii.
            if (ent.Position.Y < position.Y)
            {
                var offset = Data.Normalize((ent.Position - position) * new Vector3(1f, 0f, 1f));
                ent.TargetDestination = position + -offset * ent.CollidePack.eRadius + Vector3.Up * 1.1f * ent.CollidePack.eRadius.Y;
            }
            
            // Each frame the added velocity covers 15% of the remaining gap, divided by Delta so
            // that the step per frame does not depend on the frame time.
            ent.CollidePack.VelocityAddition = (ent.TargetDestination - ent.Position) * .15f / GameManager.Delta;

            // Ends within 15 units of the target, after more than 100 of ground time, or when
            // Data.ElapsedTime of the process exceeds 1000, so a blocked climb cannot hang.
            if ((ent.TargetDestination - ent.Position).Length() < 15f ||
                (ent.OnGround && ent.ElapsedGroundTime > 100)
                || Data.ElapsedTime(ent.ProcessTimeStamp) > 1000)
            {
                ent.ResetState();
            }
        }

        /// <summary>
        /// Runs each frame while the process is WallJump. For the first 80 of Data.ElapsedTime the
        /// character stays latched and is pressed against the wall. After that it launches along
        /// the wall-jump vector, the state resets and two sounds play.
        /// </summary>
        private static void UpdateWallJumpProcess(Character ent)
        {
            var jumpVector = ent.CollidePack.WallJumpVector;
            bool hopped = false;
            ent.IsLatched = true;
            // The velocity added here points opposite the jump vector, which holds the character
            // against the wall until the launch.
            ent.CollidePack.VelocityAddition = -jumpVector * 50f;

            if (Data.ElapsedTime(ent.ProcessTimeStamp) > 80)
            {
                hopped = true;
                ent.IsLatched = false;
                ent.JumpOn = true;
                // The whole velocity is assigned first and then Y is replaced, so only the
                // horizontal part of the jump vector is kept; height comes from 90% of JumpHeight.
                ent.Velocity = jumpVector * (17f);
                ent.Velocity.Y = ent.Status.JumpHeight * (.9f);
                ent.CollidePack.OnGround = false;
                ent.ResetState();

                GameSound.PlaySound("Jump", ent.Position);
                GameSound.PlaySound("Land", ent.Position);
            }

            // The camera nudge applies only on the launch frame, with its sign taken from Turn.
            // The 5-degree dead zone passed to SetDirection is narrower than the default 10, so
            // facing follows the wall more closely.
            float offset = hopped ? (ent.Turn ? -0.1f : 0.1f) : 0f;
            var cameraDir = GameCamera.Camera.Dir;
            var direction = Data.Normalize(new Vector2(jumpVector.X + cameraDir.X * offset, jumpVector.Z + cameraDir.Z * offset));
            SetDirection(ent, direction, 5f);

            ent.CollidePack.Debug.WallJumpLine = new Line(ent.Position, ent.Position + jumpVector * 100f);
        }

        #endregion

        /// <summary>
        /// Returns the facing yaw in degrees in [0, 360]. Right starts at 90 and Left at 270. Ten
        /// degrees are added when (turn and Left) or (not turn and Right), otherwise ten are taken
        /// off. Then yaw is subtracted. Example: Right, turn false, yaw 30 gives 90+10-30 = 70.
        /// Left, turn false, yaw 300 gives 270-10-300 = -40, which wraps to 320.
        /// </summary>
        public static float GetLockedYaw(Direct direct, bool turn, float yaw)
        {
            float directionYaw;
            if (direct == Direct.Right)
                directionYaw = 90f;
            else
                directionYaw = 270f;

            // && binds tighter than ||, so this reads as (turn && Left) || (!turn && Right).
            directionYaw += (turn && direct == Direct.Left || !turn && direct == Direct.Right) ? 10 : -10;
            directionYaw -= yaw;

            while (directionYaw > 360f)
                directionYaw -= 360f;
            while (directionYaw < 0f)
                directionYaw += 360f;

            return directionYaw;
        }

        public static Vector3 GetLockedDirection(Character ent, float turnPercent)
        {
            return GetLockedDirection(ent.Direct, ent.Turn, ent.Yaw, turnPercent);
        }

        public static Vector3 GetLockedDirection(Direct direct, bool turn, float yaw)
        {
            return GetLockedDirection(direct, turn, yaw, 0f);
        }

        /// <summary>
        /// Builds a local vector with X = ±(1 - turnPercent) for Right/Left and Z = ∓turnPercent
        /// for Turn, normalizes it, and rotates it about Y by yaw degrees. turnPercent 0 gives pure
        /// ±X. For Right, turn false and 0.5, the vector (0.5,0,0.5) becomes about (0.707,0,0.707)
        /// before rotation.
        /// </summary>
        public static Vector3 GetLockedDirection(Direct direct, bool turn, float yaw, float turnPercent)
        {
            var directionVector = Vector3.Zero;
            var flowPercent = (1f - turnPercent);
            directionVector.X = direct == Direct.Right ? flowPercent : -flowPercent;
            directionVector.Z = turn ? -turnPercent : turnPercent;
            directionVector.Normalize();
            
            return Vector3.Transform(directionVector, Matrix.CreateRotationY(MathHelper.ToRadians(yaw)));
        }

        /// <summary>
        /// True when horizontal velocity points away from the facing direction (negative dot
        /// product). A character standing still is never reported as moving backwards.
        /// </summary>
        public static bool GetMovingBackwards(Character ent)
        {
            bool backwards = false;
            var direction = GetLockedDirection(ent.Direct, ent.Turn, ent.Yaw);
            if (Vector3.Dot(ent.VelocityHorizontal, new Vector3(direction.X, 0f, direction.Z)) < 0f)
                backwards = true;
            return backwards;
        }

        public static void SetDirection(Character ent, Vector2 direction)
        {
            SetDirection(ent, direction, 10f);
        }

        /// <summary>
        /// Converts a world direction to an angle relative to the character's yaw. Direct is
        /// updated only outside an offset-wide dead zone around 0 and 180, and Turn only outside
        /// one around 90 and 270. Near a boundary the old value is kept, so facing does not
        /// flicker. With offset 10, an angle of 120 gives Right and Turn false. An angle of 95
        /// gives Right and leaves Turn as it was.
        /// </summary>
        public static void SetDirection(Character ent, Vector2 direction, float offset)
        {
            var _verticalTurnDegree = Data.GetLockedDegree(ent.Yaw + Data.ToAngle(direction));
            
            if (_verticalTurnDegree <= (180 - offset) && _verticalTurnDegree >= offset ||
                _verticalTurnDegree <= (360 - offset) && _verticalTurnDegree >= (180 + offset))
                ent.Direct = _verticalTurnDegree < 180 ? Direct.Right : Direct.Left;
            if (_verticalTurnDegree <= (90 - offset) || _verticalTurnDegree >= (270 + offset) ||
                _verticalTurnDegree >= (90 + offset) && _verticalTurnDegree <= (270 - offset))
                ent.Turn = _verticalTurnDegree < 90 || _verticalTurnDegree > 270;
        }

        /// <summary>
        /// Ignores height and uses only X and Z, with the default 10-degree dead zone.
        /// </summary>
        public static void SetDirection(Character ent, Vector3 direction)
        {
            SetDirection(ent, new Vector2(direction.X, direction.Z));
        }

        public static void TurnCharacter(Character ent)
        {
            ent.Turn = !ent.Turn;
        }

        /// <summary>
        /// Per-frame housekeeping that runs before UpdateStates. Several flags set here, such as a
        /// cleared IsLatched and a set IsFainted, are what the state processes then read or
        /// override.
        /// </summary>
        private static void BasicUpdate(Character ent)
        {
            var _timeDelta = GameManager.Delta;

            // Decrement pause timer
            if (ent.PauseTimer > 0)
            {
                // Counts down by frame time and is clamped so it stops at zero instead of going
                // negative.
                ent.PauseTimer -= _timeDelta;
                if (ent.PauseTimer < 0f)
                    ent.PauseTimer = 0f;
            }

            #region Attribute Process

            // Soak the character while in water, faster when not floating,
            // and let it dry slowly otherwise
            if (ent.InWater && ent.WetPercent < 1)
            {
                // Wetness rises by 0.01 per unit of Delta, doubled when not floating. With a Delta
                // of 16, that is 0.16 per frame while floating and 0.32 while submerged. Drying at
                // 0.0005 per unit takes 0.008 per frame. The clamp below keeps the value in [0,
                // 1].
                ent.WetPercent += _timeDelta * .01f;
                if (!ent.CollidePack.IsFloating)
                    ent.WetPercent += _timeDelta * .01f;
            }
            else if (ent.WetPercent > 0)
                ent.WetPercent -= _timeDelta * .0005f;
            ent.WetPercent = MathHelper.Clamp(ent.WetPercent, 0, 1);
            
            // Set Hp and Sp to zero if dead
            if (ent.IsDead)
            {
                // Zeroing the recovery targets as well means the standby recovery below cannot
                // raise a dead character's Hp or Sp again.
                ent.Status.Hp = 0f;
                ent.Status.Sp = 0f;
                ent.Status.RecoverySp = 0f;
                ent.Status.RecoveryHp = 0f;
            }

            // Restore SP when in normal idle
            if (ent.Mode == CharacterMode.Standby && ent.State == CharacterState.Normal && !ent.IsDying)
            {
                // HP regenerates only after SP has reached its recovery value exactly and only
                // while Hp is above zero. SP steps toward RecoverySp at a rate scaled by Spirit.
                if (ent.Status.Sp == ent.Status.RecoverySp && ent.Status.Hp > 0f)
                    ent.Status.Hp = Data.Target(ent.Status.Hp, ent.Status.RecoveryHp, Defines.HitPointRecoveryRate * _timeDelta);
                ent.Status.Sp = Data.Target(ent.Status.Sp, ent.Status.RecoverySp, ent.Status.Spirit * Defines.AttributeRecoveryRate * _timeDelta);
            }

            // Character Status Attributes
            if (ent.IsDead || ent.IsDying)
                ent.IsFainted = true;

            #endregion

            // Reset latch on every update cycle
            ent.IsLatched = false;

            // Reset throw on ground
            if (ent.OnGround && ent.Velocity.Y < 0f)
                ent.IsThrown = false;

            // Stop flying after on ground or is no longer flying freestyle
            if (ent.OnGround || ent.Mode != CharacterMode.Standby)
                ent.IsFlying = false;
            
            #region Orientation Process

            // Reset the Yaw and Pitch to match camera
            ent.Yaw = -GameCamera.Camera.Yaw + 360;
            // Like Yaw above, the pitch is the camera's value negated plus 360 and is not wrapped
            // here. For example, a camera yaw of 30 gives a character yaw of 330.
            ent.Pitch = -GameCamera.Camera.Pitch + 360;

            // Calculate the roll if standing on a slip surface
            if (ent.CollidePack.IsOnSlide && ent.State == CharacterState.Normal)
            {
                // Banking on slides is computed only in standby or during an action event.
                // Otherwise the animation keeps control of roll.
                if (ent.Mode == CharacterMode.Standby || ent.EventManager.IsInActionEventAct)
                {
                    ent.AnimationManager.ManualRoll = true;
                    // The sideways axis is Vector3.Left rotated by yaw with Y forced to 1.
                    // Multiplying it component-wise by the floor normal and normalizing gives a
                    // bank vector, and the roll angle is read from (X+Z, -Y).
                    var sideSwayTransform = Vector3.Transform(Vector3.Left, Matrix.CreateRotationY(ent.YawRadians));
                    sideSwayTransform.Y = 1f;
                    Vector3 bankDirec = Data.Normalize(ent.CollidePack.FloorNormal * sideSwayTransform);
                    ent.Roll = Data.ToAngle(new Vector2(bankDirec.X + bankDirec.Z, -bankDirec.Y));
                }
            }

            // Calculate the diving roll of the character
            if (ent.State == CharacterState.Swim && ent.IsDiving)
            {
                // While diving, roll follows the direction of travel in the plane of the
                // character's right axis and vertical. It turns at 0.8 per unit of Delta and stays
                // within 27 degrees of the animation's master angle.
                ent.AnimationManager.ManualRoll = true;

                float toAngle = 0f, roll = ent.Roll;
                var veloHor = ent.Velocity;
                // Below a horizontal speed of 3 the full velocity is replaced by straight up, so
                // the vector normalized next is not zero when the character is nearly still.
                if (ent.VelocityHorizontal.Length() < 3f)
                    veloHor = Vector3.Up;

                toAngle = Data.ToAngle(Vector2.Normalize(
                    -new Vector2(veloHor.X * ent.Matrix.Right.X + veloHor.Z * ent.Matrix.Right.Z, veloHor.Y))) + 90f;

                // Facing left adds a half turn here, and the result is negated further down, so
                // both facings bank the same way on screen.
                if (ent.Direct == Direct.Left)
                    toAngle += 180f;

                Data.TargetRotation(ref roll, Data.GetLockedDegree(toAngle), true, _timeDelta * .8f);
                var targetAngle = Data.GetOrientedDegree(ent.AnimationManager.MasterAngleTarget, roll);
                roll = MathHelper.Clamp(roll, targetAngle - 27f, targetAngle + 27f);

                if (ent.Direct == Direct.Left)
                    roll *= -1f;

                ent.Roll = roll;
            }

            #endregion
        }

        /// <summary>
        /// Runs the active mode. Attack and Technique3 go to GameAttack, Movement goes to a
        /// per-process handler, and Defense sets blocking. After that it applies pending damage,
        /// then settles fainted or dead characters on the ground, and finally releases a held
        /// character outside attacks.
        /// </summary>
        private static void UpdateStates(Character ent)
        {
            // Special predetermined attack processes
            // eg. Attacking, Blocking, Weaving, Stunned, 
            // Knocked down, Held, Slammed down, & Dying
            if (ent.Mode != CharacterMode.Standby)
            {
                #region Attack

                if (ent.Mode == CharacterMode.Attack)
                    GameAttack.UpdateAttack(ent);

                #endregion

                #region Technique

                else if (ent.Mode == CharacterMode.Technique3)
                    GameAttack.UpdateTechnique(ent);

                #endregion

                #region Movement & Response

                else if (ent.Mode == CharacterMode.Movement)
                {
                    #region Get Up

                    // Ends as soon as nothing is holding the character.
                    if (ent.Process == CharacterProcess.GetUpFromGround)
                    {
                        if (!ent.IsHeld)
                            ent.ResetState();
                    }

                    #endregion

                    #region Slam Decay

                    else if (ent.Process == CharacterProcess.SlamDecay)
                    {
                        // Ends 200 after the damage time stamp, not the process time stamp.
                        if (Data.ElapsedTime(ent.DamageManager.DamageTimeStamp) > 200)
                            ent.ResetState();
                    }

                    #endregion

                    #region On Hit Bounce After

                    else if (ent.Process == CharacterProcess.BounceHit)
                    {
                        if (ent.AnimationManager.FinishedCycle)
                            ent.ResetState();
                    }

                    #endregion

                    #region Bounce Up

                    else if (ent.Process == CharacterProcess.BounceUp)
                    {
                        if (ent.AnimationManager.FinishedCycle)
                            ent.ResetState();
                    }

                    #endregion

                    #region Throw Holding

                    else if (ent.Process == CharacterProcess.ThrowHolding)
                    {
                        // While empty-handed, Turn flips whenever 'left-handed' equals
                        // IsFalseFacing. The process itself ends when the animation cycle
                        // finishes.
                        if (!ent.IsCarrying && ((ent.Handeness == Handedness.Left) == ent.IsFalseFacing))
                            TurnCharacter(ent);
                        if (ent.AnimationManager.FinishedCycle)
                            ent.ResetState();
                    }

                    #endregion

                    #region Drop Holding Object

                    else if (ent.Process == CharacterProcess.DropHolding)
                    {
                        if (ent.AnimationManager.FrameIsAttack)
                        {
                            // Weapons thrown while dropping go out more slowly the heavier they
                            // are, with the divisor capped at 2. Weight 4 gives 0.5 and a
                            // horizontal speed of 30. Weight 0.5 gives 2 and a speed of 120. Other
                            // objects use 60.
                            float weightPerc = 1f;
                            if (ent.HoldingObject is Weapon)
                                weightPerc /= MathHelper.Min(2f, ((Weapon)ent.HoldingObject).Status.Weight);
                            GameMechanics.ThrowObject(ent.HoldingObject, ent.Direct, new Vector3(60f * weightPerc, 12f, 0));
                        }
                        // The state is reset before the animation speed is restored to 1, once the
                        // animation has been frozen longer than 100.
                        if (ent.AnimationManager.Frozen && Data.ElapsedTime(ent.AnimationManager.FrozenTimeStamp) > 100)
                        {
                            ent.ResetState();
                            ent.AnimationManager.Speed = 1f;
                        }
                    }

                    #endregion

                    #region Knock Down

                    else if (ent.Process == CharacterProcess.KnockedDown)
                    {
                        // After at least 0.1 s, ends once horizontal speed drops below 10. It ends
                        // regardless after 1.5 s.
                        if (Data.ElapsedSeconds(ent.ProcessTimeStamp) >= .1f && (ent.VelocityHorizontal.Length() < 10f ||
                            Data.ElapsedSeconds(ent.ProcessTimeStamp) > 1.5f))
                            ent.ResetState();
                    }

                    #endregion

                    #region Grounded

                    else if (ent.Process == CharacterProcess.Grounded)
                    {
                        // After 0.25 s on the ground a get-up is commanded and the back-hit flag
                        // is cleared.
                        if (Data.ElapsedSeconds(ent.ProcessTimeStamp) >= .25f)
                        {
                            GameCommand.CommandGetup(ent);
                            ent.DamageManager.IsBackHit = false;
                        }
                    }

                    #endregion

                    #region Normal Bounce Up

                    else if (ent.Process == CharacterProcess.GroundBounce)
                    {
                        // Landing style is forced to Tumble on every frame of the bounce. After
                        // 0.2 s, a ground contact moves the character into BounceUp.
                        ent.LandingStyle = CharacterLandStyle.Tumble;
                        if (Data.ElapsedSeconds(ent.ProcessTimeStamp) > .2f && ent.OnGround)
                            ent.SetProcess(CharacterState.Normal, CharacterProcess.BounceUp);
                    }

                    #endregion

                    #region Dying

                    else if (ent.Process == CharacterProcess.Dying)
                    {
                        // Waits until ProcessExpirationTime, or the process time stamp plus 300
                        // when none is set. It then turns to face the nearest enemy within 500 and
                        // gets up. A negative dot product means the enemy lies toward the camera's
                        // right. When that matches IsDirectLeft, the character is facing away and
                        // Direct is flipped.
                        if (Data.GetTime() > ent.ProcessExpirationTime.GetValueOrDefault(ent.ProcessTimeStamp + 300))
                        {
                            var nearestTarget = GameInteraction.GetNearestEnemy(ent, ent.Scene.Characters, 500f, true);
                            if (nearestTarget != null && Vector3.Dot(GameCamera.Camera.Right,
                                ent.Position - nearestTarget.Position) < 0 == ent.IsDirectLeft)
                            {
                                ent.ChangeDirect();
                            }
                            GameCommand.CommandGetup(ent);
                        }
                    }

                    #endregion

                    #region Thrown

                    else if (ent.Process == CharacterProcess.Thrown)
                    {
                        // After 0.1 s the throw ends when the character slows below 10 on an
                        // attack frame, or after 1.5 s. With Gp at zero it stays fainted.
                        // Otherwise it goes to Grounded, which later commands a get-up.
                        if (Data.ElapsedSeconds(ent.ProcessTimeStamp) >= .1f)
                        {
                            var speed = ent.VelocityHorizontal;
                            if ((speed.Length() < 10f && ent.AnimationManager.FrameIsAttack) ||
                                Data.ElapsedSeconds(ent.ProcessTimeStamp) > 1.5f)
                            {
                                if (ent.Status.Gp == 0f)
                                {
                                    ent.IsFainted = true;
                                    ent.ResetState();
                                }
                                else
                                {
                                    ent.SetProcess(CharacterState.Normal, CharacterProcess.Grounded);
                                }
                            }
                        }
                    }

                    #endregion

                    #region Fainting

                    else if (ent.Process == CharacterProcess.Fainting)
                    {
                        if (Data.ElapsedSeconds(ent.ProcessTimeStamp) > .25f)
                            ent.ResetState();
                    }

                    #endregion

                    #region Sleeping

                    else if (ent.Process == CharacterProcess.Sleeping)
                    {
                        // Pins the animation at its last frame for the whole process, which ends
                        // after 0.25 s.
                        ent.AnimationManager.ManualFramePercent = 1;
                        ent.AnimationManager.ManualPercentEnabled = true;
                        if (Data.ElapsedSeconds(ent.ProcessTimeStamp) > .25f)
                        {
                            ent.ResetState();
                        }
                    }

                    #endregion

                    #region Ledge Latch, Ledge Climb & Wall Jump

                    else if (ent.Process == CharacterProcess.LedgeLatch)
                        UpdateLedgeLatchProcess(ent);
                    else if (ent.Process == CharacterProcess.LedgeClimb)
                        UpdateLedgeClimbProcess(ent);
                    else if (ent.Process == CharacterProcess.WallJump)
                        UpdateWallJumpProcess(ent);

                    #endregion
                }

                #endregion

                #region Defense

                else if (ent.Mode == CharacterMode.Defense)
                {
                    // Blocking is set on every frame in Defense and then cleared again when the
                    // character is carrying something.
                    ent.DamageManager.IsBlocking = true;
                    if (ent.IsCarrying)
                        ent.DamageManager.IsBlocking = false;
                }

                #endregion
            }

            #region Conditional - Hit

            // HitCommanded records whether damage was applied on this frame. The ground handling
            // below skips hit frames so a hit and a landing are not resolved together.
            if (ent.DamageManager.IsDamaged)
            {
                GameMechanics.DamageCharacter(ent, SubtractionType.ElementDamage, ent.DamageManager);
                ent.DamageManager.HitCommanded = true;
            }
            else
                ent.DamageManager.HitCommanded = false;

            #endregion

            #region Conditional - Faint & Ground Hit

            // IsFainted is also set by BasicUpdate for dead or dying characters, so these always
            // enter Response mode, except during SlamDecay.
            if (ent.IsFainted || ent.IsDead)
            {
                if (!ent.IsProcessing(CharacterProcess.SlamDecay))
                    ent.SetState(ent.State, CharacterMode.Response);

                if (ent.OnGround && !ent.DamageManager.HitCommanded)
                {
                    // After the first ground contact, Gp regenerates at 3% of Grounding per unit
                    // of Delta, facing follows the back-hit flag, and any held object is dropped.
                    if (ent.DamageManager.HasHitGround)
                    {
                        ent.Status.Gp += ent.Status.Grounding * .03f * GameManager.Delta;
                        ent.Turn = ent.DamageManager.IsBackHit;
                        ent.ReleaseObject();
                    }
                    else
                    {
                        // On the first ground contact, a tumble happens for Bounce style, or for
                        // Tumble style above speed 15. Otherwise a sit-down happens if Gp is left.
                        // Either one clears the faint. HasHitGround is set in every case, so this
                        // choice is made once.
                        float _velocity = ent.VelocityHorizontal.Length();
                        if ((_velocity > 15f && ent.FallStyle == CharacterFallStyle.Tumble) ||
                            (ent.FallStyle == CharacterFallStyle.Bounce))
                        {
                            GameMechanics.TumbleCharacter(ent);
                            ent.IsFainted = false;
                        }
                        else if (ent.Status.Gp > 0f)
                        {
                            GameMechanics.SitDownCharacter(ent);
                            ent.IsFainted = false;
                        }
                        ent.DamageManager.HasHitGround = true;
                    }
                }
            }

            #endregion

            #region Conditional - Holding - Release Object

            // Held characters are kept only during Attack and Technique3 modes.
            if (ent.IsHoldingCharacter && ent.Mode != CharacterMode.Attack && ent.Mode != CharacterMode.Technique3)
                ent.ReleaseObject();

            #endregion
        }

        /// <summary>
        /// Starts world-driven transitions after the state update: ledge latch or climb, wall
        /// climbing, and entering or leaving water. Carrying an object cancels ledge readiness and
        /// blocks wall climbing.
        /// </summary>
        public static void UpdateWorldInteraction(Character ent, Scene scene)
        {
            // Check Carrying - Dettach Ledge Latch

            bool attached = false;
            if (ent.IsCarrying)
            {
                ent.CollidePack.IsLedgeLatchReady = false;
                attached = true;
            }

            // Begin Wall Latch

            if (IsLedgeGrabbingEnabled && ent.CollidePack.IsLedgeLatchReady && ent.InAir && ent.Velocity.Y < 0)
            {
                if (ent.Mode == CharacterMode.Standby && ent.State == CharacterState.Normal)
                {
                    if (Vector3.Dot((ent.CollidePack.LedgeLatchPosition - ent.Position) * new Vector3(1f, 0f, 1f), ent.TargetMoveForce) >= 0f)
                        GameCommand.CommandLedgeLatch(ent);
                }
                else if (ent.State == CharacterState.Climb)
                {
                    GameCommand.CommandLedgeClimb(ent);
                }
            }

            // Climb Up Wall

            if (!attached && ent.CollidePack.IsTouchingClimbWall && Data.ElapsedRealTime(ent.ClimbDisabledTimeStamp) > 250 &&
                ent.Mode == CharacterMode.Standby && ent.State == CharacterState.Normal)
                ent.SetState(CharacterState.Climb, CharacterMode.Standby);

            // Hit Water

            if (ent.Mode == CharacterMode.Standby)
            {
                // On Water Contact Hit
                if (ent.InWater)
                {
                    // Touching water in standby always forces Swim, and returning here skips the
                    // swim-recovery check below.
                    ent.SetState(CharacterState.Swim, CharacterMode.Standby);
                    return;
                }
                // Recover From Swim
                if (ent.State == CharacterState.Swim)
                {
                    // Swimming ends out of the water once on ground or after more than 30 of air
                    // time.
                    if (ent.OnGround || ent.ElapsedAirTime > 30)
                        ent.SetState(CharacterState.Normal, CharacterMode.Standby);
                }
            }
        }

        /// <summary>
        /// sender must be a Character: with any other object, ent is null and the first member
        /// access throws. A large negative impact after a long fall causes a fall and fall damage.
        /// Shorter landings only set the landing style. Throw damage is added on top whenever
        /// IsThrown is set.
        /// </summary>
        public static void UpdateHitGround(object sender, float impact)
        {
            // Do fall damage only if the impact goes past 50
            // after falling for more than 700 ms
            var ent = sender as Character;

            if (!ent.IsHeld)
            {
                if (impact < -50f && Data.ElapsedTime(ent.CollidePack.FallStartTimeStamp) > 700)
                {
                    GameMechanics.FallCharacter(ent, 0);
                    // Epic mode takes its fall-damage base from GameLogic; every other mode uses
                    // 60.
                    int damageBase = (GameSession.Mode == GameMode.Epic) ? GameLogic.FallDamage : 60;
                    GameMechanics.ManuallyDamageCharacter(ent, SubtractionType.FallBroken, damageBase,
                        true, true, false);
                }
                else if (ent.ElapsedAirTime > 100)
                {
                    ent.LandingStyle = CharacterLandStyle.Tumble;
                }
                else
                    ent.LandingStyle = CharacterLandStyle.Normal;
                
                if (ent.IsThrown)
                {
                    // Throw damage is 5 with no known attacker, or three times the latest
                    // attacker's AttackPower. For example, an AttackPower of 8 deals 24.
                    float damage = 5;
                    var attacker = ent.DamageManager.GetLatestCharacterAttacker();
                    if (attacker != null)
                        damage = attacker.Status.AttackPower * 3;
                    GameMechanics.ManuallyDamageCharacter(ent, SubtractionType.Throw, damage, ent.DamageManager.IsBackHit, false, false);
                    ent.IsThrown = false;
                }
            }
        }
        
        /// <summary>
        /// The order matters: BasicUpdate clears IsLatched and sets faint flags that UpdateStates
        /// reads, and UpdateWorldInteraction acts on the mode and state that UpdateStates has just
        /// settled.
        /// </summary>
        public static void UpdateCharacter(Character ent, Scene scene)
        {
            BasicUpdate(ent);
            UpdateStates(ent);
            UpdateWorldInteraction(ent, scene);
        }
    }
}
