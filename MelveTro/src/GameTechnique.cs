/*
 * Builds and starts paired combat techniques between an attacker and a target. BeginTechnique
 * picks a technique by ID and calls one of the Perform methods. Each Perform method builds two
 * ordered lists of EventInstruction: one for the attacker and one for the target. These set
 * animations, latch points, movement paths and damage, and are timed so the two characters' steps
 * line up. Each method ends by calling BeginTechniques. It starts both lists on the characters'
 * EventManagers and links the managers, so that stopping either act stops the other.
 */
using System;
using Microsoft.Xna.Framework;
using Vulpine;
using Vulpine.Entity;
using Vulpine.Character;
using Vulpine.Animation;
using Vulpine.Level;
using Vulpine.Input;

namespace MelveTro
{
    /// <summary>
    /// Contains methods for implementing the commands and processes related to techniques in the
    /// game.
    /// </summary>
    public static class GameTechnique
    {
        // Positions moment between entities
        private static void BeginTechniques(Character ent, Character enemy, EventInstruction[] partP1, EventInstruction[] enemyAct)
        {
            // Both characters drop anything they carry before the acts start, so a held object is
            // not left attached during the scripted sequence.
            if (enemy.IsCarrying) enemy.ReleaseObject();
            if (ent.IsCarrying) ent.ReleaseObject();

            // Each array is copied into a queue in order, so array index is play order. Every slot
            // must be filled before this call.
            EventInstructionAct actP1 = new EventInstructionAct(
                EventInstructionActType.Normal, new System.Collections.Generic.Queue<EventInstruction>(partP1));

            EventInstructionAct actP2 = new EventInstructionAct(
                EventInstructionActType.Normal, new System.Collections.Generic.Queue<EventInstruction>(enemyAct));

            // Both acts are started back to back. Their relative timing then depends only on the
            // instruction durations set by the calling Perform method.
            ent.EventManager.StartEventInstructionAct(actP1, Data.GetTime());
            enemy.EventManager.StartEventInstructionAct(actP2, Data.GetTime());

            // Cross-subscribing Stopped to the other manager's StopEvent means ending or
            // interrupting either character's act also stops the partner's act. Each call adds new
            // handlers.
            ent.EventManager.Stopped += new EventHandler(enemy.EventManager.StopEvent);
            enemy.EventManager.Stopped += new EventHandler(ent.EventManager.StopEvent);
        }

