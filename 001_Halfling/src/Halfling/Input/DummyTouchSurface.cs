using System.Collections.Generic;

namespace Halfling.Input
{
   /// <summary>
   /// Implementation of a TouchSurface that does nothing; it has no touches, events never fire, and polling does
   /// nothing.  Useful for games that do not actually support a touch input device.  You give a game
   /// a touch surface using IGameBase.TouchSurface.
   /// </summary>
   public class DummyTouchSurface : TouchSurface
   {
      /// <summary>
      /// Gets the touches on this surface, which is always exactly no touches.
      /// </summary>
      public override IEnumerable<Touch> Touches { get { yield break; } }

      /// <summary>
      /// Gets the number of touches on this surface, which is always 0.
      /// </summary>
      public override int TouchCount { get { return 0; } }

      /// <summary>
      /// Does nothing.
      /// </summary>
      public override void Poll() {}

      /// <summary>
      /// Returns a string with a brief debug message.
      /// </summary>
      /// <returns>{TypeName}\n</returns>
      public override string GetDebugText()
      {
         return string.Format("{0}\n", this.GetType().Name);
      }
   }
}
