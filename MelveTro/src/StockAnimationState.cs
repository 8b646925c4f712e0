/*
 * Every member here takes its number from CharacterAnimation rather than from its place in this
 * list. Adding, removing or reordering members leaves the other values unchanged. Renumbering
 * CharacterAnimation changes all of them on the next build. A cast from either enum to the other
 * lands on the paired slot with no table between them.
 */
using Vulpine.Character;

namespace MelveTro
{
    /// <summary>
    /// The animation slots GameStats fills in a character's AnimationSet, under GameStats' names.
    /// AnimationSet is keyed by CharacterAnimation, so each member has the value of the
    /// CharacterAnimation slot it names.
    /// </summary>
    public enum StockAnimationState
    {
        Stance = (int)CharacterAnimation.Stand,
        Walk = (int)CharacterAnimation.Walk,
        Run = (int)CharacterAnimation.Run,
        /// <summary>
        /// Jump is the Ascend slot. The Airborne and Descent members that follow cover the other
        /// two parts of the same arc.
        /// </summary>
        Jump = (int)CharacterAnimation.Ascend,
        Airborne = (int)CharacterAnimation.Airborne,
        Descent = (int)CharacterAnimation.Descend,
        /// <summary>
        /// Supine and FaceFirst pair with FaceUp and FaceDown. The Fallen, FallenHit and Carried
        /// members below keep the same split: the Forward or Stomach member takes the FaceDown
        /// slot, and the plain or Back member takes the FaceUp slot.
        /// </summary>
        GetupSupine = (int)CharacterAnimation.GetupFaceUp,
        GetupFaceFirst = (int)CharacterAnimation.GetupFaceDown,
        Kneeling = (int)CharacterAnimation.GetupKneeling,
        FallBack = (int)CharacterAnimation.FallBack,
        FallForward = (int)CharacterAnimation.FallFoward,
        WeaponStance = (int)CharacterAnimation.WeaponStance,
        Damaged = (int)CharacterAnimation.Damaged,
        FallenHitForward = (int)CharacterAnimation.FallenDamagedFaceDown,
        FallenHit = (int)CharacterAnimation.FallenDamagedFaceUp,
        CarriedOnBack = (int)CharacterAnimation.CarriedFaceUp,
        CarriedOnStomach = (int)CharacterAnimation.CarriedFaceDown,
        AirDamageShot = (int)CharacterAnimation.AirDamaged,
        Fallen = (int)CharacterAnimation.FallenFaceUp,
        FallenForward = (int)CharacterAnimation.FallenFaceDown,
        /// <summary>
        /// WallSlide is the WallJump slot and LedgeGrab is the LedgeDangle slot. Code using either
        /// name refers to the same slot.
        /// </summary>
        WallSlide = (int)CharacterAnimation.WallJump,
        Ledgeclimb = (int)CharacterAnimation.LedgeClimb,
        LedgeGrab = (int)CharacterAnimation.LedgeDangle,
        Lift = (int)CharacterAnimation.Lift,
        Pickup = (int)CharacterAnimation.Pickup,
        ThrowOneHand = (int)CharacterAnimation.Throw,
        /// <summary>
        /// ThrowOverhead is the ThrowCarry slot, while ThrowOneHand above is the plain Throw slot.
        /// </summary>
        ThrowOverhead = (int)CharacterAnimation.ThrowCarry,
        Defend = (int)CharacterAnimation.Defend,
        DefendRetreat = (int)CharacterAnimation.DefendRetreat,
        DefendHit = (int)CharacterAnimation.DefendHit,
        AirDefend = (int)CharacterAnimation.AirDefend,
        AirDefendHit = (int)CharacterAnimation.AirDefendHit,
        /// <summary>
        /// SideClimb and VerticalClimb pair with ClimbHorizontal and ClimbVertical, and Hanging
        /// further down is the ClimbDangle slot.
        /// </summary>
        SideClimb = (int)CharacterAnimation.ClimbHorizontal,
        VerticalClimb = (int)CharacterAnimation.ClimbVertical,
        ClimbPoleVertical = (int)CharacterAnimation.ClimbPoleVertical,
        ClimbPoleHoriztonal = (int)CharacterAnimation.ClimbPoleHorizontal,
        Hanging = (int)CharacterAnimation.ClimbDangle,
        Swim = (int)CharacterAnimation.Swim,
        Float = (int)CharacterAnimation.Float,
        SoftLand = (int)CharacterAnimation.SoftLanding,
        StaggerFront = (int)CharacterAnimation.StaggerForward,
        StaggerBack = (int)CharacterAnimation.StaggerBack,
        TumbleFront = (int)CharacterAnimation.TumbleForward,
        TumbleBack = (int)CharacterAnimation.TumbleBack,
        SitLanding = (int)CharacterAnimation.SitLanding,
        HardFallBack = (int)CharacterAnimation.FallBackHard,
        DodgeBack = (int)CharacterAnimation.DodgeBack,
        /// <summary>
        /// WeaponClash is the Clashing slot, and Roll below is only the RollForward slot.
        /// </summary>
        WeaponClash = (int)CharacterAnimation.Clashing,
        ThrownFront = (int)CharacterAnimation.ThrownForward,
        ThrownBack = (int)CharacterAnimation.ThrownBack,
        OnAlert = (int)CharacterAnimation.OnAlert,
        Roll = (int)CharacterAnimation.RollForward,
        /// <summary>
        /// Glide and Slide take the Flying and Sliding slots.
        /// </summary>
        Glide = (int)CharacterAnimation.Flying,
        Slide = (int)CharacterAnimation.Sliding,
        Preattack = (int)CharacterAnimation.Preattack,
        PreattackMove = (int)CharacterAnimation.PreattackMove
    }
}
