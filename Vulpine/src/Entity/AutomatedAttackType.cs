namespace Vulpine.Entity
{
	public enum AutomatedAttackType
	{
		/// <summary>
		/// LightAttack is the default (0); the B variants sit right after their base members.
		/// </summary>
		LightAttack,
		StandardAttack,
		StrongAttack,
        StrongAttackB,
		AirAttack,
		SpecialAttack,
		StandardTechnique,
        StandardTechniqueB,
		/// <summary>
		/// Names GameIntelligence's Attempt* methods pass, one per member above.
		/// </summary>
		Light = LightAttack,
		Standard = StandardAttack,
		StrongA = StrongAttack,
		StrongB = StrongAttackB,
		Jump = AirAttack,
		Special = SpecialAttack,
		Pickup = StandardTechnique,
		PickupB = StandardTechniqueB
	}
}
