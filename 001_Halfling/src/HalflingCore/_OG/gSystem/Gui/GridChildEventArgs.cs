/*
 * Child event data that also records the grid column and row where the child sits, for children
 * that can be arranged.
 */
namespace Halfling.Gui
{
    public class GridChildEventArgs<TChild> : ChildEventArgs<TChild>
        where TChild : IGui, IArrangeable
    {
        public int Column
        {
            get;
            private set;
        }
        public int Row
        {
            get;
            private set;
        }


        public GridChildEventArgs(TChild child, int col, int row)
            : base(child)
        {
            Column = col;
            Row = row;
        }
    }
}