        /// <summary>
        /// The attacker holds, stands, flutters the target with three damage events, then finishes
        /// with a kneeling getup. The target waits, flutters, and is thrown.
        /// </summary>
        public static void PerformLegToss(Character ent, Character enemy)
        {
            EventInstruction[] partP1 = new EventInstruction[9];

            // The characters face the same direction when the attacker is behind the target. This
            // flag chooses which damaged animation the target plays.
            bool isBehind = ent.Direct == enemy.Direct;

            // Holding Position
            partP1[0] = new EventInstruction(0, 0);
            partP1[0].AnimationInfo = new AnimationInfo(CharacterAnimation.Vulpine, "Basic Hold", 0.2f, false);

            // Stand up
            partP1[1] = new EventInstruction(-1, 300);
            partP1[1].AnimationInfo = new AnimationInfo(CharacterAnimation.Vulpine, "Leg Toss Start", 0.3f, false);

            partP1[2] = new EventInstruction(1, 100);
            partP1[2].AnimationInfo = new AnimationInfo(CharacterAnimation.Vulpine, "Leg Toss Flutter", 0.3f, false);

            // Damage Position
            partP1[3] = new EventInstruction(1, 100);
            partP1[3].SetDamageEvent(new DamagePack(null, 0, 0, 0, false), GameEvents.ActivateEventDamage);

            partP1[4] = new EventInstruction(1, 100);
            partP1[4].SetDamageEvent(new DamagePack(null, 0, 0, 0, false), GameEvents.ActivateEventDamage);

            partP1[5] = new EventInstruction(-1, 100);
            partP1[5].AnimationInfo = new AnimationInfo(CharacterAnimation.Vulpine, "Leg Toss End", 0.2f, false);

            // Index 7 is created before index 6, but play order follows the index, so the blank
            // 200 ms step runs after the damage at index 6.
            partP1[7] = new EventInstruction(0, 200);
            partP1[6] = new EventInstruction(1, 200);
            partP1[6].SetDamageEvent(new DamagePack(null, 0, 0, 0, false), GameEvents.ActivateEventDamage);

            partP1[8] = new EventInstruction(-1, 200);
            partP1[8].AnimationInfo = new AnimationInfo("Getup Kneeling", 0.2f);
            partP1[8].AnimationInfo.SpeedTimed = 0.2f;

            EventInstruction[] enemyAct = new EventInstruction[4];

            // Wait
            enemyAct[0] = new EventInstruction(0, partP1[0].Duration + partP1[1].Duration);
            enemyAct[0].AnimationInfo = new AnimationInfo(ent, CharacterAnimation.NeutralCombat);
            enemyAct[0].EventLatchPoint = new LatchPoint(LatchPointStyle.HoldBack, ent, Vector3.Zero);

            // Flutter
            enemyAct[1] = new EventInstruction(1, 300);
            // During the flutter the target plays the damaged animation for the side being hit;
            // the toss below uses the opposite one.
            enemyAct[1].AnimationInfo = new AnimationInfo(ent,
                isBehind ? CharacterAnimation.DamagedBack : CharacterAnimation.DamagedFront);
            enemyAct[1].EventLatchPoint = new LatchPoint(LatchPointStyle.HoldBack, ent, Vector3.Zero);

            // Stabilize
            enemyAct[2] = new EventInstruction(-1, 100);
            enemyAct[2].AnimationInfo = new AnimationInfo(ent, CharacterAnimation.NeutralCombat);
            enemyAct[2].EventLatchPoint = new LatchPoint(LatchPointStyle.HoldBack, ent, Vector3.Zero);

            // Toss
            enemyAct[3] = new EventInstruction(-1, 0);
            enemyAct[3].AnimationInfo = new AnimationInfo(ent,
                isBehind ? CharacterAnimation.DamagedFront : CharacterAnimation.DamagedBack);
            enemyAct[3].Executed += GameEvents.ActivateThrow;

            // The toss direction is the camera side opposite to the attacker's facing. A
            // left-facing attacker uses Camera.Right.
            Vector3 right = ent.IsDirectLeft ? GameCamera.Camera.Right : GameCamera.Camera.Left;

            // The Y component of the side vector is replaced by 1 before scaling. With right = (1,
            // 0, 0) the push is (25, 25, 0): an equal sideways and upward launch.
            enemyAct[3].DamagePack = new DamagePack(ent, new Vector3(right.X, 1f, right.Z) * 25, 0,
                SubtractionType.Percentage, 0, !isBehind);

            BeginTechniques(ent, enemy, partP1, enemyAct);
        }

