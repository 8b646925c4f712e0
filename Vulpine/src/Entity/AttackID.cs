namespace Vulpine.Entity
{
    /// <summary>
    /// Attack identifier for determining exact attack type being performed and 
    /// magnitudes of displacement as a result of said attack.
    /// </summary>
    public enum AttackID
    {
        /// <summary>
        /// Values run from 0 for WeakAttackA to 22 for GroundAttack in declaration order.
        /// </summary>
        WeakAttackA,
        WeakAttackB,
        WeakAttackC,
        NormalAttack,
        NormalAttackB,
        StrongAttackA,
        StrongAttackB,
        SpecialAttackA,
        SpecialAttackB,
        /// <summary>
        /// Weapon, carry and air variants follow the unarmed attacks, so adding an unarmed attack
        /// shifts all of their values.
        /// </summary>
        WeaponWeakAttackA,
        WeaponWeakAttackB,
        WeaponWeakAttackC,
        WeaponNormalAttack,
        WeaponStrongAttack,
        CarryWeakAttack,
        CarryNormalAttack,
        CarryStrongAttack,
        CarryAirAttack,
        AirWeakAttack,
        AirNormalAttack,
        AirStrongAttack,
        AirWeaponNormalAttack,
        GroundAttack,
        /// <summary>
        /// Names of the attacks GameStats registers, one for each member above in category and tier
        /// order. These and the names after them are other names for the members above and share
        /// their values, so the keys still run from 0 to 22.
        /// </summary>
        LightHook = WeakAttackA,
        KickLowSide = WeakAttackB,
        KickSoccer = WeakAttackC,
        LungingPunch = NormalAttack,
        KickHopping = NormalAttackB,
        KickSpinning = StrongAttackA,
        KickOverhead = StrongAttackB,
        KickHurricane = SpecialAttackA,
        KickKnee = SpecialAttackB,
        SlashBasic = WeaponWeakAttackA,
        SlashUpward = WeaponWeakAttackB,
        SlashDownward = WeaponWeakAttackC,
        SlashBack = WeaponNormalAttack,
        SlashCrescent = WeaponStrongAttack,
        KickStraightSide = CarryWeakAttack,
        Bash = CarryNormalAttack,
        CarryWhirlAttack = CarryStrongAttack,
        KickDownward = CarryAirAttack,
        LightHookAir = AirWeakAttack,
        KickDirectAir = AirNormalAttack,
        KickWhirlAir = AirStrongAttack,
        SlashDirectAir = AirWeaponNormalAttack,
        KickLowSideAir = GroundAttack,
        /// <summary>
        /// Names of the attacks the controls command, by button, hold, weapon and carry.
        /// </summary>
        LightXHold = WeakAttackA,
        Chop = NormalAttack,
        StrongXHold = StrongAttackA,
        StrongXForward = StrongAttackB,
        CommonRoutine01 = SpecialAttackA,
        CommonRoutine02 = SpecialAttackB,
        Swing = WeaponWeakAttackA,
        Noop = WeaponNormalAttack,
        Stab = WeaponStrongAttack,
        StabHold = CarryWeakAttack,
        Clash = CarryNormalAttack,
        Throw = CarryStrongAttack,
        Divingdown = CarryAirAttack,
        hkick = AirNormalAttack,
        vkick = AirStrongAttack,
        PogoStick = AirWeaponNormalAttack,
        BellyFlop = GroundAttack,
        /// <summary>
        /// Names the attack statistics and the tutorial test for: the basic combo's three hits, the
        /// standard air attack, the tutorial opponent's attacks and Felix's special and signature
        /// attacks.
        /// </summary>
        BasicB = WeakAttackA,
        BasicB2 = WeakAttackB,
        BasicCFinish = WeakAttackC,
        BasicAirB = AirNormalAttack,
        CloseOnTargetA = WeakAttackA,
        FarOnTargetC = AirNormalAttack,
        UnarmedGroundSpecial = SpecialAttackB,
        UnarmedGroundSignature = SpecialAttackA
    }
}
