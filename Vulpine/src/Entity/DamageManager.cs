/*
 * EntityEventTicket is a timed window that reports how far through its duration the current time
 * is. DamageManager records the latest hit on a character: attacker, damage, damage and
 * subtraction type, back-hit side and hit sound, plus block and retreat flags. Each Set call
 * overwrites the per-hit fields. The block and retreat flags only read true while the character is
 * in Defend mode, and GetLatestCharacterAttacker resolves a weapon attacker to its latest holder.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Vulpine.Character;

namespace Vulpine.Entity
{
    public class EntityEventTicket
    {
        public int Type;
        public int StartTimeStamp;
        public int EndTimeStamp;
        public bool IsComplete;

        public EntityEventTicket(int startTimeStamp, int elapsedMilliseconds, int type)
        {
            StartTimeStamp = startTimeStamp;
            // The end is start plus duration; for example start 1000 and 250 ms give 1250.
            EndTimeStamp = startTimeStamp + elapsedMilliseconds;
            Type = type;
        }
        public float GetTimePercent()
        {
            // Elapsed time since the start is taken as a percentage of the window length.
            return Data.Percentage(Data.ElapsedTime(StartTimeStamp), EndTimeStamp - StartTimeStamp);
        }
    }

    public class DamageManager
    {
        Character.Character entity;

        public object LatestAttacker;
        public bool IsBackHit;
        public bool IsDamaged;
        public float Damage;
        public int DamageTimeStamp;
        public int DesperateTimeStamp;
        public ObjectSound DamageSound;
        public DamageType DamageType;
        public SubtractionType SubtractionType;

        public bool HasHitGround;

        public bool HitCommanded;

        public bool WasLastAttackBlocked;

        bool isBlocking;
        public bool IsBlocking
        {
            // The stored flag survives mode changes, but the getter reports false outside Defend
            // mode.
            get { return isBlocking && entity.Mode == CharacterMode.Defend; }
            set { isBlocking = value; }
        }

        bool isRetreating;
        public bool IsRetreating
        {
            get { return isRetreating && entity.Mode == CharacterMode.Defend; }
            set { isRetreating = value; }
        }

        public DamageManager(Vulpine.Character.Character rootEntity)
        {
            entity = rootEntity;
        }

        public Character.Character GetLatestCharacterAttacker()
        {
            // A Character attacker is returned directly; a Weapon yields its latest holder;
            // anything else, or a holderless weapon, yields null.
            if (LatestAttacker is Character.Character)
                return LatestAttacker as Character.Character;
            else if (LatestAttacker is Weapon)
            {
                var w = LatestAttacker as Weapon;
                if (w.LatestHolder != null)
                    return w.LatestHolder;
            }

            return null;
        }
        
        public void Set(object attacker, float attackDamage, DamageType type, SubtractionType subType, bool backHit)
        {
            LatestAttacker = attacker;
            Damage = attackDamage;
            IsDamaged = true;
            DamageSound = ObjectSound.None;

            DamageType = type;
            SubtractionType = subType;

            // While the character is fainted, the back-hit side of the earlier hit is kept.
            if (!entity.IsFainted)
                IsBackHit = backHit;

            // The exact type comparison means only a plain Weapon supplies its sound; a subclass
            // instance leaves DamageSound at None.
            if (attacker != null && attacker.GetType() == typeof(Weapon))
                DamageSound = ((Weapon)attacker).Sound;
        }
    }
}
