/*
 * Records that a path node is reachable through one or more of that node's lines, stored as
 * indices into Node.Lines, and finds the closest point on those lines.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Vulpine.Mathematics;

namespace Vulpine.Level
{
    public class PathConnection
    {
        public PathNode Node;
        public int[] LineIndices;

        public PathConnection(PathNode node, int lineIndex)
        {
            Node = node;
            LineIndices = new int[] { lineIndex };
        }

        /// <summary>
        /// Rebuilds the array one element larger each call; PathNode.AddConnection skips indices
        /// already present before calling it.
        /// </summary>
        public void AddIndex(int index)
        {
            List<int> indices = new List<int>(LineIndices);
            indices.Add(index);

            LineIndices = indices.ToArray();
        }

        /// <summary>
        /// Starts from the first index, so LineIndices must hold at least one entry, and keeps a
        /// later line only when strictly nearer, so ties stay with the earlier index.
        /// </summary>
        public Vector3 NearestPoint(Vector3 pos, out int lineIndex)
        {
            lineIndex = LineIndices[0];

            Vector3 result = Node.Lines[lineIndex].NearestPoint(pos);
            float distance = Vector3.Distance(pos, result);

            for (int i = 1; i < LineIndices.Length; i++)
			{
                Vector3 testResult = Node.Lines[LineIndices[i]].NearestPoint(pos);
                float testDistance = Vector3.Distance(pos, testResult);

                if (testDistance < distance)
                {
                    distance = testDistance;
                    result = testResult;
                    lineIndex = LineIndices[i];
                }
			}

            return result;
        }
    }
}
