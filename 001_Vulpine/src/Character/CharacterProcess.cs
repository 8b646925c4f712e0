using System;

namespace Vulpine.Character
{
    //Action processing ID.
    public enum CharacterProcess : byte
    {
        LedgeLatched,
        LedgeClimbing,
        WallJumping,
        Getup,
        Pickup,
        Throw,
        Landing,
        Damaged,
        Stagger,
        Tumble,
        Dodge,
        SitLanding,
        Clashing,
        DesperationBlock,
        Grabbed,
        Roll,
        ActionEvent,
        Act
    }
}
