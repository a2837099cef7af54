/*
 * Pairs a node of any type with a float distance. Both are readonly, set once in the constructor.
 */
namespace Halfling.Pathfinding {
    public struct NodeDistancePair<TNode> {

        #region Public Data

        public readonly TNode Node;
        public readonly float Distance;

        #endregion
        #region Constructors

        public NodeDistancePair(TNode node, float distance) {
            Node = node;
            Distance = distance;
        }

        #endregion
    }
}
