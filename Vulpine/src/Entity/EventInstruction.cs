namespace Vulpine.Entity
{
    using Microsoft.Xna.Framework;
    using Vulpine.Animation;
    using Vulpine.Character;

    /// <summary>
    /// Holds one hit's damage. Velocity may be null, and Attacker stays null unless the attacker
    /// overload is used.
    /// </summary>
    public class DamagePack
    {
        /// <summary>
        /// The velocity is in the direction that the character is facing
        /// </summary>
        public Vector3? Velocity;
        public float Damage;
        public bool IsBackHit;
        public object Attacker;
        public SubtractionType SubtractionType;
        public DamageType Type;

        public DamagePack(Vector3? vel, DamageType type, SubtractionType subType, float dmg, bool isBackHit)
        {
            Velocity = vel;
            Damage = dmg;
            IsBackHit = isBackHit;
            SubtractionType = subType;
            Type = type;
        }
        /// <summary>
        /// A hit that carries no damage and is not from behind.
        /// </summary>
        public DamagePack(Vector3? vel, DamageType type, SubtractionType subType)
            : this(vel, type, subType, 0f)
        {
        }
        /// <summary>
        /// A hit that is not from behind.
        /// </summary>
        public DamagePack(Vector3? vel, DamageType type, SubtractionType subType, float dmg)
            : this(vel, type, subType, dmg, false)
        {
        }
        /// <summary>
        /// Runs the basic constructor first, then adds the attacker.
        /// </summary>
        public DamagePack(object attacker, Vector3? vel, DamageType type, SubtractionType subType, float dmg, bool isBackHit)
            : this(vel, type, subType, dmg, isBackHit)
        {
            Attacker = attacker;
        }
    }
    /// <summary>
    /// One timed step of a scripted event. Its Executed handlers run once, when the step is
    /// reached.
    /// </summary>
    public class EventInstruction
    {
        public event InstructEventHandler Executed;

		public int Duration;

		/// <summary>
		/// Character direction will be changed
		/// </summary>
		public bool ChangeDirection;
		/// <summary>
		/// Should change the direction of the default motion
		/// </summary>
		public bool ChangeTurn;

		/// <summary>
		/// Is the character using the default motion?
		/// </summary>
		public bool IsDefaultAnimation;
		/// <summary>
		/// Should execute the next instruction once this animation finishes?
		/// </summary>
		public bool IsEndedAfterEvent;
		/// <summary>
		/// Will the character skip the motion to this instruction?
		/// </summary>
		public bool IsCourseReset;
		public bool IsCancelPoint;

		/// <summary>
		/// Name of the sound file to play on start of the instruction
		/// </summary>
		public string Sound;
		/// <summary>
		/// Animation info for the instruction
		/// </summary>
		public AnimationInfo AnimationInfo;
		/// <summary>
		/// The path travelled for the duration of the instruction
		/// </summary>
		public EventPath EventPath;
		/// <summary>
		/// The damage that will be dealt in the event
		/// </summary>
		public DamagePack DamagePack;
		public LatchPoint EventLatchPoint;
		public ActionEventInfo ActionEventInfo;

		/// <summary>
		/// The attack that will hit the targets in the event
		/// </summary>
		public AttackID AttackID;
        /// <summary>
        /// Instruction's course destination
        /// </summary>
        public int CourseID;

        /// <summary>
        /// Initialize event instruction
        /// </summary>
        /// <param name="courseID">Instruction's course destination</param>
        /// <param name="duration">Instruction's duration</param>
        public EventInstruction(int courseID, int duration)
        {
            CourseID = courseID;
            Duration = duration;
        }

        /// <summary>
        /// The instruction has occurred, trigger the event
        /// </summary>
        /// <param name="ent"></param>
        public virtual void TriggerEvent(Character ent)
        {
            if (Executed != null)
            {
                // The character reaching this step is passed as the sender.
                Executed(ent, this);
            }
            // Handlers are dropped even when none were set, so later TriggerEvent calls do nothing
            // until new handlers are subscribed.
            Executed = null;
        }

        /// <summary>
        /// Set the DamageEvent with DamagePack info
        /// </summary>
        /// <param name="dmgPack">Damage info</param>
        /// <param name="dmgEvent">Damage effect</param>
        public void SetDamageEvent(DamagePack dmgPack, InstructEventHandler dmgEvent)
        {
            DamagePack = dmgPack;
            // Handlers accumulate. Calling this twice before a trigger runs both handlers, but
            // only the last DamagePack is kept.
            Executed += dmgEvent;
        }
    }
}
