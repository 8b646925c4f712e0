/*
 * Tracks the instruction act an entity is running and the event data tied to it.
 * StartEventInstructionAct first stops any running event, then installs the act with its start
 * time and sets the act index to -1, so GetCurrentInstruction reads the first queued instruction
 * until the index advances. ChangeActCourse and CancelEvent only mark the current act, EndEvent
 * clears the act with its path, latch point and action info, and StopEvent raises Stopped at most
 * once per started act.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vulpine.Level;
using Vulpine.Character;
using Microsoft.Xna.Framework;

namespace Vulpine.Entity
{
    public class EventManager
    {
        public List<int> TargetButtonList;
        public EventVolume CurrentEventVolume;
        public EventPath EventPath;
        public LatchPoint EventLatchPoint;
        public ActionEventInfo ActActionEventInfo;

        EventInstructionAct eventInstructionAct;
        int eventInstructActStartTime;
        public int EventInstructionStartTime;

        public int EventActIndex;

        public event EventHandler Stopped;

        #region Initialization
        public EventManager()
        {
            TargetButtonList = new List<int>();
        }
        #endregion

        #region Properties

        public EventInstructionAct EventInstructionAct
        {
            get { return eventInstructionAct; }
        }

        public int EventActStartTime
        {
            get { return eventInstructActStartTime; }
        }

        public bool IsActingInEvent
        {
            get { return eventInstructionAct != null; }
        }

        public bool IsStopped;

        public bool IsTechniqueActive
        {
            get { return IsActingInEvent && eventInstructionAct.Type == EventInstructionActType.Technique; }
        }

        public bool IsInActionEvent
        {
            get { return ActActionEventInfo != null && !ActActionEventInfo.HasEnded && IsInActionEventAct; }
        }

        public bool IsInActionEventAct
        {
            get { return eventInstructionAct != null && eventInstructionAct.Type == EventInstructionActType.ActionEvent; }
        }

        public int TargetButtonIndex;

        public int TargetButtonID
        {
            get
            {
                // Falls back to 0 when TargetButtonIndex is at or past the list's count, e.g. any
                // index on an empty list.
                if (TargetButtonList.Count > TargetButtonIndex)
                    return TargetButtonList[TargetButtonIndex];

                return 0;
            }
        }
        #endregion

        #region Methods

        public void StartEventInstructionAct(EventInstructionAct act, int startTime)
        {
            // An empty queue is ignored, leaving any act that is already running untouched.
            if (act.Queue.Count == 0)
                return;

            // Raises Stopped for the previous act, if it was not already stopped, before IsStopped
            // is reset for the new one.
            StopEvent(this, null);

            IsStopped = false;

            eventInstructActStartTime = startTime;

            eventInstructionAct = act;
            // Drops a course change left over from an earlier run of this same act object.
            eventInstructionAct.PendingCourse = null;

            ActActionEventInfo = null;

            // -1 means no instruction has been reached yet; GetCurrentInstruction clamps it to 0.
            EventActIndex = -1;
        }

        public EventInstruction GetCurrentInstruction()
        {
            if (eventInstructionAct == null)
                return null;

            // ElementAt walks the queue from its front without dequeuing, so every instruction
            // stays queued.
            return EventInstructionAct.Queue.ElementAt(Math.Max(0, EventActIndex));
        }

        public void ChangeActCourse(object sender, ActionEventInfo actionInfo)
        {
            if (eventInstructionAct == null)
                return;

            // Only records the new course on the act; nothing here switches to it.
            eventInstructionAct.PendingCourse = actionInfo.CourseOnSuccess;
        }

        public void CancelEvent(object sender, EventInstruction instruction)
        {
            eventInstructionAct.IsCanceled = true;
        }

        public void EndEvent()
        {
            eventInstructionAct = null;
            EventPath = null;
            EventLatchPoint = null;
            ActActionEventInfo = null;
        }

        public void StopEvent(object sender, object e)
        {
            if (!IsStopped)
            {
                IsStopped = true;

                // Handlers are removed after one call, so subscribers must attach again for each
                // act whose stop they need.
                if (Stopped != null)
                {
                    Stopped(null, null);
                    Stopped = null;
                }
            }
        }
        #endregion
    }
}
