using System;
using Vulpine;
using Microsoft.Xna.Framework;
using Vulpine.Character;
using Vulpine.Entity;

namespace MelveTro
{
    /// <summary>
    /// The game's rules for hits, damage, knock-downs, throws and impulses. A hit is recorded in
    /// the victim's DamageManager by AttackEnemy and applied by DamageCharacter on the victim's
    /// next state update; every other function here takes effect at once.
    /// </summary>
    public static class GameMechanics
    {
        /// <summary>
        /// Multiplier on the damage of every hit dealt through AttackEnemy. GameSession sets it to
        /// 1, and to 3 for respawning battle matches.
        /// </summary>
        public static float MasterAttackPower = 1f;

        /// <summary>
        /// Knock-back of a hit: 10 along the line from the attacker to the victim, plus 15 upward
        /// when the hit knocks the victim down (the same push as the Leapfrog technique's hit).
        /// </summary>
        const float KnockBackSpeed = 10f;
        const float KnockDownLift = 15f;

        /// <summary>
        /// A wall slam sends the character back off the wall at half its speed, as thrown weapons
        /// and thrown characters are halved when they hit someone.
        /// </summary>
        const float WallSlamRebound = 0.5f;

        #region Attacks

        /// <summary>
        /// A bare-handed hit: the damage is the attacker's current attack power (its AttackPower
        /// times the attack's Power) times MasterAttackPower, of the attack's damage type.
        /// </summary>
        public static void AttackEnemy(Character attacker, AttackManager attack, Character enemy, bool isBackHit)
        {
            float damage = attack.AttackPower * MasterAttackPower;
            Strike(attacker, attacker, damage, attack.AttackDamageType, enemy, isBackHit);
        }

        /// <summary>
        /// A hit by a held or thrown weapon, or by a thrown or attacking character. The damage is
        /// the given power, plus the attack power of the character swinging it (the attacker
        /// itself, or the weapon's holder) while that character is attacking, times
        /// MasterAttackPower. A thrown weapon has no holder, so it deals its power alone.
        /// </summary>
        public static void AttackEnemy(object attacker, float power, DamageType type, Character enemy, bool isBackHit)
        {
            Character striker = attacker as Character;
            if (attacker is Weapon)
                striker = ((Weapon)attacker).Holder;

            float damage = power;
            if (striker != null && striker.AttackManager.IsAttacking)
                damage += striker.AttackManager.AttackPower;

            Strike(attacker, striker, damage * MasterAttackPower, type, enemy, isBackHit);
        }

        /// <summary>
        /// Records the hit in the enemy's DamageManager (applied by DamageCharacter) and on the
        /// attacker's side, so the same swing or throw does not hit the same enemy again. A hit from
        /// the front on a blocking enemy is marked as blocked.
        /// </summary>
        static void Strike(object attacker, Character striker, float damage, DamageType type, Character enemy, bool isBackHit)
        {
            DamageManager manager = enemy.DamageManager;
            bool isBlocked = manager.IsBlocking && !isBackHit;

            manager.Set(attacker, damage, type, SubtractionType.Damage, isBackHit);
            manager.DamageTimeStamp = Data.GetTime();
            manager.WasLastAttackBlocked = isBlocked;

            if (attacker is Weapon)
            {
                Weapon weapon = (Weapon)attacker;
                if (!weapon.AttackedPlayers.Contains(enemy))
                    weapon.AttackedPlayers.Add(enemy);
            }

            if (striker != null)
            {
                striker.AttackManager.AddAttackedEnemy(enemy);

                // An attack counts as successful once, on its first hit.
                if (striker.AttackManager.IsAttacking && !striker.AttackManager.IsAttackSuccessful)
                {
                    striker.AttackManager.IsAttackSuccessful = true;
                    if (!striker.Log.IsStopped)
                        striker.Log.SuccessfulAttacks += 1;
                }
            }
        }

