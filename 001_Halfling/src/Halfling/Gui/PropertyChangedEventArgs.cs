/*
 * Event data carrying a PropertyChangedSource value for a property change, set only by the
 * constructor.
 */
using System;

namespace Halfling.Gui
{
	public class PropertyChangedEventArgs : EventArgs
    {
        public PropertyChangedSource Source
        {
            get;
            private set;
        }


		public PropertyChangedEventArgs(PropertyChangedSource source)
        {
            Source = source;
		}
	}
}
