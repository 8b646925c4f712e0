/*
 * Named level position for a character, with a type and a stats string. Its hiding position is
 * kept both as a nullable that content serialization ignores and as a plain vector with a null
 * flag.
 */
using System;
using Microsoft.Xna.Framework;
using Vulpine.Theater;
using Microsoft.Xna.Framework.Content;

namespace Vulpine.Level
{
    [Serializable()]
    public class CharacterPosition : LevelPosition
    {
        public CharacterPositionType Type;
        [ContentSerializerIgnore()]
        public Vector3? HidingPosition;

        public Vector3 HidingPositionX;
        public bool IsHidingPositionNull;
        public string StatsData;

        public CharacterPosition(Vector3 pos, string name, string stats, CharacterPositionType type) 
            : base(pos, name)
        {
            StatsData = stats;
            Type = type;
        }

        private CharacterPosition()
        {
        }
    }
}
