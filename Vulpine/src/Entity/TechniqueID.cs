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
        LightForward,
        /// <summary>
        /// Names GameControl sets for the light technique and its forward variant.
        /// </summary>
        Whirlwind = Light,
        Abeshuuraniky = LightForward
    }
}
