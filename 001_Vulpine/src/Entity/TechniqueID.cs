namespace Vulpine.Entity
{
    /// <summary>
    /// Technique identifier for defining the exact movement data behaviors.
    /// </summary>
    public enum TechniqueID
    {
        /// <summary>
        /// Light is the default (0).
        /// </summary>
        Light,
        LightForward
    }
}
