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
        StandardTechniqueB
	}
}
