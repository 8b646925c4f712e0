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
        Manual
	}
}
