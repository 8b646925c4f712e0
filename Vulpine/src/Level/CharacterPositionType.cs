using System.Xml.Serialization;

namespace Vulpine.Level
{
    //Character position types for setting character positions.
    public enum CharacterPositionType : byte
    {
        /// <summary>
        /// Byte-backed; Enemy is the default (0).
        /// </summary>
        Enemy,
        Actor
    }
}