        /// <summary>
        /// The attacker jumps over the target along an arched path and kicks. The target plays
        /// being leaped over and then takes damage.
        /// </summary>
        public static void PerformLeapfrog(Character ent, Character enemy)
        {
            EventInstruction[] partP1 = new EventInstruction[4];

            bool isBehind = ent.Direct == enemy.Direct;

            // Stand
            partP1[0] = new EventInstruction(0, 0);
            partP1[0].AnimationInfo = new AnimationInfo(CharacterAnimation.Vulpine, "Basic Hold", 0.2f, false);

            // Poise
            partP1[1] = new EventInstruction(-1, 100);
            partP1[1].AnimationInfo = new AnimationInfo(CharacterAnimation.Vulpine, "Leapfrog", 0.3f, false);

            partP1[2] = new EventInstruction(-1, 300);
            partP1[2].Executed += GameEvents.ActivateEventPath;

            // Forward follows the attacker's facing, which is the reverse of the side vector used
            // for the target's knockback below.
            Vector3 forward = ent.IsDirectLeft ? GameCamera.Camera.Left : GameCamera.Camera.Right;

            // The path runs from the attacker's position forward by its own X radius plus twice
            // the target's. With radii 10 and 10 the end point is 30 units ahead.
            EventPath path = new EventPath(new Vulpine.Level.MovingPath(), 600);
            path.Path.Points.Add(new MovingPathPoint(ent.Position));
            path.Path.Points.Add(new MovingPathPoint(ent.Position +
                forward * (ent.CollidePack.eRadius.X + enemy.CollidePack.eRadius.X * 2)));
            // Arch height is five times the summed Y radii. Radii 20 and 20 give a height of 200.
            path.ArchHeight = (ent.CollidePack.eRadius.Y + enemy.CollidePack.eRadius.Y) * 5;

            partP1[2].EventPath = path;

            partP1[3] = new EventInstruction(-1, 300);
            partP1[3].AnimationInfo = new AnimationInfo("Air Back Kick", 0.15f, false);

            EventInstruction[] enemyAct = new EventInstruction[3];

            // Wait
            enemyAct[0] = new EventInstruction(0, 0);
            enemyAct[0].AnimationInfo = new AnimationInfo(ent, CharacterAnimation.NeutralCombat);
            enemyAct[0].EventLatchPoint = new LatchPoint(LatchPointStyle.HoldBack, ent, Vector3.Zero);

            // Ascend
            enemyAct[1] = new EventInstruction(0, 500);
            enemyAct[1].AnimationInfo = new AnimationInfo("Leaped Over", 0.3f);

            // Damage
            enemyAct[2] = new EventInstruction(0, 0);
            enemyAct[2].AnimationInfo = new AnimationInfo(ent,
                isBehind ? CharacterAnimation.DamagedFront : CharacterAnimation.DamagedBack);
            enemyAct[2].Executed += GameEvents.ActivateEventDamage;

            Vector3 right = ent.IsDirectLeft ? GameCamera.Camera.Right : GameCamera.Camera.Left;

            // Knockback is 10 times the horizontal part of the side vector plus 15 straight up.
            // Damage is 2.5 times attack power, so power 4 deals 10.
            enemyAct[2].DamagePack = new DamagePack(ent, new Vector3(right.X, 0, right.Z) * 10 +
                Vector3.Up * 15, DamageType.Hostile, SubtractionType.Normal, ent.Status.AttackPower * 2.5F, !isBehind);

            BeginTechniques(ent, enemy, partP1, enemyAct);
        }

        public static void PerformThrowKick(Character ent, Character enemy)
        {
        }

        /// <summary>
        /// Unlike the other techniques, this one is passed to BeginTechniques with the roles
        /// reversed: the target runs the generated list and the attacker runs the single hug step.
        /// </summary>
        public static void PerfomBearHug(Character ent, Character enemy)
        {
            EventInstruction[] partP1 = new EventInstruction[1];

            bool isBehind = ent.Direct == enemy.Direct;

            // Bear Hug Initiation
            partP1[0] = new EventInstruction(0, 10000);
            partP1[0].AnimationInfo = new AnimationInfo(CharacterAnimation.Vulpine, "Bear Hug", 1, true);
            // Setting ChangeTurn to the negation of the attacker's current Turn value changes that
            // value for this step.
            partP1[0].ChangeTurn = !ent.Turn;
            partP1[0].IsEndedAfterEvent = true;

            // Flutter event
            System.Collections.Generic.List<EventInstruction> instructions = new System.Collections.Generic.List<EventInstruction>();

            // Each loop adds a 700 ms wrapped step and a 300 ms damage step, giving 20 target
            // instructions in all.
            for (int index = 0; index < 10; index++)
            {
                EventInstruction latch = GameEvents.AddInstruction(instructions, 0, 700);
                latch.AnimationInfo = new AnimationInfo("Wrapped", 0.2f);

                EventInstruction damage = GameEvents.AddInstruction(instructions, 0, 300);
                damage.AnimationInfo = new AnimationInfo("Air Damaged", 0.2f);
                // Each hit uses plain attack power with no knockback vector, so the target takes
                // damage but stays held.
                damage.DamagePack = new DamagePack(ent, Vector3.Zero, DamageType.Hostile,
                    SubtractionType.Normal, ent.Status.AttackPower, false);

                damage.Executed += GameEvents.ActivateEventDamage;
                damage.Sound = "Kick";
                
                // Both steps in the pair share one LatchPoint. The offset is 100 up, 50 to the
                // camera right or left depending on attacker facing, and 10 along the camera
                // direction.
                damage.IsEndedAfterEvent = latch.IsEndedAfterEvent = true;

                // Hold Back from attacking
                damage.EventLatchPoint = latch.EventLatchPoint = new LatchPoint(LatchPointStyle.HoldBack,
                    ent, Vector3.Up * 100 +
                    GameCamera.Camera.Right * (ent.IsDirectLeft ? 50 : -50) +
                    GameCamera.Camera.Dir * 10,
                    false);
            }

            // The first instruction sets the turn and direction
            instructions[0].ChangeTurn = enemy.Turn;
            // ChangeDirection is true only when both characters face the same way.
            instructions[0].ChangeDirection = enemy.Direct == ent.Direct;

            // Allows players to twist
            instructions[0].ActionEventInfo = new ActionEventInfo(null, ActionEventStyle.Arrow,
                ActionEventControl.LeftStick, 1, 10000);
            // A left-stick arrow input on the first step is given a 10000 ms window. On success,
            // both managers call ChangeActCourse, so both characters change course together.
            instructions[0].ActionEventInfo.Success += ent.EventManager.ChangeActCourse;
            instructions[0].ActionEventInfo.Success += enemy.EventManager.ChangeActCourse;
            // ComboCount 5 is set after the handlers, on the same ActionEventInfo instance.
            instructions[0].ActionEventInfo.ComboCount = 5;

            BeginTechniques(enemy, ent, instructions.ToArray(), partP1);
        }

