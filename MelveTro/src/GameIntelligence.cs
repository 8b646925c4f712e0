/*
 * Drives computer-controlled characters by writing virtual controller input for them each frame.
 * UpdateEnemies is the decision layer: on every fourth call it assigns each attacker a strategy
 * and picks a target, which may be a character or a nearby loose weapon. It then sets a Follow
 * command and a node path and rolls difficulty-weighted attack or defend choices into each
 * character's AutomationManager; on every call it also refreshes the follow point and runs boss
 * events. UpdateAutomation turns those commands into ControllerState axis and button values in a
 * fixed order: movement, then action, then turning, then ledge and defend overrides. The path
 * search's working lists are static and reused, so each search overwrites the previous one's
 * lists.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Vulpine;
using Range = Vulpine.Range;
using Vulpine.Camera;
using Vulpine.Character;
using Vulpine.Entity;
using Vulpine.Input;
using Vulpine.Level;
using static Vulpine.Data;

namespace MelveTro
{
    public static class GameIntelligence
    {
        /// <summary>
        /// One random source shared by every decision roll here: AttackAI, SetAIAttack and the
        /// linger point chosen in UpdateFollow.
        /// </summary>
        private static System.Random aiRand = new System.Random();

        private static bool targetChangeReady = false;

        private static int targetChangeFrames = 0;

        /// <summary>
        /// Scratch list for UpdateEnemyStrategy. It is cleared at the start of each call, so its
        /// contents last only until the next character is processed.
        /// </summary>
        private static List<Character> attackers = new List<Character>(12);

        /// <summary>
        /// Filled by SetClosestCharacter inside UpdateEnemyStrategy with the attackers sorted by
        /// straight-line distance.
        /// </summary>
        private static List<Character> closest = new List<Character>(12);

        /// <summary>
        /// Shared by both search helpers. SetClosestCharacter clears it first, then sorts it and
        /// copies its entities out.
        /// </summary>
        private static List<SearchData> distanceList = new List<SearchData>(20);

        /// <summary>
        /// Target candidates for FindBestPlayerTarget. SetClosestCharacter clears and refills it,
        /// and it is read immediately afterwards.
        /// </summary>
        private static List<Character> closeList = new List<Character>(12);

        private static List<Pathway> path = new List<Pathway>();

        /// <summary>
        /// Open set of the path search, keyed by PathNode.Index, so each node has at most one
        /// Pathway per search. Closed pathways stay in the list with IsClosed set, which is how
        /// OpenPaths skips them.
        /// </summary>
        private static SortedList<int, Pathway> openList = new SortedList<int, Pathway>();

        /// <summary>
        /// Pathways collected from the target back to the start, then reversed and copied into the
        /// caller's result list.
        /// </summary>
        private static List<Pathway> pathOrder = new List<Pathway>();

        /// <summary>
        /// Holds every Pathway created during one search. It is cleared at the start of the next
        /// search, while result lists keep their own references to the objects.
        /// </summary>
        private static List<Pathway> pathPool = new List<Pathway>(20);

        /// <summary>
        /// Serves as extra reach beyond both collision radii in InAttackRange and as the sideways
        /// offset of the follow point. It is also used as a threshold of 100 for elapsed move time
        /// and air time.
        /// </summary>
        private const int defaultAttackDistance = 100;
        /// <summary>
        /// Frame counter for UpdateEnemies. Decision work runs when it exceeds 2, which happens on
        /// every fourth call.
        /// </summary>
        private static int aiUpdateFrames;
        /// <summary>
        /// Result list reused by SetClosestCharacterAdvanced. It stays null until the first
        /// GetTargetPath call allocates it.
        /// </summary>
        private static List<Pathway> advancedPath;

        /// <summary>
        /// Boss event state is static, so it is shared by every character that UpdateHaggard
        /// processes. isEventPending marks an event waiting for both fighters to be ready.
        /// </summary>
        private static bool isEventPending;
        /// <summary>
        /// While this is set, UpdateHaggard schedules no new events; only a fired critical strike
        /// clears it.
        /// </summary>
        private static bool isCriticalEventPending;
        /// <summary>
        /// Time fields use the units of Data.GetTime. nextEventTime is when the next roll may
        /// happen; 0 means nothing has been scheduled yet.
        /// </summary>
        private static int nextEventTime = 0;
        /// <summary>
        /// When this time passes, eventCounter resets, so at most three events are rolled before
        /// the cap time runs out.
        /// </summary>
        private static int nextEventCap = 0;
        private static int eventType = 0;
        private static int eventCounter = 0;

        /// <summary>
        /// Rotates a world offset by the negative yaw into the character's own frame and returns
        /// (X, -Z). After the negation, an offset toward the rotated frame's -Z gives a positive Y.
        /// </summary>
        private static Vector2 GetRelativeVector(Character ent, Vector3 vector)
        {
            Vector3 v = Vector3.Transform(vector, Matrix.CreateRotationY(-ent.YawRadians));

            return new Vector2(v.X, -v.Z);
        }

        /// <summary>
        /// Writes the normalized local offset to the axis, so the bot pushes at full strength at
        /// any distance. With clamp set, the axes are damped near arrival: a depth distance under
        /// 25 zeroes Y, and an across distance under 25 cuts X to a tenth.
        /// </summary>
        private static void MoveToDestination(Character ent, Vector3 dest, bool clamp)
        {
            Camera camera = GameCamera.Camera;

            Vector2 axis = GetRelativeVector(ent, dest - ent.Position);

            float camDist;
            float camDist2;

            // These are component-wise products, not dot products. For a camera whose Right and
            // Dir lie on world axes, each length is the distance along that screen axis; for
            // example, Right (1,0,0) and offset (30,0,40) give camDist 30.
            camDist = (camera.Right * (dest - ent.Position)).Length();
            camDist2 = (camera.Dir * (dest - ent.Position)).Length();

            ent.Control.State.Axis = Normalize(axis);

            if (clamp)
            {
                if (camDist2 < 25)
                {
                    ent.Control.State.Axis.Y *= 0;
                }

                if (camDist < 25f)
                {
                    ent.Control.State.Axis.X *= 0.1f;
                }
            }
        }

        /// <summary>
        /// Consumes waypoints the character already stands on, recursing so that several reached
        /// waypoints can be dropped in one call. TargetPath is cleared when the next waypoint is
        /// not connected to the current node. UpdateMovementCommands then falls back to
        /// FollowTarget until SetPath builds a new path.
        /// </summary>
        private static void FollowTargetPath(Character ent, List<Pathway> pathway)
        {
            if (pathway.Count < 1) return;

            // Comparison is by node identity against the character's current node, so an empty
            // pathway returns at the guard above before this index is read.
            if (ent.CollidePack.CurrentPathNode == pathway[0].Node)
            {
                pathway.RemoveAt(0);

                FollowTargetPath(ent, pathway);
            }
            else
            {
                if (!pathway[0].Node.ContainsConnection(ent.CollidePack.CurrentPathNode))
                {
                    ent.AutomationManager.TargetPath = null;

                    return;
                }

                if (pathway[0].ConnectionID >= 0 /* Only consider pathways that travel between one node to another through a line */)
                {
                    // The line that leads into the next node, as chosen by OpenPaths when this
                    // pathway was created.
                    Line line = pathway[0].Node.Lines[pathway[0].ConnectionID];

                    // The line goes through Contract(200) before its nearest point to the bot is
                    // taken, and the bot steers to that point rather than to the node itself.
                    line.Contract(200);

                    Vector3 nearPoint = line.NearestPoint(ent.Position);

                    if (Debug.IsDebugEnabled)
                    {
                        Debug.FollowPoint = nearPoint + Vector3.Up * 100f;
                        Debug.FollowLine = line;
                        Debug.FollowLine.P1.Y += 100;
                        Debug.FollowLine.P2.Y += 100;
                    }

                    // No clamping here, so the axis stays at full length until the current node
                    // changes and the waypoint is consumed.
                    MoveToDestination(ent, nearPoint, false);
                }
            }
        }

        private static void AvoidEdges(Character ent, PathNode node)
        {
        }

        /// <summary>
        /// Returns true while the bot is still moving toward target; UpdateMovementCommands stores
        /// the inverse in IsStanding. It writes the final axis and may press L (retreat) or A
        /// (climb or fly).
        /// </summary>
        private static bool FollowTarget(Character ent, Vector3 target)
        {
            Camera camera = GameCamera.Camera;

            Vector3 avoid = target;
            bool suspended = false; // Used for when AI has arrived at its destination but doens't attack anyway, as if idling

            // Horizontal check only: the target's Y is replaced with the bot's own Y, so standing
            // within 5 units under or over the target counts as arrived.
            if (Vector3.Distance(ent.Position, new Vector3(target.X, ent.Position.Y, target.Z)) < 5) suspended = true;

            // Local-space offset to the target; its length is not used, only its direction after
            // Normalize.
            Vector3 calc = Vector3.Transform(avoid - ent.Position, Matrix.CreateRotationY(-ent.YawRadians));
            Vector2 move = new Vector2(calc.X, calc.Z);
            float distToSelf = move.Length();

            float camDist;
            float camDist2;

            camDist = (camera.Right * (target - ent.Position)).Length();
            camDist2 = (camera.Dir * (target - ent.Position)).Length();

            float moveForce = 1f;

            // The larger screen-axis distance sets the strength, floored at 0.7. For example,
            // camDist 400 and camDist2 100 give 400/500 = 0.8; with walking on, that becomes 0.24.
            if (camDist >= camDist2)
                moveForce = MathHelper.Clamp(camDist / 500f, 0.7f, 1f);
            else
                moveForce = MathHelper.Clamp(camDist2 / 300f, 0.7f, 1f);

            if (ent.AutomationManager.IsWalkingTowardsTarget) moveForce *= 0.3f;

            // Stop zone: the bot is close across and nearly level in depth. Force drops to 0
            // unless suspended, in which case it stays at the computed value.
            if (camDist < 150f && camDist2 < 30)
            {
                if (!suspended)
                {
                    moveForce = 0f;
                }

                Debug.AIDist = camDist;
            }

            Vector2 axis = Normalize(move) * moveForce;

            // The local Y is negated so that a positive axis Y means toward the rotated frame's
            // -Z, matching GetRelativeVector.
            axis.Y *= -1;

            bool isRetreating = ent.AutomationManager.IsRetreatingTowardsTarget;
            // True only when the manager ends following on a switch and the sign test of the axis
            // against Direct and Turn differs from isRetreating.
            bool retreatConditional = ent.AutomationManager.IsEndingFollowOnSwitch && !((((ent.Direct == Direct.Right) && (axis.X < 0)) || (ent.Turn == (axis.Y < 0))) == isRetreating);

            // IsFollowDisabled latches here and stays set across frames. Only UpdateFollow clears
            // it, either when the strategy is not Linger or when a new linger point is picked.
            if (ent.AutomationManager.IsFollowDisabled || moveForce == 0f || (retreatConditional && ent.Control.Analog.ElapsedMoveTime > GameIntelligence.defaultAttackDistance))
            {
                axis = Vector2.Zero;

                ent.AutomationManager.IsFollowDisabled = true;
            }

            // isDone decides the return value; the flying branch below can reset it so a climbing
            // bot still reports as moving.
            bool isDone = (moveForce == 0f) || (axis == Vector2.Zero);

            // While retreating toward the target with a strong sideways axis, L is held in
            // addition to the movement.
            if (isRetreating && !isDone && Data.Positive(axis.X) > 0.5f)
            {
                ent.Control.State.IsLDown = true;
            }

            if (!suspended)
            {
                if (camDist < 50f)
                {
                    ent.Control.State.Axis.X = (ent.Direct == Direct.Right ? 1 : -1) * moveForce;
                }

                if (camDist2 < 50f)
                {
                    ent.Control.State.Axis.Y = 0f;
                }
            }

            // Flying is only attempted in normal mode and state.
            if (ent.Status.HasFlyAbility && ent.Mode == CharacterMode.Normal && ent.State == CharacterState.Normal)
            {
                // A flying bot aims half its vertical radius above the target; otherwise it aims
                // 300 below. For example, target Y 0 and a grounded bot give targetHt -300, so A
                // is pressed only if the bot is lower than that or falling faster than 50 in the
                // air.
                float targetHt = target.Y + ((ent.IsFlying) ? ent.CollidePack.eRadius.Y / 2f : -300f);

                if ((ent.Position.Y < targetHt) || (ent.Velocity.Y < -50f && ent.InAir))
                {
                    // A is pressed from the ground or when no jump is active.
                    if (ent.OnGround || !ent.JumpOn)
                        ent.Control.State.IsADown = true;

                    isDone = false; // Keep climbing until the target height is reached
                }
                else if (ent.IsFlying)
                {
                    ent.Control.State.IsADown = true; // Continue flying
                }
            }

            // This overwrites the axis values written above, so the camera-distance changes do
            // not last.
            ent.Control.State.Axis = axis;
            // Debug output of the chosen follow point.
            Debug.AITargetPos = avoid;

            // Reports whether the bot is still moving.
            return !isDone;
        }

        /// <summary>
        /// Public entry that runs automation for each character in list order. Disabled characters
        /// get a zero axis and disabled or disarmed ones get cleared buttons first. For an active
        /// AutomationManager, the per-character update then starts again from a fresh
        /// ControllerState.
        /// </summary>
        public static void UpdateAutomation(List<Character> characters)
        {
            for (int i = 0; i < characters.Count; i++)
            {
                Character c = characters[i];

                bool disabled = c.IsDisabled;

                if (disabled)
                {
                    c.Control.State.Axis = Vector2.Zero;
                }

                if (disabled || c.IsDisarmed)
                {
                    c.Control.State.ClearButtons();
                }

                UpdateAutomation(c);
            }
        }

        /// <summary>
        /// Runs after every other automation step, so its writes override movement and action input
        /// for the frame.
        /// </summary>
        private static void TentativeAutomation(Character ent)
        {
            if (ent.IsProcessing(CharacterProcess.Ledge))
            {
                // On a ledge, X is pressed when the commanded object is below the bot; otherwise A
                // is pressed.
                if (ent.AutomationManager.CommandObject != null &&
                    ((Entity)ent.AutomationManager.CommandObject).Position.Y < ent.Position.Y)
                {
                    // Inverts whatever this update has set for X so far.
                    ent.Control.State.IsXDown = !ent.Control.State.IsXDown;
                }
                else
                {
                    // Pressing A only when it is not already down makes presses alternate frame by
                    // frame, so each one starts as a new press.
                    ent.Control.State.IsADown = !ent.Control.A.IsDown;
                }
            }

            // The depth axis is stopped while the commanded character is defending.
            if (ent.AutomationManager.IsCommandObjectCharacter &&
                (ent.AutomationManager.CommandObject as Character).State == CharacterState.Defend)
            {
                ent.Control.State.Axis.Y = 0;
            }

            if (ent.State == CharacterState.Defend)
            {
                // A defending bot pushes the depth axis to 1; flying bots also tap A.
                ent.Control.State.Axis.Y = 1;

                if (ent.Status.HasFlyAbility)
                {
                    ent.Control.State.IsADown = !ent.Control.A.IsDown; // Stop defending if flying to pursue critical attack
                }
            }
        }

        /// <summary>
        /// Runs the per-frame command pipeline for one bot. Nothing happens unless automation is
        /// active.
        /// </summary>
        private static void UpdateAutomation(Character ent)
        {
            if (!ent.AutomationManager.IsActive) return;

            // Input is rebuilt from scratch each frame, so any button not set again below is
            // released.
            ent.Control.State = new ControllerState();

            // Commands queued by AttemptTechnique, AttemptTechniqueB and AttemptThrowAttack are
            // promoted here. They take effect one automation update after they are queued and
            // replace any current action.
            if (ent.AutomationManager.PendingActionCommand != null)
            {
                ent.AutomationManager.ActionCommand = ent.AutomationManager.PendingActionCommand;
                ent.AutomationManager.PendingActionCommand = null;
            }

            bool hasAction = ent.AutomationManager.ActionCommand != null;
            bool hasMove = ent.AutomationManager.MovementCommand != null;

            // Movement runs before actions so that an action such as Defend or Technique can
            // overwrite the axis it wrote. With only an action and no movement, the bot counts as
            // standing.
            if (hasAction || hasMove)
            {
                if (hasMove)
                    UpdateMovementCommands(ent, ent.AutomationManager);
                else
                    ent.AutomationManager.IsStanding = true;

                if (hasAction)
                {
                    UpdateActionCommands(ent, ent.AutomationManager);
                }
            }

            // Turning nudges run only while standing, so they never fight a full movement axis.
            if (ent.AutomationManager.IsStanding)
            {
                UpdateTurnAutomation(ent, ent.AutomationManager);
            }

            TentativeAutomation(ent);
        }

        /// <summary>
        /// Nullable Value is read directly, so callers must only call this when MovementCommand is
        /// set, as UpdateAutomation does.
        /// </summary>
        private static void UpdateMovementCommands(Character ent, AutomationManager manager)
        {
            AutomatedMoveCommand moveCommand = manager.MovementCommand.Value;

            if (moveCommand == AutomatedMoveCommand.Follow)
            {
                // Following needs a commanded object, even though the follow point itself comes
                // from TargetFollowPosition.
                if (manager.CommandObject == null)
                    return;

                List<Pathway> pathway = manager.TargetPath;

                // A node path, when present, takes priority over direct following toward the
                // follow point.
                if (pathway != null && pathway.Count > 0)
                {
                    GameIntelligence.FollowTargetPath(ent, pathway);
                }
                else
                {
                    ent.AutomationManager.IsStanding = !GameIntelligence.FollowTarget(ent, ent.AutomationManager.TargetFollowPosition);
                }
            }
            else if (moveCommand == AutomatedMoveCommand.Destination)
            {
                Vector3 dest = manager.CommandDestination;

                // IsStanding is cleared before the arrival test so that turn automation stays off
                // while the bot travels.
                ent.AutomationManager.IsStanding = false;
                GameIntelligence.MoveToDestination(ent, dest, true);

                // Arrival requires the vertical gap to be under the vertical radius plus 50 and
                // the horizontal gap to be under 50. For example, with eRadius.Y 80, a bot 100
                // below and 30 away horizontally arrives, and the command is cleared.
                if (MathHelper.Distance(dest.Y, ent.Position.Y) < ent.CollidePack.eRadius.Y + 50 && Data.HorizontalDistance(ent.Position - dest) < 50)
                {
                    ent.Control.State.Axis = Vector2.Zero;
                    ent.AutomationManager.IsStanding = true;
                    manager.MovementCommand = null;
                }
                else
                {
                    // Scales the normalized, clamped axis by the manager's force.
                    ent.Control.State.Axis *= ent.AutomationManager.FollowDestinationForce;
                }
            }
        }

        /// <summary>
        /// Maps the active action command to buttons. Only Attack goes through the attack-type
        /// dispatcher.
        /// </summary>
        private static void UpdateActionCommands(Character ent, AutomationManager manager)
        {
            AutomatedActionCommand actionCommand = manager.ActionCommand.Value;

            if (actionCommand == AutomatedActionCommand.Attack)
            {
                UpdateAttackCommandAutomation(ent, manager);
            }
            else if (actionCommand == AutomatedActionCommand.Defend)
            {
                // Defend holds L with no movement.
                ent.Control.State.IsLDown = true;
                ent.Control.State.Axis = Vector2.Zero;
            }
            else if (actionCommand == AutomatedActionCommand.Retreat)
            {
                ent.Control.State.IsLDown = true;
                // Retreat holds L and pushes away from the side the bot faces.
                ent.Control.State.Axis.X = ent.Direct == Direct.Right ? -1 : 1;
            }
            else if (actionCommand == AutomatedActionCommand.Jump)
            {
                // A is pressed in the air or when no jump is active.
                if ((ent.InAir || !ent.JumpOn))
                {
                    ent.Control.State.IsADown = true;
                }
            }
            else if (actionCommand == AutomatedActionCommand.Technique)
            {
                if (ent.IsPickupReady)
                {
                    // X is toggled only while pickup is ready, and movement is stopped.
                    ent.Control.State.IsXDown = !ent.Control.State.IsXDown;
                    ent.Control.State.Axis = Vector2.Zero;
                }
            }
            else if (actionCommand == AutomatedActionCommand.Throw)
            {
                if (ent.HoldingObject != null)
                {
                    // Throwing presses X only while holding something; otherwise the command does
                    // nothing until it is replaced.
                    ent.Control.State.IsXDown = true;
                }
            }
        }

        /// <summary>
        /// Like the other helpers that test the live button, this presses only when the button is
        /// up, so the presses alternate and each one is a new press.
        /// </summary>
        private static void AutomateTechnique(ref ControllerState state, Character ent)
        {
            state.IsXDown = !ent.Control.X.IsDown;
            state.Axis = Vector2.Zero;
        }

        private static void AutomateTechniqueB(ref ControllerState state, Character ent)
        {
            state.IsXDown = !ent.Control.X.IsDown;
            state.Axis.X = ent.Direct == Direct.Right ? 1 : -1;
        }

        private static void AutomateLightAttack(ref ControllerState state, Character ent)
        {
            state.IsBDown = !ent.Control.B.IsDown;
            state.Axis = Vector2.Zero;
        }

        private static void AutomateStandardAttack(ref ControllerState state, Character ent)
        {
            state.IsBDown = !ent.Control.B.IsDown;
            state.Axis.X = ent.Direct == Direct.Right ? 1 : -1;
        }

        /// <summary>
        /// Strong attack holds B instead of toggling it, and keeps 40% of whatever X axis movement
        /// already set.
        /// </summary>
        private static void AutomateStrongAttack(ref ControllerState state, Character ent)
        {
            state.IsBDown = true;
            state.Axis.X *= 0.4f;
        }

        private static void AutomateStrongAttackB(ref ControllerState state, Character ent)
        {
            state.IsBDown = !ent.Control.B.IsDown;
            state.Axis.X = ent.Direct == Direct.Right ? 1 : -1;
        }

        /// <summary>
        /// A and B are pressed together only while both elapsed press times are under 50 ms;
        /// otherwise both are released.
        /// </summary>
        private static void AutomateSpecialAttack(ref ControllerState state, Character ent)
        {
            state.IsBDown = ent.Control.A.ElapsedPressTimeMilli < 50 && ent.Control.B.ElapsedPressTimeMilli < 50;
            state.IsADown = state.IsBDown;
        }

        /// <summary>
        /// Works on a copy of the state and writes it back at the end, so the ref helpers change
        /// the bot's input only through that final assignment.
        /// </summary>
        private static void UpdateAttackCommandAutomation(Character ent, AutomationManager manager)
        {
            ControllerState state = ent.Control.State;

            // Nothing is pressed until the attack manager reports a scan is ready; the command
            // then stays and is retried on later frames.
            if (ent.AttackManager.IsAttackScanReady)
            {
                // The five ground attack types run only while on the ground; in the air they wait.
                if (ent.OnGround)
                {
                    if (manager.CommandAttackType == AutomatedAttackType.Light)
                    {
                        AutomateLightAttack(ref state, ent);
                    }

                    if (manager.CommandAttackType == AutomatedAttackType.Standard)
                    {
                        AutomateStandardAttack(ref state, ent);
                    }

                    if (manager.CommandAttackType == AutomatedAttackType.StrongA)
                    {
                        AutomateStrongAttack(ref state, ent);
                    }

                    if (manager.CommandAttackType == AutomatedAttackType.StrongB)
                    {
                        AutomateStrongAttackB(ref state, ent);
                    }

                    if (manager.CommandAttackType == AutomatedAttackType.Special)
                    {
                        AutomateSpecialAttack(ref state, ent);
                    }
                }

                if (manager.CommandAttackType == AutomatedAttackType.Jump)
                {
                    // In the air for longer than 100, the bot adds a light attack; earlier, it
                    // keeps pressing A to jump or rise.
                    if (ent.InAir && ent.ElapsedAirTime > GameIntelligence.defaultAttackDistance)
                    {
                        AutomateLightAttack(ref state, ent);
                    }
                    else if (ent.InAir || !ent.JumpOn)
                    {
                        state.IsADown = true;
                    }
                }

                if (manager.CommandAttackType == AutomatedAttackType.Pickup)
                {
                    // Pickup ends the action command once pickup is ready; until then, the
                    // technique toggle repeats.
                    if (ent.IsPickupReady)
                    {
                        ent.AutomationManager.ActionCommand = null;
                    }
                    else
                    {
                        AutomateTechnique(ref state, ent);
                    }
                }

                if (manager.CommandAttackType == AutomatedAttackType.PickupB)
                {
                    if (ent.IsPickupReady)
                    {
                        ent.AutomationManager.ActionCommand = null;
                    }
                    else
                    {
                        AutomateTechniqueB(ref state, ent);
                    }
                }
            }

            // Written back even when the action command was just cleared, so this frame's presses
            // still apply.
            ent.Control.State = state;
        }

        /// <summary>
        /// While standing, the bot turns with a small 0.15 axis push in the wanted direction, and
        /// each target clears once it is reached. For example, a bot facing Left with
        /// TargetDirection Right gets Axis.X 0.15 every standing frame until Direct becomes Right.
        /// </summary>
        private static void UpdateTurnAutomation(Character ent, AutomationManager manager)
        {
            float AdjustVector = 0.15f;

            if (manager.TargetDirection != null)
            {
                Direct dir = manager.TargetDirection.Value;

                if (dir == ent.Direct)
                {
                    manager.TargetDirection = null;
                }
                else
                {
                    ent.Control.State.Axis.X = (dir == Direct.Right) ? AdjustVector : -AdjustVector;
                }
            }

            if (manager.TargetTurn != null)
            {
                bool turn = manager.TargetTurn.Value;

                if (turn == ent.Turn)
                {
                    manager.TargetTurn = null;
                }
                else
                {
                    ent.Control.State.Axis.Y = (turn == true) ? AdjustVector : -AdjustVector;
                }
            }
        }

        /// <summary>
        /// Uses the default extra reach of 100.
        /// </summary>
        public static bool InAttackRange(Character ent, Character target)
        {
            return InAttackRange(ent, target, defaultAttackDistance);
        }

        /// <summary>
        /// In range when the vertical gap is under 300, GetInZDistance agrees, and the
        /// across-screen gap between drawn positions is at most both X radii plus range. For
        /// example, radii of 40 and 40 with range 100 allow up to 180.
        /// </summary>
        public static bool InAttackRange(Character ent, Character target, float range)
        {
            if ((MathHelper.Distance(ent.Position.Y, target.Position.Y) < 300) && GameInteraction.GetInZDistance(target.Position, ent.Position))
            {
                Camera camera = GameCamera.Camera;

                float acrossDistance = (camera.Right * (target.PositionDrawn - ent.PositionDrawn)).Length();

                if (acrossDistance <= ent.CollidePack.eRadius.X + (target.CollidePack.eRadius.X) + range)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Appends a band of the given length after the previous one, using Shift with the previous
        /// band's Max. For Easy, lengths 900, 80 and 20 give bands from 0 to 900, 900 to 980 and
        /// 980 to 1000.
        /// </summary>
        private static Range AddToRange(List<Range> list, float length)
        {
            int i = list.Count;

            list.Add(new Range(0, length));

            if (list.Count > 1)
            {
                list[i].Shift(list[i - 1].Max);
            }

            return list[i];
        }

        /// <summary>
        /// Rolls 0 to 999 against difficulty-weighted bands. The approach band does nothing, the
        /// watch band may start an attack through SetAIAttack, and the attack band may start a
        /// defend. An active Defend is released instead when the target is not attacking and the
        /// roll misses the approach band.
        /// </summary>
        public static void AttackAI(Character ent, Character target)
        {
            int roll = aiRand.Next(1000);
            List<Range> ranges = new List<Range>();

            float approachChance = 0;
            float watchChance = 0;
            float attackChance = 0;

            // Difficulties other than these three leave all chances at 0, so every band has zero
            // length.
            GameDifficulty diff = (GameDifficulty)ent.BotInfo.Difficulty;

            if (diff == GameDifficulty.Easy)
            {
                approachChance = 0.9f;
                watchChance = 0.08f;
                attackChance = 0.02f;
            }

            if (diff == GameDifficulty.Normal)
            {
                approachChance = 0.7f;
                watchChance = 0.20f;
                attackChance = 0.10f;
            }

            if (diff == GameDifficulty.Hard)
            {
                approachChance = 0.4f;
                watchChance = 0.3f;
                attackChance = 0.3f;
            }

            Range approachRange = AddToRange(ranges, 1000f * approachChance);
            Range watchRange = AddToRange(ranges, 1000f * watchChance);
            Range attackRange = AddToRange(ranges, 1000f * attackChance);

            bool isFacingTarget = GameInteraction.IsFacingTarget(ent, target.Position);
            bool isTargetFacingSelf = GameInteraction.IsFacingTarget(target, ent.Position);
            // A target only counts as attacking while facing this bot in Attack mode and attacking
            // or starting an attack.
            bool isTargetAttacking = isTargetFacingSelf && target.Mode == CharacterMode.Attack && (target.AttackManager.IsAttacking || target.AttackManager.IsInitiatingAttack);

            if (ent.AutomationManager.ActionCommand == AutomatedActionCommand.Attack)
            {
                // An Attack command is dropped once the bot has switched to throw mode.
                if (ent.Mode == CharacterMode.Throw)
                {
                    ent.AutomationManager.ActionCommand = null;
                }
            }

            if (ent.AutomationManager.ActionCommand == AutomatedActionCommand.Defend)
            {
                if (!isTargetAttacking && !approachRange.Contains(roll))
                {
                    ent.AutomationManager.ActionCommand = null;

                    return;
                }
            }
            else
            {
                // The approach band leaves the commands unchanged.
                if (approachRange.Contains(roll))
                {
                }
                else if (watchRange.Contains(roll))
                {
                    // Attack choices are rolled only while facing the target.
                    if (isFacingTarget)
                        SetAIAttack(ent, target);
                }
                else if (attackRange.Contains(roll))
                {
                    // Defending is chosen only when the target is in Attack mode and within
                    // default range.
                    if (target.Mode == CharacterMode.Attack && InAttackRange(ent, target))
                        AttemptDefend(ent);
                }
            }
        }

        /// <summary>
        /// The roll is drawn over the whole span of the ranges, 0 to 1090, so every range, jump
        /// included, can match. Sub-ranges reuse the same roll over 0–130, so a throw or technique
        /// roll also falls in the light-attack range. The technique checks come first.
        /// </summary>
        private static void SetAIAttack(Character ent, Character target)
        {
            // A separate roll out of 1000 that decides whether an existing action command may be
            // replaced.
            int rollMisc = aiRand.Next(1000);

            List<Range> ranges = new List<Range>();
            List<Range> subRanges = new List<Range>();
            List<Range> miscRanges = new List<Range>();

            // Adds chances weighted at: 50%, 30%, 7%, 7%, 10%, 5%
            Range missRange = AddToRange(ranges, 500f);
            Range approachRange = AddToRange(ranges, 300f);
            Range attackRange = AddToRange(ranges, 70f);
            Range retreatRange = AddToRange(ranges, 70f);
            Range specialRange = AddToRange(ranges, 100f);
            Range jumpRange = AddToRange(ranges, 50f);

            int roll = aiRand.Next((int)jumpRange.Max);

            // Sub-bands span 0 to 50 for throw, 50 to 90 for technique and 90 to 130 for the
            // second technique, all tested against the same roll.
            Range throwRange = AddToRange(subRanges, 50f);
            Range techniqueRange = AddToRange(subRanges, 40f);
            Range techniqueRange2 = AddToRange(subRanges, 40f);

            // Covers 200 of 1000, so a bot that already has an action command replaces it only
            // about one time in five.
            Range randomUseRange = AddToRange(miscRanges, 200f);

            bool validState = ent.Mode == CharacterMode.Normal || ent.Mode == CharacterMode.Attack;

            if (target.IsFainted) validState = false;
            if (!randomUseRange.Contains(rollMisc) && ent.AutomationManager.ActionCommand != null) validState = false;

            // Attacks are only chosen from the ground and in normal or attack mode.
            if (validState && ent.OnGround)
            {
                if (InAttackRange(ent, target))
                {
                    // Technique rolls are ignored while picking up or holding something; they then
                    // fall through to the light-attack band.
                    bool validPickupMode = !ent.IsPickingUp && ent.HoldingObject == null;

                    if (techniqueRange.Contains(roll) && validPickupMode)
                    {
                        AttemptTechnique(ent);
                    }
                    else if (techniqueRange2.Contains(roll) && validPickupMode)
                    {
                        AttemptTechniqueB(ent);
                    }
                    else if (missRange.Contains(roll))
                    {
                        AttemptLightAttack(ent);
                    }
                    else if (approachRange.Contains(roll))
                    {
                        AttemptStandardAttack(ent);
                    }
                }

                // The reach of 200 includes every bot that passed the check above, so a roll here
                // can set a different attack over the one just chosen. For example, roll 1000
                // lands in the special band and picks Special if Sp exceeds its cost, otherwise
                // StrongB.
                if (InAttackRange(ent, target, 200))
                {
                    if (throwRange.Contains(roll))
                    {
                        AttemptThrowAttack(ent);
                    }
                    else if (attackRange.Contains(roll))
                    {
                        AttemptStrongAttack(ent);
                    }
                    else if (retreatRange.Contains(roll))
                    {
                        AttemptStrongAttackB(ent);
                    }
                    else if (specialRange.Contains(roll))
                    {
                        // Sp must be strictly greater than the special attack's spirit cost.
                        if (ent.Status.Sp > ent.AttackSet[(int)CharacterMode.Special].SpiritCost)
                        {
                            AttemptSpecialAttack(ent);
                        }
                        else
                        {
                            AttemptStrongAttackB(ent);
                        }
                    }
                    else if (jumpRange.Contains(roll))
                    {
                        AttemptAirAttack(ent);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the action command directly, so it is carried out in the same frame's
        /// UpdateAutomation.
        /// </summary>
        public static void AttemptAttack(Character ent, AutomatedAttackType attack)
        {
            ent.AutomationManager.ActionCommand = AutomatedActionCommand.Attack;
            ent.AutomationManager.CommandAttackType = attack;
        }

        public static void AttemptLightAttack(Character ent)
        {
            AttemptAttack(ent, AutomatedAttackType.Light);
        }

        public static void AttemptStandardAttack(Character ent)
        {
            AttemptAttack(ent, AutomatedAttackType.Standard);
        }

        public static void AttemptStrongAttack(Character ent)
        {
            AttemptAttack(ent, AutomatedAttackType.StrongA);
        }

        public static void AttemptStrongAttackB(Character ent)
        {
            AttemptAttack(ent, AutomatedAttackType.StrongB);
        }

        public static void AttemptSpecialAttack(Character ent)
        {
            AttemptAttack(ent, AutomatedAttackType.Special);
        }

        public static void AttemptAirAttack(Character ent)
        {
            AttemptAttack(ent, AutomatedAttackType.Jump);
        }

        public static void AttemptDefend(Character ent)
        {
            ent.AutomationManager.ActionCommand = AutomatedActionCommand.Defend;
        }

        public static void AttemptRetreat(Character ent)
        {
            ent.AutomationManager.ActionCommand = AutomatedActionCommand.Retreat;
        }

        /// <summary>
        /// Queues the attack as pending, so it starts at the next UpdateAutomation.
        /// CommandAttackType changes at once, though, so an Attack command already active runs as
        /// Pickup from the next update.
        /// </summary>
        public static void AttemptTechnique(Character ent)
        {
            ent.AutomationManager.PendingActionCommand = AutomatedActionCommand.Attack;
            ent.AutomationManager.CommandAttackType = AutomatedAttackType.Pickup;
        }

        public static void AttemptTechniqueB(Character ent)
        {
            ent.AutomationManager.PendingActionCommand = AutomatedActionCommand.Attack;
            ent.AutomationManager.CommandAttackType = AutomatedAttackType.PickupB;
        }

        /// <summary>
        /// Queued like the techniques and promoted at the next UpdateAutomation.
        /// </summary>
        public static void AttemptThrowAttack(Character ent)
        {
            ent.AutomationManager.PendingActionCommand = AutomatedActionCommand.Throw;
        }

        /// <summary>
        /// Per-frame AI entry for a scene, skipped when the debug AI switch is off. Strategy,
        /// targeting, pathing and attack rolls run on every fourth call, while boss events and
        /// follow-point updates run on every call for AI characters.
        /// </summary>
        public static void UpdateEnemies(Scene scene)
        {
            if (!Debug.AIOn) return;

            // Trace from 0: the counter goes to 1, 2 and 3 on non-ready calls, then the fourth
            // call sees 3, runs the decisions and resets it to 0.
            bool aiUpdateReady = aiUpdateFrames > 2;

            if (!aiUpdateReady)
                aiUpdateFrames++;
            else
                aiUpdateFrames = 0;

            targetChangeReady = targetChangeFrames > 30;

            if (targetChangeReady) targetChangeFrames = 0;

            List<Character> chars = scene.Characters;

            for (int i = 0; i < chars.Count; i++)
            {
                if (aiUpdateReady)
                {
                    // Once the session has ended, commands are cleared and the rest of the loop is
                    // skipped for this character, including the boss and follow updates.
                    if (GameSession.State == SessionState.Ended)
                    {
                        chars[i].AutomationManager.MovementCommand = null;
                        chars[i].AutomationManager.ActionCommand = null;

                        continue;
                    }

                    // Runs for every character, players included, because it assigns strategies to
                    // the AI characters that target it.
                    UpdateEnemyStrategy(chars[i], chars);
                }

                if (chars[i].ControlType == ControlType.AI)
                {
                    if (chars[i].BotInfo.IsBoss)
                    {
                        UpdateBoss(chars[i]);
                    }

                    if (aiUpdateReady)
                    {
                        Character c = chars[i];

                        // Targeting runs only for activated bots that are alive and not disabled.
                        if (!chars[i].IsDisabled && chars[i].BotInfo.IsActivated && !chars[i].IsDead)
                        {
                            // FindBestTarget returns a Character, a Weapon or null; anything that
                            // is not an EntityBase becomes null here.
                            EntityBase targ = GameIntelligence.FindBestTarget(chars[i], scene) as EntityBase;

                            // The follow target is set before SetPath so that the path is computed
                            // toward the newly chosen object.
                            SetFollowing(chars[i], targ);
                            SetPath(chars[i]);

                            if (!chars[i].IsDisarmed)
                            {
                                if (targ is Character)
                                {
                                    GameIntelligence.AttackAI(chars[i], targ as Character);
                                }
                                else
                                {
                                    // When the target is not a character, such as a weapon or
                                    // nothing, a leftover Defend is dropped.
                                    if (c.AutomationManager.ActionCommand == AutomatedActionCommand.Defend)
                                        c.AutomationManager.ActionCommand = null;
                                }
                            }
                        }

                        if (chars[i].IsDisarmed)
                        {
                            // Disarmed bots keep no action command.
                            chars[i].AutomationManager.ActionCommand = null;
                        }
                    }

                    // Runs every frame, after any strategy change made above for this frame.
                    UpdateFollow(chars[i]);
                }
            }
        }

        /// <summary>
        /// For one character, marks every AI character targeting it as Linger, or as Adjacent if
        /// within attack range. It then makes the two nearest valid, non-fainted attackers Adjacent
        /// as well, so at most two stand close besides those already in range.
        /// </summary>
        private static void UpdateEnemyStrategy(Character ent, List<Character> enemies)
        {
            attackers.Clear();

            int nearbyEnemyCount = 0;

            foreach (Character targ in enemies)
            {
                if (targ.ControlType == ControlType.AI)
                {
                    if (targ.AutomationManager.CommandObject == ent)
                    {
                        targ.BotInfo.Strategy = (byte)BotStrategy.Linger;

                        if (GameIntelligence.InAttackRange(targ, ent))
                        {
                            nearbyEnemyCount++;
                            targ.BotInfo.Strategy = (byte)BotStrategy.Adjacent;
                        }

                        if (IsValidTarget(ent, targ) && !targ.IsFainted)
                        {
                            attackers.Add(targ);
                        }
                    }
                }
            }

            // A straight-line search; attackers was already filtered for validity, so invalid
            // entries are allowed here.
            SetClosestCharacter(closest, ent, attackers, true, true);

            int c = 0;

            foreach (Character attackTarget in closest)
            {
                attackTarget.BotInfo.Strategy = (byte)BotStrategy.Adjacent;

                c++;

                if (c > 1) break; // Only the two closest attackers move in adjacent
            }

            // Counts only the attackers within range, not the two promoted by distance.
            ent.Log.NearbyEnemyCount = nearbyEnemyCount;
        }

        /// <summary>
        /// Only sets the command and object; the follow point and path are computed by UpdateFollow
        /// and SetPath.
        /// </summary>
        private static void SetFollowing(Character ent, EntityBase target)
        {
            ent.AutomationManager.MovementCommand = AutomatedMoveCommand.Follow;
            ent.AutomationManager.CommandObject = target;
        }

        /// <summary>
        /// Recomputes the follow point, facing and turn targets for a following bot without a node
        /// path. The walking and ending flags are reset first so that they only hold for this
        /// frame's decision.
        /// </summary>
        private static void UpdateFollow(Character ent)
        {
            ent.AutomationManager.IsEndingFollowOnSwitch = false;
            ent.AutomationManager.IsWalkingTowardsTarget = false;

            if (ent.AutomationManager.MovementCommand != AutomatedMoveCommand.Follow) return;
            if (ent.AutomationManager.TargetPath != null) return;

            EntityBase target = ent.AutomationManager.CommandObject as EntityBase;

            if (target != null)
            {
                Camera camera = GameCamera.Camera;

                Vector3 targetPosStart = target.Position;
                Vector3 target2 = targetPosStart;

                // Moves the stand point 100 units along the camera's horizontal axis toward the
                // bot's side of the target. When the target lies to the camera-right of the bot,
                // Left is added and the point shifts back toward the bot.
                target2 += camera.Left * (Vector3.Dot(camera.Left, targetPosStart - ent.Position) < 0 ? defaultAttackDistance : -defaultAttackDistance);

                Vector3 vec = Normalize(target2 - ent.Position);
                Vector3 vec2 = Normalize(targetPosStart - ent.Position);
                BotStrategy stratEnum = (BotStrategy)ent.BotInfo.Strategy;

                ent.AutomationManager.IsRetreatingTowardsTarget = false;

                // Lingering bots hover at a distance instead of closing in, and FollowTarget may
                // drop their following through IsEndingFollowOnSwitch.
                if (stratEnum == BotStrategy.Linger)
                {
                    ent.AutomationManager.IsEndingFollowOnSwitch = true;

                    if (Vector3.Distance(ent.Position, target.Position) < 1000f)
                    {
                        ent.AutomationManager.IsWalkingTowardsTarget = true;
                    }

                    float elapsedMoveTime = ent.Control.Analog.ElapsedMoveTime;

                    // After standing still for over 1000 or moving for over 3000, a new point is
                    // picked 600 units from the target on the bot's side. The bearing is rotated
                    // by -25 to +24 degrees, since rand is 0 to 49.
                    if (ent.Control.Analog.ElapsedStillTime > 1000f || elapsedMoveTime > 3000f)
                    {
                        int rand = aiRand.Next(50);

                        target2 = (targetPosStart + -(Vector3.Transform(vec2, Matrix.CreateRotationY(MathHelper.ToRadians((-25) + rand))) * 600f));
                        ent.AutomationManager.IsFollowDisabled = false;
                    }
                    else
                    {
                        // Otherwise the previous follow point is kept, so the bot heads for the
                        // same spot across frames.
                        target2 = ent.AutomationManager.TargetFollowPosition;
                    }

                    vec = Normalize(target2 - ent.Position);

                    // When the follow point and the target lie on opposite camera-horizontal
                    // sides, the bot is facing the target and its depth component is under 0.5,
                    // the bot is flagged as retreating toward the target.
                    if ((Vector3.Dot(camera.Right, vec) < 0) != (Vector3.Dot(camera.Right, vec2) < 0))
                    {
                        if (GameInteraction.IsFacingTarget(ent, targetPosStart) && MathHelper.Distance(0f, Vector3.Dot(camera.Dir, vec2)) < 0.5f)
                        {
                            ent.AutomationManager.IsRetreatingTowardsTarget = true;
                        }
                    }
                }
                else
                {
                    ent.AutomationManager.IsFollowDisabled = false;

                    // For a non-lingering bot, when the offset point is on the other side of the
                    // bot from the target, it is already between them. The matching world
                    // coordinate is then held at the bot's own position to stop it overshooting.
                    if ((Vector3.Dot(camera.Right, vec) < 0) != (Vector3.Dot(camera.Right, vec2) < 0))
                    {
                        target2.X = ent.Position.X;
                    }

                    if ((Vector3.Dot(camera.Dir, vec) < 0) != (Vector3.Dot(camera.Dir, vec2) < 0))
                    {
                        target2.Z = ent.Position.Z;
                    }
                }

                // FollowTarget steers toward this point on the next automation update.
                ent.AutomationManager.TargetFollowPosition = target2;

                Vector3 toTarget = targetPosStart - ent.Position;
                Vector2 flatDirection = Normalize(new Vector2(toTarget.X, toTarget.Z));

                float depthDistance = (camera.Dir * (targetPosStart - ent.Position)).Length();

                if (flatDirection != Vector2.Zero)
                {
                    // The facing target is whichever side the target lies on along the camera's
                    // horizontal direction.
                    ent.AutomationManager.TargetDirection = (Vector2.Dot(flatDirection, new Vector2(camera.Right.X, camera.Right.Z)) > 0) ? Direct.Right : Direct.Left;

                    // The turn target is only set when the depth gap exceeds 50; otherwise any
                    // earlier target stays.
                    if (depthDistance > 50f)
                    {
                        ent.AutomationManager.TargetTurn = Vector2.Dot(flatDirection, new Vector2(camera.Dir.X, camera.Dir.Z)) > 0;
                    }
                }
            }
        }

        /// <summary>
        /// Rejects self, friendly fire and dead characters.
        /// </summary>
        public static bool IsValidTarget(Character ent, Character target)
        {
            if (ent == target) return false;

            if (GameInteraction.IsFriendlyFire(ent, target)) return false;
            if (target.IsDead) return false;

            return true;
        }

        /// <summary>
        /// In Conquest battles only characters that GetIsKing accepts count; in every other mode,
        /// anyone does.
        /// </summary>
        public static bool IsGoodTarget(Character target)
        {
            if (GameSession.Mode == GameMode.Battle && GameSettings.MatchRules.Mode == MatchMode.Conquest)
            {
                if (!GameSession.Battle.GetIsKing(target))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only the Attack, Normal and Throw modes count as threats.
        /// </summary>
        public static bool IsThreatTarget(Character target)
        {
            if (
                target.Mode == CharacterMode.Attack ||
                target.Mode == CharacterMode.Normal ||
                target.Mode == CharacterMode.Throw
                )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Straight-line distances truncated to int for every other character, limited to valid
        /// targets unless searchInvalid is set.
        /// </summary>
        private static void SetClosestCharacterSimple(Character seeker, List<Character> characters, List<SearchData> distanceList, bool searchInvalid)
        {
            foreach (Character c in characters)
            {
                if (seeker != c)
                {
                    if (searchInvalid || IsValidTarget(seeker, c))
                    {
                        distanceList.Add(new SearchData(c, (int)Vector3.Distance(seeker.Position, c.Position)));
                    }
                }
            }
        }

        /// <summary>
        /// Characters on the seeker's node are ranked by straight-line distance. Others are ranked
        /// by a node path: the distance to the first waypoint plus the last waypoint's MoveDistance
        /// plus the distance from that waypoint to the character. Characters without a node, or
        /// with no path found, are left out.
        /// </summary>
        private static void SetClosestCharacterAdvanced(Character seeker, List<Character> characters, List<SearchData> distanceList, bool searchInvalid)
        {
            for (int i = 0; i < characters.Count; i++)
            {
                Character c = characters[i];

                if (seeker != c)
                {
                    if (searchInvalid || IsValidTarget(seeker, c))
                    {
                        if (seeker.CollidePack.CurrentPathNode == c.CollidePack.CurrentPathNode)
                        {
                            distanceList.Add(new SearchData(c, (int)Vector3.Distance(seeker.Position, c.Position)));
                        }
                        else
                        {
                            if (c.CollidePack.CurrentPathNode != null)
                            {
                                // Each call clears and reuses the shared search lists and
                                // advancedPath, so the path is read before the next character's
                                // search.
                                GetTargetPath(ref advancedPath, seeker.Position, seeker.CollidePack.CurrentPathNode, c.Position, c.CollidePack.CurrentPathNode);

                                if (advancedPath.Count > 0)
                                {
                                    Pathway lastNode = advancedPath[advancedPath.Count - 1];
                                    int dist = (int)Vector3.Distance(c.Position, lastNode.Position);

                                    int dist2 = (int)Vector3.Distance(seeker.Position, advancedPath[0].Position);

                                    int totalDist = dist2 + lastNode.MoveDistance + dist;

                                    distanceList.Add(new SearchData(c, totalDist));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the caller's closestList with candidates sorted by Distance and returns that same
        /// list. Pathfinding must be enabled for the node-based ranking.
        /// </summary>
        public static List<Character> SetClosestCharacter(List<Character> closestList, Character seeker, List<Character> characters, bool simpleSearch, bool searchInvalid)
        {
            closestList.Clear();
            distanceList.Clear();

            if (!Debug.IsPathfindingEnabled || simpleSearch)
            {
                SetClosestCharacterSimple(seeker, characters, distanceList, searchInvalid);
            }
            else
            {
                // When the seeker has no current node, a new empty list is returned and
                // closestList stays cleared.
                if (seeker.CollidePack.CurrentPathNode == null) { return new List<Character>(); }

                SetClosestCharacterAdvanced(seeker, characters, distanceList, searchInvalid);
            }

            distanceList.Sort(new SearchDistanceComparer());

            foreach (SearchData d in distanceList)
            {
                closestList.Add(d.Ent);
            }

            return closestList;
        }

        /// <summary>
        /// Nearest weapon nobody holds, or null when there is none; ties keep the earlier weapon.
        /// </summary>
        public static Weapon GetNearestWeapon(Character seeker, List<Weapon> weapons)
        {
            Weapon w = null;
            int distSaved = 0;

            for (int i = 0; i < weapons.Count; i++)
            {
                if (weapons[i].Holder == null)
                {
                    int dist = (int)Vector3.Distance(seeker.Position, weapons[i].Position);

                    if (w == null || dist < distSaved)
                    {
                        distSaved = dist;
                        w = weapons[i];
                    }
                }
            }

            return w;
        }

        /// <summary>
        /// Chooses a character target and sets danger when it is an immediate threat. An invalid
        /// current target is dropped; with no target, the nearest valid one by path is returned at
        /// once, without any threat checks.
        /// </summary>
        private static Character FindBestPlayerTarget(Character ent, Character currentTarget, List<Character> targets, out bool danger)
        {
            danger = false;

            if (currentTarget != null)
            {
                if (!IsValidTarget(ent, currentTarget))
                {
                    currentTarget = null;
                }
            }

            if (currentTarget == null) // No character has been targeted
            {
                SetClosestCharacter(closeList, ent, targets, false, false);

                if (closeList.Count > 0)
                {
                    return closeList[0];
                }
                else
                {
                    // When no path reaches anyone, a straight-line search supplies a target, and
                    // the threat checks below still run.
                    SetClosestCharacter(closeList, ent, targets, true, false);

                    if (closeList.Count > 0)
                        currentTarget = closeList[0];
                }
            }

            if (ent.IsProcessing(CharacterProcess.Guard))
            {
                // While guarding, the most recent attacker takes priority.
                Character attacker = ent.DamageManager.GetLatestCharacterAttacker();

                if (attacker != null)
                {
                    danger = true;

                    return attacker;
                }
            }

            Character priorityTarget = null;
            float priorityTargetDist = 0;

            bool inRange = false;
            if (currentTarget != null)
            {
                inRange = InAttackRange(ent, currentTarget, 300f);
            }

            for (int i = 0; i < targets.Count; i++)
            {
                Character target = targets[i];

                if (IsValidTarget(ent, target) && IsThreatTarget(target))
                {
                    // A valid threat that faces this bot in Attack mode within 250 is returned at
                    // once. This is the first such character in list order, not the nearest.
                    if (target.Mode == CharacterMode.Attack && GameInteraction.IsFacingTarget(target, ent.Position))
                    {
                        if ((target.Position - ent.Position).Length() < 250)
                        {
                            danger = true;
                            return target;
                        }
                    }

                    // Only when the current target is not within the 300 reach does the nearest
                    // threat within that reach replace it.
                    if (!inRange && InAttackRange(ent, target, 300f))
                    {
                        float distToSelf = Vector3.Distance(ent.Position, target.Position);

                        if (priorityTarget == null || distToSelf < priorityTargetDist)
                        {
                            priorityTarget = target;
                            priorityTargetDist = distToSelf;
                        }
                    }
                }
            }

            if (priorityTarget != null)
            {
                danger = true;

                return priorityTarget;
            }

            return currentTarget;
        }

        /// <summary>
        /// Returns a Character, a Weapon or null, and may set or clear the Technique command for
        /// picking up weapons.
        /// </summary>
        public static object FindBestTarget(Character ent, Scene scene)
        {
            object foundObject = ent.AutomationManager.CommandObject;
            Character attacker = foundObject as Character;
            bool danger = false;

            attacker = FindBestPlayerTarget(ent, attacker, scene.Characters, out danger);
            foundObject = attacker;

            // Weapons are only considered when allowed, when not in danger, when a character
            // target exists and when the bot's hands are empty.
            if (!ent.Status.WeaponsDisabled && !danger && attacker != null && ent.HoldingObject == null)
            {
                Weapon nearbyWeapon = GetNearestWeapon(ent, scene.Weapons);

                if (nearbyWeapon != null)
                {
                    float dist1 = Vector3.Distance(nearbyWeapon.Position, ent.Position);

                    // A weapon wins when it is less than 1/2.5 of the attacker's distance away.
                    // For example, with the attacker 1000 away, a weapon at 300 gives 750, so it
                    // is chosen.
                    if (dist1 * 2.5f < Vector3.Distance(attacker.Position, ent.Position))
                    {
                        foundObject = nearbyWeapon;
                    }
                }
            }

            // A bot already holding a weapon does not follow another one, and a pending Technique
            // is dropped.
            if (foundObject is Weapon && ent.IsHoldingWeapon)
            {
                foundObject = null;

                if (ent.AutomationManager.ActionCommand == AutomatedActionCommand.Technique)
                    ent.AutomationManager.ActionCommand = null;
            }

            // Once in reach of the weapon, the Technique command triggers the pickup press.
            if (foundObject is Weapon && ent.IsPickupReady)
            {
                ent.AutomationManager.ActionCommand = AutomatedActionCommand.Technique;
            }

            return foundObject;
        }

        /// <summary>
        /// Builds or keeps the bot's node path to its commanded object. IsTargetLost is set when
        /// the two are on different nodes but no path joins them.
        /// </summary>
        public static void SetPath(Character bot)
        {
            bot.AutomationManager.IsTargetLost = false;

            if (!Debug.IsPathfindingEnabled || bot.AutomationManager.CommandObject == null) // Pathfinding setting and pathing itself must be enabled for this to operate
            {
                bot.AutomationManager.TargetPath = null;

                return;
            }

            AutomationManager manager = bot.AutomationManager;
            Entity target = manager.CommandObject as Entity;

            // A path is kept while the target is still on the path's last node.
            if (manager.TargetPath != null && target.CollidePack.CurrentPathNode == manager.GetLastPathNode())
            {
                return;
            }

            Vector3 targetPos = target.Position;

            // Latest known nodes are used rather than current ones, so a briefly airborne
            // character still has a node.
            PathNode fromNode = bot.CollidePack.LatestKnownPathNode;
            PathNode toNode = target.CollidePack.LatestKnownPathNode;
            List<Pathway> currentPath = bot.AutomationManager.TargetPath;

            // The bot's existing list is cleared and refilled in place, or allocated when it is
            // null.
            GetTargetPath(ref currentPath, bot.Position, fromNode, targetPos, toNode);

            // On the same node, GetTargetPath returns an empty list, so the path becomes null
            // without being marked lost and the bot follows directly.
            if (currentPath.Count <= 0 || fromNode == null || toNode == null)
            {
                if (fromNode != toNode)
                {
                    bot.AutomationManager.IsTargetLost = true;
                }

                currentPath = null;
            }

            bot.AutomationManager.TargetPath = currentPath;
        }

        public static void GetTargetPath(ref List<Pathway> result, Vector3 position, PathNode startNode, Vector3 targetPos, PathNode targetNode)
        {
            GetTargetPath(ref result, position, startNode, targetPos, targetNode, false);
        }

        /// <summary>
        /// Every pathway is also kept in pathPool until the next search clears it.
        /// </summary>
        private static Pathway CreatePathway(PathNode node, int connectedLineID, Pathway parent, Vector3 linkedPos)
        {
            pathPool.Add(new Pathway(node, connectedLineID, parent, linkedPos));

            return pathPool[pathPool.Count - 1];
        }

        /// <summary>
        /// Best-first search from startNode toward targetNode; result receives the pathways after
        /// the start, ending at the target. It stays empty when both nodes are the same, when
        /// either is null, or when no route exists.
        /// </summary>
        public static void GetTargetPath(ref List<Pathway> result, Vector3 position, PathNode startNode, Vector3 targetPos, PathNode targetNode, bool trim)
        {
            if (result == null)
                result = new List<Pathway>(10);

            result.Clear();
            path.Clear();
            openList.Clear();
            pathOrder.Clear();
            pathPool.Clear();

            if (startNode == targetNode) return;

            if (startNode == null) return;
            if (targetNode == null) return;

            // The start pathway sits at the caller's position with no line, and has no parent, so
            // it is not copied into result.
            openList.Add(startNode.Index, CreatePathway(startNode, -1, null, position));

            // The loop returns only when no unclosed pathway remains, so it keeps closing
            // reachable nodes after the target has been found.
            while (true)
            {
                Pathway closestNode = null;
                int distSaved = 0;

                // Selects the unclosed pathway with the lowest Cost. On ties, the one seen first
                // while scanning from the highest node index wins.
                for (int i = openList.Count - 1; i >= 0; i--)
                {
                    if (!openList.Values[i].IsClosed)
                    {
                        if (closestNode == null)
                        {
                            closestNode = openList.Values[i];
                            distSaved = openList.Values[i].Cost;
                        }
                        else
                        {
                            int dist = openList.Values[i].Cost;

                            if (dist < distSaved)
                            {
                                distSaved = dist;
                                closestNode = openList.Values[i];
                            }
                        }
                    }
                }

                if (closestNode == null)
                {
                    return;
                }

                // Returns the target pathway only on the pass that first reaches the target, so
                // result is filled once.
                Pathway path = OpenPaths(closestNode, targetPos, targetNode, openList);

                if (path != null)
                {
                    // Walks parent links back to the start, stopping before the start pathway
                    // itself.
                    while (path != null)
                    {
                        if (path.Parent == null) break;

                        pathOrder.Add(path);

                        path = path.Parent;
                    }

                    pathOrder.Reverse();

                    foreach (Pathway p in pathOrder)
                    {
                        result.Add(p);
                    }
                }
            }
        }

        /// <summary>
        /// Closes nodePathway and opens or relaxes each connected node. New pathways are placed at
        /// the nearest point on the connecting line to the parent's position. When a connection
        /// reaches targetNode for the first time, the target pathway is returned immediately and
        /// the remaining connections are skipped.
        /// </summary>
        private static Pathway OpenPaths(Pathway nodePathway, Vector3 targetPos, PathNode targetNode, SortedList<int, Pathway> openList)
        {
            PathNode n = nodePathway.Node;

            openList[n.Index].IsClosed = true;

            foreach (PathConnection line in n.Connections)
            {
                PathNode c = line.Node;

                // Nodes without lines are skipped, since a pathway needs a line to position
                // itself.
                if (c.Lines.Count == 0) continue;

                bool newPath = true;
                int connectedLineID;

                if (openList.ContainsKey(c.Index))
                {
                    if (openList[c.Index].IsClosed) continue;

                    newPath = false;
                }
                else
                {
                    // Records which of the connection's lines was nearest; FollowTargetPath later
                    // steers along that line.
                    Vector3 nearLine = line.NearestPoint(nodePathway.Position, out connectedLineID);

                    openList.Add(c.Index, CreatePathway(c, connectedLineID, nodePathway, nearLine));

                    if (c == targetNode)
                    {
                        Pathway targetPathway = openList[c.Index];
                        // The target's MoveDistance is set here because the return skips the
                        // relaxation step below.
                        targetPathway.MoveDistance = nodePathway.MoveDistance + (int)Vector3.Distance(nodePathway.Position, targetPathway.Position);

                        return targetPathway;
                    }
                }

                Pathway curr = openList[c.Index];

                // newDist is the distance already travelled plus this step. For example, if the
                // parent has travelled 300 and the step is 120, newDist is 420. It is computed
                // from nodePathway, the node being closed.
                int newDist = nodePathway.MoveDistance + (int)Vector3.Distance(nodePathway.Position, curr.Position);
                int newDistTarget = (int)Vector3.Distance(curr.Position, targetPos);

                // A new pathway always takes these values; an open one is re-parented only if the
                // new total beats its current Cost.
                if (newPath || newDist + newDistTarget < curr.Cost)
                {
                    curr.MoveDistance = newDist;
                    curr.TargetDistance = newDistTarget;
                    curr.Parent = nodePathway;
                }
            }

            return null;
        }

        /// <summary>
        /// Boss behaviour is chosen by character name; only one name has a handler.
        /// </summary>
        public static void UpdateBoss(Character ent)
        {
            if (ent.Name == "Haggard")
            {
                UpdateHaggard(ent);
            }
        }

        /// <summary>
        /// Events start only when the fighter is grounded, not jumping, in normal state and in
        /// normal or defend mode.
        /// </summary>
        private static bool IsCharacterEventReady(Character ent)
        {
            return ent.OnGround && !ent.JumpOn && ent.State == CharacterState.Normal && (ent.Mode == CharacterMode.Normal || ent.Mode == CharacterMode.Defend);
        }

        /// <summary>
        /// Queues a critical strike, which also blocks regular scheduling until it fires. It sets
        /// the opponent and a Normal difficulty for the attack rolls.
        /// </summary>
        public static void ActivateHaggard(Character ent, Character target)
        {
            isEventPending = true;
            isCriticalEventPending = true;

            eventType = (int)BotEvent.CriticalStrike;

            ent.BotInfo.IsActivated = true;
            ent.AutomationManager.CommandObject = target;
            ent.BotInfo.Difficulty = (byte)GameDifficulty.Normal;
        }

        /// <summary>
        /// Schedules and fires the boss's scripted events against its commanded character. Nothing
        /// happens while a cinema plays or while the command object is not a character.
        /// </summary>
        private static void UpdateHaggard(Character ent)
        {
            if (!ent.BotInfo.IsActivated || GamePresentation.IsCinemaPlaying) return;

            if (!ent.AutomationManager.IsCommandObjectCharacter) return;

            Character c = ent.AutomationManager.CommandObject as Character;

            if (!isCriticalEventPending)
            {
                // When the cap time has passed, the three-event limit starts again.
                if (nextEventCap < Data.GetTime())
                {
                    eventCounter = 0;
                }

                if (nextEventTime < Data.GetTime() && eventCounter < 3)
                {
                    // The first scheduling only sets the times, because nextEventTime starts at 0;
                    // later rolls mark an event as pending.
                    if (nextEventTime != 0)
                        isEventPending = true;

                    // The next roll comes 1000 plus a random amount up to 5000 later, and the cap
                    // falls 7000 after now.
                    nextEventTime = Data.GetTime() + 1000 + Data.Random(5000);

                    nextEventCap = Data.GetTime() + 7000;

                    // Above 80 gives no event (-1); -1 matches no branch below, so pending stays
                    // set until a later roll. Above 30 gives a jump smash; anything else gives a
                    // timed assault.
                    int evtRoll = Data.Random(100);

                    if (evtRoll > 80)
                    {
                        eventType = -1;
                    }
                    else if (evtRoll > 30)
                    {
                        eventType = (int)BotEvent.JumpSmash;
                    }
                    else
                    {
                        eventType = (int)BotEvent.TimedAssault;
                    }

                    eventCounter++;
                }
            }

            // Both fighters must be ready, so a pending event waits across frames.
            if (isEventPending && IsCharacterEventReady(ent) && IsCharacterEventReady(c))
            {
                float horizontalDistance = Data.HorizontalDistance(c.Position - ent.Position);

                // Assault and jump smash fire only once the boss is below 70% HP.
                if (ent.Status.HpPercent < 0.70f)
                {
                    if (eventType == (int)BotEvent.TimedAssault && InAttackRange(ent, c))
                    {
                        GameEvents.StartEnemyAssaultEvent(c, ent);
                        isEventPending = false;
                    }

                    // A jump smash needs a horizontal gap in the 200 to 1000 band checked by
                    // Data.InRange.
                    if (eventType == (int)BotEvent.JumpSmash && Data.InRange(horizontalDistance, GameIntelligence.defaultAttackDistance * 2, GameIntelligence.defaultAttackDistance * 10))
                    {
                        GameEvents.StartJumpSmashEvent(c, ent);
                        isEventPending = false;
                    }
                }

                // The critical strike ignores HP and distance, and firing it clears both flags.
                if (eventType == (int)BotEvent.CriticalStrike)
                {
                    GameEvents.StartEnemyStrikeEvent(c, ent);
                    isEventPending = false;
                    isCriticalEventPending = false;
                }
            }
        }

        /// <summary>
        /// Orders search results by Distance through Data.Compare for SetClosestCharacter.
        /// </summary>
        private class SearchDistanceComparer : IComparer<SearchData>
        {
            public int Compare(SearchData a, SearchData b)
            {
                return Data.Compare(a.Distance, b.Distance);
            }
        }
    }
}
