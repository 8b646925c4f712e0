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
        TimedLights
    }
}
