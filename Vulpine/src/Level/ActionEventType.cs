/*
 * Action event kinds, numbered from Command (0) through SneakPush (3) in order.
 */
namespace Vulpine.Level
{
    public enum ActionEventType
    {
        Command,
        SneakAttack,
        Balance,
        SneakPush
    }
}
