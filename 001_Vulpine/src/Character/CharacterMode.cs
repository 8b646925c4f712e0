namespace Vulpine.Character
{
    //Character mode for determining action movement.
    public enum CharacterMode : byte
    {
        Navigate,
        Attack,
        Technique,
        Defend,
        Dummy,
        Process
    }
}
