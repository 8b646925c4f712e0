namespace Vulpine.Entity
{
    /// <summary>
    /// The type of ending animation a character is to perform when the character
	/// falls onto a designated climbing surface.
    /// </summary>
    public enum FallResult
    {
        /// <summary>
        /// Sit is the default (0) result.
        /// </summary>
        Sit,
        Tumble,
    }
}
