namespace Vulpine.Entity
{
	public enum AttackType
	{
		/// <summary>
		/// Light is the default (0); members run from weakest to special.
		/// </summary>
		Light,
		Standard,
		Strong,
        Special,
		/// <summary>
		/// Outside the tier order above; no attack in GameStats is given this type.
		/// </summary>
		Basic,
		/// <summary>
		/// Names the callers use for the tiers above.
		/// </summary>
		Heavy = Strong,
		SpecialMove = Special,
		Technique = Special,
		LightSwing = Light,
		Swing = Standard,
		StrongSwing = Strong,
		Long = Strong
	}
}
