/*
 * Bundles a queue of event instructions with its act type and course state; EventManager clears
 * PendingCourse when the act starts, sets it from an action's success course, and sets IsCanceled
 * on cancel.
 */
using System;
using System.Collections.Generic;
using Vulpine.Character;
using Vulpine.Level;

namespace Vulpine.Entity
{
    public class EventInstructionAct
    {
        public EventInstructionActType Type;
        public int Course;
        public int? PendingCourse;
        public bool IsCanceled;

        public Queue<EventInstruction> Queue;

        public List<KeyValuePair<Character.Character, EventInstructionAct>> FollowupActs;

        public EventInstructionAct(EventInstructionActType type, Queue<EventInstruction> queue)
        {
            Type = type;
            Queue = queue;
            FollowupActs = new List<KeyValuePair<Character.Character, EventInstructionAct>>();
        }
    }
}