        /// <summary>
        /// Applies the hit pending in the DamageManager. A blocked hit does nothing more. Otherwise
        /// the damage is taken and also lowers Gp; the character is knocked down when its Hp or Gp
        /// runs out or the hit is of a heavy damage type, and otherwise staggers back. A character
        /// already down only takes the damage.
        /// </summary>
        public static void DamageCharacter(Character ent, SubtractionType type, DamageManager damage)
        {
            if (damage.WasLastAttackBlocked)
                return;

            Hurt(ent, type, damage.Damage);

            Character attacker = damage.GetLatestCharacterAttacker();
            if (attacker != null && !attacker.Log.IsStopped)
                attacker.Log.TotalDamageGiven += damage.Damage;

            if (ent.IsFainted)
                return;

            Vector3 away = Vector3.Zero;
            if (damage.LatestAttacker is Entity)
                away = Data.HorizontalNormal(ent.Position - ((Entity)damage.LatestAttacker).Position);
            away *= KnockBackSpeed;

            // A heavy character needs twice the force to be moved.
            if (ent.Status.IsHeavy)
                away *= .5f;

            if (ent.Status.Hp <= 0f || ent.Status.Gp <= 0f || IsKnockDownType(damage.DamageType))
            {
                float lift = ent.Status.IsHeavy ? KnockDownLift * .5f : KnockDownLift;
                FallCharacter(ent, away + Vector3.Up * lift, CharacterFallStyle.Tumble);
            }
            else
            {
                ent.Velocity = new Vector3(away.X, ent.Velocity.Y, away.Z);
                // SlamDecay ends 200 ms after the damage time stamp.
                ent.SetProcess(CharacterState.Normal, CharacterProcess.SlamDecay);
            }
        }

        /// <summary>
        /// Heavy damage types knock the victim down whatever its Gp.
        /// </summary>
        static bool IsKnockDownType(DamageType type)
        {
            return type == DamageType.Strong || type == DamageType.Heavy || type == DamageType.Severe ||
                   type == DamageType.HeavyImpact || type == DamageType.Smash;
        }

        /// <summary>
        /// Two weapons struck each other: neither holder is hurt; both are pushed apart, their
        /// attacks are broken off and they stagger as from a hit.
        /// </summary>
        public static void ClashCharacters(Character a, Character b)
        {
            Recoil(a, b);
            Recoil(b, a);
        }

        static void Recoil(Character ent, Character other)
        {
            Vector3 away = Data.HorizontalNormal(ent.Position - other.Position) * KnockBackSpeed;
            ent.Velocity = new Vector3(away.X, ent.Velocity.Y, away.Z);
            ent.AttackManager.AddAttackedEnemy(other);
            ent.DamageManager.SubtractionType = SubtractionType.Mechanic;
            ent.DamageManager.DamageTimeStamp = Data.GetTime();
            ent.SetProcess(CharacterState.Normal, CharacterProcess.SlamDecay);
        }

        #endregion

        #region Damage

        /// <summary>
        /// Damage of a given amount that does not come from a hit (a hard landing, a throw's
        /// landing, a scripted event). It is taken at once unless the character guards it from
        /// the front; isUnblockable damage cannot be guarded. isKnockDown also knocks the
        /// character down with this damage.
        /// </summary>
        public static void ManuallyDamageCharacter(Character ent, SubtractionType type, float damage, bool isBackHit,
            bool isUnblockable, bool isKnockDown)
        {
            DamageManager manager = ent.DamageManager;

            manager.Damage = damage;
            manager.SubtractionType = type;
            manager.DamageTimeStamp = Data.GetTime();
            // As in DamageManager.Set, a fainted character keeps the back-hit flag of the earlier
            // hit.
            if (!ent.IsFainted)
                manager.IsBackHit = isBackHit;

            manager.WasLastAttackBlocked = !isUnblockable && manager.IsBlocking && !isBackHit;
            if (manager.WasLastAttackBlocked)
                return;

            Hurt(ent, type, damage);

            // A hard landing is nobody's doing; any other damage is credited to the last attacker.
            Character attacker = manager.GetLatestCharacterAttacker();
            if (type != SubtractionType.FallBroken && attacker != null && !attacker.Log.IsStopped)
                attacker.Log.TotalDamageGiven += damage;

            if (isKnockDown)
                FallCharacter(ent, damage);
        }

