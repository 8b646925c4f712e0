namespace Vulpine.Entity
{
    /// <summary>
    /// Dominent hand type.
    /// </summary>
    public enum Handedness
    {
        /// <summary>
        /// Left is the default (0), so an unset value reads as left-handed.
        /// </summary>
        Left,
        Right,
        Ambidextrous,
        Weapon,
        Both = Ambidextrous
    }
}
