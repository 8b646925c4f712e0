namespace Vulpine.Entity
{
    public enum EventInstructionActType
    {
        /// <summary>
        /// Technique is the default (0).
        /// </summary>
        Technique,
        ActionEvent,
        Instruction,
        Sleep,
        /// <summary>
        /// Names the callers use for the types above: GameTechnique's acts, GameEvents' prompted
        /// action events and its plain scripted jump.
        /// </summary>
        Normal = Technique,
        HardImpose = ActionEvent,
        SoftImpose = Instruction
    }
}
