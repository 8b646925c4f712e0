/*
 * Response kinds, numbered in declaration order from Roll (0) to Jump (3).
 */
namespace Vulpine.Level
{
    public enum ActionEventResponse
    {
        Roll,
        JumpDodge,
        Dodge,
        Jump
    }
}
