/*
 * Runs per-frame character movement physics. UpdatePhysics builds a PhysicsPack of forces and
 * frictions from the character's mode and status effects, and BasicPhysics steers the velocity
 * toward the input and applies gravity. EditVelocity then adjusts the vertical speed and handles
 * wall slams, and a slide step projects the motion along sloped floors. Each step writes into the
 * entity's Velocity in place, so the order of the calls matters.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Vulpine;
using Vulpine.Character;
using Vulpine.Entity;
namespace MelveTro
{
    public static class GamePhysics
    {
        public const float DefaultGravityAccel = 1.75f;
        public class PhysicsPack
        {
            /// <summary>
            /// Vertical target velocity, which defaults to GameManager.Gravity.
            /// </summary>
            public Vector3 Force = GameManager.Gravity;
            /// <summary>
            /// X and Z give the horizontal steering rate, and Y is the rate at which vertical speed
            /// moves toward Force.Y.
            /// </summary>
            public Vector3 Acceleration = new Vector3(.25f, DefaultGravityAccel, .25f);

            public Vector3 TargetVelocity;
            public float TopMoveSpeed;
            /// <summary>
            /// Maps Acceleration X and Z onto a Vector2's X and Y.
            /// </summary>
            public Vector2 HorizontalAcceleration
            {
                get
                {
                    return new Vector2(Acceleration.X, Acceleration.Z);
                }
                set
                {
                    Acceleration.X = value.X;
                    Acceleration.Z = value.Y;
                }
            }
            public float WalkAcceleration = 1f;

            public float AirMovementForce = .3f;

            public float GroundFriction = 1f;
            public float AirFriction = .02f;
        }
        public static void BasicPhysics(Entity ent, PhysicsPack pack)
        {
            Vector3 movement = pack.TargetVelocity;
            float roughness = pack.GroundFriction;
            float gracefulness = pack.AirFriction;

            Vector3 velocity = ent.Velocity;
            velocity.Y = 0;

            Vector3 target = Data.Normalize(movement);

            if (!ent.OnGround && !ent.InWater)
            {
                // In the air, the horizontal rate becomes AirMovementForce, and air friction first
                // pulls the whole velocity toward zero.
                pack.HorizontalAcceleration = Vector2.One * pack.AirMovementForce;

                Data.Target(ref ent.Velocity, Vector3.Zero, Vector3.One * gracefulness);
                velocity = new Vector3(ent.Velocity.X, 0, ent.Velocity.Z);

                // If the entity already moves faster on an axis than the input asks for, that axis
                // gets no push, so input in the air never slows down existing momentum.
                if (Data.Positive(movement.X) < Data.Positive(ent.Velocity.X))
                {
                    pack.Acceleration.X = 0;
                }
                if (Data.Positive(movement.Z) < Data.Positive(ent.Velocity.Z))
                {
                    pack.Acceleration.Z = 0;
                }
                Data.Target(ref velocity, movement, new Vector3(pack.Acceleration.X, 0, pack.Acceleration.Z));
            }
            else if (movement != Vector3.Zero)
            {
                if (Vector3.Dot(velocity, movement) > 0)
                {
                    // Input that agrees with the current motion blends in slowly. With
                    // WalkAcceleration 1 that is about 3.7% per step.
                    velocity = Vector3.Lerp(velocity, movement, pack.WalkAcceleration / 27);
                }
                else
                {
                    // Reversing or turning sharply blends at 16% per step, scaled by ground
                    // friction.
                    velocity = Vector3.Lerp(velocity, movement, roughness * .16f);
                }
                // The velocity is turned toward the input direction at 1/1.2 of its current speed.
                // The weight drops as the directions line up and as friction rises, so
                // well-aligned motion is barely redirected.
                velocity = Vector3.Lerp(velocity, velocity.Length() / 1.2f * target, 1 - Data.Positive(Vector3.Dot(Data.Normalize(velocity),
                    Data.Normalize(movement))) * roughness);
            }
            else
            {
                // With no input on the ground, speed decays by 16% per step at full friction.
                velocity = Vector3.Lerp(velocity, Vector3.Zero, roughness * .16f);
            }

            ent.Velocity = new Vector3(velocity.X, ent.Velocity.Y, velocity.Z);

            Data.Target(ref ent.Velocity.Y, pack.Force.Y, pack.Acceleration.Y);

            // Small leftover speeds are snapped to zero on axes with no input. The horizontal
            // threshold is half the ground friction.
            if (movement.X == 0 && MathHelper.Distance(ent.Velocity.X, 0.0f) < roughness / 2)
            {
                ent.Velocity.X = 0;
            }

            if (movement.Y == 0 && MathHelper.Distance(ent.Velocity.Y, 0.0f) < .1f)
            {
                ent.Velocity.Y = 0;
            }

            if (movement.Z == 0 && MathHelper.Distance(ent.Velocity.Z, 0.0f) < roughness / 2)
            {
                ent.Velocity.Z = 0;
            }
        }
        public static void UpdatePhysics(Character ent)
        {
            // Characters that follow an event path get no physics.
            if (ent.EventManager.EventPath != null)
            {
                return;
            }
            // While the velocity lock is active, only gravity changes the velocity. The lock is
            // cleared once its end time has passed.
            if (ent.VelocityLockEndTime != null)
            {
				//Always alow gravity
				ent.Velocity.Y -= DefaultGravityAccel;

                if (ent.VelocityLockEndTime < Data.GetTime())
                {
                    ent.VelocityLockEndTime = null;
                }
                return;
            }
            Vector3 movement = ent.Status.MoveSpeed * ent.TargetMoveForce;

            PhysicsPack pack = new PhysicsPack();
            pack.TargetVelocity = movement;
            pack.TopMoveSpeed = ent.Status.MoveSpeed;
            // Vertical acceleration is raised to 2.1 from 1.75.
            pack.Acceleration.Y *= 1.2f;

            // Holding jump, or releasing it less than .025 s ago, counts as held, but only in the
            // Balanced, ForceFirst and Flight modes.
            bool jumpIsOn = (ent.Mode == CharacterMode.Balanced || ent.Mode == CharacterMode.ForceFirst || ent.Mode == CharacterMode.Flight) 
                && (ent.JumpOn || Data.ElapsedSeconds(ent.JumpReleaseTimeStamp) < .025f);
                //Damp gravity
            if (jumpIsOn && ent.Velocity.Y > 0)
            {
                // While rising with jump held, the rate halves to 1.05, so the arc goes higher.
                pack.Acceleration.Y *= .5f;
            }
            if (ent.IsFlying && ent.Velocity.Y < 0)
            {
                //POWER CONTROL UP!
                if (ent.JumpOn)
                {
                    pack.Acceleration.Y /= 1.5f;
                }
                //But defualt gravity pull is damp
                pack.Acceleration.Y /= 2;

                //Lets compensate for not having gravity as much when it comes to horzantal walk
                pack.AirMovementForce = .7f;
                pack.AirFriction = pack.GroundFriction / 2;
            }
            if (ent.IsFainted && ent.TrueVelocity.Length() > 1)
            {
                // Friction multipliers stack. For example, Bouncy together with OilSkin leaves 1 ×
                // .4 × .3 = .12.
                pack.GroundFriction *= .4f;
            }
            if (ent.IsProcessing(CharacterProcess.Bouncy))
            {
                pack.GroundFriction *= .4f;
            }
            if (ent.IsProcessing(CharacterProcess.Faint))
            {
                pack.GroundFriction *= .3f;
            }
            if (ent.IsProcessing(CharacterProcess.OilSkin))
            {
                pack.GroundFriction *= .3f;
            }
            if (ent.IsProcessing(CharacterProcess.Ghost))
            {
                pack.GroundFriction *= .1f;
            }


            // EditVelocity has to run after BasicPhysics, because it overwrites the vertical speed
            // that BasicPhysics just set.
            BasicPhysics(ent, pack);

            //Some small adjustments to make the gameplay feel better
            EditVelocity(ent, pack);

            if (ent.CollidePack.IsOnSlide && ent.Velocity.Y < 0)
            {
                float maxVel = 50;

                // The velocity is projected onto the floor plane and any upward part is dropped,
                // so falling onto a slide turns into sliding down it, capped at speed 50.
                Plane plane = new Plane(ent.CollidePack.FloorNormal, 0);
                Vector3 test = ent.TrueVelocity + ent.Velocity * .05f; //forward
                Vector3 pVel = test - MathGeo.SignedDistanceToPlane(plane, test) * plane.Normal;

                if (pVel.Y > 0)
                {
                    //Do not reflect horizantal movement! Ever!
                    pVel.Y = 0;
                }

                ent.Velocity = (pVel.SetLength(Math.Min(maxVel, pVel.Length())));
            }


            
        }

        private static void EditVelocity(Character ent, PhysicsPack pack)
        {
            if (ent.CollidePack.OnGround && ent.Velocity.Y <= 0)
            {
                // A grounded character that is not rising is held at 70% of Force.Y, which keeps
                // it pressed to the floor.
                ent.Velocity.Y = pack.Force.Y * .7f;
            }

            //Normally when this is a problem they'll be "InAir" but thier velocity will be 
            //neglegable. At least force enough to be stuck in a wall
            if (ent.CollidePack.HitAir && ent.Velocity.Y <= 0)
            {
                ent.Velocity.Y = pack.Force.Y * .2f;
            }

            Vector3 trueForce = ent.TrueVelocity * new Vector3(1, 0, 1);
            if (ent.IsThrown || ent.ElapsedAirTime > 500)
            {
                
                if (ent.Holder == null && ent.InAir && ent.CollidePack.IsBoundTouchingWall
                        && ent.IsFainted && trueForce.Length() > 3)
                {
                    // A negative dot means the flattened motion points into the wall.
                    float dot = Vector3.Dot(Vector3.Normalize(trueForce), ent.CollidePack.BoundWallNormal);

                    if (dot < 0)
                    {
                        GameSound.PlaySound("Punch", ent.Position);
                        GameMechanics.WallSlam(ent, ent.CollidePack.BoundWallNormal * new Vector3(1, .3f, 1));

                        // Below -.5 the hit is within about 60° of head-on. That clears the thrown
                        // state and sets whether the back struck the wall.
                        if (dot < -.5f)
                        {
                            ent.IsThrown = false;
                            ent.DamageManager.IsBackHit = GameCharacter.GetLockedDirection(ent.Direct, ent.Turn, ent.Yaw).DirectionMatch(ent.CollidePack.BoundWallNormal);
                        }
                    }
                }
            }
        }

    }
}
