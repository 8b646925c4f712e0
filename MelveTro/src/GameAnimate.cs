/*
 * Chooses, times and post-processes each character's animation on every update. UpdateAnimation
 * runs the per-character steps in order. AnimateCharacter maps the character's mode, state and
 * process to a CharacterAnimation. SetAnimation assigns it and sets playback speed, freezing and
 * attack timing, with AttackAnimation adding auto-aim roll. OverrideAnimation adds or clears the
 * carry-pose limb overrides, and the AnimationControl then advances and poses the character.
 * FinalizeAnimation steers the pupils, sways sheared limbs and rebuilds the matrix, but is
 * throttled by the shared UpdateCounter that UpdateAnimationFrameRate cycles.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Vulpine;
using Vulpine.Animation;
using Vulpine.Character;
using Vulpine.Entity;
using Vulpine.Level;
    
namespace MelveTro
{
    /// <summary>
    /// Handles most of the animation and display for characters in the game.
    /// </summary>
    public static class GameAnimate
    {
        /// <summary>The amount of animation updates since the last animation.</summary>
        public static int UpdateCounter;

        /// <summary>The maximum number of times a frame is updated before it is forced.</summary>
        private static int maxFrameRate = 5;

        /// <summary>
        /// Returns the Animation subclass belonging to the specified CharacterAnimation id.
        /// </summary>
        /// <param name="ent">The Character from which the CharacterAnimation enumerator is derived from.</param>
        /// <param name="id">The CharacterAnimation enumerator from which the Animation object is derived from.</param>
        /// <returns>The Animation subclass that is associated with the specified parameters.</returns>
        static Animation GetAnimation(Character ent, CharacterAnimation id)
        {
            // Indexes the character's AnimationSet by the enum's integer value, then uses that
            // entry's Name as the key into Main.Animations. The id must therefore be a valid index
            // into the set.
            return Main.Animations[ent.AnimationSet[(int) id].Name];
        }

        /// <summary>
        /// Sets the CharacterAnimation to be used according to the Character's current_State.
        /// </summary>
        public static void AnimateCharacter(ref Character ent, Scene scene, float delta)
        {
            // While locked, nothing is chosen and SetAnimation is skipped too, so the current
            // animation keeps its speed and freeze settings.
            if (ent.AnimationManager.IsAnimationLocked)
            {
                return;
            }

            CharacterAnimation animationID = ent.AnimationID;

            // Horizontal speed only, because multiplying by (1,0,1) zeroes Y. A velocity of (3,
            // -20, 4) gives 5, however fast the character falls.
            float xzSpeed = (ent.TrueVelocity * new Vector3(1, 0, 1)).Length();

            // Compared against xzSpeed further down to decide between walking and running.
            float levelSpeed = ent.Status.MoveSpeed;

            // Used whenever no branch below assigns an animation, for example Ground state with a
            // climb mode other than Plate or Pole.
            CharacterAnimation newAnimationType = CharacterAnimation.RestLeg;

            // Modes are tested as one chain, so only the first matching mode picks the animation.
            if (ent.Mode == CharacterMode.Roll)
            {
                newAnimationType = CharacterAnimation.AttackLeg;
            }
            else if (ent.Mode == CharacterMode.Rush)
            {
                newAnimationType = CharacterAnimation.ChargeLeg;
            }
            else if (ent.Mode == CharacterMode.Struck)
            {
                bool isFreshHit = false;

                // A hit less than 200 old by Data.ElapsedTime plays the injury flinch. Older hits
                // play a hurt cycle chosen by whether the damage manager reports retreating.
                if (Data.ElapsedTime(ent.DamageManager.DamageTimeStamp) < 200)
                {
                    newAnimationType = CharacterAnimation.InjureLeg;
                    isFreshHit = true;
                }
                else
                {
                    newAnimationType =
                        ent.DamageManager.IsRetreating ? CharacterAnimation.HurtLegBack : CharacterAnimation.HurtLeg;
                }

                // Being airborne overrides the ground choice: a fresh hit becomes InjureJump and
                // an older one FallJump.
                if (ent.InAir)
                {
                    newAnimationType = isFreshHit ? CharacterAnimation.InjureJump : CharacterAnimation.FallJump;
                }
            }
            else if (ent.Mode == CharacterMode.Faint)
            {
                // Faint mode without IsFainted assigns nothing, so RestLeg is used.
                if (ent.IsFainted)
                {
                    // Cases are checked in the order thrown, airborne and not held, held, then
                    // grounded. A thrown character uses the throw animation even while in the air.
                    if (ent.IsThrown)
                    {
                        newAnimationType = ent.DamageManager.IsBackHit
                                               ? CharacterAnimation.FaintThrowFrontLeg
                                               : CharacterAnimation.FaintThrowBackLeg;
                    }
                    else if (ent.InAir && !ent.IsHeld)
                    {
                        newAnimationType = ent.DamageManager.IsBackHit
                                               ? CharacterAnimation.FaintFallBackJump
                                               : CharacterAnimation.FaintFallForwardJump;

                        // A forward faint fall becomes a face-down fall when the fall style is
                        // Fall with horizontal speed above 10, or the style is Thrown. Because &&
                        // binds tighter than ||, the Thrown style qualifies at any speed.
                        if (newAnimationType == CharacterAnimation.FaintFallForwardJump &&
                            (xzSpeed > 10 && ent.FallStyle == CharacterFallStyle.Fall ||
                             ent.FallStyle == CharacterFallStyle.Thrown))
                        {
                            newAnimationType = CharacterAnimation.FallFaceJump;
                        }
                    }
                    else if (ent.IsHeld)
                    {
                        newAnimationType = !ent.DamageManager.IsBackHit
                                               ? CharacterAnimation.FaintHighLegHookOfferFront
                                               : CharacterAnimation.FaintHookOfferBack;
                    }
                    else
                    {
                        // If the character is still sliding (xzSpeed above 1) or landed less than
                        // 250 ago, it gets the low faint pose. Otherwise it gets the high pose.
                        if (!ent.IsHeld && (xzSpeed > 1 || ent.ElapsedGroundTime < 250))
                        {
                            newAnimationType = ent.DamageManager.IsBackHit
                                                   ? CharacterAnimation.FaintLegBack
                                                   : CharacterAnimation.FaintLegFront;
                        }
                        else
                        {
                            newAnimationType = ent.DamageManager.IsBackHit
                                                   ? CharacterAnimation.FaintHighLegFront
                                                   : CharacterAnimation.FaintHighLegBack;
                        }
                    }
                }
            }
            else if (ent.Mode == CharacterMode.Real)
            {
                // In Ground state this chain only picks climbing animations. Walking and standing
                // are chosen in the Air state branch below, through its OnGround check.
                if (ent.State == CharacterState.Ground)
                {
                    if (ent.ClimbMode == CharacterClimbMode.Plate)
                    {
                        // Multiplies velocity component-wise by the climb matrix's Right and Up
                        // vectors and compares the two lengths to tell sideways crawling from
                        // climbing.
                        Matrix m = ent.CollidePack.GetClimbMatrix(ent.CollidePack.ClimbTriangle);

                        bool horizontal = (ent.TrueVelocity * m.Right).Length() > (ent.TrueVelocity * m.Up).Length();

                        if (ent.TrueVelocity.Length() > 3.0f)
                        {
                            newAnimationType = horizontal
                                                   ? CharacterAnimation.RunCreepLeg
                                                   : CharacterAnimation.ClimbPlateLeg;
                        }
                        else if (
                            animationID == CharacterAnimation.RunCreepLeg ||
                            animationID == CharacterAnimation.ClimbPlateLeg)
                        {
                            newAnimationType = animationID;
                        }
                        else
                        {
                            newAnimationType = CharacterAnimation.ClimbPlateLeg;
                        }
                    }
                    else if (ent.ClimbMode == CharacterClimbMode.Pole)
                    {
                        // Takes the direction of the rail segment at ClimbRailIndex. When
                        // GameWorld.IsPoleBar rejects it, the character hangs along it with
                        // CarryPole.
                        bool vertical = GameWorld.IsPoleBar(ent.CollidePack.ClimbRail.GetLine(ent.CollidePack.ClimbRailIndex).GetDirection());

                        if (vertical)
                        {
                            newAnimationType = ent.TrueVelocity.Length() > 3.0f ? CharacterAnimation.ClimbPole : CharacterAnimation.UpPole;
                        }
                        else
                        {
                            newAnimationType = CharacterAnimation.CarryPole;
                        }
                    }
                }
                else if (ent.State == CharacterState.Hang)
                {
                    // Hangs still only when horizontal speed is at most 0.1 and the character is
                    // either not diving or moving downward. Any drift, or an upward dive, floats
                    // instead.
                    if (xzSpeed <= 0.1f && (ent.IsDiving == false || ent.Velocity.Y < 0))
                    {
                        newAnimationType = CharacterAnimation.HangLeg;
                    }
                    else
                    {
                        newAnimationType = CharacterAnimation.FloatLeg;
                    }
                }
                else if (ent.State == CharacterState.Air)
                {
                    // Counts as grounded when OnGround, and also during the first 30 of air time
                    // when no jump is active, so those moments still use the ground animations.
                    if (ent.OnGround ||
                        (ent.ElapsedAirTime < 30 && !ent.JumpOn))
                    {
                        // Landing less than 130 ago with any landing style other than None plays
                        // LandLeg ahead of every other ground animation.
                        bool hitGround = ent.ElapsedGroundTime < 130;

                        if (hitGround && ent.LandingStyle != CharacterLandStyle.None)
                        {
                            newAnimationType = CharacterAnimation.LandLeg;
                        }
                        else
                        {
                            // Standing means either no move force with the stick still for over
                            // 200, or horizontal speed below 0.05. Here && binds before ||.
                            bool standing = ent.TargetMoveForce == Vector3.Zero && ent.Control.Analog.ElapsedStillTime > 200 ||
                                            xzSpeed < 0.05f;

                            // Slides take priority over pre-attacks, which in turn take priority
                            // over rest, run and walk.
                            if (ent.CollidePack.IsOnSlide)
                            {
                                newAnimationType = CharacterAnimation.SlideLeg;
                            }
                            else if (ent.AttackManager.IsPreattacking)
                            {
                                newAnimationType = standing ? CharacterAnimation.PreattackLeg : CharacterAnimation.RunPreattackLeg;
                            }
                            else if (standing)
                            {
                                if (ent.IsHoldingWeapon)
                                {
                                    newAnimationType = CharacterAnimation.RestLegAttack;
                                }
                                else
                                {
                                    newAnimationType = CharacterAnimation.RestLeg;
                                }
                            }
                            else if (xzSpeed > levelSpeed * 0.8f || animationID == CharacterAnimation.RunLeg && xzSpeed > levelSpeed * 0.5f)
                            {
                                newAnimationType = CharacterAnimation.RunLeg;
                            }
                            else
                            {
                                newAnimationType = CharacterAnimation.WalkLeg;
                            }
                        }
                    }
                    else if (ent.CollidePack.HitAir == false)
                    {
                        if (ent.IsFlying)
                        {
                            // A flying character dives while A is pressed or while rising. It also
                            // keeps diving until the current DiveLeg has played through once, that
                            // is while PlayCount is below 1.
                            if (ent.Control.A.Pressed || ent.Velocity.Y > 0 ||
                                (animationID == CharacterAnimation.DiveLeg && ent.AnimationManager.PlayCount < 1))
                            {
                                newAnimationType = CharacterAnimation.DiveLeg;
                            }
                            else
                            {
                                newAnimationType = CharacterAnimation.FallLeg;
                            }
                        }
                        else if (ent.Velocity.Y > 0)
                        {
                            newAnimationType = CharacterAnimation.JumpLeg;
                        }
                        else
                        {
                            newAnimationType = CharacterAnimation.FallLeg;
                        }
                    }
                }
            }
            else if (ent.Mode == CharacterMode.Wind)
            {
                // The Weapon case assigns first, or leaves RestLeg when grounded and not fainted.
                // Weapon matches none of the cases in the chain that follows, so its choice
                // stands.
                if (ent.Process == CharacterProcess.Weapon)
                {
                    if (ent.IsFainted)
                    {
                        newAnimationType = ent.DamageManager.IsBackHit
                                               ? CharacterAnimation.FaintLegBack
                                               : CharacterAnimation.FaintLegFront;
                    }
                    else if (ent.State == CharacterState.Air)
                    {
                        newAnimationType = ent.InAir ? CharacterAnimation.JumpDropCarryLeg : CharacterAnimation.DropCarryLeg;
                    }
                }

                if (ent.Process == CharacterProcess.Catch)
                {
                    newAnimationType = ent.IsCarryingType ? CharacterAnimation.KickOverCarryLeg : CharacterAnimation.KickOverLeg;
                }
                else if (ent.Process == CharacterProcess.Kabedon)
                {
                    newAnimationType = CharacterAnimation.KabedonLeg;
                }
                else if (ent.Process == CharacterProcess.Nab)
                {
                    newAnimationType = ent.IsCarryingType ? CharacterAnimation.NabOverCarryLeg : CharacterAnimation.NabOverLeg;
                }
                else if (ent.Process == CharacterProcess.Deter)
                {
                    newAnimationType = CharacterAnimation.DeterLeg;
                }
                else if (ent.Process == CharacterProcess.Delay)
                {
                    newAnimationType = CharacterAnimation.DelayLeg;
                }
                else if (ent.Process == CharacterProcess.Proceed)
                {
                    newAnimationType = ent.DamageManager.IsBackHit ? CharacterAnimation.HitKickLeg : CharacterAnimation.HitLeg;
                }
                else if (ent.Process == CharacterProcess.Capture)
                {
                    newAnimationType = CharacterAnimation.CaptureLeg;
                }
                else if (ent.Process == CharacterProcess.Throw)
                {
                    newAnimationType = CharacterAnimation.Throw;
                }
                else if (ent.Process == CharacterProcess.Run)
                {
                    // The backward carry cycle is used when GetMovingBackwards is true. The
                    // negation only reorders the two results.
                    newAnimationType = !GameCharacter.GetMovingBackwards(ent) ? CharacterAnimation.CarryRunLeg : CharacterAnimation.CarryBackLeg;
                }
                else if (ent.Process == CharacterProcess.Creep)
                {
                    newAnimationType = GameCharacter.GetMovingBackwards(ent) ? CharacterAnimation.CreepBackLeg : CharacterAnimation.CreepLeg;
                }
                else if (ent.Process == CharacterProcess.Harm)
                {
                    newAnimationType = CharacterAnimation.Harm;
                }
                else if (ent.Process == CharacterProcess.Fetch)
                {
                    newAnimationType = CharacterAnimation.WholeLeg;
                }
                else if (ent.Process == CharacterProcess.Swoop)
                {
                    newAnimationType = CharacterAnimation.SwoopLeg;
                }
                else if (ent.Process == CharacterProcess.Heal)
                {
                    newAnimationType = CharacterAnimation.InjureLeg;
                }
                else if (ent.Process == CharacterProcess.Hold)
                {
                    newAnimationType = ent.InAir ? CharacterAnimation.JumpDropCarryLeg : CharacterAnimation.DropCarryLeg;
                }
                else if (ent.Process == CharacterProcess.Address)
                {
                    newAnimationType = CharacterAnimation.AddressLeg;
                }
            }

            // Reached on every unlocked update, so speed and timing are recomputed each time even
            // when the id has not changed.
            SetAnimation(ent, scene, newAnimationType);
        }

        /// <summary>
        /// Assigns an animation to the character and determines elements about the animation process foremost
        /// the status timer.
        /// </summary>
        /// <param name="ent">The Character to be animated.</param>
        /// <param name="animationID">The CharacterAnimation to be assigned to the character.</param>
        private static void SetAnimation(Character ent, Scene scene, CharacterAnimation animationID)
        {
            // A Null id leaves everything as it is, including Speed.
            if (animationID == CharacterAnimation.Null)
            {
                return;
            }

            float trueSpeed = ent.TrueSpeed;
            float xzSpeed = (ent.TrueVelocity * new Vector3(1, 0, 1)).Length();

            // Reset on every call so that ids without a speed rule below play at 1.
            ent.AnimationManager.Speed = 1.0f;

            // This reads the id that is still current, before ent.SetAnimation below. So the
            // horizontal draw offset is cleared on every update while DelayLeg plays, and once
            // more on the update that leaves it.
            if (ent.AnimationID == CharacterAnimation.DelayLeg)
            {
                ent.DrawOffset.X = 0.0f;
                ent.DrawOffset.Z = 0.0f;
            }

            // Gait speed scales with horizontal speed. At xzSpeed 6, a walk plays at 0.3 + 0.5 =
            // 0.8 and a run at 0.8 × 0.95 = 0.76.
            if (animationID == CharacterAnimation.WalkLeg ||
                (animationID == CharacterAnimation.RunLeg) ||
                (animationID == CharacterAnimation.HurtLegBack))
            {
                float offset = 1.0f;

                if (animationID == CharacterAnimation.RunLeg)
                {
                    offset = 0.95f;
                }

                ent.AnimationManager.Speed = (0.3f + xzSpeed/12.0f)*offset;

                // A Struck character in HurtLegBack plays the cycle reversed.
                if (ent.Mode == CharacterMode.Struck) ent.AnimationManager.Reversed = true;

                // On the first pass of a cycle with more than one frame, SetSpeedTimed(1.0f) is
                // applied in addition to the computed Speed.
                if (ent.AnimationManager.FirstPlay && ent.AnimationManager.FirstRound &&
                    ent.Animation.Frame.Count > 1)
                {
                    ent.AnimationManager.SetSpeedTimed(1.0f);
                }
            }
            else if (animationID == CharacterAnimation.RunPreattackLeg)
            {
                ent.AnimationManager.Speed = 0.3f + xzSpeed/12.0f;
            }
            else if (animationID == CharacterAnimation.CarryBackLeg || animationID == CharacterAnimation.CarryRunLeg)
            {
                // Math.Max makes 3.5 a floor. The formula only exceeds it above xzSpeed 37.2, so
                // carrying plays at 3.5 below that speed.
                ent.AnimationManager.Speed = Math.Max(3.5f, 0.4f + xzSpeed/12.0f);
            }
            else if (animationID == CharacterAnimation.CreepBackLeg || animationID == CharacterAnimation.CreepLeg)
            {
                // Floor of 3.0, exceeded only above xzSpeed 32.4.
                ent.AnimationManager.Speed = Math.Max(3.0f, 0.3f + xzSpeed/12.0f);
            }
            else if (animationID == CharacterAnimation.RestLeg || animationID == CharacterAnimation.RestLegAttack)
            {
                // The first rest cycle after the switch uses a timed speed of 0.7, and later
                // cycles play at speed 1.
                if (ent.AnimationManager.FirstRound && ent.AnimationManager.FirstPlay)
                {
                    ent.AnimationManager.SetSpeedTimed(0.7f);
                }
                else
                {
                    ent.AnimationManager.Speed = 1.0f;
                }
            }
            else if (animationID == CharacterAnimation.RunCreepLeg || animationID == CharacterAnimation.ClimbPlateLeg)
            {
                // After the first round and between frame boundaries, playback follows true speed,
                // so a speed of 8 plays at 2. In the first round or exactly on a boundary, it
                // plays at 2.
                if (ent.AnimationManager.FirstRound == false && ent.AnimationManager.FramePercent != 0)
                {
                    ent.AnimationManager.Speed = trueSpeed/4.0f;
                }
                else
                {
                    ent.AnimationManager.Speed = 2.0f;
                }
            }
            else if (animationID == CharacterAnimation.CarryPole)
            {
                if (ent.AnimationManager.FirstRound == false && ent.AnimationManager.FramePercent != 0)
                {
                    ent.AnimationManager.Speed = trueSpeed/4.0f;
                }
                else
                {
                    ent.AnimationManager.Speed = 2.0f;
                }

                // CarryPole is also clamped to the range 0 to 4, so a true speed of 24, which
                // would give 6, is capped at 4.
                ent.AnimationManager.Speed = MathHelper.Clamp(ent.AnimationManager.Speed, 0, 4.0f);
            }
            else if (animationID == CharacterAnimation.ClimbPole)
            {
                if (ent.AnimationManager.FirstRound == false && ent.AnimationManager.FramePercent != 0)
                {
                    // Same rule as plate climbing, but with divisor 6, so a true speed of 12 plays
                    // at 2.
                    ent.AnimationManager.Speed = trueSpeed/6.0f;
                }
                else
                {
                    ent.AnimationManager.Speed = 2.0f;
                }
            }
            else if (animationID == CharacterAnimation.FloatLeg)
            {
                // At true speed 5, FloatLeg plays at 1.3.
                ent.AnimationManager.Speed = 0.3f + trueSpeed/5.0f;
            }
            else if (animationID == CharacterAnimation.HangLeg)
            {
                // Plays at 1 for the first round, then slows to 0.6.
                ent.AnimationManager.Speed = ent.AnimationManager.FirstRound ? 1 : 0.6f;
            }
            else if (animationID == CharacterAnimation.DiveLeg)
            {
                ent.AnimationManager.Speed = 4;
            }
            else if (animationID == CharacterAnimation.SlideLeg)
            {
                ent.AnimationManager.Speed = 0.3f + trueSpeed / 10;
            }

            if (ent.Mode == CharacterMode.Wind)
            {
                if (ent.Process == CharacterProcess.Swoop)
                {
                    // Swoop is marked hard-frozen while less than 0.05 seconds have passed since
                    // ProcessTimeStamp.
                    ent.AnimationManager.IsFrozenHard = Data.ElapsedSeconds(ent.ProcessTimeStamp) < 0.05f;
                }
                else if (ent.Process == CharacterProcess.Weapon)
                {
                    ent.AnimationManager.FrozenEnd = true;
                }
                else if (ent.Process == CharacterProcess.Nab)
                {
                    ent.AnimationManager.FrozenEnd = true;
                }
            }

            // The checks below read ent.AnimationID after this call, rather than the animationID
            // argument.
            ent.SetAnimation(animationID, Main.Animations);

            if (ent.AnimationID == CharacterAnimation.AttackLeg)
            {
                // The attack's base timed speed is multiplied by a debug adjustment, the global
                // MasterAttackSpeed and a per-stage modifier, then divided by the character's
                // attack speed. For example, base 0.5 with adjustments of 1, a strike modifier of
                // 0.8 and attack speed 2 gives 0.2.
                Attack att = ent.AttackManager.CurrentAttack;

                float timed = att.Animation.SpeedTimed;
                int hard = 0;

                // Runs before the frame stage is read and sets roll, FrozenEnd and the loop start
                // for the attack.
                AttackAnimation(ent, scene);

                timed *= Debug.GetAttackSpeedAdjustment(ent.AttackManager.AttackType)*GameStats.MasterAttackSpeed;

                // The stage comes from the current frame. Frames with any other stage keep hard at
                // 0 and get no stage modifier.
                switch (ent.AnimationManager.Animation.Frame[ent.AnimationManager.FrameIndex].AttackStage)
                {
                    case FrameAttackStage.Windup:
                        {
                            timed *= att.WindupDurationMod;
                            break;
                        }
                    case FrameAttackStage.Strike:
                        {
                            hard = att.ChargeDuration;
                            timed *= att.StrikeDurationMod;
                            break;
                        }
                    case FrameAttackStage.Lag:
                        {
                            hard = att.HangDuration;
                            timed *= att.LagDurationMod;
                            break;
                        }
                }

                // Only on a stage's first frame is the hard freeze set. It lasts while less than
                // ChargeDuration (Strike) or HangDuration (Lag) has passed since the frame
                // started, and with hard 0 the freeze is off.
                if (ent.AnimationManager.IsAttackStageStartFrame)
                {
                    ent.AnimationManager.IsFrozenHard = Data.ElapsedTime(ent.AnimationManager.FrameStartTimeStamp) < hard;
                }

                timed /= ent.Status.AttackSpeed;

                // A result of zero or less keeps the Speed set above instead of a timed speed.
                if (timed > 0) ent.AnimationManager.SetSpeedTimed(timed);
            }
            else if (ent.AnimationID == CharacterAnimation.ChargeLeg)
            {
                // The charge stops on its last frame. When an attack is initiating, the timed
                // speed is divided by attack speed (1.5 gives 0.2); otherwise it is 0.45.
                ent.AnimationManager.FrozenEnd = true;

                if (ent.AttackManager.IsInitiatingAttack)
                {
                    ent.AnimationManager.SetSpeedTimed(0.3f/ent.Status.AttackSpeed);
                }
                else
                {
                    ent.AnimationManager.SetSpeedTimed(0.45f);
                }
            }
            else
            {
                // Other animations take their timing and looping from the character's AnimationSet
                // entry. A SpeedTimed of 0 keeps the Speed from above, and this FrozenEnd
                // assignment replaces the one made for Wind processes earlier.
                float timed = ent.AnimationSet[(int) animationID].SpeedTimed;

                ent.AnimationManager.FrozenEnd = !ent.AnimationSet[(int) animationID].IsLooped;

                if (timed != 0)
                {
                    ent.AnimationManager.SetSpeedTimed(timed);
                }
            }

            // In the first round of NabOverLeg, the character is turned when it is right-handed
            // and false-facing, or not right-handed and not false-facing.
            if (animationID == CharacterAnimation.NabOverLeg && ent.AnimationManager.FirstRound &&
                ((ent.Handeness == Handedness.Right) == ent.IsFalseFacing))
            {
                GameCharacter.TurnCharacter(ent);
            }
        }

        /// <summary>
        /// Calculates the roll of the character while attacking to face the nearest enemy, if in range.
        /// </summary>
        private static void AttackAnimation(Character ent, Scene scene)
        {
            // Auto-targeted attacks take manual control of roll and look for the nearest enemy
            // within 800 among scene.Characters.
            if (ent.AttackManager.Attack.IsAutoTargeted)
            {
                ent.AnimationManager.ManualRoll = true;

                Entity nearestThreat = GameInteraction.GetNearestEnemy(ent, scene.Characters, 800.0f);

                // Starts from the manager's master angle, negated for left-facing characters,
                // which is kept when no enemy qualifies.
                float lockedAngle = ent.AnimationManager.MasterAngleTarget;
                float rollTarget = ent.Roll;

                if (ent.IsDirectLeft) lockedAngle *= -1.0f;

                if (nearestThreat != null)
                {
                    // Only an enemy in front counts: the dot product with the direction from the
                    // enemy to the character is negative when the enemy lies ahead.
                    if (Vector3.Dot(ent.MatrixForward, Data.Normalize(ent.Position - nearestThreat.Position)) < 0)
                    {
                        Cube cube = nearestThreat.Bound;

                        Vector3 distanceXYZ = cube.Center - ent.Bound.Center;

                        // The angle to the enemy's bound centre in the character's vertical plane.
                        // The horizontal offset along the Right axis is paired with the vertical
                        // offset, negated, converted to an angle and shifted by 90.
                        lockedAngle =
                            Data.ToAngle(
                                Vector2.Normalize(
                                    -new Vector2(
                                        distanceXYZ.X*ent.Matrix.Right.X + distanceXYZ.Z*ent.Matrix.Right.Z,
                                        distanceXYZ.Y
                                        ))) + 90;

                        if (ent.Direct == Direct.Left)
                        {
                            lockedAngle += 180;
                        }
                    }
                }

                // Roll only changes while the animation is not frozen. It turns toward the locked
                // degree at 2.5 times GameManager.Delta and is then clamped to 27 degrees either
                // side of the oriented master angle.
                if (ent.AnimationManager.Frozen == false)
                {
                    Data.TargetRotation(ref rollTarget, Data.GetLockedDegree(lockedAngle), true, GameManager.Delta * 2.5f);

                    float targetAngle = Data.GetOrientedDegree(ent.AnimationManager.MasterAngleTarget, rollTarget);

                    rollTarget = MathHelper.Clamp(rollTarget, (targetAngle - 27.0f), (targetAngle + 27.0f));

                    ent.Roll = rollTarget;
                }
            }

            // Attack animations stop on their last frame unless the attack loops, in which case
            // LoopStartIndex is set to the attack's LoopingFrame.
            ent.AnimationManager.FrozenEnd = true;

            if (ent.AttackManager.Attack.IsLooped)
            {
                ent.AnimationManager.FrozenEnd = false;

                ent.AnimationManager.LoopStartIndex = ent.AttackManager.Attack.LoopingFrame;
            }
        }
        
        /// <summary>
        /// Gives a carried-object pose when the character holds an object, is not picking it up,
        /// carries it as a carrying type, is not nabbing, and is not doing a weapon attack in Roll
        /// mode.
        /// </summary>
        public static void OverrideAnimation(Character character)
        {
            // Stays false unless every carry condition passes. In that case the whole OverrideList
            // is cleared at the end.
            bool holdAccepted = false;

            if (character.HoldingObject != null && !character.IsPickingUp && character.IsCarryingType)
            {
                if (!character.IsProcessing(CharacterProcess.Nab))
                {
                    if (!(character.Mode == CharacterMode.Roll && character.AttackManager.Attack.IsWeaponAttack))
                    {
                        // Arm and head overrides follow the negated master angle. With
                        // MasterAngleTarget 20, the left arm gets 170, the head -32 and, in Real
                        // mode, the right arm -25.
                        float interpolationY = -character.AnimationManager.MasterAngleTarget;

                        // Only Real mode overrides the right arm. Every carry pose overrides the
                        // left arm, arm length, collapse and head.
                        if (character.Mode == CharacterMode.Real)
                        {
                            character.AnimationManager.AddOverride(LimbFunc.RightArmPosition, 0, -5 + (interpolationY));
                        }

                        character.AnimationManager.AddOverride(LimbFunc.LeftArmPosition, 0, 180 + (interpolationY / 2));
                        character.AnimationManager.AddOverride(LimbFunc.LeftArmPosition, 1, 180 + (interpolationY / 2));

                        character.AnimationManager.AddOverride(LimbFunc.ArmsLength, 0, 0);
                        character.AnimationManager.AddOverride(LimbFunc.ArmsLength, 1, 0);

                        character.AnimationManager.AddOverride(LimbFunc.ArmsCollapse, 0, 0);
                        character.AnimationManager.AddOverride(LimbFunc.ArmsCollapse, 1, 0);
            
                        character.AnimationManager.AddOverride(LimbFunc.Head, 0, -12 + (interpolationY));
                        holdAccepted = true;
                    }
                }
            }

            if (holdAccepted == false)
            {
                character.AnimationManager.OverrideList.Clear();
            }
        }

        /// <summary>
        /// One animation step per character: choose and configure the animation, set or clear
        /// overrides, advance the controller by delta, apply frame turns and flips, then pose the
        /// character. UpdateAnimationControl runs after AnimateCharacter, so it advances with the
        /// id and speed chosen on this update.
        /// </summary>
        public static void UpdateAnimation(Character character, Scene scene, float delta)
        {
            AnimationControl anim = character.AnimationManager;

            AnimateCharacter(ref character, scene, delta);
            OverrideAnimation(character);
            anim.UpdateAnimationControl(delta);

            // A frame's turn and flip flags take effect only on the update when that frame
            // finishes, and not while frozen or under manual direction.
            if (anim.FinishedFrame && !anim.Frozen && !anim.ManualDirection)
            {
                if (anim.FrameIsTurned)
                {
                    character.ChangeTurn(true);
                }

                if (anim.FrameIsFlipped)
                {
                    character.ChangeDirect(true);
                }
            }

            anim.AnimateCharacter(character);
        }

        /// <summary>
        /// Visual pass after the animation step: pupil direction, limb shear sway, then matrix
        /// rebuild and render time stamp. It is skipped on throttled ticks, and for characters
        /// outside the view frustum when the game is offline.
        /// </summary>
        public static void FinalizeAnimation(Character character, float delta)
        {
            AnimationControl anim = character.AnimationManager;

            bool updateAnimation = UpdateCounter < maxFrameRate;

            if (!character.InFrustum && !GameNetwork.IsOnline)
            {
                updateAnimation = false;
            }

            if (updateAnimation)
            {
                Vector3 inputDirection = Vector3.Zero;

                bool calcHeadRoll = false;

                // In Real mode with move input, the eye direction starts from the move force.
                // Horizontal velocity above 2 replaces it when airborne, or when the velocity runs
                // with the input rather than against it.
                if (character.Mode == CharacterMode.Real && character.TargetMoveForce != Vector3.Zero)
                {
                    if (character.TargetMoveForce != Vector3.Zero)
                    {
                        inputDirection = Data.Normalize(character.TargetMoveForce);
                        calcHeadRoll = true;
                    }

                    Vector3 xzVelocity = new Vector3(character.TrueVelocity.X, 0, character.TrueVelocity.Z);

                    if (xzVelocity.Length() > 2)
                    {
                        if (character.InAir || Vector3.Dot(inputDirection, xzVelocity) > 0)
                        {
                            inputDirection = Data.Normalize(xzVelocity);
                            calcHeadRoll = true;
                        }
                    }
                }

                Vector3 realVelocity = character.TrueVelocity;
                float realSpeed = realVelocity.Length();

                // Speeds below 1.5 count as zero, so small movement gives the limb shear no
                // velocity.
                if (realSpeed < 1.5f)
                {
                    realSpeed = 0;
                }

                // Rotates world vectors about Y by the negative yaw, so their X and Z are measured
                // in the character's own facing frame.
                Matrix matTrans = Matrix.CreateRotationY(MathHelper.ToRadians(-character.Yaw));
                Matrix matSpeed = Matrix.CreateRotationY(MathHelper.ToRadians(-character.Yaw));

                Vector3 inputVelocity = Vector3.Transform(realVelocity, matTrans);
                // Only non-zero velocity is normalised.
                if (inputVelocity != Vector3.Zero) inputVelocity.Normalize();

                Vector3 inputVectorForce = Vector3.Transform(inputDirection, matSpeed);

                // Snaps the local input to steps of 0.25, so 0.6 becomes 0.5.
                inputVectorForce.X = Data.NearestMultiple(inputVectorForce.X, 0.25f);
                inputVectorForce.Z = Data.NearestMultiple(inputVectorForce.Z, 0.25f);

                inputVectorForce.Y = inputVelocity.Y;

                // During attacks the eyes aim down and toward the attack's original side: Y is
                // -0.7 and X is -1 or 1.
                if (character.Mode == CharacterMode.Roll)
                {
                    inputVectorForce.Y = -0.7f;
                    inputVectorForce.X = character.AttackManager.OriginalDirection == Direct.Left ? -1 : 1;
                    calcHeadRoll = true;
                }

                Vector2 vectorCoord = anim.AutoPupilCoord;

                // Pupil X follows the input when sideways motion dominates forward motion.
                // Otherwise it rests at 0.3 toward the facing side.
                if (calcHeadRoll)
                {
                    if (Data.Positive(inputVectorForce.X) > Data.Positive(inputVectorForce.Z))
                    {
                        vectorCoord.X = inputVectorForce.X;
                    }
                    else
                    {
                        vectorCoord.X = character.Direct == Direct.Right ? 0.3f : -0.3f;
                    }
                }

                // Grounded or floating characters look down at -0.8. Otherwise pupil Y follows
                // vertical motion, capped at 0.7.
                if (character.OnGround || character.CollidePack.IsFloating)
                {
                    vectorCoord.Y = -0.8f;
                }
                else
                {
                    vectorCoord.Y = inputVectorForce.Y;
                }

                if (vectorCoord.Y > 0.7f)
                {
                    vectorCoord.Y = 0.7f;
                }

                // Moves the stored pupil coordinate toward the target by a step of delta, so the
                // eyes ease rather than jump.
                Data.Target(ref anim.AutoPupilCoord, vectorCoord, delta);

                // Limbs with sheared vertices sway. Velocity sets a target bounded by Data.Lock
                // with range 25 and scaled by ShearPercent, and momentum chases it. Each time
                // Data.Target returns true, the target is scaled by ShearBounce and negated, so
                // with bounce 0.5 a target of 10 becomes -5 and then 2.5.
                foreach (Limb limb in character.Limbs)
                {
                    if (limb.HasShearedVerts)
                    {
                        float vel = realSpeed;

                        if (limb.IsAbsorbentMaterial)
                        {
                            // Absorbent limbs swing harder when wet. At WetPercent 1, velocity
                            // rises by half, for example from 4 to 6.
                            vel += vel*character.WetPercent*0.5f;
                        }
                        
                        float range = 25;
                        // The step rate on each axis is half the target's magnitude, taken before
                        // the targets are updated below.
                        Vector2 mom = Data.Positive(limb.ShearTarget*0.5f);
                        Vector3 tar = vel*inputVelocity*2;

                        // A new target replaces the old one only when it is larger in magnitude. A
                        // stronger push restarts the swing, while weaker motion lets the existing
                        // oscillation die down.
                        if (Data.Positive(tar.X) > Data.Positive(limb.ShearTarget.X))
                        {
                            limb.ShearTarget.X = tar.X;
                            Data.Lock(ref limb.ShearTarget.X, range);
                            limb.ShearTarget.X *= limb.ShearPercent;
                        }

                        // Y combines vertical motion with half the forward motion, and the forward
                        // part always pulls Y downward.
                        if (new Vector2(tar.Y, tar.Z*.5f).Length() > Data.Positive(limb.ShearTarget.Y))
                        {
                            limb.ShearTarget.Y = tar.Y - Data.Positive(tar.Z*.5f);
                            Data.Lock(ref limb.ShearTarget.Y, range);
                            limb.ShearTarget.Y *= limb.ShearPercent;
                        }

                        if (Data.Target(ref limb.ShearMomentum.X, limb.ShearTarget.X, mom.X*delta))
                        {
                            limb.ShearTarget.X *= limb.ShearBounce;
                            limb.ShearTarget.X *= -1;
                        }

                        if (Data.Target(ref limb.ShearMomentum.Y, limb.ShearTarget.Y, mom.Y*delta))
                        {
                            limb.ShearTarget.Y *= limb.ShearBounce ;
                            limb.ShearTarget.Y *= -1;
                        }
                    }
                }
            }
            
            // The matrix rebuild and render time stamp are throttled in the same way as the work
            // above.
            if (updateAnimation)
            {
                character.UpdateMatrix();

                anim.RenderTimeStamp = Data.GetTime();
            }
        }

        /// <summary>
        /// Cycles the shared counter 0, 1, up to maxFrameRate, then back to 0. While smooth
        /// animation is enabled, the counter is left unchanged.
        /// </summary>
        public static void UpdateAnimationFrameRate()
        {
            if (!Debug.IsAnimationSmooth)
            {
                if (UpdateCounter >= maxFrameRate)
                {
                    UpdateCounter = 0;
                }
                else
                {
                    UpdateCounter++;
                }
            }
        }
    }
}
