/*
 * Value type pairing a rectangle position with a generic type key and a visibility flag, all set
 * together by its constructor.
 */
#region

using Halfling.Geometry;
#endregion

namespace Halfling.Game.Maps
{
    #region NodeTile Struct

    /// <summary>
    /// TKey is restricted to value types, so Type can never be null.
    /// </summary>
    internal struct NodeTile<TKey>
        where TKey : struct
    {
        #region Constructors

        public NodeTile(Rect pos, TKey type, bool visible)
            : this()
        {
            Position = pos;
            Type = type;
            Visible = visible;
        }

        #endregion

        #region Fields

        public Rect Position;
        public TKey Type;
        public bool Visible;

        #endregion
    }

    #endregion
}
