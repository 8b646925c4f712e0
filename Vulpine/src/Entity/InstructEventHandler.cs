/*
 * Callback pairing the character that raised it with an EventInstruction argument.
 */
namespace Vulpine.Entity
{
    public delegate void InstructEventHandler(Vulpine.Character.Character sender, EventInstruction e);
}
