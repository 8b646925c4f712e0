using System;
using Microsoft.Xna.Framework;

namespace Vulpine
{
    /// <summary>
    /// A line doesn't have a position or orientation, i.e. it is not picked up as an object
    /// in space on its own. A Line is generally only used during algorithms that need to 
    /// calculate A to B concepts, such as the various Collision and Intersection methods.
    /// 
    /// A line is generally defined by a pair of Vector3 as P1 and P2, which represents the
    /// start and the end point of the line segment. The default is to be a line segment, but
    /// there is an option to be an infinite line, too.
    /// </summary>
    public struct Line
    {
        public Vector3 P1, P2;
        public Line(Vector3 a, Vector3 b)
        {
            this.P1 = a;
            this.P2 = b;
        }
        public Line(float ax, float ay, float az, float bx, float by, float bz)
        {
            this.P1 = new Vector3(ax, ay, az);
            this.P2 = new Vector3(bx, by, bz);
        }
        /// <summary>
        /// Direction matters here: reversed endpoints are not equal. SameLine ignores direction.
        /// </summary>
        public static bool operator ==(Line l1, Line l2)
        {
            return (l1.P1 == l2.P1 && l2.P2 == l1.P2);
        }
        public static bool operator !=(Line l1, Line l2)
        {
            return (l1.P1 != l2.P1 || l2.P2 != l1.P2);
        }
        /// <summary>
        /// The division is component-wise, applied to both endpoints.
        /// </summary>
        public static Line operator /(Line l, Vector3 v)
        {
            l.P1 /= v;
            l.P2 /= v;
            return l;
        }
        public static Line operator *(Line l, Vector3 v)
        {
            l.P1 *= v;
            l.P2 *= v;
            return l;
        }
        public float Length
        {
            get
            {
                return (P1 - P2).Length();
            }
        }
        public bool SameLine(Line ln)
        {
            return ((P2 == ln.P1 && P1 == ln.P2) || (P1 == ln.P1 && P2 == ln.P2));
        }
        public Vector3 Center
        {
            get
            {
                return (this.P1 + this.P2) / 2f;
            }
        }
        /// <summary>
        /// Moves P2 toward P1 by value. A negative value extends the segment; a value past the
        /// length flips P2 beyond P1.
        /// </summary>
        public void ContractP2(float value)
        {
            P2 += Data.Normalize(P1 - P2) * value;
        }
        /// <summary>
        /// Shortens the line by value at each end, 2*value in total.
        /// </summary>
        public void Contract(float value)
        {
            Vector3 norm = Data.Normalize(P1 - P2) * value;
            P2 += norm;
            P1 -= norm;
        }
        public Vector3 GetDirection()
        {
            return Data.Normalize
                (
                    P2 - P1
                );
        }
        public void Translate(Vector3 v)
        {
            P1 += v;
            P2 += v;
        }



        /// <summary> Find the point in this line that is closest to p,
        /// treating the line as segmented. </summary>
        public Vector3 NearestPoint(Vector3 p)
        {
            return NearestPoint(p, true);
        }
        /// <summary> Find the point in this line that is closest to p,
        /// treating the line as an infinitely long line.
        /// </summary>
        public Vector3 NearestPointUnsegmented(Vector3 p)
        {
            return NearestPoint(p, false);
        }
        private Vector3 NearestPoint(Vector3 p, bool segmented)
        {
            Vector3 AP = p - P1; // difference vector a_p - a
            Vector3 AB = P2 - P1; // difference vector ab - a

            // The length is taken before normalizing because the segment bounds compare the
            // projection against it.
            double magnitudeAB = AB.Length();
            AB = Data.Normalize(AB);

            // Cos(Theta) * |AP| = |AB|
            // where Theta is the angle between the line and the normal towards p from the line.
            // therefore...
            double ApA = Vector3.Dot(AB, AP);
            // AApA begins at the start point of the line, and is relative to the direction of the line
            // which is aligned with AB. So, this equation basically makes AApA, and the distance from
            // this position (the line, a) forms a normal to p.

                if (segmented)
                {
                    // Projections before P1 or beyond P2 clamp to the nearer endpoint. The
                    // unsegmented form skips this step and extends the line.
                    if (ApA < 0d)
                    {
                        // Past a, return a.
                        return P1;
                    }
                    else if (ApA > magnitudeAB)
                    {
                        // Past b, return b.
                        return P2;
                    }
                }
                // where the normalized line AB is scaled by the length of the normal to p, and
                // moves the direction distance from a towards b.
                AB *= (float)ApA;
                Vector3 ret = P1 + AB;
                return ret;
        }
    }
}
