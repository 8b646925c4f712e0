/*
 * Tracks one character's attack state: phase flags, timestamps, the current Attack, a queued
 * attack, the limbs that strike or can be hit, and the enemies already hit by the current attack.
 * The constructor picks the vulnerable limbs once from the character's limbs. AttackPower,
 * AttackType and AttackDamageType read CurrentAttack, so it must be set before they are used.
 * IsAttacking also depends on the character's mode, not just the stored flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vulpine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Vulpine.Character;

namespace Vulpine.Entity
{
    public class AttackManager
    {
        public bool IsPreattacking;
        public bool IsInitiatingAttack;
        public bool IsStoppingAttack;

        Vulpine.Character.Character entity;

        public AttackID AttackID;
        public TechniqueID TechniqueID;
        public bool IsAttackScanReady;
        public bool IsAttackSuccessful;

        public int AttackingStartTimeStamp;
        public int AttackingStopTimeStamp;
        public int AttackModeStartTimeStamp;
        public int AttackModeEndTimeStamp;
        public int QueuedAttackTimeStamp;

        /// <summary>
        /// A queued id exists from the start even though QueuedAttackTimeStamp is still 0 until
        /// EnqueueAttack runs.
        /// </summary>
        public AttackID? QueuedAttackID = AttackID.WeakAttackB;

        public Direct OriginalDirection;

        public Attack CurrentAttack;

        public List<Limb> AttackLimbs = new List<Limb>();
        public List<Limb> VulnerableLimbs = new List<Limb>();
        /// <summary>
        /// AddAttackedEnemy keeps each enemy at most once; the list stays filled until
        /// ClearEnemyAttacks is called.
        /// </summary>
        public List<Character.Character> AttackedEnemies = new List<Character.Character>();

        public Technique Technique
        {
            // The enum value is cast to int and used as the index, so TechniqueSet must be ordered
            // to match TechniqueID values.
            get { return entity.TechniqueSet[(int)TechniqueID]; }
        }

        bool isAttacking;
        public bool IsAttacking
        {
            // The stored flag is kept, but the getter reports false whenever the character is in
            // neither Attack nor Technique mode.
            get { return isAttacking && (entity.Mode == CharacterMode.Attack || entity.Mode == CharacterMode.Technique); }
            set { isAttacking = value; }
        }

        public bool IsGroundAttack
        {
            get { return AttackID == AttackID.GroundAttack; }
        }

        public Attack Attack
        {
            get { return CurrentAttack; }
        }

        public float AttackPower
        {
            // The character's base power is scaled by the attack's multiplier; for example status
            // power 10 and attack Power 1.5 give 15.
            get { return entity.Status.AttackPower * CurrentAttack.Power; }
        }

        public AttackType AttackType
        {
            get { return CurrentAttack.Type; }
        }
        public DamageType AttackDamageType
        {
            get { return CurrentAttack.DamageType; }
        }

        public AttackManager(Vulpine.Character.Character rootEntity)
        {
            // The vulnerable limbs are a snapshot of entity.Limbs taken here; limbs added to the
            // character later are not included.
            entity = rootEntity;

            // Only limbs of LinkType.Limb with a Body or None function can be hit.
            foreach (var limb in entity.Limbs)
                if (limb.LinkType == LinkType.Limb)
                    if (limb.Function == LimbFunc.Body || limb.Function == LimbFunc.None)
                        VulnerableLimbs.Add(limb);
        }

        public void ClearEnemyAttacks()
        {
            AttackedEnemies.Clear();
        }

        public void CancelIdleAttack()
        {
            // Cancelling only zeroes the timestamp; QueuedAttackID keeps its value.
            QueuedAttackTimeStamp = 0;
        }

        public void EnqueueAttack(AttackID atk)
        {
            QueuedAttackTimeStamp = Data.GetTime();
            QueuedAttackID = atk;
        }

        public void AddAttackedEnemy(Vulpine.Character.Character enemy)
        {
            // Contains does a linear scan, which keeps duplicates out at the cost of checking the
            // whole list.
            if (!AttackedEnemies.Contains(enemy))
                AttackedEnemies.Add(enemy);
        }
    }
}
