namespace Vulpine.Entity
{
    public enum ActionEventStyle
    {
        /// <summary>
        /// Reflex is the default (0).
        /// </summary>
        Reflex,
        Balance,
        Combination,
        TimedLights,
        Arrow,
        /// <summary>
        /// Names the callers use for the styles above: GamePresentation draws a single prompt for
        /// Button, a bar for Bar and a row of prompts for MultiButton.
        /// </summary>
        Button = Reflex,
        Dodge = Reflex,
        Bar = Balance,
        MultiButton = Combination,
        EvadeCombo = Combination
    }
}
