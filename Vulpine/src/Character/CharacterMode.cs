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
        Process,
        /// <summary>
        /// Set while a character is fainted or dead (GameCharacter.UpdateStates).
        /// </summary>
        Response,
        /// <summary>
        /// Its value is the special attack's key in AttackSet: GameIntelligence reads
        /// AttackSet[(int)CharacterMode.Special].SpiritCost.
        /// </summary>
        Special = (byte)Vulpine.Entity.AttackID.SpecialAttackA,
        Variety,
        AI,
        Ragdoll,
        Throw,
        Balanced,
        ForceFirst,
        Flight,
        /// <summary>
        /// Names the callers use for the modes above. Navigate (0) is the free-movement mode that
        /// ResetState, the end of an attack and climbing or swimming set.
        /// </summary>
        Standby = Navigate,
        Normal = Navigate,
        Standard = Navigate,
        Idle = Navigate,
        Standing = Navigate,
        Walk = Navigate,
        Real = Navigate,
        Controlled = Navigate,
        Attacking = Attack,
        Roll = Attack,
        Run = Attack,
        Technique3 = Technique,
        Rush = Technique,
        AttackCommand = Technique,
        Defense = Defend,
        Dodge = Defend,
        Struck = Defend,
        Gameset = Defend,
        Movement = Process,
        Wind = Process,
        Ledge = Process,
        Faint = Response
    }
}
