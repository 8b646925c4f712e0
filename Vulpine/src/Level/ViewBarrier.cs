using System;
using Microsoft.Xna.Framework;
using Vulpine.Theater;
using Microsoft.Xna.Framework.Content;

namespace Vulpine.Level
{
    [Serializable()]
    public class ViewBarrierPoint : LevelPointBase
    {
        public bool IsOpen = false;

        public ViewBarrierPoint()
            : base()
        {
        }
        public ViewBarrierPoint(Vector3 pos)
            : base(pos)
        {
        }
    }

    [Serializable()]
    public class ViewBarrier : LevelRailBase<ViewBarrierPoint>
    {
        public ViewBarrier()
            : base()
        {
        }
        public ViewBarrier(Rail rail)
            : base(rail)
        {
        }
        /// <summary>
        /// Builds a barrier from a level rail's positions only; the rail's Radius and Type are
        /// dropped and every new point starts with IsOpen false.
        /// </summary>
        public static ViewBarrier From(LevelRail rail)
        {
            ViewBarrier barrier = new ViewBarrier();
            foreach (RailPoint point in rail.Points)
            {
                barrier.Points.Add(new ViewBarrierPoint(point.Position));
            }
            return barrier;
        }
        // this will be helpful to tell what visible lines are behind or in front of the player
        public bool InsideLineStrip(Vector3 p)
        {
            // step 3a (part 2): Cast a ray from p.X to the left - need to record each intersection
            int j = 0;
            double xIntersection;

            int polyCorners = this.Points.Count;
            // Throws if the barrier has no points. Starting from Points[0] and wrapping with i %
            // polyCorners closes the strip, so the last edge joins the final point back to the
            // first.
            Vector3 v = this.Points[0];

            // The loop runs polyCorners times, once per edge including the closing one; a single
            // point yields one zero-length edge that never counts.
            for (int i = 1; i <= polyCorners; i++)
            {
                Vector3 vt = this.Points[i % polyCorners];

                // step 3a - (only worry about intersections to the left of p.X, within p.Z)
                // step 3b - count intersections

                // If p.Z is within two points vertically
                if (p.Z > Math.Min(v.Z, vt.Z) && p.Z <= Math.Max(v.Z, vt.Z)
                    &&    // ..and p.X to the left of the rightmost 
                        p.X <= Math.Max(v.X, vt.X)
                    &&    // make sure the points aren't at the same height
                        v.Z != vt.Z)
                {
                    // Calculate x coord of "ray" cast
                    xIntersection = (p.Z - v.Z) * (vt.X - v.X) / (vt.Z - v.Z) + v.X;

                    // If the two points are parallel or intersection occurs at p.X
                    if (v.X == vt.X || p.X <= xIntersection)
                    {
                        j++;
                    }
                }

                v = vt;
            }

            // j is the number of times our "ray" intersected with a 
            // line touching this.

            // If j is odd, point is inside the line.
            if (j % 2 == 0)
            {
                return false;
            }

            return true;
        }
    }
}
