using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Vulpine
{
    /// <summary>
    /// A series of vector3 points.
    /// </summary>
    [Serializable]
    public class Rail
    {
        /// <summary>
        /// Vector3 point holder.
        /// </summary>
        public List<Vector3> Points = new List<Vector3>();

        /// <summary>
        /// Safe to call on an empty list; it does nothing in that case.
        /// </summary>
        public void RemoveLast()
        {
            if (Points.Count > 0)
                Points.RemoveAt(Points.Count - 1);
        }
    }
}
