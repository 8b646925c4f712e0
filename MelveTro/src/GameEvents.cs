/*
 * Builds and runs timed, scripted sequences of EventInstruction lines for characters: quick-time
 * prompts, scripted moves along arcs, falls and damage. Each Start method fills instruction arrays
 * or lists for one or two characters and hands them to each character's EventManager as an
 * EventInstructionAct. The two sides are timed so that a blow lands as the attack animation ends.
 * Lines carry course IDs, so one list can hold both the success branch and the failure branch of a
 * prompt. UpdateEvents calls UpdateEvent for each character: it checks prompts through
 * UpdateActionEvent, advances lines through ExecuteEvent (which fires handlers such as
 * ActivateEventPath and ActivateDamageFall), then applies latching and moves the character along
 * the active event path. The static eventDamageMod scales every attack-power damage built here,
 * and IsFirstEvent is a shared flag.
 */
using System;
using Microsoft.Xna.Framework;
using System.Linq;
using System.Collections.Generic;
using Vulpine;
using Vulpine.Animation;
using Vulpine.Character;
using Vulpine.Entity;
using Vulpine.Input;
using Vulpine.Level;
namespace MelveTro
{
    /// <summary>
    /// Handles all In-Action Events
    /// </summary>
    public static partial class GameEvents
    {
        private enum DodgeType
        {
            Basic,
            BackDodge,
            Roll,
        }
        /// <summary>
        /// Multiplier on every damage value built from Status.AttackPower. With AttackPower 10, a
        /// sneak attack deals 10 * 2.5 * 1.0 = 25.
        /// </summary>
        private static float eventDamageMod = 1.0f;
        /// <summary>
        /// Dispatches on the action event's type. The result is the starting method's result, and
        /// false for any other type, so callers can tell whether anything started.
        /// </summary>
        public static bool StartActionEvent(Character ent, ActionEvent act)
        {
            switch (act.Type)
            {
                case ActionEventType.SneakAttack:
                    return StartSneakAttackEvent(ent, act);
                case ActionEventType.SneakPush:
                    return StartSneakPushvent(ent, act);
                case ActionEventType.Command:
                    return StartCommandEvent(ent, act);
                case ActionEventType.Balance:
                    return StartBalanceEvent(ent, act);
                default:
                    return false;
            }
        }
        /// <summary>
        /// Returns false and sets IsDisabled on the action event when the assigned enemy is null or
        /// dead. Otherwise it wakes the enemy's bot and brings it out of hiding, so the enemy can
        /// take part in the event.
        /// </summary>
        private static bool PrepEnemyEvent(ActionEvent act, Character enemy)
        {
            if (enemy == null || enemy.IsDead)
            {
                act.IsDisabled = true;
                return false;
            }
            enemy.BotInfo.IsActivated = true;
            enemy.BotInfo.IsHiding = false;
            return true;
        }
        /// <summary>
        /// Makes the character jump from its position to destination in 700 ms, as a single
        /// soft-imposed line.
        /// </summary>
        public static void StartPopupEvent(Character ent, Vector3 destination)
        {
            var lines = new EventInstruction[1];
            int duration = 700;
            var eventPath = new EventPath(new MovingPath(), duration);
            eventPath.Path.Points.Add(new MovingPathPoint(ent.Position));
            eventPath.Path.Points.Add(new MovingPathPoint(destination));
            // A two-point path is drawn as a Hermite curve in UpdateEvent, which puts the midpoint
            // a quarter of ArchHeight above the straight line, here about 366.7 units.
            eventPath.ArchHeight = 1466.6666f;
            // The character faces the destination before the act starts, so the jump is not played
            // facing backwards.
            GameCharacter.SetDirection(ent, Data.Normalize((Vector3)eventPath.Path.Points[1] - ent.Position));
            lines[0] = new EventInstruction(0, duration);
            lines[0].AnimationInfo = new AnimationInfo(ent, CharacterAnimation.Jump);
            lines[0].EventPath = eventPath;
            lines[0].Executed += ActivateEventPath;
            var act = new EventInstructionAct(EventInstructionActType.SoftImpose, new Queue<EventInstruction>(lines));
            ent.EventManager.StartEventInstructionAct(act, Data.GetTime());
        }
        /// <summary>
        /// Starts a three-button balance prompt for ent. Unless the prompt has ended the course,
        /// the act finishes in a slip fall pushed along the first command route. If the assigned
        /// enemy is usable, the enemy is also pulled to ent and then led along that route. The
        /// method returns true even when the enemy is missing.
        /// </summary>
        public static bool StartBalanceEvent(Character ent, ActionEvent actionEvent)
        {
            var enemy = actionEvent.Routine.AssignedCharacter;
            // When this fails, PrepEnemyEvent has already disabled the action event. The player's
            // act is still started, but only the enemy part below is skipped.
            bool isFail = !PrepEnemyEvent(actionEvent, enemy);
            var lines = new EventInstruction[3];
            // With no enemy, the opening pause lasts 0 ms, so the balance prompt starts at once.
            lines[0] = new EventInstruction(0, isFail ? 0 : 200);
            lines[0].IsDefaultAnimation = true;
            lines[1] = new EventInstruction(0, 1800);
            lines[1].AnimationInfo = new AnimationInfo("Balance", 0.5f, true);
            // A button combo lasting the full 1800 ms of the line. ExecuteEvent draws ComboCount
            // random prompts, here three. IsEndedAfterEvent lets UpdateEvent move on as soon as
            // the prompt has a result or ends.
            lines[1].ActionEventInfo = new ActionEventInfo(actionEvent, ActionEventStyle.EvadeCombo, ActionEventControl.Button, 1, lines[1].Duration);
            lines[1].ActionEventInfo.Success += ent.EventManager.ChangeActCourse;
            lines[1].ActionEventInfo.ComboCount = 3;
            lines[1].IsEndedAfterEvent = true;
            lines[2] = new EventInstruction(0, 200);
            lines[2].Executed += ActivateSlipFallEvent;
            // The fall velocity is the direction of the route's first segment times 15, plus 20
            // upward. The route must have a first segment for this to be built.
            lines[2].DamagePack = new DamagePack(actionEvent.Routine.CommandRoutes[0].GetLine(0).GetDirection() * 15.0f + Vector3.Up * 20.0f, DamageType.Attack, SubtractionType.All);
            if (actionEvent.Routine.AssignedObstacle != null)
            {
                actionEvent.Routine.AssignedObstacle.IsMovementReversed = true;
            }
            var act = new EventInstructionAct(EventInstructionActType.HardImpose, new Queue<EventInstruction>(lines));
            ent.EventManager.StartEventInstructionAct(act, Data.GetTime());
            if (isFail)
                return true;
            // The trap path carries the enemy onto ent's position in 200 ms with no arch. IsLocked
            // zeroes the enemy's velocity when the path expires, so it does not slide on.
            var pathTrap = new EventPath(new MovingPath(), 200);
            pathTrap.Path.Points.Add(new MovingPathPoint(enemy.Position));
            pathTrap.Path.Points.Add(new MovingPathPoint(ent.Position));
            pathTrap.ArchHeight = 0.0f;
            pathTrap.IsLocked = true;
            var pathEnemy = new EventPath(new MovingPath(), 300);
            // The enemy's route path starts at the very point object where the trap path ends,
            // then adds the route points from index 1 onward. Point 0 of the route is skipped and
            // replaced by ent's position.
            pathEnemy.Path.Points.Add(pathTrap.Path.LastPoint);
            for (int i = 1; i < actionEvent.Routine.CommandRoutes[0].Points.Count; i++)
            {
                pathEnemy.Path.Points.Add(new MovingPathPoint(actionEvent.Routine.CommandRoutes[0].Points[i].Position));
            }
            var linesEnemy = new EventInstruction[2];
            linesEnemy[0] = new EventInstruction(0, pathTrap.Duration);
            linesEnemy[0].AnimationInfo = new AnimationInfo(ent, CharacterAnimation.Ready);
            linesEnemy[0].EventPath = pathTrap;
            linesEnemy[0].Executed += ActivateEventPath;
            linesEnemy[1] = new EventInstruction(0, pathTrap.Duration);
            linesEnemy[1].EventPath = pathEnemy;
            linesEnemy[1].Executed += ActivateEventPath;
            var actEnemy = new EventInstructionAct(EventInstructionActType.HardImpose, new Queue<EventInstruction>(linesEnemy));
            enemy.EventManager.StartEventInstructionAct(actEnemy, Data.GetTime());
            return true;
        }
        /// <summary>
        /// Starts a 1000 ms direction prompt that decides between falling and jumping along the
        /// first command route. Course 0 holds the slip fall and course 1 holds the jump.
        /// MinSuccess 0 accepts the input from the first moment of the prompt.
        /// </summary>
        public static bool StartCommandEvent(Character ent, ActionEvent actionEvent)
        {
            var lines = new EventInstruction[3];
            lines[0] = new EventInstruction(0, 1000);
            lines[0].IsDefaultAnimation = true;
            lines[0].ActionEventInfo = new ActionEventInfo(actionEvent, ActionEventStyle.Dodge, ActionEventControl.Direction, 1, 1000);
            lines[0].ActionEventInfo.MinSuccess = 0;
            lines[0].ActionEventInfo.Success += ent.EventManager.ChangeActCourse;
            lines[0].ActionEventInfo.IsEndedOnExit = true;            
            // A zero-length line carrying no DamagePack, so ActivateSlipFallEvent takes its
            // FallCharacter(ent, 0.0f) branch. It runs only while the act stays on course 0.
            lines[1] = new EventInstruction(0, 0);
            lines[1].Executed += ActivateSlipFallEvent;
            // With no route, or a route of fewer than two points, the destination stays at ent's
            // position, so the jump arcs in place.
            Vector3 dest = ent.Position;
            if (actionEvent.Routine.CommandRoutes.Count > 0 && actionEvent.Routine.CommandRoutes[0].Points.Count > 1)
            {
                var line = actionEvent.Routine.CommandRoutes[0].GetLine(0);
                var direct = line.GetDirection();
                dest = actionEvent.Routine.CommandRoutes[0].Points[1].Position;
            }
            var path = new MovingPath();
            path.Points.Add(new MovingPathPoint(ent.Position));
            path.Points.Add(new MovingPathPoint(dest));
            lines[2] = new EventInstruction(1, 450);
            lines[2].IsDefaultAnimation = true;
            lines[2].Sound = "Jump";
            lines[2].EventPath = new EventPath(path, lines[2].Duration);
            lines[2].EventPath.ArchHeight = 300.0f;
            lines[2].Executed += ActivateEventPath;
            // The character turns when its locked facing points away from the jump. For example, a
            // dot product of -1 means it faces straight back and flips. This needs both path
            // points, so it is computed before point 0 is cleared.
            lines[2].ChangeDirection = (Vector3.Dot(GameCharacter.GetLockedDirection(ent, 0.0f), path.GetLine(0).GetDirection()) < 0);
            // A null first point makes ActivateEventPath start the jump from wherever ent stands
            // when the line runs, not where it stood when the act was built.
            path.Points[0] = null;
            var act = new EventInstructionAct(EventInstructionActType.HardImpose, new Queue<EventInstruction>(lines));
            ent.EventManager.StartEventInstructionAct(act, Data.GetTime());
            return true;
        }
        /// <summary>
        /// Sneak attack. Both characters are timed to one second: ent gets an 800 ms dodge prompt,
        /// waits 200 ms, and then takes the hit. Meanwhile the enemy readies for 300 ms, jumps for
        /// 490 ms and strikes for 210 ms, also ending at 1000 ms. A dodge that moves the act to
        /// course 1 replaces the hit with the roll.
        /// </summary>
        public static bool StartSneakAttackEvent(Character ent, ActionEvent actionEvent)
        {
            Character enemy = actionEvent.Routine.AssignedCharacter;
            if (!PrepEnemyEvent(actionEvent, enemy))
                return false;
            var lines = new EventInstruction[4];            
            lines[0] = new EventInstruction(0, 800);
            lines[0].AnimationInfo = new AnimationInfo(ent, CharacterAnimation.Ready);
            lines[0].ActionEventInfo = new ActionEventInfo(actionEvent, ActionEventStyle.Dodge, ActionEventControl.Direction, 1, 800);
            lines[0].ActionEventInfo.Success += ent.EventManager.ChangeActCourse;
            lines[1] = new EventInstruction(0, 200);
            lines[2] = new EventInstruction(0, 0);
            lines[2].Executed += ActivateDamageFall;
            // A null velocity makes ActivateDamageFall fall by the DamageManager's damage value.
            // The damage is 2.5 times the enemy's attack power, scaled by eventDamageMod.
            lines[2].DamagePack = new DamagePack(null, DamageType.Attack, SubtractionType.All, enemy.Status.AttackPower * 2.5f * eventDamageMod);
            Vector3 dest = ent.Position;
            var enemyLines = actionEvent.Routine.CommandRoutes;
            // The roll goes 450 units along the camera's right axis, negated when ent faces left.
            // The roll is therefore always toward ent's facing.
            dest = ent.Position + GameCamera.Camera.Right * (ent.IsDirectLeft ? -450 : 450);
            var path = new MovingPath();
            path.Points.Add(null);
            path.Points.Add(new MovingPathPoint(dest));
            lines[3] = new EventInstruction(1, 650);
            lines[3].AnimationInfo = new AnimationInfo("Rolling Dodge", 0.5f);
            // The roll path lasts 500 ms inside a 650 ms line. Its ArchHeight of -1 leaves
            // vertical velocity to gravity in UpdateEvent.
            lines[3].EventPath = new EventPath(path, 500);
            lines[3].Sound = "Fallen";
            lines[3].EventPath.ArchHeight = -1.0f;
            lines[3].Executed += ActivateEventPath;
            var act = new EventInstructionAct(EventInstructionActType.HardImpose, new Queue<EventInstruction>(lines));
            ent.EventManager.StartEventInstructionAct(act, Data.GetTime());
            // The enemy's path lasts 700 ms but its jump line only 490 ms. UpdateEvent keeps
            // moving the enemy along the path through the following 210 ms attack line, so the
            // landing and the swing finish together.
            var enemyLines2 = new EventInstruction[3];
            float duration = 700.0f;
            var path2 = new EventPath(new MovingPath(), (int)duration);
            path2.Path.Points.Add(new MovingPathPoint(enemy.Position));
            // The landing spot is beside ent toward the camera's left, at the sum of both
            // collision radii along X, so the two bodies touch without overlapping.
            path2.Path.Points.Add(new MovingPathPoint(ent.Position + GameCamera.Camera.Left * (ent.CollidePack.eRadius.X + enemy.CollidePack.eRadius.X)));
            path2.ArchHeight = 1100 * 2.0f;
            enemyLines2[0] = new EventInstruction(0, 300);
            enemyLines2[0].AnimationInfo = new AnimationInfo(ent, CharacterAnimation.Ready);
            enemyLines2[0].ChangeDirection = (enemy.IsDirectLeft);
            // 700 * 0.7 = 490 ms for the jump, leaving 700 * 0.3 = 210 ms for the attack.
            enemyLines2[1] = new EventInstruction(0, (int)(duration * 0.7f));
            enemyLines2[1].AnimationInfo = new AnimationInfo(enemy, CharacterAnimation.Jump);
            enemyLines2[1].EventPath = path2;
            enemyLines2[1].Executed += ActivateEventPath;
            // The attack animation is timed to the line: 210 ms becomes a SpeedTimed value of 0.21
            // seconds. The animation name comes from entry 19 of the enemy's AttackSet.
            float duration2 = (duration * 0.3f);
            enemyLines2[2] = new EventInstruction(0, (int)duration2);
            enemyLines2[2].AnimationInfo = new AnimationInfo(enemy.AttackSet[19].Animation.Name, duration2 / 1000.0f);
            enemyLines2[2].Sound = "Swipe";
            var enemyAct2 = new EventInstructionAct(EventInstructionActType.HardImpose, new Queue<EventInstruction>(enemyLines2));
            enemy.EventManager.StartEventInstructionAct(enemyAct2, Data.GetTime());
            return true;
        }
        /// <summary>
        /// Sneak push. Ent has the same 800 ms dodge prompt, 200 ms wait and course-1 roll as the
        /// sneak attack. Here, however, failure ends in a slip fall kicked along the route instead
        /// of damage. The enemy runs to ent in 800 ms and shoves for 500 ms, so the push at 1000 ms
        /// lands during the shove.
        /// </summary>
        public static bool StartSneakPushvent(Character ent, ActionEvent actionEvent)
        {
            Character enemy = actionEvent.Routine.AssignedCharacter;
            if (!PrepEnemyEvent(actionEvent, enemy))
                return false;
            var commandRoutes = actionEvent.Routine.CommandRoutes;            
            var lines = new EventInstruction[4];
            lines[0] = new EventInstruction(0, 800);
            lines[0].AnimationInfo = new AnimationInfo(ent, CharacterAnimation.Ready);
            lines[0].ActionEventInfo = new ActionEventInfo(actionEvent, ActionEventStyle.Dodge, ActionEventControl.Direction, 1, 800);
            lines[0].ActionEventInfo.Success += ent.EventManager.ChangeActCourse;
            lines[1] = new EventInstruction(0, 200);
            lines[2] = new EventInstruction(0, 0);
            lines[2].Executed += ActivateSlipFallEvent;
            // The push is horizontal only: the flattened direction of the route's first segment
            // times 35, plus 20 upward.
            lines[2].DamagePack = new DamagePack(Data.HorizontalNormal(commandRoutes[0].GetLine(0).GetDirection()) * 35.0f + Vector3.Up * 20.0f, DamageType.Attack, SubtractionType.All);
            lines[2].Sound = "Kick";
            Vector3 dest = ent.Position;
            dest = ent.Position + GameCamera.Camera.Right * (ent.IsDirectLeft ? -450 : 450);
            var path = new MovingPath();
            path.Points.Add(null);
            path.Points.Add(new MovingPathPoint(dest));
            lines[3] = new EventInstruction(1, 650);
            lines[3].AnimationInfo = new AnimationInfo("Rolling Dodge", 0.5f);
            lines[3].EventPath = new EventPath(path, 500);
            lines[3].Executed += ActivateEventPath;
            lines[3].Sound = "Fallen";
            lines[3].EventPath.ArchHeight = -1.0f;
            var act = new EventInstructionAct(EventInstructionActType.HardImpose, new Queue<EventInstruction>(lines));
            ent.EventManager.StartEventInstructionAct(act, Data.GetTime());
            var enemyLines = new EventInstruction[2];
            // The enemy's run starts from its own position at execution, because the null first
            // point is filled in by ActivateEventPath.
            var linePathP = new EventPath(new MovingPath(), 800);
            linePathP.Path.Points.Add(null);
            // The stop point lies on ent's side facing the enemy. It sits at half the summed
            // collision radii out from ent, along the flattened direction from ent to the enemy.
            linePathP.Path.Points.Add(new MovingPathPoint(ent.Position + Data.HorizontalNormal(enemy.Position - ent.Position) / 2.0f * (ent.CollidePack.eRadius.X + enemy.CollidePack.eRadius.X)));
            linePathP.ArchHeight = 0.0f;
            enemyLines[0] = new EventInstruction(0, 800);
            enemyLines[0].AnimationInfo = new AnimationInfo(ent, CharacterAnimation.Run, 0.3f, true);
            // The enemy flips when its facing does not match its side. If the enemy is to the
            // right of ent (positive dot) but not facing left, the comparison is true and it turns
            // toward ent.
            enemyLines[0].ChangeDirection = (Vector3.Dot(GameCamera.Camera.Right, enemy.Position - ent.Position) > 0.0f != (enemy.IsDirectLeft));
            enemyLines[0].EventPath = linePathP;
            enemyLines[0].Executed += ActivateEventPath;
            enemyLines[1] = new EventInstruction(0, 500);
            enemyLines[1].AnimationInfo = new AnimationInfo("Shove", 0.3f, false);
            enemyLines[1].Sound = "Swipe";
            var enemyAct = new EventInstructionAct(EventInstructionActType.HardImpose, new Queue<EventInstruction>(enemyLines));
            enemy.EventManager.StartEventInstructionAct(enemyAct, Data.GetTime());
            return true;
        }
        /// <summary>
        /// Start an attack sequence where a character launches into a full assault.
        /// </summary>
        public static bool StartEnemyStrikeEvent(Character ent, Character enemy)
        {
            // Player side: the 650 ms prompt, then 200 ms, then the hit at 850 ms. Enemy side: a
            // 650 ms warning, then a 200 ms haymaker, also ending at 850 ms. BeginActs starts
            // both.
            var lines = new EventInstruction[4];
            //Turn towards each other;
            if (Vector3.Dot(GameCamera.Camera.Right, enemy.Position - ent.Position) < 0.0f != (ent.IsDirectLeft))
                ent.ChangeDirect();
            // Each character turns only when its facing disagrees with the side the other is on. A
            // negative dot means the enemy is to ent's left, so ent should face left.
            if (Vector3.Dot(GameCamera.Camera.Right, enemy.Position - ent.Position) > 0.0f != (enemy.IsDirectLeft))
                enemy.ChangeDirect();
            lines[0] = new EventInstruction(0, 650);
            lines[0].AnimationInfo = new AnimationInfo(ent, CharacterAnimation.Ready);
            lines[0].ActionEventInfo = new ActionEventInfo(null, ActionEventStyle.Dodge, ActionEventControl.Direction, 1, 800);
            lines[0].ActionEventInfo.Success += ent.EventManager.ChangeActCourse;
            lines[1] = new EventInstruction(0, 200);
            lines[2] = new EventInstruction(0, 0);
            lines[2].Executed += ActivateDamageFall;
            // The hit uses the enemy's plain attack power times eventDamageMod, with no
            // multiplier. A null velocity makes the fall use the DamageManager's damage value.
            lines[2].DamagePack = new DamagePack(null, DamageType.Attack, SubtractionType.All, enemy.Status.AttackPower * eventDamageMod);
            Vector3 dest = ent.Position + GameCamera.Camera.Right * (ent.IsDirectLeft ? -450 : 450);
            var path = new MovingPath();
            path.Points.Add(null);
            path.Points.Add(new MovingPathPoint(dest));

            lines[3] = new EventInstruction(1, 650);
            lines[3].AnimationInfo = new AnimationInfo("Rolling Dodge", 0.5f);
            lines[3].EventPath = new EventPath(path, 500);
            lines[3].Executed += ActivateEventPath;
            lines[3].Sound = "Fallen";
            lines[3].EventPath.ArchHeight = -1.0f;
            var enemyLines = new EventInstruction[2];
            // The warning lasts exactly as long as ent's prompt line, so the haymaker starts when
            // the prompt window closes.
            enemyLines[0] = new EventInstruction(0, lines[0].Duration);
            enemyLines[0].AnimationInfo = new AnimationInfo("Strike Warning", 0, false);
            enemyLines[0].ChangeDirection = (Vector3.Dot(GameCamera.Camera.Right, enemy.Position - ent.Position) > 0.0f != (enemy.IsDirectLeft));
            float atDur = 200.0f;
            enemyLines[1] = new EventInstruction(0, (int)atDur);
            enemyLines[1].AnimationInfo = new AnimationInfo("Lunging Haymaker", atDur / 1000.0f);
            enemyLines[1].Sound = "HardSwipe";
            BeginActs(ent, enemy, new List<EventInstruction>(lines), new List<EventInstruction>(enemyLines));
            return true;
        }
        /// <summary>
        /// Appends one dodge-or-get-hit exchange to both lists. The target's prompt lasts
        /// actionDuration. The attacker telegraphs for actionDuration - 50 ms and then attacks for
        /// 250 ms, so both sides total actionDuration + 200. With 850, each side reaches 1050 ms.
        /// Target lines on course 0 take the punch, and the line on course 1 dodges.
        /// </summary>
        private static void AddAssaultStep(Character target, Character attacker, List<EventInstruction> targetAct, List<EventInstruction> attackerAct, int actionDuration, string dodgeAnimation, string attackAnimation, bool changeTurn, float movement, int directionID)
        {
            var targetLn = AddInstruction(targetAct, new EventInstruction(0, actionDuration));
            targetLn.AnimationInfo = new AnimationInfo(target, CharacterAnimation.Ready);
            // IsCourseReset puts the act back on this line's course 0 at the start of every step.
            // A dodge in one step therefore does not carry course 1 into the next.
            targetLn.IsCourseReset = true;
            targetLn.ActionEventInfo = new ActionEventInfo(null, ActionEventStyle.Dodge, ActionEventControl.Button, 1, actionDuration);
            targetLn.ActionEventInfo.Success += target.EventManager.ChangeActCourse;
            // The first prompt is forced to directionID. ExecuteEvent's random combo only fills
            // the remaining slots.
            targetLn.ActionEventInfo.ConstantButtonID = directionID;
            //Trigger for punch
            var targetLnPunch = AddInstruction(targetAct, 0, 200);
            // The punch line takes the damage fall, using HP-only subtraction, and calls
            // CancelEvent on both characters. Its handlers are also subscribed to
            // ActivateEventPath below, so the target is pushed along the same offset a dodge would
            // use.
            targetLnPunch.IsCancelPoint = true;
            targetLnPunch.Executed += ActivateDamageFall;
            targetLnPunch.DamagePack = new DamagePack(null, DamageType.Attack, SubtractionType.HPOnly, attacker.Status.AttackPower * eventDamageMod);
            targetLnPunch.Executed += target.EventManager.CancelEvent;
            targetLnPunch.Executed += attacker.EventManager.CancelEvent;
            //Dodge
            var targetLnDodge = AddInstruction(targetAct, 1, 200);
            // The dodge runs on course 1, that is, only after a successful prompt has changed the
            // act's course.
            targetLnDodge.AnimationInfo = new AnimationInfo(dodgeAnimation, 0.1f);
            targetLnDodge.ChangeTurn = changeTurn;
            //Attack
            int spareTime = 50;
            // A cancel point: if the attacker's act is marked canceled, UpdateEvent stops the
            // attacker here.
            var attackerLnTele = AddInstruction(attackerAct, 0, actionDuration - spareTime);
            attackerLnTele.IsCancelPoint = true;
            attackerLnTele.AnimationInfo = new AnimationInfo("Strike Warning", (actionDuration - 100) / 1000.0f, false);
            var attackerLnAttack = AddInstruction(attackerAct, 0, 200 + spareTime);
            attackerLnAttack.AnimationInfo = new AnimationInfo(attackAnimation, 0.2f);
            attackerLnAttack.Sound = "HardSwipe";
            //Dodge
            Vector3 movementNormal = GameCamera.Camera.Right * (target.IsDirectLeft ? movement : -movement); 
            // The dodge path is stored as offsets. With IsRelative, ActivateEventPath adds the
            // character's position when the line runs. The offset is the camera right axis times
            // movement when the target faces left, and its negation otherwise, so the target is
            // pushed backward.
            var pathDodge = new MovingPath();
            pathDodge.Points.Add(new MovingPathPoint());
            pathDodge.Points.Add(new MovingPathPoint(movementNormal));
            targetLnDodge.EventPath = new EventPath(pathDodge, targetLnDodge.Duration);
            targetLnDodge.EventPath.ArchHeight = 0.0f;
            targetLnDodge.EventPath.IsRelative = true;
            targetLnDodge.Executed += ActivateEventPath;
            targetLnPunch.Executed += ActivateEventPath;
            targetLnPunch.EventPath = targetLnDodge.EventPath;
            var pathAttack = new MovingPath();
            pathAttack.Points.Add(new MovingPathPoint());
            pathAttack.Points.Add(new MovingPathPoint(movementNormal));
            // The attacker gets the same offset path over the same 200 ms, so the two stay the
            // same distance apart while the target gives ground.
            var attackerLnAttJump = AddInstruction(attackerAct, 0, 0);
            attackerLnAttJump.EventPath = new EventPath(pathAttack, targetLnDodge.Duration);
            attackerLnAttJump.EventPath.IsRelative = true;
            attackerLnAttJump.Executed += ActivateEventPath;
        }
        public static EventInstruction AddInstruction(List<EventInstruction> act, EventInstruction instruction)
        {
            act.Add(instruction);
            return instruction;
        }
        public static EventInstruction AddInstruction(List<EventInstruction> act, int courseID, int duration)
        {
            return AddInstruction(act, new EventInstruction(courseID, duration));
        }
        /// <summary>
        /// Starts both lists as hard-imposed acts at the same time, then puts both characters in
        /// the Event process on the ground. The same timestamp keeps the two sides' line timings
        /// aligned.
        /// </summary>
        public static void BeginActs(Character target, Character attacker, List<EventInstruction> targetAct,
            List<EventInstruction> attackerAct)
        {
            var actTarget = new EventInstructionAct(EventInstructionActType.HardImpose, new Queue<EventInstruction>(targetAct.ToArray()));
            target.EventManager.StartEventInstructionAct(actTarget, Data.GetTime());
            var actAttacker = new EventInstructionAct(EventInstructionActType.HardImpose, new Queue<EventInstruction>(attackerAct.ToArray()));
            attacker.EventManager.StartEventInstructionAct(actAttacker, Data.GetTime());
            target.SetProcess(CharacterState.Ground, CharacterProcess.Event);
            attacker.SetProcess(CharacterState.Ground, CharacterProcess.Event);
        }
        public static bool StartEnemyAssaultEvent(Character target, Character attacker)
        {
            var targetLines = new List<EventInstruction>();
            var attackerLines = new List<EventInstruction>();
            //Turn towards each other;
            if (Vector3.Dot(GameCamera.Camera.Right, attacker.Position - target.Position) < 0.0f != (target.IsDirectLeft))
                target.ChangeDirect(); 
            // The attacker turns when a positive dot (target on its right) does not match its
            // facing.
            if (Vector3.Dot(GameCamera.Camera.Right, attacker.Position - target.Position) > 0.0f != (attacker.IsDirectLeft))
                attacker.ChangeDirect();
            // Chosen after the turn above, so the dodge side follows the target's final facing.
            int dodgeID = target.IsDirectLeft ? 1 : 2;//dodge left : dodge right
            int attackID = target.Turn ? 3 : 0;//Up punch : down punch
            // The opening step is always an 850 ms haymaker. The three steps after it are random,
            // each lasting 550 + 200 ms, so an uninterrupted assault lasts 1050 + 3 * 750 = 3300
            // ms.
            AddAssaultStep(target, attacker, targetLines, attackerLines, 850, "Side Dodge", "Lunging Haymaker", false, 20.0f, dodgeID);
            // Each round draws one of three attacks. The downward spike uses attackID and flips
            // the target's turn on a dodge. The lunging punch uses prompt 0 and no movement. The
            // heavy slash uses dodgeID.
            for (int i = 0; i < 3; i++)
            {
                int rand = Data.Random(3);
                switch (rand)
                {
                    case 0:
                        AddAssaultStep(target, attacker, targetLines, attackerLines, 550, "Side Dodge", "Downward Spike", true, 20.0f, attackID);
                        break;
                    case 1:
                        AddAssaultStep(target, attacker, targetLines, attackerLines, 550, "Duck", "Lunging Punch", false, 0.0f, 0);
                        
                        break;
                    case 2:
                        AddAssaultStep(target, attacker, targetLines, attackerLines, 550, "Side Dodge", "Heavy Slash", false, 20.0f, dodgeID);
                        break;
                }
            }
            BeginActs(target, attacker, targetLines, attackerLines);
            return true;
        }
        public static bool StartJumpSmashEvent(Character target, Character attacker)
        {
            var targetLines = new List<EventInstruction>();
            var attackerLines = new List<EventInstruction>();
            //Turn towards each other;
            if (Vector3.Dot(GameCamera.Camera.Right, attacker.Position - target.Position) < 0.0f != (target.IsDirectLeft))
                target.ChangeDirect();
            if (Vector3.Dot(GameCamera.Camera.Right, attacker.Position - target.Position) > 0.0f != (attacker.IsDirectLeft))
                attacker.ChangeDirect();
            //Split up for trap
            var targetLine1 = AddInstruction(targetLines, 0, 800);
            // The target's 800 ms direction prompt decides the outcome: success moves to the
            // course-1 roll, and otherwise the smash lands at 800 ms.
            targetLine1.AnimationInfo = new AnimationInfo(target, CharacterAnimation.Ready);
            targetLine1.ActionEventInfo = new ActionEventInfo(null, ActionEventStyle.Dodge, ActionEventControl.Direction, 1, 800);
            targetLine1.ActionEventInfo.Success += target.EventManager.ChangeActCourse;
            //Trigger for punch
            var targetLine2 = AddInstruction(targetLines, 0, 0);
            // A zero-length smash with 2.5 times the attacker's power, HP-only subtraction and no
            // velocity.
            targetLine2.Executed += ActivateDamageFall;
            targetLine2.DamagePack = new DamagePack(null, DamageType.Smash, SubtractionType.HPOnly, attacker.Status.AttackPower * 2.5f * eventDamageMod);
            //Dodge
            Vector3 dest = target.Position + GameCamera.Camera.Right * (target.IsDirectLeft ? -450 : 450);
            // A roll of 450 units toward the target's facing, starting from wherever the target is
            // when the line runs.
            var path = new MovingPath();
            path.Points.Add(null);
            path.Points.Add(new MovingPathPoint(dest));
            var targetLine3 = AddInstruction(targetLines, 1, 650);
            targetLine3.AnimationInfo = new AnimationInfo("Rolling Dodge", 0.5f);
            targetLine3.EventPath = new EventPath(path, 500);
            targetLine3.Executed += ActivateEventPath;
            targetLine3.Sound = "Fallen";
            targetLine3.EventPath.ArchHeight = -1.0f;
            //Attack
            float atDur = 750.0f;
            // A 750 ms arc with ArchHeight 2200 onto the target's position at the moment the act
            // is built. The jump line covers half of it and the bash line the other half. The bash
            // starts at 675 ms, so the 800 ms hit falls inside it.
            var attackPath = new EventPath(new MovingPath(), (int)atDur);
            attackPath.Path.Points.Add(null);
            attackPath.Path.Points.Add(new MovingPathPoint(target.Position));
            attackPath.ArchHeight = 1100 * 2.0f;
            var attackerLine1 = AddInstruction(attackerLines, 0, 300);
            attackerLine1.AnimationInfo = new AnimationInfo(attacker, CharacterAnimation.Ready);
            var attackerLine2 = AddInstruction(attackerLines, 0, (int)(atDur * 0.5f));
            attackerLine2.AnimationInfo = new AnimationInfo(attacker, CharacterAnimation.Jump);
            attackerLine2.EventPath = attackPath;
            attackerLine2.Executed += ActivateEventPath;
            float atDur2 = atDur * 0.5f;
            var attackerLine3 = AddInstruction(attackerLines, 0, (int)atDur2);
            attackerLine3.Sound = "HardSwipe";
            attackerLine3.AnimationInfo = new AnimationInfo("Heavy Bash", atDur2 / 1000.0f);
            var attackerLine4 = AddInstruction(attackerLines, 0, 300);
            attackerLine4.Sound = "Thud";
            BeginActs(target, attacker, targetLines, attackerLines);
            return true;
        }
        public static void StartHaggardAct(Scene scene, Character felix, Character haggard)
        {
            // Three parallel tracks are timed by summing Durations so they stay in step. Felix's
            // lines total 20500 ms, and Haggard's total 13000 + 500 + 7000 = 20500 ms. The corpse
            // waits 4000 ms and is thrown for 2900 ms, landing at 6900 ms, 100 ms before the
            // Empathy line ends.
            var felixLines = new List<EventInstruction>();
            var haggardLines = new List<EventInstruction>();
            var corpseLines = new List<EventInstruction>();
            // The corpse must exist in the scene under this name, because its position and
            // EventManager are used without a check.
            Character corpse = scene.GetCharacter("CorpseThrow");
            //Turn towards each other;
            if (!felix.IsDirectLeft)
                felix.ChangeDirect();
            if (!haggard.IsDirectLeft)
                haggard.ChangeDirect();
            // A line with no animation, sound or path simply holds the current state for its
            // Duration.
            var felixLinePause = AddInstruction(felixLines, 0, 1000);
            var felixLineSlomo = AddInstruction(felixLines, 0, 3000);
            felixLineSlomo.AnimationInfo = new AnimationInfo(felix, CharacterAnimation.Walk, 1.5f, true);
            felixLineSlomo.Executed += ActivateEventPath;
            felixLineSlomo.EventPath = new EventPath(new MovingPath(), felixLineSlomo.Duration);
            felixLineSlomo.EventPath.Path.Points.Add(null);
            // Felix walks 200 units along (-1, 0, 1), starting from wherever Felix is when the
            // line runs.
            felixLineSlomo.EventPath.Path.Points.Add(new MovingPathPoint(felix.Position + new Vector3(-1.0f, 0.0f, 1.0f) * 200.0f));
            var felixLineHaggardSlomo = AddInstruction(felixLines, 0, 3000);
            felixLineHaggardSlomo.AnimationInfo = new AnimationInfo("Empathy", 2.0f);
            var haggardLineSlomo = AddInstruction(felixLines, 0, 2000);
            haggardLineSlomo.AnimationInfo = new AnimationInfo("Enraged", 0.5f, true);
            var felixLineStop = AddInstruction(felixLines, 0, 4000);
            felixLineStop.AnimationInfo = new AnimationInfo(felix, CharacterAnimation.Walk, 1.5f, true);
            felixLineStop.EventPath = new EventPath(new MovingPath(), felixLineStop.Duration);
            felixLineStop.EventPath.Path.Points.Add(null);
            // When FindDestination has no value, GetValueOrDefault falls back to Felix's current
            // position, so Felix walks in place.
            felixLineStop.EventPath.Path.Points.Add(new MovingPathPoint(scene.Level.FindDestination("ShowdownFelix").GetValueOrDefault(felix.Position)));
            felixLineStop.ChangeDirection = true;
            felixLineStop.Executed += GameSession.Adventure.ActivateBossMusic;
            felixLineStop.Executed += ActivateEventPath;
            var felixLineDelay1 = AddInstruction(felixLines, 0, 500);
            felixLineDelay1.AnimationInfo = new AnimationInfo("Enraged", 1.0f);
            var felixLineFastRun = AddInstruction(felixLines, 0, 1000);
            // This line and the fast-run line before it add up to 7000 ms. Haggard's standup line
            // is built from the same sum.
            var felixLineHaggardReaction = AddInstruction(felixLines, 0, 6000);
            felixLineHaggardReaction.AnimationInfo = new AnimationInfo("Fearless", 3.0f);
            AddInstruction(corpseLines, 0, felixLinePause.Duration + felixLineSlomo.Duration);
            var corpseLineThrow = AddInstruction(corpseLines, 0, felixLineHaggardSlomo.Duration - 100);
            corpseLineThrow.EventPath = new EventPath(new MovingPath(), corpseLineThrow.Duration);
            corpseLineThrow.EventPath.ArchHeight = 1000.0f;
            corpseLineThrow.EventPath.Path.Points.Add(null);
            corpseLineThrow.EventPath.Path.Points.Add(new MovingPathPoint(scene.Level.FindDestination("NewCorpse").GetValueOrDefault(corpse.Position)));
            corpseLineThrow.Executed += ActivateEventPath;
            // Haggard idles for the combined 13000 ms of Felix's first five lines, so the tap
            // starts together with Felix's 500 ms Enraged line.
            AddInstruction(haggardLines, 0, felixLinePause.Duration + felixLineSlomo.Duration + felixLineHaggardSlomo.Duration + haggardLineSlomo.Duration
                + felixLineStop.Duration);
            var haggardLineTap = AddInstruction(haggardLines, 0, felixLineDelay1.Duration);
            haggardLineTap.AnimationInfo = new AnimationInfo("Heavy Bash", 1.0f);
            haggardLineTap.EventPath = new EventPath(new MovingPath(), haggardLineTap.Duration);
            haggardLineTap.EventPath.Path.Points.Add(null);
            // A 3000-unit arch in 500 ms: a high leap that lands 50 units forward of the
            // ShowdownHaggard point. IsLocked stops Haggard dead on landing.
            haggardLineTap.EventPath.ArchHeight = 3000.0f;
            haggardLineTap.EventPath.IsLocked = true;
            haggardLineTap.EventPath.Path.Points.Add(new MovingPathPoint(Vector3.Forward * 50.0f + scene.Level.FindDestination("ShowdownHaggard").GetValueOrDefault(haggard.Position)));
            haggardLineTap.Executed += ActivateEventPath;
            var haggardLineTap2 = AddInstruction(haggardLines, 0, felixLineFastRun.Duration + felixLineHaggardReaction.Duration);
            haggardLineTap2.AnimationInfo = new AnimationInfo("Powerful Standup", 4.0f);
            haggardLineTap2.Executed += GameSession.Adventure.ActivateHaggardIntro;
            haggardLineTap2.Sound = "Thud";
            BeginActs(felix, haggard, felixLines, haggardLines);
            // The corpse act is started separately, at its own timestamp taken after BeginActs.
            var actCorpse = new EventInstructionAct(EventInstructionActType.HardImpose, new Queue<EventInstruction>(corpseLines.ToArray()));
            corpse.EventManager.StartEventInstructionAct(actCorpse, Data.GetTime());
        }
        /// <summary>
        /// With directions on, stick up, down, left and right match Y, A, X and B. Otherwise the
        /// face buttons and L and Z must match exactly. It is true when any pressed input matches
        /// the target.
        /// </summary>
        private static bool GetIsEventSuccess(Controller control, EventButtonID target, bool directions)
        {
            if (directions)
            {
                if (control.Analog.PressedUp && target == EventButtonID.Y)
                    return true;
                if (control.Analog.PressedDown && target == EventButtonID.A)
                    return true;
                if (control.Analog.PressedLeft && target == EventButtonID.X)
                    return true;
                if (control.Analog.PressedRight && target == EventButtonID.B)
                    return true;
            }
            else
            {
                // In button mode the stick is not read, and in direction mode the buttons are not
                // read.
                if (control.A.Pressed && target == EventButtonID.A)
                    return true;
                if (control.B.Pressed && target == EventButtonID.B)
                    return true;
                if (control.X.Pressed && target == EventButtonID.X)
                    return true;
                if (control.Y.Pressed && target == EventButtonID.Y)
                    return true;
                if (control.L.Pressed && target == EventButtonID.L)
                    return true;
                if (control.Z.Pressed && target == EventButtonID.Z)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// The mirror of GetIsEventSuccess: true when any pressed input in the active mode maps to
        /// a different prompt than the target.
        /// </summary>
        private static bool GetIsEventFailure(Controller control, EventButtonID target, bool directions)
        {
            if (directions)
            {
                if (control.Analog.PressedUp && target != EventButtonID.Y)
                    return true;
                if (control.Analog.PressedDown && target != EventButtonID.A)
                    return true;
                if (control.Analog.PressedLeft && target != EventButtonID.X)
                    return true;
                if (control.Analog.PressedRight && target != EventButtonID.B)
                    return true;
            }
            else
            {
                if (control.A.Pressed && target != EventButtonID.A)
                    return true;
                if (control.B.Pressed && target != EventButtonID.B)
                    return true;
                if (control.X.Pressed && target != EventButtonID.X)
                    return true;
                if (control.Y.Pressed && target != EventButtonID.Y)
                    return true;
                if (control.L.Pressed && target != EventButtonID.L)
                    return true;
                if (control.Z.Pressed && target != EventButtonID.Z)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Each direction shares its value with a face button, so Down and A are the same value,
        /// and likewise Right and B, Left and X, Up and Y. The stick mapping in GetIsEventSuccess
        /// follows these pairs.
        /// </summary>
        public enum EventButtonID
        {
            Down = ButtonID.A,
            Right = ButtonID.B,
            Left = ButtonID.X,
            Up = ButtonID.Y,
            A = Down,
            B = Right,
            X = Left,
            Y = Up,
            L = ButtonID.L,
            Z = ButtonID.Z,
        }
        /// <summary>
        /// Because of the shared values, A, B, X and Y count as directions too. Only L, Z and
        /// unknown values give false.
        /// </summary>
        public static bool IsEventButtonDirection(int id)
        {
            switch ((EventButtonID)id)
            {
                case EventButtonID.Up:
                    return true;
                case EventButtonID.Down:
                    return true;
                case EventButtonID.Left:
                    return true;
                case EventButtonID.Right:
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Values that are not in the enum come back as ButtonID.A.
        /// </summary>
        public static ButtonID EventButtonToButtonID(int id)
        {
            switch ((EventButtonID)id)
            {
                case EventButtonID.A:
                    return ButtonID.A;
                case EventButtonID.B:
                    return ButtonID.B;
                case EventButtonID.X:
                    return ButtonID.X;
                case EventButtonID.Y:
                    return ButtonID.Y;
                case EventButtonID.L:
                    return ButtonID.L;
                case EventButtonID.Z:
                    return ButtonID.Z;
            }
            return ButtonID.A;
        }
        /// <summary>
        /// Returns a random direction EventButtonID.
        /// </summary>
        public static EventButtonID GetRandomButtonID() { return GetRandomButtonID(4); }
        /// <summary>
        /// Returns a random EventButtonID.
        /// </summary>
        public static EventButtonID GetRandomButtonID(int num)
        {
            // Results 0 to 3 map to Down, Right, Left and Up, and anything else gives Down. The
            // parameterless overload passes 4, so it draws only the four direction prompts.
            int rand = Data.Random(num);
            switch (rand)
            {
                case 0:
                    return EventButtonID.Down;
                case 1:
                    return EventButtonID.Right;
                case 2:
                    return EventButtonID.Left;
                case 3:
                    return EventButtonID.Up;
                default:
                    return EventButtonID.Down;
            }
        }
        /// <summary>
        /// UpdateActionEvent sets this to false as soon as any prompt gets a result or ends.
        /// </summary>
        public static bool IsFirstEvent = false;
        /// <summary>
        /// Applies one line when it becomes current, in a fixed order: facing and turn flips,
        /// sound, animation, prompt setup, latch point, the line's Executed handlers, and finally
        /// its start time. Its Duration is counted from that start time.
        /// </summary>
        private static void ExecuteEvent(Character ent, EventInstruction line, int time)
        {
            if (line.ChangeDirection)
            {
                ent.ChangeDirect();
            }
            if (line.ChangeTurn)
            {
                ent.ChangeTurn();
            }
            if (line.Sound != null)
            {
                GameSound.PlaySound(line.Sound, ent.Position);
            }
            if (line.AnimationInfo != null)
            {
                // An Attack animation takes its name from the character's AttackSet at the line's
                // AttackID, ignoring the name given in AnimationInfo, and records AttackID in the
                // AttackManager.
                var animID = line.AnimationInfo.AnimationUpdateID.GetValueOrDefault();
                var name = line.AnimationInfo.Name;
                if (animID == CharacterAnimation.Attack)
                {
                    ent.AttackManager.AttackID = line.AttackID;
                    name = ent.AttackSet[(int)line.AttackID].Animation.Name;
                }
                ent.SetAnimation(animID, name, Main.Animations, true);
                // A SpeedTimed of 0 keeps the animation's normal speed. Any other value makes it
                // play over that many seconds, such as 0.2 for a 200 ms swing.
                if (line.AnimationInfo.SpeedTimed != 0.0f)
                {
                    ent.AnimationManager.SetSpeedTimed(line.AnimationInfo.SpeedTimed);
                }
                // Non-looped animations freeze on their last frame instead of restarting.
                ent.AnimationManager.FrozenEnd = !line.AnimationInfo.IsLooped;
            }
            if (line.ActionEventInfo != null)
            {
                line.ActionEventInfo.StartTime = time;
                ent.EventManager.ActActionEventInfo = line.ActionEventInfo;
                // A new prompt restarts from the first entry of a freshly built list.
                ent.EventManager.TargetButtonIndex = 0;
                ent.EventManager.TargetButtonList.Clear();
                // A direction prompt gets a single Down entry. A button prompt gets ComboCount
                // random direction entries, for example three for the balance event.
                if (line.ActionEventInfo.Control == ActionEventControl.Direction)
                {
                    ent.EventManager.TargetButtonList.Add((int)EventButtonID.Down);
                }
                else
                {
                    for (int i = 0; i < line.ActionEventInfo.ComboCount; i++)
                    {
                        ent.EventManager.TargetButtonList.Add((int)GetRandomButtonID());
                    }
                }
                // A constant button always replaces the first entry, whichever way the list was
                // filled.
                if (line.ActionEventInfo.ConstantButtonID != null)
                    ent.EventManager.TargetButtonList[0] = line.ActionEventInfo.ConstantButtonID.Value;
                //Break hold
                if (ent.IsCarrying)
                    ent.ReleaseObject();
            }
            // Every line sets the latch point, so a line without one clears any latch left by the
            // previous line.
            ent.EventManager.EventLatchPoint = line.EventLatchPoint;
            line.TriggerEvent(ent);
            // Set after the handlers run, so UpdateEvent measures the line's Duration from the
            // time passed in.
            ent.EventManager.EventInstructionStartTime = time;

        }
        /// <summary>
        /// Reads the character's controller against the shown prompt. The right input inside the
        /// MinSuccess..MaxSuccess window moves to the next prompt of TargetButtonList and, after
        /// the last one, sets HasResult and fires Success (the act takes its success course). A
        /// wrong input, a right one outside the window, or the prompt expiring sets HasEnded, so
        /// the act plays on its failure course.
        /// </summary>
        static void UpdateActionEvent(Character ent)
        {
            // An outcome is final: once HasResult or HasEnded is set, later input is ignored until
            // ExecuteEvent installs a new ActionEventInfo.
            ActionEventInfo info = ent.EventManager.ActActionEventInfo;
            if (info.HasResult || info.HasEnded)
                return;

            int time = Data.GetTime();
            // Measured from the StartTime stamped by ExecuteEvent, and compared with the
            // MinSuccess and MaxSuccess bounds below.
            int elapsed = time - info.StartTime;
            EventButtonID target = (EventButtonID)ent.EventManager.TargetButtonID;
            // Stick controls read the stick for the four direction prompts; button controls read
            // the buttons.
            bool directions = info.Control != ActionEventControl.Button && IsEventButtonDirection((int)target);
            bool isSuccess = GetIsEventSuccess(ent.Control, target, directions);

            // With MinSuccess 0 and MaxSuccess 500, a correct input at 300 ms counts, but one at
            // 600 ms ends the prompt as a failure.
            if (isSuccess && elapsed >= info.MinSuccess && elapsed <= info.MaxSuccess)
            {
                // Each correct input advances one slot. Only the last slot of the list finishes
                // the prompt and triggers Success.
                ent.EventManager.TargetButtonIndex++;
                if (ent.EventManager.TargetButtonIndex >= ent.EventManager.TargetButtonList.Count)
                {
                    info.HasResult = true;
                    info.TriggerSuccessEvent(time, ent);
                }
            }
            else if (isSuccess || GetIsEventFailure(ent.Control, target, directions) || time > info.ExpirationTime)
            {
                info.HasEnded = true;
            }
            // The button hint is shown only until the first prompt has an outcome.
            if (info.HasResult || info.HasEnded)
                IsFirstEvent = false;
        }
        /// <summary>
        /// Runs one update step of a character's event state, in three stages: prompt checking,
        /// advancing the act's lines, and then latching and path movement. Several lines can be
        /// passed in one call, because a zero-length or skipped line falls straight through to the
        /// next one.
        /// </summary>
        public static void UpdateEvent(Character ent)
        {
            //Cancel
            int time = Data.GetTime();
            bool isLinesCanceled = false;
            // An active technique stops when the character is damaged or dies.
            if (ent.EventManager.IsTechniqueActive)
            {
                if (ent.DamageManager.IsDamaged || ent.IsDead)
                {
                    ent.EventManager.StopEvent(null, null);
                }
            }
            // The prompt is checked before the lines, so a result from this call can already end
            // an IsEndedAfterEvent line below.
            if (ent.EventManager.ActActionEventInfo != null)
            {
                UpdateActionEvent(ent);
            }
            if (ent.EventManager.EventInstructionAct != null)
            {
                var act = ent.EventManager.EventInstructionAct;
                if (ent.EventManager.EventActIndex == -1) { ent.SetProcess(CharacterState.Ground, CharacterProcess.Event);  }
                // Keeps advancing while lines finish. It breaks when the current line still has
                // time left, or sets isLinesCanceled when the act runs out of lines or reaches a
                // cancel point.
                while (!isLinesCanceled)
                {
                    var line = ent.EventManager.GetCurrentInstruction();
                    var endTime = ent.EventManager.EventInstructionStartTime + line.Duration;
                    //Proceed to next line if reached condition.
                    bool isDifferentCourse = line.CourseID > -1 && act.Course != line.CourseID;
                    // A pending course that differs from the current one means a prompt has picked
                    // a branch. It ends an IsEndedAfterEvent line early even if the prompt has not
                    // ended.
                    bool isCloseCourse = ent.EventManager.EventInstructionAct.PendingCourse != null && ent.EventManager.EventInstructionAct.PendingCourse.Value != act.Course;
                    bool isEventFinished = line.IsEndedAfterEvent && ent.EventManager.ActActionEventInfo != null
                        && (ent.EventManager.ActActionEventInfo.HasResult || ent.EventManager.ActActionEventInfo.HasEnded);
                    //Terminate Early?
                    if (line.IsEndedAfterEvent)
                    {
                        //The timer has concluded and we can move onto the next possible sequence.
                        if (isCloseCourse)
                            isEventFinished = true;
                    }
                    // Clearing the prompt stops UpdateActionEvent from reading input for a line
                    // that is already over.
                    if (isEventFinished)
                    {
                        ent.EventManager.ActActionEventInfo = null;
                    }
                    // Cancellation only takes effect at lines flagged IsCancelPoint. Lines in
                    // between still play.
                    if (act.IsCanceled && line.IsCancelPoint)
                    {
                        isLinesCanceled = true;
                        break;
                    }
                    // Default-animation lines without their own animation are reanimated every
                    // update, so the pose follows sliding, rising, falling or ground movement as
                    // they change.
                    if (line.AnimationInfo == null && line.IsDefaultAnimation)
                    {
                        if (ent.CollidePack.IsOnSlide)
                            ent.SetAnimation(CharacterAnimation.OnSlide, ent.AnimationSet[(int)CharacterAnimation.OnSlide].Name, Main.Animations, true);
                        else if (ent.InAir)
                        {
                            if (ent.Velocity.Y > 0)
                                ent.SetAnimation(CharacterAnimation.Jump, ent.AnimationSet[(int)CharacterAnimation.Jump].Name, Main.Animations, true);
                            else
                                ent.SetAnimation(CharacterAnimation.Fall, ent.AnimationSet[(int)CharacterAnimation.Fall].Name, Main.Animations, true);
                        }
                        else
                            ent.SetAnimation(CharacterAnimation.Movement,  ent.AnimationSet[(int)CharacterAnimation.Movement].Name, Main.Animations, true);
                    }
                    //Skip Event?
                    if (ent.EventManager.EventActIndex == -1 || time >= endTime || isEventFinished || isDifferentCourse)
                    {
                                                
                        //Change Course
                        act.Course = act.PendingCourse.GetValueOrDefault(act.Course);
                        // The pending course is applied here and cleared, so the branch takes
                        // effect for the next line. For example, a dodge prompt that sets course 1
                        // skips the remaining course-0 lines.
                        act.PendingCourse = null;
                        ent.EventManager.EventActIndex++;
                        // A line whose course does not match becomes current without running. The
                        // next pass through the loop sees isDifferentCourse and skips it.
                        if (ent.EventManager.EventActIndex < act.Queue.Count)
                        {
                            var instruction = act.Queue.ElementAt(ent.EventManager.EventActIndex);
                            // IsCourseReset forces the act back onto this line's course before the
                            // course check. That is why each assault step's prompt runs even after
                            // a dodge left the act on course 1.
                            if (instruction.IsCourseReset)
                                act.Course = instruction.CourseID;
                            if (instruction.CourseID < 0 || instruction.CourseID == act.Course)
                            {
                                ExecuteEvent(ent, instruction, time);
                            }
                        }
                        else//No more line commands.
                        {
                            // Running past the last line ends the act just as a cancel point does.
                            isLinesCanceled = true;
                        }
                    }
                    else
                    {
                        // The current line still has time left, so the loop waits for a later
                        // update.
                        break;
                    }
                }
                //Remove once conditions have met
                if (isLinesCanceled || ent.EventManager.IsStopped)
                {
                    // Follow-up acts are started on their own characters. In that case this
                    // character's event is not ended and its state is not reset.
                    if (act.FollowupActs.Count > 0)
                    {
                        foreach (KeyValuePair<Character, EventInstructionAct> f in act.FollowupActs)
                        {
                            f.Key.EventManager.StartEventInstructionAct(f.Value, time);
                        }
                    }
                    else
                    {
                        // With no follow-up, the event ends: the animation unlocks, buffered
                        // buttons are dropped, and a character still in the Event process is
                        // returned to its normal state.
                        ent.EventManager.EndEvent();
                        ent.AnimationManager.IsAnimationLocked = false;
                        ent.Control.CancelButtons();
                        if (ent.IsProcessing(CharacterProcess.Event))
                        {
                            ent.ResetState();
                        }
                    }
                }
            }
            //Handle event latching
            if (ent.EventManager.EventLatchPoint != null)
            {
                var latch = ent.EventManager.EventLatchPoint;
                // The two grab styles differ only in the flag passed to GetGrabPosition.
                bool isGrabbed = latch.LatchStyle == LatchPointStyle.ObjectGrabbedRight;
                if (latch.LatchStyle == LatchPointStyle.ObjectGrabbed || isGrabbed)
                {
                    if (latch.Reference != null)
                    {
                        var p = GameInteraction.GetGrabPosition(latch.Reference as Character, isGrabbed);
                        p += latch.Offset;
                        // The gap to the grab point goes into VelocityAddition, so the character
                        // is pulled onto that point rather than teleported.
                        ent.CollidePack.VelocityAddition = p - ent.Position;
                        ent.AnimationManager.ManualRoll = true;
                        ent.Roll = latch.Reference.Roll;
                        if (latch.Reference is Character)
                        {
                            var enemy = latch.Reference as Character;
                            // Against a Character, the body angle is added to the roll, mirrored
                            // when that character faces left.
                            ent.Roll += (enemy.Body.Angle) * (enemy.IsDirectLeft ? -1 : 1);
                        }
                    }
                }
                else if (latch.LatchStyle == LatchPointStyle.HardPosition)
                {
                    // A hard latch pins the character to a fixed world point plus its offset.
                    ent.CollidePack.VelocityAddition = (latch.Position + latch.Offset) - ent.Position;
                }
            }
            //Activate any move
            {
                // A path set by ActivateEventPath keeps moving the character even after the line
                // that started it has ended, until the path itself expires.
                if (ent.EventManager.EventPath != null)
                {
                    var evPath = ent.EventManager.EventPath;
                    int dur = evPath.Duration;
                    // The fraction is taken from the time elapsed since the path started, which is
                    // ExpirationTimeStamp minus Duration, measured against Duration.
                    float per = Data.Percentage(Data.ElapsedTime(evPath.ExpirationTimeStamp - dur), dur);
                    Vector3 dest = evPath.Path.Evaluate(per);
                    //Arch?
                    if (evPath.Path.Points.Count == 2)
                    {
                        // A two-point path replaces the plain evaluation with a Hermite curve. Its
                        // tangents are straight up and straight down, scaled by ArchHeight.
                        var line = new Line(evPath.Path.Points[0].Position, evPath.Path.Points[1].Position);
                        var arch = evPath.ArchHeight;
                        // At the halfway point this gives the midpoint of the line plus 0.25 *
                        // ArchHeight upward, for example 75 units for an arch of 300. An arch of 0
                        // gives the straight line with easing at both ends.
                        dest = Vector3.Hermite(line.P1, Vector3.Up * arch, line.P2, Vector3.Down * arch, per);
                    }
                    // The velocity is set to the whole gap to the current point on the curve.
                    Vector3 vel = dest - ent.Position;
                    // An ArchHeight of -1 (used by every roll here) steers only X and Z, and
                    // leaves vertical motion to gravity.
                    if (evPath.ArchHeight > -1.0f)
                        ent.Velocity = vel;
                    else
                    {
                        ent.Velocity.X = vel.X;
                        ent.Velocity.Z = vel.Z;//Otherwise, let gravity take you.
                    }
                    //Reset if finished.
                    if (time >= evPath.ExpirationTimeStamp)
                    {
                        // The path is dropped once expired. A locked path also zeroes the
                        // velocity, so the character stops exactly where the path ended.
                        ent.EventManager.EventPath = null;
                        if (evPath.IsLocked)
                        {
                            ent.Velocity = Vector3.Zero;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Handler that starts a line's path: it stamps the expiry time and makes the path the
        /// character's active path, which UpdateEvent then follows.
        /// </summary>
        public static void ActivateEventPath(Character ent, EventInstruction instruction)
        {
            instruction.EventPath.ExpirationTimeStamp = Data.GetTime() + instruction.EventPath.Duration;
            ent.EventManager.EventPath = instruction.EventPath;
            // Relative paths are shifted in place by the character's current position, turning
            // stored offsets into world points at the moment the line runs.
            if (instruction.EventPath.IsRelative)
            {
                foreach (var p in instruction.EventPath.Path.Points)
                {
                    p.Position += ent.Position;
                }
            }
            else
            {
                // A null first point of an absolute path is filled in with the character's current
                // position, so the path starts where the character actually is.
                if (instruction.EventPath.Path.Points[0] == null)
                    instruction.EventPath.Path.Points[0] = new MovingPathPoint(ent.Position);
            }
        }
        /// <summary>
        /// Starts the line's path on the character returned by Debug.GetOtherCharacter, not on ent.
        /// </summary>
        public static void ThrowHeldPlayerToRail(Character ent, EventInstruction instruction)
        {
            ActivateEventPath(Debug.GetOtherCharacter(), instruction);
        }
        /// <summary>
        /// Handler that knocks the character down and then damages it from the line's DamagePack.
        /// It does nothing when the pack is null.
        /// </summary>
        public static void ActivateDamageFall(Character ent, EventInstruction instruction)
        {
            if (instruction.DamagePack == null)
                return;
            ent.DamageManager.IsBackHit = instruction.DamagePack.IsBackHit;
            ent.DamageManager.DamageType = instruction.DamagePack.Type;
            // A pack velocity launches the fall in that direction. Without one, the fall uses the
            // DamageManager's current damage value.
            if (instruction.DamagePack.Velocity != null)
            {
                GameMechanics.FallCharacter(ent, instruction.DamagePack.Velocity.Value);
            }
            else
            {
                GameMechanics.FallCharacter(ent, ent.DamageManager.Damage);
            }
            // Damage is applied after the fall and uses the pack's subtraction type.
            GameMechanics.ManuallyDamageCharacter(ent, instruction.DamagePack.SubtractionType, instruction.DamagePack.Damage,
                ent.DamageManager.IsBackHit, false, false);
        }
        /// <summary>
        /// Unlike ActivateDamageFall, this handler damages first, using the DamageManager's own
        /// subtraction type, and falls only when the pack has a velocity. It also records a
        /// non-null attacker.
        /// </summary>
        public static void ActivateEventDamage(Character ent, EventInstruction instruction)
        {
            if (instruction.DamagePack == null)
                return;
            ent.DamageManager.IsBackHit = instruction.DamagePack.IsBackHit;
            ent.DamageManager.DamageType = instruction.DamagePack.Type;
            if (instruction.DamagePack.Attacker != null)
                ent.DamageManager.LatestAttacker = instruction.DamagePack.Attacker;
            GameMechanics.ManuallyDamageCharacter(ent, ent.DamageManager.SubtractionType, instruction.DamagePack.Damage,
                ent.DamageManager.IsBackHit, false, false);
            if (instruction.DamagePack.Velocity != null)
            {
                GameMechanics.FallCharacter(ent, instruction.DamagePack.Velocity.Value);
            }
        }
        /// <summary>
        /// Handler that subtracts HP with the DamageManager's subtraction type, with no fall,
        /// facing change or attacker update.
        /// </summary>
        public static void ActivateSubtractDamage(Character ent, EventInstruction instruction)
        {
            if (instruction.DamagePack == null)
                return;
            ent.DamageManager.DamageType = instruction.DamagePack.Type;
            GameMechanics.SubtractHP(ent, ent.DamageManager.SubtractionType, instruction.DamagePack.Damage);
        }
        /// <summary>
        /// Marks the character fainted and throws it. The attacker is passed through an "as
        /// Character" cast, so a non-character attacker arrives as null, and a missing velocity
        /// becomes the zero vector.
        /// </summary>
        public static void ActivateThrow(Character ent, EventInstruction instruction)
        {
            if (instruction.DamagePack == null)
                return;
            ent.IsFainted = true;
            ent.DamageManager.IsBackHit = instruction.DamagePack.IsBackHit;
            ent.DamageManager.DamageType = instruction.DamagePack.Type;
            if (instruction.DamagePack.Attacker != null)
                ent.DamageManager.LatestAttacker = instruction.DamagePack.Attacker;
            GameMechanics.ThrowObject(ent, instruction.DamagePack.Attacker as Character, instruction.DamagePack.Velocity.GetValueOrDefault());
        }
        /// <summary>
        /// Handler that always clears the back-hit flag. It slips along the pack's velocity when
        /// there is one, and otherwise falls with 0.
        /// </summary>
        public static void ActivateSlipFallEvent(Character ent, EventInstruction instruction)
        {
            ent.DamageManager.IsBackHit = false;
            if (instruction.DamagePack != null && instruction.DamagePack.Velocity != null)
            {
                GameMechanics.FallCharacter(ent, instruction.DamagePack.Velocity.Value, CharacterFallStyle.Slip);
            }
            else
            {
                GameMechanics.FallCharacter(ent, 0.0f);
            }
        }
        /// <summary>
        /// Updates every character in the scene, one after another in the scene's order.
        /// </summary>
        public static void UpdateEvents(Scene scene)
        {
            foreach (var ent in scene.Characters)
            {
                UpdateEvent(ent);
            }
        }
    }
}
