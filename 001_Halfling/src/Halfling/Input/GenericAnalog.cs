using System;
using System.Collections.Generic;

namespace Halfling.Input
{
   /// <summary>
   /// Represents a generic input device with one analog axis.
   /// </summary>
   public class GenericAnalog : IGenericInputDevice
   {
      /// <summary>
      /// Gets the name of the device.  This can be null.
      /// </summary>
      public string Name { get; private set; }

      /// <summary>
      /// Gets the analog value for the device.
      /// </summary>
      public float Value { get; private set; }

      /// <summary>
      /// Gets the analog value for the device for the last poll.
      /// </summary>
      public float PrevValue { get; private set; }

      /// <summary>
      /// An event that fires when the value for this analog axis changes.
      /// </summary>
      public event EventHandler<EventArgs> ValueChanged;

      private GenericButton _gb;

      /// <summary>
      /// Constructor.  Creates a new GenericAnalog with no name.
      /// </summary>
      public GenericAnalog() : this(null) {}

      /// <summary>
      /// Constructor.  Creates a new GenericAnalog with the specified name.
      /// </summary>
      /// <param name="name">The name, which may be null.</param>
      public GenericAnalog(string name)
      {
         this.Name = name;
      }

      /// <summary>
      /// Gets a string describing the analog axis.  This consists of the name and the current and previous values.
      /// </summary>
      /// <returns>The string.</returns>
      public override string ToString()
      {
         return string.Format("{{{0}:{1},{2}}}", Name ?? base.ToString(), Value, PrevValue);
      }

      /// <summary>
      /// Gets a button corresponding to this analog axis.  The button will be pressed when the axis is active (not 0) and
      /// will be unpressed when the axis is inactive (0).
      /// 
      /// The GenericButton returned by this function will stay up to date on changes to this GenericAnalog value. Likewise,
      /// if the button is retrived by this function and its state is modified directly, the value of this GenericAnalog
      /// will not be updated.
      /// </summary>
      /// <returns>The button representation of this analog axis.</returns>
      public GenericButton AsButton()
      {
         if(_gb == null)
         {
            _gb = new GenericButton(this.Name);
            _gb.UpdateState(PrevValue != 0f);
            _gb.UpdateState(Value != 0f);
         }

         return _gb;
      }

      /// <summary>
      /// Updates the state of the analog axis given the new value to assign to it.  This will update the value of the
      /// button retrieved by AsButton, too, if it has been retrieved ever.  When the button gets updated, it can fire
      /// an "onPressed" or "onReleased" event, of course.  This function also will fire an event for the ValueChanged
      /// event, so you can listen for axis changes that way too.
      /// </summary>
      /// <param name="value">The new value for this analog axis.</param>
      protected internal void UpdateState(float value)
      {
         this.PrevValue = this.Value;
         this.Value = value;

         if(_gb != null)
            _gb.UpdateState(Value != 0f);

         if(Value != PrevValue && ValueChanged != null)
            ValueChanged(this, EventArgs.Empty);
      }

      /// <summary>
      /// Implementation of IGenericInputDevice.GetGenericButtons
      /// </summary>
      IEnumerable<GenericButton> IGenericInputDevice.GetGenericButtons()
      {
         yield return AsButton();
      }

      IEnumerable<GenericAnalog> IGenericInputDevice.GetGenericAnalogs()
      {
         yield return this;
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
