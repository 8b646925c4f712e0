namespace Vulpine.Level
{
    /// <summary>
    /// Volume event types for defining the actions to be taken when a player passes 
    /// through an event volume.
    /// </summary>
    public enum EventVolumeType
    {
        EnemyBarrier,
        /// <summary>
        /// Explicitly 3, so values 1 and 2 belong to no member and this value does not move when
        /// members are added before it.
        /// </summary>
        PitEvent = 3
    }
}
