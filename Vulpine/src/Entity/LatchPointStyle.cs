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
		BackGrabbed,
		HardPosition,
		/// <summary>
		/// Names the callers use for the styles above: held in front of or behind the reference
		/// character (GameInteraction.GetGrabPosition).
		/// </summary>
		HoldForward = Grabbed,
		ObjectGrabbed = Grabbed,
		HoldBack = BackGrabbed,
		ObjectGrabbedRight = BackGrabbed
	}
}
