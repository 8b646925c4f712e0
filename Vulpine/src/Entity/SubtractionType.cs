namespace Vulpine.Entity
{
	//Subtraction processing type.
	public enum SubtractionType
	{
		/// <summary>
		/// Attack is the default (0).
		/// </summary>
		Attack,
		Thrown,
		Fall,
        Manual,
		Death,
		All,
		HPOnly,
		Percentage,
		/// <summary>
		/// Names the callers use for the types above.
		/// </summary>
		Damage = Attack,
		Normal = Attack,
		ElementDamage = Attack,
		Throw = Thrown,
		FallBroken = Fall,
		Mechanic = Manual
	}
}
