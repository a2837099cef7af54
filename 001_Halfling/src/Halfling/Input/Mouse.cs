using Halfling.Geometry;
using System;
using System.Collections.Generic;

namespace Halfling.Input
{
   /// <summary>
   /// Implementations of this abstract base class represent hardware mice.  Inherited classes represent what you connect
   /// as a mouse to the game and what actually gets polled to give you an idea of button up/down states, movement deltas,
   /// mouse trapping, and cursor locations.  Unless you are creating a new platform, you should never need to
   /// create an instance of this class.
   /// </summary>
   public abstract class Mouse : IDisposable, IGenericInputDevice
   {
      /// <summary>
      /// Gets or sets the location of the mouse.
      /// </summary>
      public abstract IntVector2D Location { get; set; }

      /// <summary>
      /// Gets the amount the mouse has moved since the last poll.
      /// </summary>
      public abstract IntVector2D Velocity { get; }

      /// <summary>
      /// Gets the amount the mouse wheel has moved since the last poll.
      /// </summary>
      public abstract int WheelVelocity { get; }

      /// <summary>
      /// Gets the generic button version of the mouse button.
      /// </summary>
      /// <param name="b">The mouse button to get the generic button for.</param>
      /// <returns>The GenericButton.</returns>
      public GenericButton GetGenericButton(MouseButton b)
      {
         GenericButton ret;

         if(!_genericButtons.TryGetValue(b, out ret))
         {
            ret = new GenericButton(string.Format("Mouse {0}", b));
            ret.UpdateState(ButtonWasDown(b));
            ret.UpdateState(ButtonIsDown(b));
            _genericButtons.Add(b, ret);
         }

         return ret;
      }

      /// <summary>
      /// Gets a generic 2D analog that represents the mouse location.  This function is guaranteed to never return null.
      /// 
      /// The generic analog returned by this function will stay up to date on changes to the mouse location. Likewise,
      /// if the axis is retrived by this function and its state is modified directly, the location of this Mouse
      /// will not be updated.
      /// </summary>
      public GenericAnalog2D GenericLocation
      {
         get
         {
            if(_genericLoc == null)
            {
               _genericLoc = new GenericAnalog2D("Mouse Location");
               _genericLoc.UpdateState((Vector2D)Location);
            }

            return _genericLoc;
         }
      }

      /// <summary>
      /// Gets a generic 2D analog that represents the mouse velocity.  This function is guaranteed to never return null.
      /// 
      /// The generic analog returned by this function will stay up to date on changes to the mouse velocity. Likewise,
      /// if the axis is retrived by this function and its state is modified directly, the velocity of this Mouse
      /// will not be updated.
      /// </summary>
      public GenericAnalog2D GenericVelocity
      {
         get
         {
            if(_genericVelocity == null)
            {
               _genericVelocity = new GenericAnalog2D("Mouse Velocity");
               _genericVelocity.UpdateState((Vector2D)Velocity);
            }

            return _genericVelocity;
         }
      }

      /// <summary>
      /// Gets a generic analog that represents the mouse wheel velocity.  This function is guaranteed to never return null.
      /// 
      /// The generic analog returned by this function will stay up to date on changes to the wheel velocity. Likewise,
      /// if the axis is retrived by this function and its state is modified directly, the wheel velocity of this Mouse
      /// will not be updated.
      /// </summary>
      public GenericAnalog GenericWheelVelocity
      {
         get
         {
            if(_genericWheelPos == null)
            {
               _genericWheelPos = new GenericAnalog("Mouse RelativeWheelPos");
               _genericWheelPos.UpdateState(WheelVelocity);
            }

            return _genericWheelPos;
         }
      }

      /// <summary>
      /// Returns true if the mouse is disabled.
      /// </summary>
      public bool IsDisabled { get { return _disabledCount > 0; } }

      // Generic locations.
      private GenericAnalog2D _genericLoc, _genericVelocity;
      private GenericAnalog _genericWheelPos;

      /// <summary>
      /// Disables the mouse.  While disabled, it can't be polled or trapped.  Can be called reentrantly.
      /// </summary>
      /// <returns>An IDisposable that can be used to disable + enable the mouse using the using() statement.</returns>
      public MouseEnabler Disable()
      {
         _disabledCount++;
         return _enabler;
      }

      /// <summary>
      /// Enables the polling for the mouse.  Since there is no automated counting performed, don't call this more
      /// times that you called Disable().
      /// </summary>
      public void Enable()
      {
         _disabledCount--;
      }

      /// <summary>
      /// Polls the mouse.  Until the mouse is polled at least once, the mouse's button status and location cannot be
      /// exactly determined.  After each poll, velocity and delta wheel information is updated, and each button's
      /// down/up states are updated.
      /// 
      /// The mouse should be polled once per frame.
      /// </summary>
      public abstract void Poll();

      /// <summary>
      /// Gets whether the mouse button is currently down.
      /// </summary>
      /// <param name="b">The button to check.</param>
      /// <returns>True if the button is down.  False if the button is up.</returns>
      public abstract bool ButtonIsDown(MouseButton b);

      /// <summary>
      /// Gets whether the mouse button was down during last poll.
      /// </summary>
      /// <param name="b">The button to check.</param>
      /// <returns>True if the button was down during last poll.  False if the button was up.</returns>
      public abstract bool ButtonWasDown(MouseButton b);

