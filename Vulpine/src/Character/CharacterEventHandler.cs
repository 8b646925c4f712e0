/*
 * Callback signature for character events, passing only the Character that raised them.
 */
namespace Vulpine.Character
{
    public delegate void CharacterEventHandler(Character sender);
}
