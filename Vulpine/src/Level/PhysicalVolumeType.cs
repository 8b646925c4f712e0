/*
 * Physical volume kinds, with no explicit values: Wind is 0 and Water is 1.
 */
namespace Vulpine.Level
{
    public enum PhysicalVolumeType
    {
        Wind,
        Water
    }
}
