namespace Vulpine.Character
{
	//Character climbing mode.
	public enum CharacterClimbMode
	{
		/// <summary>
		/// Wall is the default (0), so an unset climb mode reads as wall climbing.
		/// </summary>
		Wall,
		Pole,
		/// <summary>
		/// Names the callers use: Plate climbs the wall's triangle, Rail the pole's rail.
		/// </summary>
		Plate = Wall,
		Rail = Pole
	}
}
