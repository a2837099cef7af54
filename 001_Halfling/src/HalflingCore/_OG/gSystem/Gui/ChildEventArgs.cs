/*
 * Event data that carries one child GUI element, typed by the generic parameter and read-only
 * after construction.
 */
using System;

namespace Halfling.Gui
{
    public class ChildEventArgs<TChild> : EventArgs
        where TChild : IGui
    {
        public TChild Child
        {
            get;
            private set;
        }


        public ChildEventArgs(TChild child)
        {
            Child = child;
        }
    }
}
