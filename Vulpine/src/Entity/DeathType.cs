namespace Vulpine.Entity
{
    //The type of animations characters use when falling to their death.
    public enum DeathType
    {
        /// <summary>
        /// Knockout is the default (0).
        /// </summary>
        Knockout,
        Fall,
        None,
        FellOutOfBounds = Fall
    }
}
