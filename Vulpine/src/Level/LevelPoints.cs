/*
 * Level geometry built from ordered points. LevelPointBase wraps a Vector3 with a selection flag.
 * LevelRailBase<T> keeps a list of such points as a polyline, where each consecutive pair forms a
 * segment. The rail can measure the polyline, sample a point at a fraction of its length, find the
 * nearest point on any segment, and export it as point arrays, Line arrays or line-list pairs.
 * MovingPath and CommandRoute fix the point type, and CommandRoute copies its positions from a
 * Rail.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Vulpine.Level
{
    [Serializable]
    public class LevelPointBase
    {
        /// <summary>
        /// Left out of XNA content serialization. SetSelection on a rail sets it for every point.
        /// </summary>
        [Microsoft.Xna.Framework.Content.ContentSerializerIgnore]
        public bool IsSelected;
        public Vector3 Position;

        public LevelPointBase()
        {

        }
        public LevelPointBase(Vector3 v)
        {
            Position = v;
        }
        public float X
        {
            get
            {
                return Position.X;
            }
        }
        public float Y
        {
            get
            {
                return Position.Y;
            }
        }
        public float Z
        {
            get
            {
                return Position.Z;
            }
        }

        /// <summary>
        /// Lets a point be passed wherever a Vector3 is expected. A null point throws here.
        /// </summary>
        public static implicit operator Vector3(LevelPointBase point)
        {
            return point.Position;
        }
    }

    [Serializable]
    public class CommandPoint : LevelPointBase
    {
        public CommandPoint()
        {

        }
        public CommandPoint(Vector3 v)
        {
            Position = v;
        }
    }

    /// <summary>
    /// The new() constraint is what lets the Rail constructor create points of type T.
    /// </summary>
    [Serializable]
    public class LevelRailBase<T> where T : LevelPointBase, new()
    {
        public List<T> Points;

        public LevelRailBase()
        {
            Points = new List<T>();
        }
        public LevelRailBase(Rail rail)
        {
            Points = new List<T>(rail.Points.Count);
            for (int i = 0; i < rail.Points.Count; i++)
            {
                var p = new T();
                p.Position = rail.Points[i];
                Points.Add(p);
            }
        }

        [Microsoft.Xna.Framework.Content.ContentSerializerIgnore]
        public T LastPoint
        {
            get
            {
                if (Points.Count >= 1)
                    return Points[Points.Count - 1];

                return default(T);
            }
        }
        [Microsoft.Xna.Framework.Content.ContentSerializerIgnore]
        public T FirstPoint
        {
            get
            {
                if (Points.Count >= 1)
                    return Points[0];
                return default(T);
            }
        }


        public Line GetLine(int pointIndex)
        {
            // Segment i runs from Points[i] to Points[i + 1], so valid indexes are 0 through
            // LastLineIndex.
            return new Line(Points[pointIndex].Position, Points[pointIndex + 1].Position);
        }
        public int LastLineIndex
        {
            get
            {
                // Example: 3 points give 1, meaning segments 0 and 1. Fewer than two points give a
                // negative value.
                return Points.Count - 2;
            }
        }
        public float GetPathLength()
        {
            // Sums the segment lengths. The result is 0 for fewer than two points.
            float r = 0;
            for (int i = 0; i + 1 < Points.Count; i++)
            {
                r += Vector3.Distance(Points[i].Position, Points[i + 1]);
            }
            return r;
        }
        public Vector3 Evaluate(float percent)
        {
            // Example: points (0,0,0), (10,0,0), (10,5,0) have length 15. At percent 0.8 the
            // target distance is 12. The first segment uses 10, and the remaining 2 falls in the
            // second segment of length 5, with Data.Percentage(2, 5) giving the amount to
            // interpolate.
            float distance = GetPathLength() * MathHelper.Clamp(percent, 0, 1);
            for (int i = 0; i + 1 < Points.Count; i++)
            {
                var dist = Vector3.Distance(Points[i].Position, Points[i + 1]);
                if (distance <= dist)
                {
                    return
                        Vector3.Lerp(Points[i].Position, Points[i + 1].Position, Data.Percentage(distance, dist));
                }
                else
                {
                    distance -= dist;
                }

            }
            // Covers a distance left over after the last segment and rails with a single point.
            // With no points this indexing throws.
            return Points[Points.Count - 1];
        }
        public Vector3 NearestPoint(Vector3 pos)
        {
            int i;
            return NearestPoint(pos, out i);
        }
        /// <summary>
        /// index receives the segment that holds the closest point. The strict &lt; keeps the
        /// earlier segment on ties. With fewer than two points, pos comes back unchanged and index
        /// is 0.
        /// </summary>
        public Vector3 NearestPoint(Vector3 pos, out int index)
        {
            Vector3 result = pos;
            float? dist = null;
            index = 0;

            for (int i = 0; i + 1 < Points.Count; i++)
            {
                var l = new Line(Points[i], Points[i + 1]);
                var p = l.NearestPoint(pos);
                var d = Vector3.Distance(pos, p);

                if (dist == null || d < dist)
                {
                    // Closest point.
                    dist = d;
                    result = p;
                    index = i;
                }
            }

            return result;
        }
        public Vector3 NearestPoint(Vector3 pos, Vector3 multiply)
        {
            var result = pos;
            float? dist = null;

            for (int i = 0; i + 1 < Points.Count; i++)
            {
                var l = new Line(Points[i], Points[i + 1]);
                var p = l.NearestPoint(pos);
                // multiply scales each candidate only for the distance test. The unscaled point is
                // what gets returned.
                var d = Vector3.Distance(pos, p * multiply);

                if (dist == null || d < dist)
                {
                    // Closest point.
                    dist = d;
                    result = p;
                }
            }

            return result;
        }



        public Line[] GetLines()
        {
            // The array has one Line per segment. An empty list makes the size negative, which
            // throws.
            var r = new Line[Points.Count - 1];
            for (int i = 0; i < r.Length; i++)
            {
                r[i] = this.GetLine(i);
            }
            return r;
        }
        public void SetSelection(bool isSelected)
        {
            foreach (var item in Points)
            {
                item.IsSelected = isSelected;
            }
        }

        public Vector3[] ToArray()
        {
            var ret = new Vector3[Points.Count];

            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = Points[i].Position;
            }
            return ret;
        }
        public Vector3[] ToLineList()
        {
            // Each segment writes both of its endpoints, so interior points appear twice. Example:
            // 3 points give 4 entries.
            var ret = new Vector3[(Points.Count - 1) * 2];

            for (int i = 0; i + 1 < Points.Count; i++)
            {
                ret[i * 2] = Points[i].Position;
                ret[i * 2 + 1] = Points[i + 1].Position;
            }

            return ret;
        }
    }

    [Serializable]
    public class MovingPathPoint : LevelPointBase
    {
        /// <summary>
        /// The Vector3 constructor sets this to 1, while the parameterless one leaves it at 0.
        /// </summary>
        public float Weight;

        public MovingPathPoint()
        {

        }
        public MovingPathPoint(Vector3 v)
        {
            Position = v;
            Weight = 1;
        }
    }

    [Serializable]
    public class MovingPath : LevelRailBase<MovingPathPoint>
    {
        public MovingPath()
        {

        }
    }

    [Serializable]
    public class CommandRoute : LevelRailBase<CommandPoint>
    {
        public CommandRoute(Rail path)
        {
            // The base constructor has already created an empty list, which is replaced here by
            // one sized to the Rail.
            this.Points = new List<CommandPoint>(path.Points.Count);
            for (int i = 0; i < path.Points.Count; i++)
            {
                this.Points.Add(new CommandPoint(path.Points[i]));
            }
        }
        private CommandRoute()
        {

        }
    }
}
