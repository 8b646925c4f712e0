/*
 * Button identifiers with no explicit values, so A is 0 through Start at 6.
 */
namespace Vulpine.Input
{
    public enum ButtonID
    {
        A,
        B,
        X,
        Y,
        L,
        Z,
        Start
    }
}
