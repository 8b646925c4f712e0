/*
 * Byte-backed codes that drive a character, valued 0 (Attack) to 12 (Dodge) in declaration order;
 * inserting a command shifts every later value.
 */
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
        Dodge,
        /// <summary>
        /// Each alias shares its base command's value, so one switch cannot case on both names.
        /// </summary>
        Attacking = Attack,
        Jumping = Jump,
        WallJumping = WallJump,
        Defending = Defend,
        Pickup = ObjectPickup,
        GetUpping = Getup,
        LedgeLatching = LedgeLatch,
        LedgeClimbing = LedgeClimb,
        Dodging = Dodge
    }
}
