/*
 * Rail point that carries a radius next to its position, which the LevelRail constructor sets for
 * every point.
 */
using System; 
using Microsoft.Xna.Framework;
using Vulpine.Theater;

namespace Vulpine.Level
{
    [Serializable()]
    public class RailPoint : LevelPointBase
    {
        public float Radius;
        public RailPoint()
        {
        }
        public RailPoint(Vector3 v, float radius)
        : base(v)
        {
            Radius = radius;
        }
    }
}
