/*
 * Defines a camera point that holds a view position, a viewing direction and a fixed flag, and a
 * rail built from such points. The rail is made from a Rail's points. It can return the point
 * positions as an array, or project any position onto its path of straight segments.
 */
using System;
using Microsoft.Xna.Framework;
using Vulpine.Theater;
using System.Collections.Generic;

namespace Vulpine.Level
{
    [Serializable()]
    public class CameraPoint : LevelPointBase
    {
        /// <summary>
        /// This is the viewing direction.
        /// </summary>
        public Vector3 Direction;

        /// <summary>
        /// This is the vector the camera is directed at.
        /// </summary>
        public Vector3 ViewPosition;

        /// <summary>
        /// Whether the camera can move or not.
        /// </summary>
        public bool IsFixed;

        public CameraPoint()
            : base()
        {
        }
        /// <summary>
        /// With only a position, the point looks at its own position and faces Vector3.Forward. The
        /// two-vector form also uses the position as the view position.
        /// </summary>
        public CameraPoint(Vector3 pos)
            : this(pos, pos, Vector3.Forward)
        {
        }
        public CameraPoint(Vector3 pos, Vector3 dir)
            : this(pos, pos, dir)
        {
        }
        public CameraPoint(Vector3 pos, Vector3 viewPos, Vector3 dir)
            : base(pos)
        {
            ViewPosition = viewPos;
            Direction = dir;
        }
    }

    [Serializable()]
    public class CameraRail : LevelRailBase<CameraPoint>
    {
        /// <summary>
        /// Each rail point becomes a CameraPoint through the position-only constructor, so it looks
        /// at itself and faces Forward.
        /// </summary>
        public CameraRail(Rail rail)
            : base()
        {
            this.Points = new List<CameraPoint>(rail.Points.Count);

            for (int i = 0; i < rail.Points.Count; i++)
            {
                this.Points.Add(new CameraPoint(rail.Points[i]));
            }
        }
        public static Vector3[] ToArray(List<CameraPoint> points)
        {
            Vector3[] ret = new Vector3[points.Count];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i]= points[i].Position;
            }
            return ret;
        }
        /// <summary>
        /// Projects pos onto each segment between consecutive points and keeps the closest result.
        /// index is the first point of that segment, and ties keep the earlier segment. With fewer
        /// than two points it returns pos with index 0. Example: for points
        /// (0,0,0),(10,0,0),(10,0,10) and pos (5,0,3), the projections are (5,0,0) at distance 3
        /// and (10,0,3) at distance 5, so it returns (5,0,0) with index 0.
        /// </summary>
        public Vector3 NearestPoint(Vector3 pos, out int index)
        {
            Vector3 res = pos;
            float? len = null;
            index = 0;
            for (int i = 0; i + 1 < this.Points.Count; )
            {
                Line l = new Line(Points[  i  ],
                                  Points[i+1]);

                Vector3 np = l.NearestPoint(pos);
                float n = Vector3.Distance(pos, np);
                if (!len.HasValue || n < len.Value)
                {
                    len = n;
                    res = np;
                    index = i;
                }
                i = i + 1;
            }
            return res;
        }
    }
}
