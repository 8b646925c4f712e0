namespace Vulpine.Entity
{
    /// <summary>
    /// Command information used to control the actions of an automated character. 
    /// </summary>
    public enum AutomatedActionCommand
    {
        /// <summary>
        /// Attack is the default (0) command.
        /// </summary>
        Attack,
        Defend,
        Jump,
        Throw,
        Dodge,
        Retreat,
        Pickup,
        Technique,
        Wait
    }
}