        /// <summary>
        /// Looks up the attacker's selected technique, swaps in its alternative ID for heavy
        /// targets when one exists, then dispatches on that ID.
        /// </summary>
        public static void BeginTechnique(Character ent, Character enemy)
        {
            // TechniqueID is cast to an int index into TechniqueSet, so it must be within the
            // set's range.
            Technique technique = ent.TechniqueSet[(int)ent.AttackManager.TechniqueID];
            int techniqueID = technique.ID;

            // Tests for alt techniques
            if (enemy.Status.IsHeavy)
                techniqueID = technique.AlternativeID ?? techniqueID;

            // The numeric ID is cast straight to TechniqueType. An ID with no matching case below
            // starts nothing.
            TechniqueType techType = (TechniqueType)techniqueID;

            switch (techType)
            {
                case TechniqueType.LegToss:
                    PerformLegToss(ent, enemy);
                    break;

                case TechniqueType.ChestToss:
                    PerformChestToss(ent, enemy);
                    break;

                case TechniqueType.Leapfrog:
                    PerformLeapfrog(ent, enemy);
                    break;

                case TechniqueType.KneeCombo:
                    PerformKneeCombo(ent, enemy);
                    break;

                case TechniqueType.BearHug:
                    PerfomBearHug(ent, enemy);
                    break;

                case TechniqueType.HandSpike:
                    PerformHandSpike(ent, enemy);
                    break;

                case TechniqueType.DazzleKick:
                    PerformDazzleKick(ent, enemy);
                    break;
            }
        }

