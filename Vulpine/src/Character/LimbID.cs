namespace Vulpine.Character
{
    /// <summary>
    /// Indexes into Character.Limbs. The torso is the root limb, which comes first in the list.
    /// </summary>
    public enum LimbID
    {
        Torso = 0
    }
}
