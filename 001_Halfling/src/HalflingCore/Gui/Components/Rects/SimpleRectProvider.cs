/*
 * Holds a single screen rect and raises change events when it is assigned a different value.
 */
using System;
using Halfling.Geometry;

namespace Halfling.Gui.Components.Rects {
   public partial class SimpleRectProvider {

      public event EventHandler<RectEventArgs> ScreenRectChanged;
      public event EventHandler<RectEventArgs> ScreenRectLocationChanged;
      public event EventHandler<RectEventArgs> ScreenRectSizeChanged;

      public Rect ScreenRect {
         get { return _screenRect; }
         // Assigning an equal rect raises nothing. ScreenRectChanged fires on every real change,
         // while the location and size events fire only for the part that differs, so a move
         // without a resize skips ScreenRectSizeChanged.
         set {
            if (!value.Equals(_screenRect)) {
               Rect oldValue = _screenRect;
               _screenRect = value;
               ScreenRectChanged?.Invoke(_sender, new RectEventArgs(_screenRect, oldValue));
               if (!oldValue.Location.Equals(_screenRect.Location)) {
                  ScreenRectLocationChanged?.Invoke(_sender, new RectEventArgs(_screenRect, oldValue));
               }
               if (!oldValue.Size.Equals(_screenRect.Size)) {
                  ScreenRectSizeChanged?.Invoke(_sender, new RectEventArgs(_screenRect, oldValue));
               }
            }
         }
      }

      /// <summary>
      /// A null sender makes the events report this provider itself. The initial rect is stored
      /// without raising any event.
      /// </summary>
      public SimpleRectProvider(Rect screenRect, object sender) {
         _sender = sender ?? this;
         _screenRect = screenRect;
      }
   }
}
