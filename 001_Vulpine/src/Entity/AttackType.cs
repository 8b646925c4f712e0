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
        Special
	}
}