        /// <summary>
        /// The attacker lifts the target against its chest and flips direction. The target waits,
        /// can be cancelled, stabilises, and is thrown the same way as in the leg toss.
        /// </summary>
        public static void PerformChestToss(Character ent, Character enemy)
        {
            EventInstruction[] partP1 = new EventInstruction[2];

            bool isBehind = ent.Direct == enemy.Direct;

            // Starts the Toss initiation
            partP1[0] = new EventInstruction(0, 100);
            partP1[0].AnimationInfo = new AnimationInfo(CharacterAnimation.Vulpine, "Chest Toss Start", 0.2f, false);

            // Ends toss, and starts initiation sequence for enemy
            partP1[1] = new EventInstruction(-1, 700);
            partP1[1].AnimationInfo = new AnimationInfo(CharacterAnimation.Vulpine, "Chest Toss", 0.7f, false);
            // Only the second attacker step changes direction, so the attacker turns during the
            // main toss animation.
            partP1[1].ChangeDirection = true;

            EventInstruction[] enemyAct = new EventInstruction[4];

            // Hold position while under wait
            enemyAct[0] = new EventInstruction(0, partP1[0].Duration);
            enemyAct[0].AnimationInfo = new AnimationInfo(ent, CharacterAnimation.NeutralCombat);
            enemyAct[0].EventLatchPoint = new LatchPoint(LatchPointStyle.HoldBack, ent, Vector3.Zero);

            // Wait position         
            enemyAct[1] = new EventInstruction(0, 300);
            enemyAct[1].AnimationInfo = new AnimationInfo(ent, CharacterAnimation.NeutralCombat);
            // This unlatched 300 ms step is marked as a cancel point. The stabilise step after it
            // latches with HoldForward instead of HoldBack.
            enemyAct[1].IsCancelPoint = true;

            // Stabilize
            enemyAct[2] = new EventInstruction(-1, 100);
            enemyAct[2].AnimationInfo = new AnimationInfo(ent, CharacterAnimation.NeutralCombat);
            enemyAct[2].EventLatchPoint = new LatchPoint(LatchPointStyle.HoldForward, ent, Vector3.Zero);

            // Toss
            enemyAct[3] = new EventInstruction(-1, 0);
            enemyAct[3].AnimationInfo = new AnimationInfo(ent,
                isBehind ? CharacterAnimation.DamagedFront : CharacterAnimation.DamagedBack);
            enemyAct[3].Executed += GameEvents.ActivateThrow;

            Vector3 right = ent.IsDirectLeft ? GameCamera.Camera.Right : GameCamera.Camera.Left;

            enemyAct[3].DamagePack = new DamagePack(ent, new Vector3(right.X, 1f, right.Z) * 25, 0,
                SubtractionType.Percentage, 0, !isBehind);

            BeginTechniques(ent, enemy, partP1, enemyAct);
        }

        /// <summary>
        /// The attacker grabs the knees, back-bashes and kicks (300 + 400 + 400 ms). The target is
        /// latched 30 units behind the camera forward, takes two punches and is pushed away.
        /// </summary>
        public static void PerformKneeCombo(Character ent, Character enemy)
        {
            // The push direction follows the attacker's facing, not the opposite side used by the
            // toss techniques.
            Vector3 dir = ent.IsDirectLeft ? GameCamera.Camera.Left : GameCamera.Camera.Right;
            bool isBehind = ent.Direct == enemy.Direct;

            System.Collections.Generic.List<EventInstruction> enemyAct = new System.Collections.Generic.List<EventInstruction>();
            System.Collections.Generic.List<EventInstruction> partP1 = new System.Collections.Generic.List<EventInstruction>();

            // Holding knees
            EventInstruction latch = GameEvents.AddInstruction(partP1, -1, 300);
            latch.AnimationInfo = new AnimationInfo(CharacterAnimation.Vulpine, "Grab Knee Attack", 0.3f, false);

            // Backstep
            EventInstruction backstep = GameEvents.AddInstruction(partP1, -1, 400);
            backstep.AnimationInfo = new AnimationInfo(CharacterAnimation.Vulpine, "Back Bash", 0.3f, false);

            // Kick
            EventInstruction kick = GameEvents.AddInstruction(partP1, -1, 400);
            kick.AnimationInfo = new AnimationInfo(CharacterAnimation.Vulpine, "Soccer Kick", 0.3f, false);
            
            // Hold back point
            LatchPoint holdPoint = new LatchPoint(LatchPointStyle.HoldBack, ent, -GameCamera.Camera.Forward * 30);

            // A single LatchPoint instance is held by the first target step only. The damage steps
            // after it carry no latch point of their own.
            EventInstruction latchHold = GameEvents.AddInstruction(enemyAct, -1, 200);
            latchHold.AnimationInfo = new AnimationInfo(ent, CharacterAnimation.NeutralCombat);
            latchHold.EventLatchPoint = holdPoint;

            // Damage steps use ActivateSubtractDamage with a null vector, so they reduce health
            // without knockback.
            EventInstruction latchDamage1 = GameEvents.AddInstruction(enemyAct, -1, 300);
            latchDamage1.AnimationInfo = new AnimationInfo(CharacterAnimation.Vulpine, "Bending Damaged", 0.3f, false);
            latchDamage1.Executed += GameEvents.ActivateSubtractDamage;
            latchDamage1.DamagePack = new DamagePack(ent, null, 0, SubtractionType.Normal,
                ent.Status.AttackPower, isBehind);
            latchDamage1.Sound = "Punch";

            EventInstruction latchDamage2 = GameEvents.AddInstruction(enemyAct, -1, 400);
            latchDamage2.AnimationInfo = new AnimationInfo(CharacterAnimation.Vulpine, "Bent Damaged", 0.3f, false);
            latchDamage2.Executed += GameEvents.ActivateSubtractDamage;
            // The second punch always passes true as its last argument, while the first passes the
            // facing flag.
            latchDamage2.DamagePack = new DamagePack(ent, null, 0, SubtractionType.Normal,
                ent.Status.AttackPower, true);
            latchDamage2.Sound = "Punch";
            latchDamage2.IsCancelPoint = true;

            EventInstruction latchPush = GameEvents.AddInstruction(enemyAct, -1, 0);
            latchPush.Executed += GameEvents.ActivateEventDamage;
            // The final zero-length step pushes the target along (dir.X, 1, dir.Z) * 10. Facing
            // Camera.Right (1, 0, 0), that is (10, 10, 0).
            latchPush.DamagePack = new DamagePack(ent, new Vector3(dir.X, 1f, dir.Z) * 10, DamageType.Hostile,
                SubtractionType.Normal, ent.Status.AttackPower, isBehind);

            BeginTechniques(ent, enemy, partP1.ToArray(), enemyAct.ToArray());
        }

