namespace Vulpine.Character
{
	//Color scheme for limb coloring.
	public enum ColorScheme
	{
		/// <summary>
		/// Custom is last, so the numbered schemes keep values 0 to 3 as long as none are inserted
		/// before them.
		/// </summary>
		Scheme1,
		Scheme2,
		Scheme3,
		Scheme4,
		Custom
	}
}
