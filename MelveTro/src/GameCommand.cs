/*
 * Turns a character's chosen action into state changes: each Command method starts the matching
 * process, jump, dodge or attack on the Character, then records which command ran and when through
 * SetCommand. The lower-level helpers Jump, Fly, Dodge and ReleaseClimb change velocity and flags
 * directly and never call SetCommand; CommandJump and CommandDodge call Jump and Dodge first and
 * record afterwards. JumpMech is shared by the floor Jump and by Fly.
 */
using System;
using System.Linq;
using Vulpine;
using Microsoft.Xna.Framework;
using Vulpine.Character;
using Vulpine.Entity;

namespace MelveTro
{
    /// <summary>
    /// Class GameCommand
    /// Check Character object to see more on command types
    /// </summary>
    public static class GameCommand
    {
        /// <summary>
        /// Records Attacking before GameAttack.Attack runs, so LastCommand already reads Attacking
        /// during the attack.
        /// </summary>
        public static void CommandAttack(Character ent, AttackID attackID)
        {
            SetCommand(ent, CharacterCommand.Attacking);
            GameAttack.Attack(ent, attackID);
        }

        public static void CommandDefend(Character ent)
        {
            ent.SetState(CharacterState.Void, CharacterMode.Defense);
            SetCommand(ent, CharacterCommand.Defending);
        }

        public static void CommandGetup(Character ent)
        {
            ent.IsFainted = false;
            ent.SetProcess(CharacterState.Void, CharacterProcess.GetUp);
            SetCommand(ent, CharacterCommand.GetUpping);
        }

        public static void CommandJump(Character ent)
        {
            Jump(ent);
            SetCommand(ent, CharacterCommand.Jumping);
        }

        public static void CommandWallJump(Character ent, Vector3 wallJumpVector)
        {
            // Stores the wall-jump direction before starting the WallJump process, and clears
            // OnGround so the character counts as airborne from this call on.
            ent.CollidePack.WallJumpVector = wallJumpVector;
            ent.SetProcess(CharacterState.Void, CharacterProcess.WallJump);
            ent.CollidePack.OnGround = false;
            SetCommand(ent, CharacterCommand.WallJumping);
        }

        public static void CommandDodge(Character ent)
        {
            Dodge(ent);
            SetCommand(ent, CharacterCommand.Dodging);
        }

        public static void CommandObjectPickup(Character ent)
        {
            ent.SetProcess(CharacterState.Void, CharacterProcess.Pickup);
            SetCommand(ent, CharacterCommand.Pickup);
        }

        public static void CommandObjectRelease(Character ent)
        {
            ent.ReleaseObject();
            SetCommand(ent, CharacterCommand.ObjectRelease);
        }

        public static void CommandObjectThrow(Character ent)
        {
            ent.SetProcess(CharacterState.Void, CharacterProcess.Pickup2);
            SetCommand(ent, CharacterCommand.ObjectThrow);
        }

        public static void CommandLedgeLatch(Character ent)
        {
            GameSound.PlaySound("Land", ent.Position);
            ent.SetProcess(CharacterState.Void, CharacterProcess.Ledge);
            SetCommand(ent, CharacterCommand.LedgeLatching);
        }

        public static void CommandLedgeClimb(Character ent)
        {
            ent.SetProcess(CharacterState.Void, CharacterProcess.LedgeUp);
            SetCommand(ent, CharacterCommand.LedgeClimbing);
        }

        public static void CommandSwimUp(Character ent)
        {
            // Only records SwimUp; no velocity or process changes here.
            SetCommand(ent, CharacterCommand.SwimUp);
        }

        /// <summary>
        /// Overwrites the previous command and stamps it with Data.GetTime(), so only the latest
        /// command and its time are kept.
        /// </summary>
        private static void SetCommand(Character ent, CharacterCommand command)
        {
            ent.LastCommand = command;
            ent.LastCommandTimeStamp = Data.GetTime();
        }

        public static void ReleaseClimb(Character ent)
        {
            // Stamps the release time, resets state, stops all motion and clears the latched and
            // flying flags; unlike the Command methods, it records no command.
            ent.ClimbDisabledTimeStamp = Data.GetTime();
            ent.ResetState();
            ent.Velocity = Vector3.Zero;
            ent.IsLatched = false;
            ent.IsFlying = false;
        }

        /// <summary>
        /// Sets vertical speed to the given value and, only when the movement input points against
        /// the floor normal, adds the normal's horizontal part.
        /// </summary>
        private static void JumpMech(Character ent, float velocity)
        {
            var moveForce = ent.TargetMoveForce;
            ent.JumpOn = true;


            ent.Velocity.Y = velocity;
            // That push is scaled by Data.Positive of the input and by half of JumpHeight capped
            // at 10: JumpHeight 12 gives 6, and JumpHeight 30 gives 10.
            if (Vector3.Dot(moveForce, ent.CollidePack.FloorNormal) < 0)
                ent.Velocity += new Vector3(ent.CollidePack.FloorNormal.X, 0, ent.CollidePack.FloorNormal.Z) *
                                Data.Positive(moveForce) * Math.Min(10, ent.Status.JumpHeight * 0.5f);
        }

        public static void Jump(Character ent)
        {
            // A floor normal with Y of 0.8 gives 0.8 of JumpHeight; a flat floor with Y of 1 gives
            // all of it.
            JumpMech(ent, ent.Status.JumpHeight * ent.CollidePack.FloorNormal.Y);
            ent.IsFlying = false;
            GameSound.PlaySound("Jump", ent.Position);
        }

        public static void Jump(Character ent, Vector3 velocity)
        {
            ent.JumpOn = true;
            ent.Velocity = velocity;
            ent.IsFlying = false;
            GameSound.PlaySound("Jump", ent.Position);
        }

        public static void Fly(Character ent)
        {
            // Falling speed is halved first, then upward speed becomes that plus 25, capped at 25:
            // a Y of -10 becomes -5 and then 20, and any Y of 0 or more gives 25.
            if (ent.Velocity.Y < 0)
                ent.Velocity.Y /= 2;
            JumpMech(ent, Math.Min(25, ent.Velocity.Y + 25));
            // Runs after JumpMech, so any slope push it added to X and Z is replaced by
            // TrueVelocity.
            ent.Velocity.X = ent.TrueVelocity.X;
            ent.Velocity.Z = ent.TrueVelocity.Z;
            ent.IsFlying = true;
        }

        public static void Dodge(Character ent)
        {
            ent.JumpOn = true;
            // A thrust of 20 up and 20 sideways: negative X when facing left, positive X for any
            // other Direct value.
            GameMechanics.ThrustEntity(ent,
                new Vector3(20 * (ent.Direct == Direct.left ? -1 : 1), 20, 0));
            ent.SetProcess(CharacterState.Void, CharacterProcess.Dodge);
            GameSound.PlaySound("Jump", ent.Position);
        }

    }
}