        /// <summary>
        /// The attacker grabs the knees, then back-flip kicks along a 500 ms arched path. The
        /// target is latched, punched once, then pushed for double attack power.
        /// </summary>
        public static void PerformDazzleKick(Character ent, Character enemy)
        {
            Vector3 dir = ent.IsDirectLeft ? GameCamera.Camera.Left : GameCamera.Camera.Right;
            bool isBehind = ent.Direct == enemy.Direct;

            System.Collections.Generic.List<EventInstruction> enemyAct = new System.Collections.Generic.List<EventInstruction>();
            System.Collections.Generic.List<EventInstruction> partP1 = new System.Collections.Generic.List<EventInstruction>();

            // Trajectory for path event
            EventPath path = new EventPath(new Vulpine.Level.MovingPath(), 500);
            path.Path.Points.Add(null);
            // The path's end point is 200 units from the target back along the attacker's facing,
            // with an arch height of 800.
            path.Path.Points.Add(new MovingPathPoint(enemy.Position - dir * 200));
            path.ArchHeight = 800;

            // Holding knees
            EventInstruction latch = GameEvents.AddInstruction(partP1, -1, 500);
            latch.AnimationInfo = new AnimationInfo(CharacterAnimation.Vulpine, "Grab Knee Attack", 0.5f, false);

            // Back Flip Kick
            EventInstruction attack = GameEvents.AddInstruction(partP1, -1, 700);
            attack.EventPath = path;
            // The path is attached before its Executed handler is added, so ActivateEventPath
            // finds EventPath set when the step runs.
            attack.Executed += GameEvents.ActivateEventPath;
            attack.AnimationInfo = new AnimationInfo(CharacterAnimation.Vulpine, "Dazzle Kick", 0.6f, false);
           
            // Hold back point
            LatchPoint holdPoint = new LatchPoint(LatchPointStyle.HoldBack, ent, -GameCamera.Camera.Forward * 30);

            EventInstruction latchHold = GameEvents.AddInstruction(enemyAct, -1, 300);
            latchHold.AnimationInfo = new AnimationInfo(ent, CharacterAnimation.NeutralCombat);
            latchHold.EventLatchPoint = holdPoint;

            // The target's steps total 300 + 400 + 0 = 700 ms against the attacker's 500 + 700 =
            // 1200 ms.
            EventInstruction latchDamage1 = GameEvents.AddInstruction(enemyAct, -1, 400);
            latchDamage1.AnimationInfo = new AnimationInfo(CharacterAnimation.Vulpine, "Bending Damaged", 0.3f, false);
            latchDamage1.Executed += GameEvents.ActivateSubtractDamage;
            latchDamage1.DamagePack = new DamagePack(ent, null, 0, SubtractionType.Normal,
                ent.Status.AttackPower, isBehind);
            latchDamage1.Sound = "Punch";

            EventInstruction latchPush = GameEvents.AddInstruction(enemyAct, -1, 0);
            latchPush.Executed += GameEvents.ActivateEventDamage;
            // The push uses twice attack power, so power 5 deals 10, with the same (dir.X, 1,
            // dir.Z) * 10 launch as the knee combo.
            latchPush.DamagePack = new DamagePack(ent, new Vector3(dir.X, 1f, dir.Z) * 10, DamageType.Hostile,
                SubtractionType.Normal, ent.Status.AttackPower * 2, isBehind);

            BeginTechniques(ent, enemy, partP1.ToArray(), enemyAct.ToArray());
        }

