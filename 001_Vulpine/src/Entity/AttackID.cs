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
        GroundAttack
    }
}
