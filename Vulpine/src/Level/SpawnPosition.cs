/*
 * Named spawn location in a level that adds nothing to LevelPosition beyond its own type.
 */
using System;
using Microsoft.Xna.Framework;
using Vulpine.Theater;
using Microsoft.Xna.Framework.Content;

namespace Vulpine.Level
{
    [Serializable()]
    public class SpawnPosition : LevelPosition
    {
        public SpawnPosition(Vector3 pos, string name) : base(pos, name)
        {
        }
        private SpawnPosition()
        {
        }
    }
}
