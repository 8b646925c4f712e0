namespace Vulpine.Animation
{
    using System;

    /// <summary>
    /// Face expression type
    /// </summary>
    [Serializable]
    public enum ExpressionType
    {
        /// <summary>
        /// Normal is value 0, so it is the default of an unset field.
        /// </summary>
        Normal,
        Sad,
        Mad,
        Happy,
        Frown,
        Smile,
        Glad = Happy
    }
    /// <summary>
    /// Pupil direction of eye parts
    /// </summary>
    public enum PupilDirect
    {
        /// <summary>
        /// Pupil direction is selected depending on the eye's direction of attachment
        /// </summary>
        Auto,
        BottomForward,
        BottomBack,
        BottomCenter,
        TopForward,
        TopBack,
        TopCenter,
        Center,
        /// <summary>
        /// Expression.GetPupilCoord gives no offset for None and throws for Right and SlightLeft.
        /// </summary>
        None,
        Right,
        SlightLeft
    }
    [Serializable]
    public enum FrameAttackStage
    {
        /// <summary>
        /// None is value 0, so an unset stage has no attack phase.
        /// </summary>
        None,
        Windup,
        Strike,
        Lag
    }
}
