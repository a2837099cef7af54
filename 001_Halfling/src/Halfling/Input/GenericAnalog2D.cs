using Halfling.Geometry;
using System;
using System.Collections.Generic;

namespace Halfling.Input
{
   /// <summary>
   /// Represents a generic input device with two analog axes.
   /// </summary>
   public class GenericAnalog2D : IGenericInputDevice
   {
      /// <summary>
      /// Gets the name of the device.  This can be null.
      /// </summary>
      public string Name { get; private set; }

      /// <summary>
      /// Gets the analog values for the device.
      /// </summary>
      public Vector2D Values { get; private set; }

      /// <summary>
      /// Gets the analog value for the device for the last poll.
      /// </summary>
      public Vector2D PrevValues { get; private set; }

      /// <summary>
      /// Gets the GenericAnalog representing the X axis for this GenericAnalog2D object.  This is guaranteed
      /// to never be null.
      /// 
      /// The generic analog returned by this function will stay up to date on changes to this GenericAnalog2D values. Likewise,
      /// if the axis is retrived by this function and its state is modified directly, the values of this GenericAnalog2D
      /// will not be updated.
      /// </summary>
      public GenericAnalog XAxis
      {
         get
         {
            if(_xga == null)
            {
               _xga = new GenericAnalog(this.Name + " X");
               _xga.UpdateState(PrevValues.X);
               _xga.UpdateState(Values.X);
            }

            return _xga;
         }
      }

      /// <summary>
      /// Gets the GenericAnalog representing the Y axis for this GenericAnalog2D object.  This is guaranteed
      /// to never be null.
      /// 
      /// The generic analog returned by this function will stay up to date on changes to this GenericAnalog2D values. Likewise,
      /// if the axis is retrived by this function and its state is modified directly, the values of this GenericAnalog2D
      /// will not be updated.
      /// </summary>
      public GenericAnalog YAxis
      {
         get
         {
            if(_yga == null)
            {
               _yga = new GenericAnalog(this.Name + " Y");
               _yga.UpdateState(PrevValues.Y);
               _yga.UpdateState(Values.Y);
            }

            return _yga;
         }
      }

      /// <summary>
      /// An event that fires when the values for this analog axis changes.
      /// </summary>
      public event EventHandler<EventArgs> ValuesChanged;

      private GenericAnalog _xga;
      private GenericAnalog _yga;
      private GenericButton _gb;

      /// <summary>
      /// Constructor.  Creates a new GenericAnalog2D with no name.
      /// </summary>
      public GenericAnalog2D() : this(null) { }

      /// <summary>
      /// Constructor.  Creates a new GenericAnalog2D with the specified name.
      /// </summary>
      /// <param name="name">The name, which may be null.</param>
      public GenericAnalog2D(string name)
      {
         this.Name = name;
      }

      /// <summary>
      /// Gets a string describing the analog axes.  This consists of the name and the current and previous values.
      /// </summary>
      /// <returns>The string.</returns>
      public override string ToString()
      {
         return string.Format("{{{0}:{1},{2}}}", Name ?? base.ToString(), Values, PrevValues);
      }

      /// <summary>
      /// Gets a button corresponding to this analog axis.  The button will be pressed when either axes are active (not 0) and
      /// will be unpressed when both axes are inactive (0).
      /// 
      /// The GenericButton returned by this function will stay up to date on changes to this GenericAnalog2D value. Likewise,
      /// if the button is retrived by this function and its state is modified directly, the value of this GenericAnalog2D
      /// will not be updated.
      /// </summary>
      /// <returns>The button representation of this analog axis.</returns>
      public GenericButton AsButton()
      {
         if(_gb == null)
         {
            _gb = new GenericButton(Name);
            _gb.UpdateState(PrevValues != Vector2D.Zero);
            _gb.UpdateState(Values != Vector2D.Zero);
         }

         return _gb;
      }

      /// <summary>
      /// Updates the state of the analog axes given the new value to assign to them.  This will update the value of the
      /// analog axes retrieved by XAxis and YAxis, too, if any have been retrieved ever.  It will also update the value of
      /// the button retrieved by AsButton, too, if it has been retrieved ever.  When the button gets updated, it can
      /// fire an "onPressed" or "onReleased" event, of course.
      /// This function also will fire an event for the ValuesChanged event, so you can listen for axis changes that way too.
      /// </summary>
      /// <param name="values">The new values for the analog axes.</param>
      protected internal void UpdateState(Vector2D values)
      {
         this.PrevValues = this.Values;
         this.Values = values;

         if(_xga != null)
            _xga.UpdateState(Values.X);

         if(_yga != null)
            _yga.UpdateState(Values.Y);

         if(_gb != null)
            _gb.UpdateState(Values != Vector2D.Zero);

         if(Values != PrevValues && ValuesChanged != null)
            ValuesChanged(this, EventArgs.Empty);
      }

      IEnumerable<GenericButton> IGenericInputDevice.GetGenericButtons()
      {
         yield return AsButton();
         yield return XAxis.AsButton();
         yield return YAxis.AsButton();
      }

      IEnumerable<GenericAnalog> IGenericInputDevice.GetGenericAnalogs()
      {
         yield return XAxis;
         yield return YAxis;
      }

      IEnumerable<GenericAnalog2D> IGenericInputDevice.GetGenericAnalog2Ds()
      {
         yield return this;
      }
   }
}
