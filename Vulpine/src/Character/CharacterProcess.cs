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
        Act,
        Grounded,
        BounceUp,
        BounceHit,
        GroundBounce,
        SlamDecay,
        KnockedDown,
        Dying,
        Thrown,
        Fainting,
        Sleeping,
        Guard,
        GrabComplete,
        HorizontalGivenMoving,
        Bouncy,
        OilSkin,
        Ghost,
        Weapon,
        Catch,
        Kabedon,
        Nab,
        Deter,
        Delay,
        Proceed,
        Capture,
        Run,
        Creep,
        Harm,
        Fetch,
        Swoop,
        Heal,
        Hold,
        Address,
        /// <summary>
        /// Names the callers use for the processes above, each set by one command and tested
        /// under the other name.
        /// </summary>
        Ledge = LedgeLatched,
        LedgeLatch = LedgeLatched,
        LedgeUp = LedgeClimbing,
        LedgeClimb = LedgeClimbing,
        WallJump = WallJumping,
        GetUp = Getup,
        GetUpFromGround = Getup,
        ThrowHolding = Pickup,
        Pickup2 = Throw,
        DropHolding = Throw,
        ThrowingWeapon = Throw,
        PreLanding = Fainting,
        Faint = Fainting,
        Event = Act,
        /// <summary>
        /// A process is one value, not a set of flags: GameInteraction ORs these three names into
        /// one IsProcessing test, which holds only because they are the same value.
        /// </summary>
        GivenDamage = Roll,
        MoveOn = Roll,
        MovingThroughSuspensed = Roll
    }
}
