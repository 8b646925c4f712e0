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
    }
}
