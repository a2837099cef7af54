using Halfling.Geometry;
using Halfling.Timing;
using System;
using System.Collections.Generic;

namespace Halfling.Input
{
   /// <summary>
   /// A touch represents the area of a touch surface that is currently being touched by the finger/ presence of the user
   /// pointing device.  You can also listen for new touches on a touch surface by hooking the Moved event on
   /// ITouchSurface.  A touch may not actually represent a finger touching a surface since it could be a pointer
   /// object, like a cloth- or plastic-tipped wand that is being used to simulate a finger, or a mouse emulating
   /// on a desktop system without multitouch.
   /// 
   /// Touch surfaces whether the current touch is touching the surface or not.  You cannot disable touches arbitrarily,
   /// and the only way to turn them off is to wait for them to end.
   /// </summary>
   public abstract class Touch : IGenericInputDevice
   {
      /// <summary>
      /// An event that fires whenever the touch moves.  Note, multiple touches may fire off during a single poll if
      /// the device supports distinguishing them.  You should never attempt to execute game logic in the event handler
      /// since polling isn't guaranteed to render a new frame or anything, but this event is here if you track time
      /// separately from the game loop (because you draw while transitioning from one game state to the next): e.g => {
      /// yourTimer.Restart(); }.
      /// </summary>
      public abstract event EventHandler<TouchEventArgs> Moved;

      /// <summary>
      /// An event that fires whenever the touch stops touching the surface for whatever reason.  This also terminates
      /// the lifetime of this Touch instance.  Note, multiple touches may fire off during a single poll if
      /// the device supports distinguishing them.  You should never attempt to execute game logic in the event handler
      /// since polling isn't guaranteed to render a new frame or anything, but this event is here if you track time
      /// separately from the game loop (because you draw while transitioning from one game state to the next): e.g => {
      /// yourTimer.Restart(); }.
      /// </summary>
      public abstract event EventHandler<TouchEventArgs> Stopped;

      /// <summary>
      /// Gets the unique ID of the touch.  This is guaranteed to remain unchanged for the lifetime of the object, and a new
      /// object will be created if the same finger touches the screen again.  If the target device doesn't support
      /// distinguishing touches, this value will remain unchanged throughout the program.
      /// </summary>
      public abstract int UniqueID { get; }

      /// <summary>
      /// Gets whether the touch is currently touching the surface.  Touch instances are added to the TouchSurface.TouchedSurface
      /// list, and returned by enumerating that list, only while IsTouching is true.  Also, if a touch is detected before
      /// you hook the Moved event, it will still get fired, so you need to query touch surfaces every frame for currently
      /// touching objects.
      /// 
      /// Most Touch instances lifetime consists of having this value be true for a number of frames then false forever after.
      /// </summary>
      public abstract bool IsTouching { get; }

      /// <summary>
      /// Gets the position of the touch in screen coordinates.  If this touch was detected through querying TouchSurface.Touches and
      /// the touch is not in an active state, which is IsTouching is false, then this value should probably be ignored.
      /// </summary>
      public abstract IntVector2D Location { get; }

      /// <summary>
      /// Gets the position of the touch at the moment it was initially detected in screen coordinates.  If this touch was detected
      /// through querying TouchSurface.Touches and the touch is not in an active state, which is IsTouching is false, then this
      /// value is probably garbage, since it is based upon what Location would be if the touch were according to IsTouching still active.
      /// </summary>
      public abstract IntVector2D StartLocation { get; }

      /// <summary>
      /// Gets the velocity of the touch where each (X, Y) pair presents the number of pixels moved in the horizontal and vertical
      /// directions respectively.  If this touch was detected through querying TouchSurface.Touches and the touch is not in an active state,
      /// which is IsTouching is false, then this value should probably be ignored.
      /// </summary>
      public abstract IntVector2D Velocity { get; }

      /// <summary>
      /// Gets the (last) time the touch InitialPosition was set to Location.
      /// </summary>
      public abstract Time StartTime { get; }

      /// <summary>
      /// Gets a generic 2D analog that represents the touch location.  This function is guaranteed to never return null.
      /// 
      /// The generic analog returned by this function will stay up to date on changes to the touch location. Likewise,
      /// if the axis is retrived by this function and its state is modified directly, the location of this Touch
      /// will not be updated.
      /// </summary>
      public GenericAnalog2D GenericLocation
      {
         get
         {
            if(_genericLoc == null)
            {
               _genericLoc = new GenericAnalog2D(string.Format("Touch {0} Location", this.UniqueID));
               _genericLoc.UpdateState((Vector2D)Location);
            }

            return _genericLoc;
         }
      }

      /// <summary>
      /// Gets a generic 2D analog that represents the touch velocity.  This function is guaranteed to never return null.
      /// 
      /// The generic analog returned by this function will stay up to date on changes to the touch velocity. Likewise,
      /// if the axis is retrived by this function and its state is modified directly, the velocity of this Touch
      /// will not be updated.
      /// </summary>
      public GenericAnalog2D GenericVelocity
      {
         get
         {
            if(_genericVelocity == null)
            {
               _genericVelocity = new GenericAnalog2D(string.Format("Touch {0} Velocity", this.UniqueID));
               _genericVelocity.UpdateState((Vector2D)Velocity);
            }

            return _genericVelocity;
         }
      }

      /// <summary>
      /// Gets debug information on the touch, which currently just consists of its location.
      /// </summary>
      /// <returns>The string.</returns>
      public override string ToString()
      {
         return string.Format("{{ID={0},Location={1}}}", UniqueID, this.Location);
      }

      protected void UpdateGenericDevices()
      {
         if(_genericLoc != null)
            _genericLoc.UpdateState((Vector2D)Location);

         if(_genericVelocity != null)
            _genericVelocity.UpdateState((Vector2D)Velocity);
      }

      // Generic representations of the location and velocity.
      private GenericAnalog2D _genericLoc, _genericVelocity;

      IEnumerable<GenericButton> IGenericInputDevice.GetGenericButtons()
      {
         yield break;
      }

      IEnumerable<GenericAnalog> IGenericInputDevice.GetGenericAnalogs()
      {
         foreach(var n in ((IGenericInputDevice)this.GenericLocation).GetGenericAnalogs())
            yield return n;

         foreach(var n in ((IGenericInputDevice)this.GenericVelocity).GetGenericAnalogs())
            yield return n;
      }

      IEnumerable<GenericAnalog2D> IGenericInputDevice.GetGenericAnalog2Ds()
      {
         yield return GenericLocation;
         yield return GenericVelocity;
      }
   }
}
