namespace MelveTro
{
    /// <summary>
    /// The boss's scripted attacks, picked by GameIntelligence.ActivateHaggard and UpdateHaggard.
    /// The values are stored as int in GameIntelligence's event type, where -1 means no event.
    /// </summary>
    public enum BotEvent
    {
        CriticalStrike,
        JumpSmash,
        TimedAssault
    }
}
