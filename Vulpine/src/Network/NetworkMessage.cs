/*
 * Static holder for one constant, DataMessageTypeCount, whose value is 10.
 */
namespace Vulpine.Network
{
    public static class NetworkMessage
    {
        public const int DataMessageTypeCount = 10;
    }
}
