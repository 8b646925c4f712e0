namespace Vulpine.Level
{
    /// <summary>
    /// Rail type determining special level climbing objects.
    /// </summary>
    public enum LevelRailType
    {
        /// <summary>
        /// Pole is the default (0) rail.
        /// </summary>
        Pole,
        Track
    }
}
