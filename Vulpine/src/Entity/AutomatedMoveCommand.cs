namespace Vulpine.Entity
{
	/// <summary>
	/// The automated character's main overall directive.
	/// </summary>
	public enum AutomatedMoveCommand
	{
		/// <summary>
		/// FollowTarget is the default (0) directive.
		/// </summary>
		FollowTarget,
		FollowDestination,
		Follow = FollowTarget,
		Destination = FollowDestination
	}
}
