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
        AnnoyedAway
    }
}
