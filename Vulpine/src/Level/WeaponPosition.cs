/*
 * Named weapon location that, like SpawnPosition, only adds a distinct type.
 */
using System;
using Microsoft.Xna.Framework;

namespace Vulpine.Level
{
    [Serializable()]
    public class WeaponPosition : LevelPosition
    {
        public WeaponPosition(Vector3 pos, string name) : base(pos, name)
        {
        }
        private WeaponPosition()
        {
        }
    }
}
