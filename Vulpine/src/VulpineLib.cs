/*
 * Declares a facing direction, where left aliases Left, and two delegate types.
 */
namespace Vulpine
{
    public enum Direct
    {
        Right,
        Left,
        left = Left
    }

    public delegate void EventHandler<TSender, TEventArgs>(TSender sender, TEventArgs e);
    public delegate void VoidEventHandler();
}
