namespace Vulpine.Character
{
    /// <summary>
    /// Byte-backed; Roaming (0) is the default state.
    /// </summary>
    public enum CharacterState : byte
    {
        Roaming,
        Climbing,
        Swimming,
        Defend,
        Crouch,
        /// <summary>
        /// Names the callers use for the states above. Roaming is the state ResetState sets and
        /// the one passed as "any" (Void) with a process or the defend mode.
        /// </summary>
        Normal = Roaming,
        Ready = Roaming,
        Idle = Roaming,
        Grounding = Roaming,
        Air = Roaming,
        Null = Roaming,
        Void = Roaming,
        Climb = Climbing,
        Ground = Climbing,
        Swim = Swimming,
        Hang = Swimming
    }
}
