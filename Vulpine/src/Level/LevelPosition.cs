/*
 * Named point in a level whose name is optional for content serialization. The protected
 * constructor leaves the name unset.
 */
using System;
using Microsoft.Xna.Framework;
using Vulpine.Theater;
using Microsoft.Xna.Framework.Content;

namespace Vulpine.Level
{
    [Serializable()]
    public class LevelPosition : LevelPointBase
    {
        [ContentSerializer(Optional=true)]
        public string Name;

        public LevelPosition(Vector3 pos, string name)
        {
            Name = name;
            Position = pos;
        }

        protected LevelPosition()
        {
        }
    }
}
