/*
 * Callback for ground hits, carrying an untyped sender and the impact as a float.
 */
namespace Vulpine.Entity
{
    public delegate void HitGroundEventHandler(object sender, float impact);
}
