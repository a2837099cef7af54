/*
 * Event data carrying an ISelectable object for selection events, set only by the constructor.
 */
using System;

namespace Halfling.Gui
{
    public class SelectionEventArgs : EventArgs
    {
        public ISelectable Object
        {
            get;
            private set;
        }


        public SelectionEventArgs(ISelectable obj)
        {
            Object = obj;
        }
    }
}
