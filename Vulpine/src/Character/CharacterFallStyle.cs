namespace Vulpine.Character
{
	//The type of falling motion a character demonstrates.
	public enum CharacterFallStyle
	{
		/// <summary>
		/// Auto is the default (0), so an unset fall style reads as Auto.
		/// </summary>
		Auto,
		Basic,
		Tumble,
		Bounce,
		Fall,
		Slip,
		Thrown
	}
}
