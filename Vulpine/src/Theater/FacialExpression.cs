using System.Xml.Serialization;

namespace Vulpine.Theater
{
    public enum FacialExpression
    {
        /// <summary>
        /// Default (0) is the value of an unset expression and is distinct from Normal (1).
        /// </summary>
        Default,
        Normal,
        Happy,
        Sad,
        Mad,
        Shocked,
        Joyed,
        Annoyed,
        Whimper,
        AnnoyedAway,
        Calm,
        Neutral,
        Angry,
        Blank,
        FakeEmpathy,
        FakeShock,
        FakeHurt,
        FakeThreat,
        Eyes,
        SlightSmile,
        Eyes_BrowLooking,
        Grin,
        Teeth,
        WhiskerPull,
        Reluctant,
        Yawn,
        AngryBrow,
        /// <summary>
        /// Null is another name for Default (0), the value of an unset expression.
        /// </summary>
        Null = Default
    }
}