      /// <summary>
      /// Gets whether the mouse button was just pressed during the last poll.  (Is pressed now, was not pressed last poll.)
      /// </summary>
      /// <param name="b">The button to check.</param>
      /// <returns>True if the button was just pressed during the last poll.</returns>
      public bool ButtonWasPressed(MouseButton b)
      {
         return ButtonIsDown(b) && !ButtonWasDown(b);
      }

      /// <summary>
      /// Gets whether the mouse button was just released during the last poll.  (Is not pressed now, was pressed last poll.)
      /// </summary>
      /// <param name="b">The button to check.</param>
      /// <returns>True if the button was just released during the last poll.</returns>
      public bool ButtonWasReleased(MouseButton b)
      {
         return !ButtonIsDown(b) && ButtonWasDown(b);
      }

      /// <summary>
      /// Traps the mouse inside the game's window (it cannot escape).
      /// </summary>
      public abstract void Trap();
      
      /// <summary>
      /// Traps the mouse to a particular portion of the client screen.
      /// </summary>
      /// <param name="area">The region to confine the mouse to, in client screen coordinates.</param>
      public abstract void Trap(IntRect area);

      /// <summary>
      /// Releases the mouse so that it can leave the game's window.
      /// </summary>
      public abstract void Untrap();

      /// <summary>
      /// Disposes of the mouse, but since the mouse doesn't hold native resources (it is not a terribly good implementation
      /// of the dispose pattern because of this), this function does nothing.
      /// </summary>
      public void Dispose()
      {
         Dispose(true);
      }

      /// <summary>
      /// Called on disposal.
      /// </summary>
      /// <param name="disposing">If true, then this function is being called from the Dispose() function.</param>
      protected virtual void Dispose(bool disposing) { }

      /// <summary>
      /// Gets debug info on the mouse including its location, button status, and whether it's trapped.  This is mostly
      /// useful for debugging playstation, which doesn't have a keyboard by nature (so you can't tab out and whatnot).
      /// </summary>
      /// <returns>The debug string.  \n are at the end, except for the empty string.</returns>
      public abstract string GetDebugText();

      /// <summary>
      /// Instructs the mouse to represent a specific button press for a specific button.  This is useful, for instance, to
      /// emulate right mouse presses with CTRL + Left.  This uses the state of the button at call time and it is up to
      /// the programmer to call it every poll, before each mouse poll.
      /// </summary>
      /// <param name="emulatedButton">The button that will be emulated (what game code will perceive as being pressed).</param>
      /// <param name="substituteButton">The button that is really being pressed.  ButtonIsDown(substituteButton) must return true.</param>
      /// <param name="kb">The keyboard to use when checking for key down/ up states.</param>
      /// <param name="exclusiveModifiers">If true, then the keyboard's current ExclusiveModifiers
      /// are triggered when they are down.  If false, then ExclusiveModifiers have no effect on this function.</param>
      /// <param name="keys">The keys to check to determine if emulation is required.  If this list is entered empty then
      /// the emulation will be performed depending only upon the button state (which may be an error-prone behavior).</param>
      public abstract void EmulateButtonWithKey(MouseButton emulatedButton, MouseButton substituteButton,
         Keyboard kb, bool exclusiveModifiers, params Key[] keys);

      /// <summary>
      /// Utility object that can be used to disable the mouse for some segment of code easily.  You get one of
      /// these from Mouse.Disable.  Using it with the using() statement enables the Mouse after the scope is closed.  Or use
      /// Dispose().
      /// </summary>
      public class MouseEnabler : IDisposable
      {
         /// <summary>
         /// Constructor.
         /// </summary>
         /// <param name="mouse">The mouse to enable.  Must not be null.</param>
         public MouseEnabler(Mouse mouse)
         {
            if(mouse == null)
               throw new ArgumentNullException("mouse");

            _mouse = mouse;
         }

         /// <summary>
         /// Enables the mouse.
         /// </summary>
         public void Dispose()
         {
            _mouse.Enable();
         }

         private readonly Mouse _mouse;
      }

      // Counter for tracking polling status.
      private int _disabledCount;
      // Enabler enables this mouse.
      private readonly MouseEnabler _enabler;
      // Mapping of buttons to GenericButton instances.
      private readonly Dictionary<MouseButton, GenericButton> _genericButtons = new Dictionary<MouseButton, GenericButton>();

      protected Mouse()
      {
         this._enabler = new MouseEnabler(this);
      }

      protected void UpdateGenericDevices()
      {
         foreach(var gk in _genericButtons)
         {
            var key = gk.Key;
            var gb = gk.Value;

            gb.UpdateState(ButtonIsDown(key));
         }

         if(_genericLoc != null)
            _genericLoc.UpdateState((Vector2D)Location);

         if(_genericVelocity != null)
            _genericVelocity.UpdateState((Vector2D)Velocity);

         if(_genericWheelPos != null)
            _genericWheelPos.UpdateState(WheelVelocity);
      }

      IEnumerable<GenericButton> IGenericInputDevice.GetGenericButtons()
      {
         yield return GetGenericButton(MouseButton.Left);
         yield return GetGenericButton(MouseButton.Right);
         yield return GetGenericButton(MouseButton.Middle);

         foreach(var b in ((IGenericInputDevice)this.GenericLocation).GetGenericButtons())
            yield return b;

         foreach(var b in ((IGenericInputDevice)this.GenericVelocity).GetGenericButtons())
            yield return b;

         foreach(var b in ((IGenericInputDevice)this.GenericWheelVelocity).GetGenericButtons())
            yield return b;
      }

      IEnumerable<GenericAnalog> IGenericInputDevice.GetGenericAnalogs()
      {
         yield return GenericWheelVelocity;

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
