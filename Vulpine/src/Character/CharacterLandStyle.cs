namespace Vulpine.Character
{
	//The type of landing animation characters are to perform. 
	public enum CharacterLandStyle
	{
		/// <summary>
		/// None is the default (0), so an unset land style means no landing animation.
		/// </summary>
		None,
		Soft,
		Hard,
		Tumble,
		/// <summary>
		/// The ordinary landing GameCharacter sets when the impact is not hard.
		/// </summary>
		Normal = Soft
	}
}
