/*
 * Links a path node to the Pathway it was reached from, with the link position and connecting line
 * ID, so following Parent walks back along the chain.
 */
using Microsoft.Xna.Framework;

namespace Vulpine.Level
{
    public class Pathway
    {
        public Vector3 Position;
        public Pathway Parent;
        public PathNode Node;

        public int MoveDistance;
        public int TargetDistance;

        public int ConnectionID;
        /// <summary>
        /// Sums both distances, e.g. MoveDistance 4 and TargetDistance 6 give 10.
        /// </summary>
        public int Cost { get { return MoveDistance + TargetDistance; } }

        public bool IsClosed;

        public Pathway(PathNode node, int connectedLineID, Pathway parent, Vector3 linkPos)
        {
            Node = node;
            Parent = parent;
            Position = linkPos;
            ConnectionID = connectedLineID;
        }
    }
}
