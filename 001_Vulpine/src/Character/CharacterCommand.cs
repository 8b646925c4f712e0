namespace Vulpine.Character
{
    //List of command codes used to control the character.
    public enum CharacterCommand : byte
    {
        Attack,
        Jump,
        WallJump,
        Defend,
        ObjectThrow,
        ObjectRelease,
        ObjectPickup,
        SwimUp,
        Getup,
        LedgeLatch,
        LedgeClimb,
        Damage,
        Dodge
    }
}
