namespace Vulpine.Entity
{
    public enum EventInstructionActType
    {
        /// <summary>
        /// Technique is the default (0).
        /// </summary>
        Technique,
        ActionEvent,
        Instruction
    }
}
