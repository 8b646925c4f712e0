/*
 * Holds the commands an AI controller gives one entity: a movement command, an action command with
 * a pending one, orientation targets, a destination with its follow force, and a path. IsActive is
 * true while any command or orientation target is set. ClearAICommands nulls those four but leaves
 * destination, path and the behaviour flags untouched. Setting a destination also switches the
 * movement command to following it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Vulpine.Level;

namespace Vulpine.Entity
{
    public class AutomationManager
    {
        public Vector3 CommandDestination;
        public Vector3 TargetFollowPosition;
        public object CommandObject;
        public AutomatedAttackType CommandAttackType;
        public int ActionCommandSetTimeStamp;
        public float FollowDestinationForce;

        public Direct? TargetDirection;
        public bool? TargetTurn;

        public bool IsStanding;
        public bool IsRetreatingTowardsTarget;
        public bool IsFollowDisabled;
        public bool IsEndingFollowOnSwitch;
        public bool IsWalkingTowardsTarget;

        public bool IsTargetLost;

        public List<Pathway> TargetPath;
        public PathNode GetLastPathNode()
        {
            // Returns null for a missing or empty path, otherwise the node of the last Pathway in
            // the list.
            if (TargetPath == null || TargetPath.Count < 1)
                return null;
            else
                return TargetPath[TargetPath.Count - 1].Node;
        }

        public AutomatedMoveCommand? MovementCommand;
        public AutomatedActionCommand? ActionCommand, PendingActionCommand;
        public bool HasOrientationTarget { get { return TargetTurn != null || TargetDirection != null; } }
        /// <summary>
        /// A null MovementCommand compares unequal, so this is false when no movement command is
        /// set.
        /// </summary>
        public bool IsMovingTowardsDestination { get { return MovementCommand == AutomatedMoveCommand.FollowDestination; } }

        public bool IsActive
        {
            get { return ActionCommand != null || MovementCommand != null || HasOrientationTarget; }
        }

        public bool IsCommandObjectCharacter
        {
            get { return CommandObject is Character.Character; }
        }

        public void SetCommandDestination(Vector3 pos, bool walk)
        {
            // Walking maps to a force of 0.15 and running to 1.
            SetCommandDestination(pos, walk ? 0.15f : 1);
        }
        public void SetCommandDestination(Vector3 pos, float force)
        {
            CommandDestination = pos;
            MovementCommand = AutomatedMoveCommand.FollowDestination;
            FollowDestinationForce = force;
        }

        public void ClearAICommands()
        {
            MovementCommand = null;
            // Both action slots are cleared together so a pending command cannot be promoted after
            // a clear.
            ActionCommand = PendingActionCommand = null;
            TargetTurn = null;
            TargetDirection = null;
        }
    }
}
