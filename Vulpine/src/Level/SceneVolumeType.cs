namespace Vulpine.Level
{
    /// <summary>
    /// Scene volume types for defining scene behavior.
    /// </summary>
    public enum SceneVolumeType
    {
        /// <summary>
        /// Only member, so it is also the default (0).
        /// </summary>
        IsolatedArea
    }
}
