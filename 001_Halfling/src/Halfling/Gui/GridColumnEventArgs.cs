/*
 * Event data carrying a grid column index, set only by the constructor.
 */
using System;

namespace Halfling.Gui
{
    public class GridColumnEventArgs : EventArgs
    {
        public int Column
        {
            get;
            private set;
        }


        public GridColumnEventArgs(int col)
        {
            Column = col;
        }
    }
}
