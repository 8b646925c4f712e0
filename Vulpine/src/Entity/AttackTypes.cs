/*
 * Attack describes one attack: its animation, side, thrust, damage class, duration and power
 * multipliers, follow-up combo ids, a chained attack and behaviour flags. The three shorter
 * constructors all forward to the six-argument one with false or 0 defaults, and that one derives
 * DamageType from the AttackType. Technique pairs an id with a grab animation and an optional
 * alternative id.
 */
using System;
using Vulpine.Entity;
using Vulpine.Animation;
using Microsoft.Xna.Framework;

namespace Vulpine.Entity
{
    public class Attack
    {
        public AnimationInfo Animation;

        public int LoopingFrame = 1;

        public Handedness AttackSide;

        public Vector2 Thrust;

        public AttackType Type;
        public DamageType DamageType;

        /// <summary>
        /// The multipliers default to 1 so an attack leaves power and phase durations unscaled
        /// unless set; AttackManager.AttackPower multiplies Power by the character's attack power.
        /// </summary>
        public float Power = 1;
        public float WindupDurationMod = 1;
        public float StrikeDurationMod = 1;
        public float LagDurationMod = 1;

        /// <summary>
        /// A null id means there is no follow-up; HasLightComboAttack and HasStandardComboAttack
        /// test exactly this.
        /// </summary>
        public AttackID? LightComboAttackID;
        public AttackID? StandardComboAttackID;

        public Attack ConsecutiveAttack;

        public bool IsDisabled;
        public bool IsAnalogThrusted;
        public int ThrustingFrame;
        public bool IsAirAttack;
        public bool IsWeaponAttack;
        public bool IsAutoTargeted;
        public bool IsMultiAttack;
        public bool HasLanding;

        public float Delay;
        public int SpiritCost;
        public short ChargeDuration;
        public short HangDuration;

        /// <summary>
        /// Forwards with isAirAttack and isWeaponAttack false and a delay of 0.
        /// </summary>
        public Attack(string animation, AttackType type, Handedness side)
            : this(animation, type, false, false, side, 0)
        { }
        public Attack(string animation, AttackType type, Handedness side, float delay)
            : this(animation, type, false, false, side, delay)
        { }
        public Attack(string animation, AttackType type, bool isAirAttack, bool isWeaponAttack, Handedness side)
            : this(animation, type, isAirAttack, isWeaponAttack, side, 0)
        { }
        public Attack(string animation, AttackType type, bool isAirAttack, bool isWeaponAttack, Handedness side, float delay)
        {
            Animation = new AnimationInfo(animation, 0);
            AttackSide = side;
            Type = type;
            Delay = delay;
            IsAirAttack = isAirAttack;
            IsWeaponAttack = isWeaponAttack;
            IsAutoTargeted = false;

            // Light maps to Light damage, Strong and Special both map to Strong, and every other
            // type gets Standard; the public field can be overwritten afterwards.
            switch (type)
            {
                case AttackType.Light: DamageType = DamageType.Light; break;
                case AttackType.Strong: DamageType = DamageType.Strong; break;
                case AttackType.Special: DamageType = DamageType.Strong; break;
                default: DamageType = DamageType.Standard; break;
            }
        }

        public bool HasLightComboAttack
        {
            get { return LightComboAttackID != null; }
        }
        public bool HasStandardComboAttack
        {
            get { return StandardComboAttackID != null; }
        }

        /// <summary>
        /// Looping is stored on the AnimationInfo, so this property and Animation.IsLooped always
        /// agree.
        /// </summary>
        public bool IsLooped
        {
            get { return Animation.IsLooped; }
            set { Animation.IsLooped = value; }
        }

        public string Name
        {
            get { return Animation.Name; }
        }
    }

    public class Technique
    {
        public AnimationInfo GrabAnimation;
        public int ID;

        /// <summary>
        /// Null when the technique has no alternative.
        /// </summary>
        public int? AlternativeID;

        public Technique(int techID, string grabAnimation)
        {
            GrabAnimation = new AnimationInfo(grabAnimation, 0);
            ID = techID;
        }
    }
}
