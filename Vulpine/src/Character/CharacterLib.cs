namespace Vulpine.Character
{
    /// <summary>
    /// Free is value 0, so an unset activation type is the always-active one.
    /// </summary>
    public enum BotActivationType
    {
        /// <summary>
        /// Always
        /// </summary>
        Free,
        /// <summary>
        /// Bot is only active the volume it was created in is crossed
        /// </summary>
        Barrier,
        /// <summary>
        /// Bot is only active if it is allowed to fight
        /// </summary>
        Event
    }

    /// <summary>
    /// Character's attachment functionality for the inner face mechanic
    /// </summary>
    public enum AttachFunc
    {
        /// <summary>
        /// None is value 0, so an unset attachment has no face function.
        /// </summary>
        None,
        /// <summary>
        /// The top of eyebrows (on the forehead)
        /// </summary>
        Brow,
        /// <summary>
        /// The eyebrow concealing the eye
        /// </summary>
        EyeBrow,
        /// <summary>
        /// The eyelid covering the eye - mounting causes wink
        /// </summary>
        Eyelid,
        /// <summary>
        /// The pupil of the eye - mounting causes the eye to become squinted
        /// </summary>
        Pupil,
        Mouth,
        InnerMouth,
        /// <summary>
        /// The lip concealing the inner mouth
        /// </summary>
        Lip,
        Chin
    }
}
