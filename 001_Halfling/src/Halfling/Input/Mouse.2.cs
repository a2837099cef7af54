using System;
using System.Collections.Generic;

using Halfling.Geometry;

namespace Halfling.Input
{
    /// <summary>
    /// Represents a system mouse.
    /// </summary>
    public abstract partial class Mouse
    { 
        /// <summary>
        /// Returns the button state for the left mouse button.
        /// </summary>
        public InputButton LeftButton
        {
            get { return _im[InputButtonID.MouseLeft]; }
        }

        /// <summary>
        /// Returns the button state for the right mouse button.
        /// </summary>
        public InputButton RightButton
        {
            get { return _im[InputButtonID.MouseRight]; }
        }

        /// <summary>
        /// Returns the button state for the middle mouse button.
        /// </summary>
        public InputButton MiddleButton
        {
            get { return _im[InputButtonID.MouseMiddle]; }
        }

        /// <summary>
        /// Returns the button state for the mouse button specified.
        /// </summary>
        public InputButton this[MouseButton mb]
        {
            get { return _im[mb.ToInputButtonID()]; }
        }

        /// <summary>
        /// Returns an enumerable containing each mouse button, and the input button for that button.
        /// </summary>
        public IEnumerable<KeyValuePair<MouseButton, InputButton>> AllMouseButtons
        {
            get
            {
                foreach (MouseButton mb in Enum.GetValues(typeof(MouseButton)))
                {
                    yield return new KeyValuePair<MouseButton, InputButton>(mb, this[mb]);
                }
            }
        }

        /// <summary>
        /// Returns the input axis for the position of the mouse cursor.
        /// </summary>
        public InputInt2Axis Location
        {
            get { return _im[InputInt2AxisID.CursorLocation]; }
        }

        /// <summary>
        /// Returns the input axis for the velocity of the mouse cursor.
        /// </summary>
        public Input2Axis Velocity
        {
            get { return _im[Input2AxisID.MouseVelocity]; }
        }

        /// <summary>
        /// Returns the input axis for the velocity of the mouse wheel.
        /// </summary>
        public InputAxis WheelVelocity
        {
            get { return _im[InputAxisID.MouseWheelVelocity]; }
        }

        protected Mouse(InputManager im)
        {
            _im = im;
        }
    }
}