        /// <summary>
        /// Subtracts HP directly: no knock-back and no Gp loss (ring-out damage, scripted
        /// subtraction). The type is recorded, so a Death subtraction rumbles the controller.
        /// </summary>
        public static void SubtractHP(Character ent, SubtractionType type, float amount)
        {
            ent.DamageManager.SubtractionType = type;
            ent.DamageManager.DamageTimeStamp = Data.GetTime();
            Subtract(ent, type, amount);
        }

        /// <summary>
        /// Takes the damage and lowers Gp by it; a heavy character loses half as much Gp.
        /// </summary>
        static void Hurt(Character ent, SubtractionType type, float damage)
        {
            Subtract(ent, type, damage);
            ent.Status.Gp -= ent.Status.IsHeavy ? damage * .5f : damage;
        }

        /// <summary>
        /// Damage comes out of Hp while the character has any. At zero Hp it comes out of Sp at
        /// triple rate, the rate at which Debug.Predation turns Hp into Sp, except for HPOnly
        /// damage. A character at zero Hp and Sp is dying once it faints. The amount is logged as
        /// damage received.
        /// </summary>
        static void Subtract(Character ent, SubtractionType type, float amount)
        {
            if (ent.Status.Hp > 0f)
                ent.Status.Hp -= amount;
            else if (type != SubtractionType.HPOnly)
                ent.Status.Sp -= amount * 3f;

            if (!ent.Log.IsStopped)
                ent.Log.TotalDamageReceived += amount;
        }

        #endregion

        #region Falls

        /// <summary>
        /// Knocks the character down where it is, keeping its motion, and lowers its Gp by the
        /// damage (0 for a plain fall).
        /// </summary>
        public static void FallCharacter(Character ent, float damage)
        {
            ent.Status.Gp -= damage;
            FallCharacter(ent, ent.Velocity, CharacterFallStyle.Auto);
        }

        /// <summary>
        /// Knocks the character down with the given launch velocity.
        /// </summary>
        public static void FallCharacter(Character ent, Vector3 velocity)
        {
            FallCharacter(ent, velocity, CharacterFallStyle.Auto);
        }

        /// <summary>
        /// Knocks the character down: it faints with the given velocity and fall style, and its
        /// first ground contact is handled again (GameCharacter.UpdateStates tumbles it, sits it
        /// down, or leaves it lying until its Gp refills).
        /// </summary>
        public static void FallCharacter(Character ent, Vector3 velocity, CharacterFallStyle style)
        {
            ent.IsFainted = true;
            ent.FallStyle = style;
            ent.DamageManager.HasHitGround = false;
            ent.Velocity = velocity;
            // An upward launch leaves the ground at once, so the landing is not taken as this
            // frame's.
            if (velocity.Y > 0f)
                ent.CollidePack.OnGround = false;
        }

        /// <summary>
        /// A fast or bouncing fall reaches the ground: the character bounces up and recovers
        /// (GroundBounce, then BounceUp).
        /// </summary>
        public static void TumbleCharacter(Character ent)
        {
            ent.SetProcess(CharacterState.Normal, CharacterProcess.GroundBounce);
        }

        /// <summary>
        /// A fall with Gp left reaches the ground: the character sits down and recovers after a
        /// quarter second (Fainting).
        /// </summary>
        public static void SitDownCharacter(Character ent)
        {
            ent.Velocity = new Vector3(0f, ent.Velocity.Y, 0f);
            ent.SetProcess(CharacterState.Normal, CharacterProcess.Fainting);
        }

