/*
 * Carries the rect after a change and, optionally, the rect before it.
 */
using System;
using Halfling.Geometry;

namespace Halfling.Gui.Components.Rects {
   public partial class RectEventArgs : EventArgs {
      public RectEventArgs(Rect newRect, Rect? oldRect) {
         NewRect = newRect;
         OldRect = oldRect;
      }
   }

}
