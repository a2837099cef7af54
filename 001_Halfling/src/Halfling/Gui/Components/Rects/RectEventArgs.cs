/*
 * Carries the new rectangle of a change and the previous one, which may be null.
 */
using System;

namespace Halfling.Gui.Components.Rects
{
	public class RectEventArgs : EventArgs
	{
		public Geometry.Rect NewRect { get; private set; }
		public Geometry.Rect? OldRect { get; private set; }

		public RectEventArgs(Geometry.Rect newRect, Geometry.Rect? oldRect)
		{
			this.NewRect = newRect;
			this.OldRect = oldRect;
		}
	}
}
