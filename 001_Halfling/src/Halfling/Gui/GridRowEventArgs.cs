/*
 * Event data carrying a grid row index, set only by the constructor.
 */
using System;

namespace Halfling.Gui
{
    public class GridRowEventArgs : EventArgs
    {
        public int Row
        {
            get;
            private set;
        }


        public GridRowEventArgs(int row)
        {
            Row = row;
        }
    }
}
