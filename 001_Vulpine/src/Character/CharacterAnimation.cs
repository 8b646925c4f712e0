namespace Vulpine.Character
{
	//Animation values for every character.
	public enum CharacterAnimation
	{
		/// <summary>
		/// Null is the first member and so the default value (0), which an unassigned field of this
		/// type holds.
		/// </summary>
		Null,
		Stand,
		Walk,
		Run,
		Ascend,
		Descend,
		Attack,
		Technique,
		GetupFaceUp,
		GetupFaceDown,
		FallBack,
		/// <summary>
		/// Member spellings are used as they stand; renaming any member changes every reference and
		/// any text form of the value.
		/// </summary>
		FallFoward,
		WeaponStance,
		Damaged,
		FallenDamagedFaceDown,
		FallenDamagedFaceUp,
		CarriedFaceUp,
		CarriedFaceDown,
		AirDamaged,
		FallenFaceUp,
		FallenFaceDown,
        WallJump,
		LedgeClimb,
        LedgeDangle,
        Lift,
        Pickup,
        Throw,
		ThrowCarry,
		Defend,
		DefendRetreat,
		DefendHit,
		AirDefend,
		AirDefendHit,
        ClimbHorizontal,
        ClimbVertical,
        ClimbPoleVertical,
        ClimbPoleHorizontal,
        ClimbDangle,
        Swim,
        Float,
        SoftLanding,
        AttackLanding,
        StaggerForward,
        StaggerBack,
        TumbleForward,
        TumbleBack,
        SitLanding,
        FallBackHard,
        DodgeBack,
        Clashing,
        ThrownForward,
        ThrownBack,
        OnAlert,
        RollForward,
        Flying,
        Sliding,
        /// <summary>
        /// Members take sequential values from 0, so adding one in the middle shifts every later
        /// value.
        /// </summary>
        Preattack,
        PreattackMove
	}
}