        /// <summary>
        /// A thrown, fainted character hits a wall: it rebounds along push (the wall normal) at
        /// half its horizontal speed and will tumble on landing.
        /// </summary>
        public static void WallSlam(Character ent, Vector3 push)
        {
            float speed = ent.VelocityHorizontal.Length();
            ent.Velocity = new Vector3(0f, ent.Velocity.Y, 0f) + push * speed * WallSlamRebound;
            ent.FallStyle = CharacterFallStyle.Bounce;
            ent.DamageManager.SubtractionType = SubtractionType.Mechanic;
            ent.DamageManager.DamageTimeStamp = Data.GetTime();
        }

        #endregion

        #region Throws

        /// <summary>
        /// Throws what a character holds toward direction. velocity is in the holder's screen
        /// frame, as GameCharacter.GetLockedDirection builds it: X along direction, Y up, Z in
        /// depth. Nothing happens when nothing is held (the drop is asked again on every attack
        /// frame).
        /// </summary>
        public static void ThrowObject(object held, Direct direction, Vector3 velocity)
        {
            Entity obj = held as Entity;
            if (obj == null)
                return;

            Character holder = obj.Holder;
            float yaw = holder != null ? holder.Yaw : obj.Yaw;
            Vector3 worldVelocity = GameCharacter.GetLockedDirection(direction, false, yaw) * velocity.X +
                                    Vector3.Up * velocity.Y +
                                    GameCharacter.GetLockedDirection(direction, false, yaw, 1f) * velocity.Z;

            if (obj is Character)
            {
                ThrowObject((Character)obj, holder, worldVelocity);
                return;
            }

            obj.ReleaseFromHolder();
            obj.Velocity = worldVelocity;
            obj.IsThrown = true;
            // A new throw may hit everyone again.
            if (obj is Weapon)
                ((Weapon)obj).ClearAttacks();
        }

        /// <summary>
        /// Throws a character with a world velocity. The thrower (may be null) becomes its latest
        /// attacker, so the landing damage is credited to it. The thrown character can hit each
        /// enemy once in flight.
        /// </summary>
        public static void ThrowObject(Character thrown, Character thrower, Vector3 velocity)
        {
            thrown.ReleaseFromHolder();
            if (thrower != null)
                thrown.DamageManager.LatestAttacker = thrower;

            thrown.Velocity = velocity;
            thrown.IsThrown = true;
            thrown.FallStyle = CharacterFallStyle.Thrown;
            thrown.DamageManager.HasHitGround = false;
            thrown.AttackManager.ClearEnemyAttacks();
            if (velocity.Y > 0f)
                thrown.CollidePack.OnGround = false;
            thrown.SetProcess(CharacterState.Normal, CharacterProcess.Thrown);
        }

        #endregion

        #region Impulses

        /// <summary>
        /// The recovery roll out of a get-up: the character slides along force.
        /// </summary>
        public static void RollCharacter(Character ent, Vector3 force)
        {
            ent.Velocity = new Vector3(force.X, ent.Velocity.Y, force.Z);
        }

        /// <summary>
        /// Jumps toward a target with a world velocity (GameCommand.Jump with a velocity).
        /// </summary>
        public static void TargetJump(Character ent, Vector3 velocity)
        {
            GameCommand.Jump(ent, velocity);
        }

        /// <summary>
        /// Sets the character moving with velocity in its screen frame (X along the screen's side,
        /// Y up), turned by its yaw as GameCharacter.GetLockedDirection does.
        /// </summary>
        public static void ThrustEntity(Character ent, Vector3 velocity)
        {
            ent.Velocity = Vector3.Transform(velocity, Matrix.CreateRotationY(MathHelper.ToRadians(ent.Yaw)));
        }

        #endregion
    }
}
