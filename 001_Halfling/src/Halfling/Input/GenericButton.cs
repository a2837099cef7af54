using System;
using System.Collections.Generic;

namespace Halfling.Input
{
   /// <summary>
   /// Represents a generic input device that is a button.
   /// </summary>
   public class GenericButton : IGenericInputDevice
   {
      /// <summary>
      /// Gets the name of the button.  This can be null.
      /// </summary>
      public string Name { get; private set; }

      /// <summary>
      /// Gets whether the button is currently down.
      /// </summary>
      public bool IsDown { get; private set; }

      /// <summary>
      /// Gets whether the button was down during the last poll.
      /// </summary>
      public bool WasDown { get; private set; }

      /// <summary>
      /// Gets whether the button was just pressed.
      /// </summary>
      public bool WasPressed { get { return IsDown && !WasDown; } }

      /// <summary>
      /// Gets whether the button was just released.
      /// </summary>
      public bool WasReleased { get { return !IsDown && WasDown; } }

      /// <summary>
      /// An event that fires when the button becomes pressed.
      /// </summary>
      public event EventHandler<EventArgs> Pressed;

      /// <summary>
      /// An event that fires when the button becomes released.
      /// </summary>
      public event EventHandler<EventArgs> Released;

      /// <summary>
      /// Constructor.  Creates a new button with no name.
      /// </summary>
      public GenericButton() : this(null) { }

      /// <summary>
      /// Constructor.  Creates a new button with the specified name.
      /// </summary>
      /// <param name="name">The button's name, which may be null.</param>
      public GenericButton(string name)
      {
         this.Name = name;
      }

      /// <summary>
      /// Gets a string describing the button.  This consists of the name and the current and previous states.
      /// </summary>
      /// <returns>The string.</returns>
      public override string ToString()
      {
         return string.Format("{{{0}:{1},{2}}}", Name ?? base.ToString(), IsDown, WasDown);
      }

      /// <summary>
      /// Updates the state of the button and fires events, if necessary.  Events fire if WasPressed is true or WasReleased
      /// is true after isDown is set.
      /// </summary>
      /// <param name="isDown">Whether the button is depressed.</param>
      protected internal void UpdateState(bool isDown)
      {
         this.WasDown = this.IsDown;
         this.IsDown = isDown;

         if(WasPressed && Pressed != null)
            Pressed(this, EventArgs.Empty);

         if(WasReleased && Released != null)
            Released(this, EventArgs.Empty);
      }

      /// <summary>
      /// Implementation of IGenericInputDevice.GetGenericButtons
      /// </summary>
      IEnumerable<GenericButton> IGenericInputDevice.GetGenericButtons()
      {
         yield return this;
      }

      /// <summary>
      /// Implementation of IGenericInputDevice.GetGenericAnalogs
      /// </summary>
      IEnumerable<GenericAnalog> IGenericInputDevice.GetGenericAnalogs()
      {
         yield break;
      }

      /// <summary>
      /// Implementation of IGenericInputDevice.GetGenericAnalog2Ds
      /// </summary>
      IEnumerable<GenericAnalog2D> IGenericInputDevice.GetGenericAnalog2Ds()
      {
         yield break;
      }
   }
}
