namespace Vulpine.Entity
{
    /// <summary>
    /// Control types for actions events.
    /// </summary>
    public enum ActionEventControl
    {
        /// <summary>
        /// Buttons is the default (0) for an unset control.
        /// </summary>
        Buttons,
        AButton,
        Direction,
        Generic,
        LeftStick,
        Button = Buttons,
        Directions = Direction
    }
}
