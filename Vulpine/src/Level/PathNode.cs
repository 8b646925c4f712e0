using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Vulpine.Mathematics;

namespace Vulpine.Level
{
    /// <summary>
    /// The AI navigation node.
    /// </summary>
    public class PathNode
    {
        /// <summary>
        /// The reference to the AI's index.
        /// </summary>
        public int Index;

        /// <summary>
        /// Get or set the connections to neighbouring nodes.
        /// </summary>
        public List<PathConnection> Connections;

        /// <summary>
        /// The points that represents the AI's location.
        /// </summary>
        public List<Line> Lines;

        /// <summary>
        /// Get or set the node's debuggin color.
        /// </summary>
        public Color IdentificationColor;

        public Cube Bound;

        /// <summary>
        /// Get the node's plane normal for vertical space comparison.
        /// </summary>
        public Vector3 PlaneNormal;

        /// <summary>
        /// Array path to the AI.
        /// </summary>
        public Vector3[] Array;

        /// <summary>
        /// Get the average of added points.
        /// </summary>
        public Vector3 Center;

        /// <summary>
        /// Create a new instance of the PathNode class.
        /// </summary>
        public PathNode()
        {
            Lines = new List<Line>();
            Connections = new List<PathConnection>();
            IdentificationColor = ColorHelp.RandomColor();
        }

        /// <summary>
        /// Add the lines of a level polygon to the node.
        /// </summary>
        /// <param name="poly">The polygon whose lines are added</param>
        public void AddPolygonLines(LevelPolygon poly)
        {
            // Two indices make one line, so an odd count drops the last index.
            int polyLines = poly.LineIndices.Count / 2;

            for (int i = 0; i < polyLines; i++)
                Lines.Add(poly.GetLine(i));
        }

        public void AddLine(Line line)
        {
            Lines.Add(line);
        }

        public void InsertLine(int index, Line line)
        {
            Lines.Insert(index, line);
        }

        public bool ContainsConnection(PathNode node)
        {
            return GetConnection(node) != null;
        }

        public bool ContainsConnection(PathNode node, int index)
        {
            foreach (var connection in Connections)
            {
                if (connection.Node == node && connection.LineIndices.Contains(index))
                    return true;
            }
            return false;
        }

        public PathConnection GetConnection(PathNode node)
        {
            foreach (var connection in Connections)
            {
                if (connection.Node == node)
                    return connection;
            }
            return null;
        }

        /// <summary>
        /// Merges by node: one connection per neighbour, and each line index is added only once.
        /// </summary>
        public void AddConnection(PathNode node, int index)
        {
            PathConnection connection = GetConnection(node);
            if (connection != null)
            {
                if (connection.LineIndices.Contains(index))
                    return;

                connection.AddIndex(index);
            }
            else
                Connections.Add(new PathConnection(node, index));
        }

        /// <summary>
        /// False as soon as the segment joining the midpoints of a line from each node misses the
        /// shared line in the horizontal plane; the shared line itself is skipped on either side.
        /// </summary>
        public static bool IsConnectionConvex(PathNode nodeA, PathNode nodeB, Line matchLine)
        {
            for (int i = 0; i < nodeA.Lines.Count; i++)
            {
                for (int j = 0; j < nodeB.Lines.Count; j++)
                {
                    if (nodeA.Lines[i].SameLine(matchLine) || nodeB.Lines[j].SameLine(matchLine)) continue;

                    Vector3 linePos = Vector3.Lerp(nodeA.Lines[i].P1, nodeA.Lines[i].P2, .5f);
                    Vector3 linePos2 = Vector3.Lerp(nodeB.Lines[j].P1, nodeB.Lines[j].P2, .5f);

                    if (Collide.LineIntersectionHorizontal2D(matchLine, new Line(linePos, linePos2)) == null)
                    {
                        ColorHelp.RandomColor();
                        return false;
                    }

                }
            }

            return true;
        }

        /// <summary>
        /// Index of the pair with the smallest key, the first one on a tie; null for an empty list.
        /// </summary>
        static int? GetLowest(List<KeyValuePair<float, Vector3>> points)
        {
            int? lowest = null;

            for (int i = 0; i < points.Count; i++)
            {
                if (lowest == null) lowest = i;
                else
                {
                    KeyValuePair<float, Vector3> kvp = points[i];
                    if (kvp.Key < points[lowest.Value].Key)
                        lowest = i;
                }
            }

            return lowest;
        }

        /// <summary>
        /// Uses the horizontal 2D test, so height differences between the lines are ignored.
        /// </summary>
        public static bool IsLineCrossingNode(PathNode node, Line line)
        {
            foreach (Line nodeLine in node.Lines)
            {
                if (Collide.LineIntersectionHorizontal2D(nodeLine, line) != null)
                    return true;
            }

            return false;
        }
    }
}
