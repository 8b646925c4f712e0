namespace Vulpine.Entity
{
	//Ledge latch type the style of latching the character is to perform
	//when the character catches a ledge behind him.
	public enum LatchPointStyle
	{
		/// <summary>
		/// Basic is the default (0) latch style.
		/// </summary>
		Basic,
		Grabbed,
		BackGrabbed
	}
}
