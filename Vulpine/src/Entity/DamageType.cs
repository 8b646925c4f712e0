namespace Vulpine.Entity
{
	//The type of damages an attacks can cause.
	public enum DamageType
	{
		/// <summary>
		/// Members match the first three AttackType names but are a separate type and need an
		/// explicit cast between them.
		/// </summary>
		Light,
		Standard,
		Strong,
		Severe,
		Attack,
		Hostile,
		Impact,
		HeavyImpact,
		Smash,
		/// <summary>
		/// Names the callers use for the tiers above.
		/// </summary>
		Medium = Standard,
		Heavy = Strong
	}
}
