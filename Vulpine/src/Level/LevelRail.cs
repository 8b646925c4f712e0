using System;
using System.Collections.Generic;
using Vulpine.Theater;
using Microsoft.Xna.Framework;

namespace Vulpine.Level
{
    /// <summary>
    /// A LevelRail is a collection of Vector3 used to define a form/path within a level.
    /// </summary>
    [Serializable()]
    public class LevelRail : LevelRailBase<RailPoint>
    { 
        public LevelRailType Type;

        /// <summary>
        /// Rails built without a type default to LevelRailType.Pole.
        /// </summary>
        public LevelRail(Rail rail, float radius)
            : this(rail, radius, LevelRailType.Pole)
        {
        }
        public LevelRail(Rail rail, float radius, LevelRailType type)
        {
            Type = type;

            // Every point on the rail gets the same radius.
            this.Points = new List<RailPoint>(rail.Points.Count);

            for (int i = 0; i < rail.Points.Count; i++)
            {
                this.Points.Add(new RailPoint(rail.Points[i], radius));
            }
        }

        
        /// <summary>
        /// The parameterless constructor is kept private, so outside code must supply a source rail
        /// and radius.
        /// </summary>
        private LevelRail(){}
    }
}