        /// <summary>
        /// The attacker tosses the target upward, moves it along a relative arched path to a point
        /// ahead, and spikes it down with triple attack power.
        /// </summary>
        public static void PerformHandSpike(Character ent, Character enemy)
        {
            // One duration is shared by the path and the target's move step, so the move lasts as
            // long as the path.
            int pathPartD = 500;
            Vector3 forward = ent.IsDirectLeft ? GameCamera.Camera.Left : GameCamera.Camera.Right;
            Vector3 latchPoint = forward * 50; 

            EventInstruction[] partP1 = new EventInstruction[2];

            // Final position
            EventPath path = new EventPath(new Vulpine.Level.MovingPath(), pathPartD);
            // The path is relative, so its points are offsets rather than world positions. They
            // start at the latch offset, 50 units ahead, and end one unit to the right of it.
            path.IsRelative = true;

            path.Path.Points.Add(new MovingPathPoint(latchPoint));
            path.Path.Points.Add(new MovingPathPoint(latchPoint + Vector3.Right));
            path.ArchHeight = 1466.6666f;

            bool isBehind = ent.Direct == enemy.Direct;

            // Toss upward
            partP1[0] = new EventInstruction(0, 500);
            partP1[0].AnimationInfo = new AnimationInfo(CharacterAnimation.Vulpine, "Toss Up", 0.3f, false);

            // Hand Spike
            partP1[1] = new EventInstruction(-1, 700);
            partP1[1].AnimationInfo = new AnimationInfo(CharacterAnimation.Vulpine, "Downward Spike", 0.7f, false);

            EventInstruction[] enemyAct = new EventInstruction[3];

            // Wait for toss
            enemyAct[0] = new EventInstruction(0, partP1[0].Duration - 200);
            // The target steps here build their animations from the target itself, where the other
            // techniques pass the attacker.
            enemyAct[0].AnimationInfo = new AnimationInfo(enemy, CharacterAnimation.NeutralCombat);
            enemyAct[0].EventLatchPoint = new LatchPoint(LatchPointStyle.HoldBack, ent,
                latchPoint); 

            // Move enemy into place  
            enemyAct[1] = new EventInstruction(-1, pathPartD);
            enemyAct[1].AnimationInfo = new AnimationInfo(enemy, CharacterAnimation.Ascending);
            enemyAct[1].EventPath = path;
            enemyAct[1].Executed += GameEvents.ActivateEventPath;

            // Smack
            enemyAct[2] = new EventInstruction(-1, 0);
            enemyAct[2].AnimationInfo = new AnimationInfo(enemy,
                isBehind ? CharacterAnimation.DamagedFront : CharacterAnimation.DamagedBack);
            enemyAct[2].Executed += GameEvents.ActivateEventDamage;
            enemyAct[2].Sound = "Kick";
            
            // Knockback follows the attacker's facing: (forward.X, 1, forward.Z) * 25. Damage is
            // three times attack power, so power 4 deals 12.
            enemyAct[2].DamagePack = new DamagePack(ent, new Vector3(forward.X, 1f, forward.Z) * 25, DamageType.Hostile,
                SubtractionType.Normal, ent.Status.AttackPower * 3, isBehind);

            BeginTechniques(ent, enemy, partP1, enemyAct);
        }
    }
}
