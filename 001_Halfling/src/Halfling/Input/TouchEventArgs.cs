using System;

namespace Halfling.Input
{
   /// <summary>
   /// An instance of TouchEventArgs encapsulates information about a new touch on a touch device surface.  Most
   /// notably, it lets you know what the touch represents.  You can use:
   /// 
   ///     TouchSurface.Moved += (o, e) => { ... }
   ///     TouchSurface.Stopped += (o, e) => { ... }
   ///     
   /// ... to listen to touch events that get fired off from the game loop whenever a touch moves or stops touching
   /// the surface.
   /// </summary>
   public class TouchEventArgs : EventArgs
   {
      /// <summary>
      /// Gets the touch that sparked the event being fired.
      /// </summary>
      public Touch Touch { get; private set; }

      /// <summary>
      /// Creates event arguments that indicate what touch touched the device surface.
      /// </summary>
      /// <param name="touch">The occurring touch.  Must not be null.</param>
      public TouchEventArgs(Touch touch)
      {
         this.Touch = touch;
      }
   }
}
